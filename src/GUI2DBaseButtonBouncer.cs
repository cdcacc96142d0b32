using System;
using UnityEngine;

/// <summary>
/// Base of the 2D buttons that bounce once when tapped. NGUI's press and click messages are turned
/// into onPressed and onClick; a subclass sets both in SettingEvents (or after InitSet).
/// </summary>
public class GUI2DBaseButtonBouncer : MonoBehaviour
{
    public enum MouseEvents
    {
        DownIn,
        DownOut,
        Up,
        UpIn
    }

    public GUIPingpongScaleValue scaleVal = new GUIPingpongScaleValue();

    public Action onClick;
    public Action<MouseEvents> onPressed;

    protected bool isAllowClick;
    private TweenScale mScaler;

    /// <summary>
    /// Finds the bounce tween and wires the events; clicks stay as AllowClick last set them.
    /// </summary>
    protected void InitSet()
    {
        if (mScaler == null)
            mScaler = GetComponent<TweenScale>();

        SettingEvents();
    }

    public virtual void SettingEvents()
    {
    }

    public virtual void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;
    }

    private void OnPress(bool _isPressed)
    {
        if (isAllowClick && onPressed != null)
            onPressed(_isPressed ? MouseEvents.DownIn : MouseEvents.Up);
    }

    private void OnDragOut()
    {
        if (isAllowClick && onPressed != null)
            onPressed(MouseEvents.DownOut);
    }

    private void OnDragOver()
    {
        if (isAllowClick && onPressed != null)
            onPressed(MouseEvents.DownIn);
    }

    /// <summary>
    /// A release over the button: onClick when one is set, else it is reported as UpIn.
    /// </summary>
    private void OnClick()
    {
        if (!isAllowClick)
            return;

        if (onClick != null)
            onClick();
        else if (onPressed != null)
            onPressed(MouseEvents.UpIn);
    }

    /// <summary>
    /// Plays the bounce once; the callback runs when it ends.
    /// </summary>
    public void PlayOnceScaleOnTween(Action _callback = null)
    {
        if (mScaler.onFinished.Count > 0)
            mScaler.onFinished.Clear();

        EventDelegate.Callback callback = delegate
        {
            if (_callback != null)
                _callback();
        };

        mScaler.duration = scaleVal.duration;
        mScaler.delay = scaleVal.delay;
        mScaler.animationCurve = scaleVal.curve;
        mScaler.from = scaleVal.from;
        mScaler.to = scaleVal.to;
        mScaler.enabled = true;
        mScaler.ResetToBeginning();
        mScaler.SetOnFinished(callback);
    }
}
