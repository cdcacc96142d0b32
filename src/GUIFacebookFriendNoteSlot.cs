/*
 * Shows one friend row. SetValue binds a GUI_Facebook record, fills the name and applies its
 * status, which sets the colours and label and decides whether the status button reacts. Only the
 * Add_Friend state wires that button to OnItemClick, which passes the slot to onClicked when
 * clicks are allowed. Setting Status repaints the row and writes the value back into the bound
 * record, so SetValue must run before Status is used. Lock state reaches the status button only on
 * the next AllowClick call.
 */
using System;
using UnityEngine;

/// <summary>
/// Using on NGUI 3.0.X and above
/// </summary>
public class GUIFacebookFriendNoteSlot : MonoBehaviour, GUIIButton
{
    public GUIPingpongScaleValue scaleVal;

    /// <summary>
    /// For using with NGUI3.0 and above
    /// </summary>
    public UITexture profileImageTexture;
    /// <summary>
    /// Pixel size forced onto the texture each time Image is set, 65 by 65 by default.
    /// </summary>
    public int profileWidth = 65;
    public int profileHeight = 65;

    /// <summary>
    /// For using with NGUI 2.7.X
    /// </summary>
    public UI2DSprite profileImage2dSprite;

    public UILabel usernameLabel;
    public UILabel statusLabel;
    public UISprite statusSprite;
    public UIWidget[] statusHeads;
    public GUIOnButtonItemSelected statusButton;

    private GUI_Facebook fb;
    private bool isAllowClick = false;
    private bool isLocked = false;

    private TweenPosition mMover;
    private TweenScale mScaler;
    private GameObject cachedChildObject;   

    public Action<GUIFacebookFriendNoteSlot> onClicked;

    #region Public Attributes

    public GameObject CachedChildObject
    {
        get { return cachedChildObject; }
    }
    #endregion

    #region Public Function

    public void SetValue(GUI_Facebook _fb)
    {
        fb = _fb;
        // Besides the name, the child "_Resize Panels" is cached for CachedChildObject and must
        // exist directly under this object.
        usernameLabel.text = _fb.Username;

        //Cached Child Transform
        cachedChildObject = transform.FindChild("_Resize Panels").gameObject;

        SetValueOnFBStatus(_fb.Status);
    }

    private void SetValueOnFBStatus(GUI_Facebook_Status _status)
    {
        var _sprites = GUISpriteNameResident.Instance;

        switch (_status)
        {
            case GUI_Facebook_Status.Friend:
                statusSprite.color = _sprites.FB_Friend_Color;
                foreach (var _t in statusHeads)
                {
                    _t.color = _sprites.FB_Friend_Color;
                }
                // Clearing onClick makes the button ignore clicks for Friend and Request_Sent
                // rows; only Add_Friend hooks it up.
                statusButton.onClick = null;
                statusLabel.text = Localization.Get("ff_friend");
                break;
            case GUI_Facebook_Status.Add_Friend:
                statusSprite.color = _sprites.FB_AddFriend_Color;
                foreach (var _t in statusHeads)
                {
                    _t.color = _sprites.FB_AddFriend_Color;
                }
                statusButton.onClick = OnItemClick;
                statusLabel.text = Localization.Get("ff_add_friend");
                break;
            case GUI_Facebook_Status.Request_Sent:
                statusSprite.color = _sprites.FB_RequestSend_Color;
                foreach (var _t in statusHeads)
                {
                    _t.color = _sprites.FB_RequestSend_Color;
                }
                statusButton.onClick = null;
                statusLabel.text = Localization.Get("ff_sent_request");
                break;
            default:
                // Any other status value throws.
                throw new ArgumentOutOfRangeException();
        }
    }

    private void OnItemClick()
    {
        // Lock is not checked here; it is enforced by disabling statusButton in AllowClick.
        if (isAllowClick && onClicked != null)
        {
            onClicked(this);
        }
    }

    public void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;
        // A locked slot keeps its button disabled even when clicks are allowed, though the
        // requested flag is still stored.
        if (isLocked)
        {
            statusButton.AllowClick(false);
        }
        else
        {
            statusButton.AllowClick(_isAllow);
        }
    }

    public bool VerifyIsInVisibility(UIPanel _panel)
    {
        // True only when the slot is active and its status sprite lies within the panel's visible
        // area.
        bool _isVerify = gameObject.activeSelf && _panel.IsVisible(statusSprite);
        return _isVerify;
    }

    #endregion

    #region GUIIButton interface

    public void Select()
    {
    }

    public void CancelSelected()
    {
    }

    public void Lock()
    {
        // Lock and UnLocked only set the flag; AllowClick must be called afterwards for the button
        // to follow it.
        isLocked = true;
    }

    public void UnLocked()
    {
        isLocked = false;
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

    #region Tween

    public void PlayButtonScaleOnTween(Action _callback = null)
    {
        // The TweenScale comes from the status sprite's object, fetched on first use.
        if (mScaler == null) { mScaler = statusSprite.gameObject.GetComponent<TweenScale>(); }
        // Clearing leftover finish handlers keeps a callback from an earlier play from running
        // again.
        if (mScaler.onFinished.Count > 0) { mScaler.onFinished.Clear(); }
        EventDelegate.Callback _tmp = new EventDelegate.Callback(() =>
        {
            if (_callback != null) { _callback(); }
        });

        mScaler.style = UITweener.Style.Once;
        mScaler.duration = scaleVal.duration;
        mScaler.delay = scaleVal.delay;
        mScaler.animationCurve = scaleVal.curve;
        mScaler.from = scaleVal.from;
        mScaler.to = scaleVal.to;
        mScaler.enabled = true;
        // Rewinding makes every play start from the configured from value; SetOnFinished then
        // leaves _callback as the only finish handler.
        mScaler.ResetToBeginning();
        mScaler.SetOnFinished(_tmp);
    }

    #endregion

    #region Private Attributes

    public GUI_Facebook Value
    {
        get { return fb; }
    }

    public Texture2D Image
    {
        //For Using with NGUI-3.0 and above
        get { return (Texture2D)profileImageTexture.mainTexture; }
        set
        {
            profileImageTexture.mainTexture = value;
            // Resizes the widget to profileWidth by profileHeight so any texture shows at the same
            // size.
            profileImageTexture.SetDimensions(profileWidth, profileHeight);
        }
    }

    public TweenPosition Mover
    {
        get
        {
            if (mMover == null)
            {
                mMover = gameObject.GetComponent<TweenPosition>();
            }
            return mMover;
        }
    }

    public GUI_Facebook_Status Status
    {
        get { return fb.Status; }
        set
        {
            // The row is repainted before the record changes, so an unhandled status throws and
            // leaves fb.Status unchanged.
            SetValueOnFBStatus(value);
            fb.Status = value;
        }
    }
    #endregion
}
