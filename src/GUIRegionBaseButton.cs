/*
 * Clickable slot widget for the region menus that forwards clicks to onClicked only while clicking
 * is allowed, shows a New or Clear status marker, tints its whole widget tree gray when locked and
 * plays its own scale, alpha and position tweens. Subclasses fill mValue and buttonType and then
 * call Validation. The alpha tween is fetched only in Validation's New case, so
 * PlayStatusAlphaOnTween depends on that call coming first. The scale and position tweens are
 * looked up on first use and cached.
 */
using System;
using System.Linq;
using UnityEngine;

public class GUIRegionBaseButton : MonoBehaviour, GUIIButton
{

    #region -Fields-

    #region Const

    #endregion

    #region Private

    private TweenPosition mMover;
    private TweenScale mScaler;
    /// <summary>
    /// Set only when Validation handles the New status, from the component on newStatus.
    /// </summary>
    private TweenAlpha mAlpher;

    #endregion

    #region Public

    public GUIAlphaOnceValue statusVal;
    public GUIPingpongScaleValue scaleVal;

    public UITexture slotTexture;
    public UILabel nameLabel;

    public Transform newStatus;
    public Transform passedStatus;

    #endregion

    #region Protected

    /// <summary>
    /// Filled by subclasses in their setup and exposed read-only through ButtonType and Value.
    /// </summary>
    protected GUIRegionMainPanel.ButtonType buttonType;
    protected object mValue;
    /// <summary>
    /// Starts false, so clicks are ignored until AllowClick(true) is called.
    /// </summary>
    protected bool isAllowClick = false;
    protected bool isLocked = false;

    #endregion

    #region -Initialization & Unload-

    #endregion

    #region -Variables Inside Class-

    #endregion

    #endregion

    #region -Unity Message-

    #endregion

    #region -Action Interface-

    public Action<GUIRegionBaseButton> onClicked;

    #endregion

    #region -Behavior Methods-

    #region Dependency

    /// <summary>
    /// Handles the click message NGUI sends to this object and passes the button itself to the
    /// listener.
    /// </summary>
    private void OnClick()
    {
        if (isAllowClick == false)
            return;

        if (onClicked != null)
            onClicked(this);
    }

    #endregion

    #region InterfaceMethod

    #endregion

    #region VirtualMethod

    /// <summary>
    /// New shows the new marker, hides the passed marker and fades the new marker in. Clear does
    /// the reverse with no tween, and any other value throws.
    /// </summary>
    protected virtual void Validation(GUIRegionMainPanel.DataStatus _status)
    {
        switch (_status)
        {
            case GUIRegionMainPanel.DataStatus.New:
                mAlpher = newStatus.gameObject.GetComponent<TweenAlpha>();
                newStatus.gameObject.SetActive(true);
                passedStatus.gameObject.SetActive(false);
                PlayStatusAlphaOnTween();
                break;
            case GUIRegionMainPanel.DataStatus.Clear:
                newStatus.gameObject.SetActive(false);
                passedStatus.gameObject.SetActive(true);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    #endregion

    #region CustomMethod

    public virtual void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;
    }

    /// <summary>
    /// Returns true when slotTexture is visible inside the given panel; the side-story menu uses
    /// this to pick which buttons slide out.
    /// </summary>
    public virtual bool VerifyInvisibility(UIPanel _panel)
    {
        return _panel.IsVisible(slotTexture);
    }

    public virtual void Select()
    {
    }

    public virtual void CancelSelected()
    {
    }

    public virtual void Lock()
    {
        isLocked = true;
        DropItem(isLocked);
    }

    public virtual void UnLocked()
    {
        isLocked = false;
        DropItem(isLocked);
    }

    public virtual bool IsLocked
    {
        get { return isLocked; }
    }

    public virtual bool IsOnSelecting
    {
        get { return false; }
    }

    /// <summary>
    /// Gray for locked and white otherwise, so UnLocked sets every widget to white rather than
    /// restoring any earlier tint.
    /// </summary>
    private void DropItem(bool _drop)
    {
        Color col = _drop ? Color.gray : Color.white;
        RecursiveDrop(gameObject, col);
    }

    /// <summary>
    /// Depth-first over every descendant; objects without a UIWidget are skipped, but their
    /// children are still visited.
    /// </summary>
    private void RecursiveDrop(GameObject _go, Color _color)
    {
        UIWidget uiw = _go.GetComponent<UIWidget>();
        if (uiw != null) uiw.color = _color;

        for (int i = 0; i < _go.transform.childCount; i++)
        {
            RecursiveDrop(_go.transform.GetChild(i).gameObject, _color);
        }
    }

    public void PlayScaleOnTween(Action _callback = null)
    {
        if (mScaler == null)
            mScaler = gameObject.GetComponent<TweenScale>();

        // Removes callbacks left from an earlier play so a previous click's continuation cannot
        // run again.
        if (mScaler.onFinished.Count > 0)
            mScaler.onFinished.Clear();

        EventDelegate.Callback cb = delegate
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
        mScaler.SetOnFinished(cb);
    }

    public void PlayStatusAlphaOnTween()
    {
        mAlpher.style = statusVal.style;
        mAlpher.duration = statusVal.duration;
        mAlpher.delay = statusVal.delay;
        mAlpher.animationCurve = statusVal.curve;
        mAlpher.from = statusVal.from;
        mAlpher.to = statusVal.to;
        mAlpher.enabled = true;
        mAlpher.ResetToBeginning();
    }

    #endregion

    #region OverrideMethod

    #endregion

    #region EventHandler

    #endregion

    #region MessageHandler

    #endregion

    #region DebugAndTest

    #endregion

    #endregion

    #region -Properties-

    public GUIRegionMainPanel.ButtonType ButtonType
    {
        get { return buttonType; }
    }

    public object Value
    {
        get { return mValue; }
    }

    /// <summary>
    /// Fetched on first access and cached; the side-story menu collects these to slide buttons in
    /// and out.
    /// </summary>
    public TweenPosition Mover
    {
        get
        {
            if (mMover == null)
                mMover = gameObject.GetComponent<TweenPosition>();

            return mMover;
        }
    }

    #endregion


}
