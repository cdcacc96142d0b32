/*
 * Base behaviour for a leaderboard selection button. It passes clicks to the onClicked listener
 * only when clicking has been allowed and the button is not locked. It also plays two NGUI tweens
 * from inspector-set value objects: a one-shot scale on its own object, and an alpha fade on its
 * name label. Subclasses supply the lock, unlock, select and cancel behaviour. They can set the
 * protected isLocked and isOnSelecting flags, which the properties expose read-only.
 */
using UnityEngine;

public abstract class GUILeaderboardDisplayButton : MonoBehaviour {
    public GUILeaderboardMainDisplayPanel.PanelType buttonType;

    public GUIPingpongScaleValue buttonScaleValue;
    public GUIAlphaOnceValue nameAlphaVal;
    
    public UILabel nameLabel;

    public UISprite buttonSprite;
    public UISprite topButtonSprite;

    protected TweenScale buttonScaler;
    protected TweenAlpha nameAlpher;
    
    /// <summary>
    /// Starts false, so every click is ignored until AllowClick(true) has been called.
    /// </summary>
    private bool isAllowClick;
    protected bool isLocked;
    protected bool isOnSelecting;

    public System.Action<GUILeaderboardDisplayButton> onClicked; 

    public virtual void InitSet()
    {
        switch (buttonType)
        {
            case GUILeaderboardMainDisplayPanel.PanelType.Spending:
                
                
                break;
            case GUILeaderboardMainDisplayPanel.PanelType.Battle:
                
                break;
            case GUILeaderboardMainDisplayPanel.PanelType.MaxCombo:
                
                break;
            default:
                Debug.Log("case not match...!!");
                break;
        }
    }

    /// <summary>
    /// NGUI sends OnClick to this object when it is clicked. All three checks must pass before the
    /// listener runs, so a missing listener is never invoked.
    /// </summary>
    private void OnClick()
    {
        if(isAllowClick && !isLocked && onClicked != null)
        {
            onClicked.Invoke(this);
        }
    }

    public void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;
    }

    /// <summary>
    /// Fetches the TweenScale on this object on first use and keeps it. Clearing onFinished first
    /// stops a callback from an earlier play from firing again. Style is forced to Once so the
    /// tween ends and its finished callbacks can run.
    /// </summary>
    public void PlayScaleOnTween(System.Action _callback = null)
    {
        if(buttonScaler == null)
        {
            buttonScaler = gameObject.GetComponent<TweenScale>();
        }

        if(buttonScaler.onFinished.Count > 0)
        {
            buttonScaler.onFinished.Clear();
        }

        EventDelegate.Callback degFinish = new EventDelegate.Callback(()=> 
        {
            if(_callback != null)
            {
                _callback.Invoke();
            }
        });

        buttonScaler.style              = UITweener.Style.Once;
        buttonScaler.duration           = buttonScaleValue.duration;
        buttonScaler.delay              = buttonScaleValue.delay;
        buttonScaler.animationCurve     = buttonScaleValue.curve;
        buttonScaler.from               = buttonScaleValue.from;
        buttonScaler.to                 = buttonScaleValue.to;

        buttonScaler.enabled            = true;
        buttonScaler.ResetToBeginning();
        buttonScaler.AddOnFinished(degFinish);
    }

    /// <summary>
    /// Unlike the scale tween, the style comes from the value object and no finished callback is
    /// added. The TweenAlpha must sit on the name label's object.
    /// </summary>
    public virtual void PlayNameAlphaOnTween()
    {
        if(nameAlpher == null)
        {
            nameAlpher = nameLabel.gameObject.GetComponent<TweenAlpha>();
        }

        if(nameAlpher.onFinished.Count > 0)
        {
            nameAlpher.onFinished.Clear();
        }

        nameAlpher.style            = nameAlphaVal.style;
        nameAlpher.duration         = nameAlphaVal.duration;
        nameAlpher.delay            = nameAlphaVal.delay;
        nameAlpher.animationCurve   = nameAlphaVal.curve;
        nameAlpher.from             = nameAlphaVal.from;
        nameAlpher.to               = nameAlphaVal.to;

        nameAlpher.enabled          = true;
        nameAlpher.ResetToBeginning();
    }

    /// <summary>
    /// Does nothing until PlayNameAlphaOnTween has fetched the tween. Otherwise it stops the fade
    /// midway and leaves the label fully opaque.
    /// </summary>
    public virtual void ResetToBegin()
    {
        if(nameAlpher != null)
        {
            nameAlpher.enabled = false;
            nameAlpher.gameObject.GetComponent<UIRect>().alpha = 1.0f;
        }
    }

    ////////////////////////////////////////////////////////////////////
    //
    //                        Get / Set
    //
    ////////////////////////////////////////////////////////////////////
    #region Property
    public bool IsOnSelecting
    {
        get { return isOnSelecting; }
    }
    public bool IsLocked
    {
        get { return isLocked; }
    }
    #endregion

    ////////////////////////////////////////////////////////////////////
    //
    //                      abstract
    //
    ////////////////////////////////////////////////////////////////////
    public abstract void Lock();
    public abstract void UnLocked();
    public abstract void Select();
    public abstract void CancelSelected();
}
