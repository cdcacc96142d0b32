/*
 * Slot button that reports clicks to onClicked only when clicks are allowed and it is not locked.
 * Locking also grays every UIWidget on the button and its descendants, and unlocking turns them
 * white again. Init caches the scale and position tweens; PlayButtonScaleOnTween uses the cached
 * scaler directly, so Init or the Scaler property must be reached before it.
 */
using System;
using UnityEngine;

public class GUIFreeExtendFriendSlotButton : MonoBehaviour, GUIIButton
{
    public InnerScaleOnceValue buttonScaleVal;

    private bool isAllowClick = false;
    private bool isLocked = false;

    private TweenPosition mMover;
    private TweenScale mScaler;
    public Action<GUIFreeExtendFriendSlotButton> onClicked;

    public void Init()
    {
        if (mScaler == null) { mScaler = GetComponent<TweenScale>(); }
        if (mMover == null) { mMover = GetComponent<TweenPosition>(); }
    }

    void OnClick()
    {
        // Lock is checked here directly, so Lock() takes effect without another AllowClick call.
        if ( isAllowClick && !isLocked && onClicked != null)
        {
            onClicked(this);
        }
    }

    public void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;
    }

    #region Interface

    public void Select()
    {
    }

    public void CancelSelected()
    {
    }

    public void Lock()
    {
        isLocked = true;
        DropItem(true);
    }

    public void UnLocked()
    {
        isLocked = false;
        DropItem(false);
    }

    public bool IsLocked
    {
        get { return isLocked; }
    }

    public bool IsOnSelecting
    {
        get { return false; }
    }
    #endregion

    #region Script Functions

    /// <summary>
    /// true grays the hierarchy, false restores white; Lock and UnLocked call it, but calling it
    /// alone leaves isLocked unchanged.
    /// </summary>
    public void DropItem(bool _drop)
    {
        if (_drop)
        {
            Droped(gameObject, Color.gray);
        }
        else
        {
            Droped(gameObject, Color.white);
        }
    }

    /// <summary>
    /// Depth-first walk: colours the widget on _parent, if any, then recurses into each child, so
    /// widgets nested at any depth are included.
    /// </summary>
    private void Droped(GameObject _parent, Color _color)
    {
        var _widget = _parent.gameObject.GetComponent<UIWidget>();

        if (_widget != null) { _widget.color = _color; }

        for (int i = 0; i < _parent.transform.childCount; i++)
        {
            Droped(_parent.transform.GetChild(i).gameObject, _color);
        }
    }

    public void PlayButtonScaleOnTween(Action _callback = null)
    {
        // Old finish handlers are cleared so only this call's _callback fires when the tween ends.
        if (mScaler.onFinished.Count > 0) { mScaler.onFinished.Clear(); }
        EventDelegate.Callback _tmp = new EventDelegate.Callback(() =>
        {
            if (_callback != null) { _callback(); }
        });

        mScaler.style = UITweener.Style.Once;
        mScaler.duration = buttonScaleVal.duration;
        mScaler.delay = buttonScaleVal.delay;
        mScaler.animationCurve = buttonScaleVal.curve;
        mScaler.from = buttonScaleVal.from;
        mScaler.to = buttonScaleVal.to;
        mScaler.enabled = true;
        mScaler.ResetToBeginning();
        mScaler.SetOnFinished(_tmp);
    }
    #endregion

    #region Private Attributes

    public TweenPosition Mover
    {
        get
        {
            if (mMover == null)
            {
                mMover = GetComponent<TweenPosition>();
            }
            return mMover;
        }
    }

    public TweenScale Scaler
    {
        get
        {
            if (mScaler == null)
            {
                mScaler = GetComponent<TweenScale>();
            }
            return mScaler;
        }
    }
    #endregion

    #region Innner Class
    /// <summary>
    /// Tween settings for the press effect; the defaults describe a linear 0.25 second shrink from
    /// full size to 85 percent with no delay.
    /// </summary>
    [Serializable]
    public class InnerScaleOnceValue
    {
        public float delay = 0;
        public float duration = 0.25f;
        public AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1f, 1f));
        public Vector3 from = new Vector3(1f, 1f, 1f);
        public Vector3 to = new Vector3(0.85f, 0.85f, 0.85f);
    }
    #endregion
}
