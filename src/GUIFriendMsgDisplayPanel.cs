/*
 * Shows a popup card for one friend or friend request, with a row of menu buttons that depends on
 * whether the player is already a friend and whether the panel was opened from an ID search. The
 * public FadeIn stores the data and builds the panel while it is still invisible. After a short
 * coroutine delay the scale, alpha and blur tweens play in, and clicks are enabled only once the
 * scale tween finishes. Menu choices other than Profile are reported through onSelected. FadeOut
 * plays the tweens back, and the panel destroys itself when the scale tween ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIFriendMsgDisplayPanel : GUIBaseFadePanel
{
    /// <summary>
    /// Chosen in SetValueOnStart: OldFriend when the data says isFriend, otherwise NewFriend if
    /// opened from a search and Request if not; it picks both the button set and what happens after
    /// the fade-in.
    /// </summary>
    public enum PanelType
    {
        NewFriend,
        OldFriend,
        Request,
    }
    private PanelType mPanelType;
    /// <summary>
    /// Each menu button carries one of these; Profile is handled inside the panel, and every other
    /// value is passed on to onSelected.
    /// </summary>
    public enum MenuTypes
    {
        Profile,
        Remove,
        AddFriend,
        Cancel,
        Accept,
        Reject
    }
    private MenuTypes mMenuType;

    // Main Animation
    public TweenScale mainScaled;
    public TweenAlpha mainAlpher;
    public TweenAlpha blurAlpher;

    // Main Animation Value
    public GUIScaleValue mainScaleVal;
    public GUIAlphaValue mainAlphaVal;
    public GUIAlphaValue blurAlphaVal;

    // Grid in Middle
    public GUIFriendMsgDisplayMusicianNoteSlot friendSlot;
    
    // Id Label
    public UILabel idLabel;

    // Player Level Label
    public UILabel userLevelLabel;

    //Grid In Down
    public UIGrid menusGrid;
    public GameObject menusPrefab;
    /// <summary>
    /// Filled by one of the SetValueOn methods; it stays null until SetValueOnStart runs, which is
    /// why AllowClick checks it.
    /// </summary>
    private GUIFriendMsgDisplayMenuButton[] buttons;

    // Props
    private FriendData mFriendData;
    private Sprite imageSmall;
    private bool isOpenFromSearchID;

    /// <summary>
    /// Invoked with true and the chosen menu type after a non-Profile button's scale animation
    /// ends; clicks stay disabled afterwards, since nothing in this panel turns them back on.
    /// </summary>
    public Action<bool, MenuTypes> onSelected;


    /// <summary>
    /// Entry point: SetValueOnStart reads these three values, so they must be stored first.
    /// isOpenFromSearchID only matters for non-friends and for the already-friend popup.
    /// </summary>
    public void FadeIn(FriendData _friend, Sprite _image, bool _isOpenFromSearchID = false)
    {
        mFriendData = _friend;
        imageSmall = _image;
        isOpenFromSearchID = _isOpenFromSearchID;
        SetValueOnStart();
    }
    /// <summary>
    /// Clicks are shut off before the out-tweens so no button can fire while the panel shrinks; the
    /// end of the scale tween calls OnCloseFinished, which destroys the panel.
    /// </summary>
    public void FadeOut()
    {
        AllowClick(false);
        PlayOnTween(false);
    }
    /// <summary>
    /// Reached from WaitForDataStreaming after the delay; the message is returned unchanged, and
    /// the call only starts the in-tweens.
    /// </summary>
    protected override string FadeIn(string _msg)
    {
        this.PlayOnTween(true);
        return _msg;
    }
    protected override void OnHeadDiscButtonClick()
    {
    }
    protected override void OnMainmapButtonClick()
    {
    }
    public override void AllowClick(bool _isAllow)
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so late
        // callbacks such as a popup's onClosed return here instead of touching destroyed buttons.
        if (this == null)
        {
            return;
        }
        if (buttons != null)
        {
            foreach (var item in buttons)
            {
                item.AllowClick(_isAllow);
            }
        }
        friendSlot.AllowClick(_isAllow);
    }
    protected override void SetValueOnStart()
    {
        myManager = Singleton<GUIServiceBackgroundManager>.Instance;
        mySound = Singleton<GUIMainSound>.Instance;

        //Check PanelType base on FriendData
        if (mFriendData.isFriend)
        {
            mPanelType = PanelType.OldFriend;
        }
        else
        {
            if (isOpenFromSearchID)
            {
                mPanelType = PanelType.NewFriend;
            }
            else
            {
                mPanelType = PanelType.Request;
            }
        }

        //Set ID
        if (mFriendData.userId.Length >= 9)
        {
            idLabel.text = "ID : " + mFriendData.userId.Insert(3, "-").Insert(7, "-");
        }

        //Set Player Level Label
        userLevelLabel.text = "PLAYER LV." + mFriendData.level.ToString("#,0");

        //Set Friend Data to Slot
        friendSlot.SetValueOnFriendSlot(mFriendData, imageSmall);

        // The slot opens the profile only when shared data exists; otherwise its press handler is
        // left as it was.
        if (mFriendData.shared != null)
        {
            friendSlot.onPressed = this.OpenProfile;
        }

        //ConfigMenuButtons
        switch (mPanelType)
        {
            case PanelType.NewFriend:
                SetValueOnNewFriend();
                break;
            case PanelType.OldFriend:
                SetValueOnOldFriend();
                break;
            case PanelType.Request:
                SetValueOnRequestFriend();
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // Repositioned after the buttons are instantiated so the grid lays out its new children.
        menusGrid.Reposition();

        // The panel starts fully shrunk and transparent, with the blur at its start alpha, so
        // nothing shows before the in-tweens begin.
        this.mainScaled.transform.localScale = Vector3.zero;
        this.mainAlpher.GetComponent<UIRect>().alpha = 0f;
        this.blurAlpher.GetComponent<UIWidget>().alpha = this.blurAlphaVal.start;
        transform.gameObject.SetActive(true);

        // Delays the fade-in by 0.135 seconds after the object is activated.
        StartCoroutine(WaitForDataStreaming(0.135f));
    }
    protected override IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);
        FadeIn("edit...06/07/58");
    }
    private void SetValueOnNewFriend()
    {
        MenuTypes[] types = { MenuTypes.Profile, MenuTypes.AddFriend, MenuTypes.Cancel };
        buttons = new GUIFriendMsgDisplayMenuButton[types.Length];
        for (int i = 0; i < buttons.Length; i++)
        {
            // Each button is named with a 1-based index prefix; for example, the third becomes 3_
            // followed by the name the button returns, so the names follow menu order.
            buttons[i] = FunctionBeta.CreatePrefab<GUIFriendMsgDisplayMenuButton>(menusPrefab, menusGrid.transform);
            string name = buttons[i].SetValueOnButtonMenu(types[i]);
            buttons[i].name = (i + 1) + "_" + name;
            buttons[i].onClicked = this.OnMenuButtonClick;
        }

        // Without shared data there is no profile to open, so the single Profile button is locked;
        // clicking a locked button only plays the reject sound and bounce.
        if (mFriendData.shared == null)
        {
            foreach (var item in buttons)
            {
                if (item.MenuType == MenuTypes.Profile)
                {
                    item.Lock();
                    break;
                }
            }
        }
    }
    private void SetValueOnOldFriend()
    {
        MenuTypes[] types = { MenuTypes.Profile, MenuTypes.Remove, MenuTypes.Cancel };
        buttons = new GUIFriendMsgDisplayMenuButton[types.Length];
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i] = FunctionBeta.CreatePrefab<GUIFriendMsgDisplayMenuButton>(menusPrefab, menusGrid.transform);
            string name = buttons[i].SetValueOnButtonMenu(types[i]);
            buttons[i].name = (i + 1) + "_" + name;
            buttons[i].onClicked = this.OnMenuButtonClick;
        }

        if (mFriendData.shared == null)
        {
            foreach (var item in buttons)
            {
                if (item.MenuType == MenuTypes.Profile)
                {
                    item.Lock();
                    break;
                }
            }
        }
    }
    private void SetValueOnRequestFriend()
    {
        // Requests have no Profile button, so nothing is locked here.
        MenuTypes[] types = { MenuTypes.Accept, MenuTypes.Reject, MenuTypes.Cancel };
        buttons = new GUIFriendMsgDisplayMenuButton[types.Length];
        for (int i = 0; i < buttons.Length; i++)
        {
            buttons[i] = FunctionBeta.CreatePrefab<GUIFriendMsgDisplayMenuButton>(menusPrefab, menusGrid.transform);
            string name = buttons[i].SetValueOnButtonMenu(types[i]);
            buttons[i].name = (i + 1) + "_" + name;
            buttons[i].onClicked = this.OnMenuButtonClick;
        }

    }
    protected override void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            this.PlayMainScaleOnTween(true, this.OnStartFinished);
            this.PlayMainAlphaOnTween(true);
        }
        else
        {
            this.PlayMainScaleOnTween(false, this.OnCloseFinished);
            this.PlayMainAlphaOnTween(false);
        }
    }
    private void PlayMainScaleOnTween(bool _isFadeIn, Action _callback = null)
    {
        // Old callbacks are cleared so that the fade-out does not fire the fade-in's
        // OnStartFinished a second time.
        if (this.mainScaled.onFinished.Count > 0)
        {
            this.mainScaled.onFinished.Clear();
        }
        EventDelegate.Callback onFinished = delegate
        {
            if (_callback != null)
            {
                _callback();
            }
        };
        // The blur tween is started here, so it always runs together with the scale tween.
        this.PlayBlurAlphaOnTween(_isFadeIn);
        if (_isFadeIn)
        {
            mainScaled.duration = mainScaleVal.durationIn;
            mainScaled.delay = mainScaleVal.delayIn;
            mainScaled.animationCurve = mainScaleVal.curveIn;
            // Scale runs from the configured start to full size on fade-in, and from full size to
            // the configured end on fade-out.
            mainScaled.from = mainScaleVal.start;
            mainScaled.to = Vector3.one;
            mainScaled.enabled = true;
            mainScaled.ResetToBeginning();
        }
        else
        {
            mainScaled.duration = this.mainScaleVal.durationOut;
            mainScaled.delay = this.mainScaleVal.delayOut;
            mainScaled.animationCurve = this.mainScaleVal.curveOut;
            mainScaled.from = Vector3.one;
            mainScaled.to = this.mainScaleVal.end;
            mainScaled.enabled = true;
            mainScaled.ResetToBeginning();
        }
        mainScaled.AddOnFinished(onFinished);
    }
    private void PlayMainAlphaOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            mainAlpher.duration = mainAlphaVal.durationIn;
            mainAlpher.delay = mainAlphaVal.delayIn;
            mainAlpher.animationCurve = mainAlphaVal.curveIn;
            mainAlpher.from = mainAlphaVal.start;
            mainAlpher.to = 1f;
            mainAlpher.enabled = true;
            mainAlpher.ResetToBeginning();
        }
        else
        {
            mainAlpher.duration = mainAlphaVal.durationOut;
            mainAlpher.delay = mainAlphaVal.delayOut;
            mainAlpher.animationCurve = mainAlphaVal.curveOut;
            mainAlpher.from = 1f;
            mainAlpher.to = mainAlphaVal.end;
            mainAlpher.enabled = true;
            mainAlpher.ResetToBeginning();
        }
    }
    private void PlayBlurAlphaOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            this.blurAlpher.enabled = true;
            this.blurAlpher.duration = this.blurAlphaVal.durationIn;
            this.blurAlpher.delay = this.blurAlphaVal.delayIn;
            this.blurAlpher.animationCurve = blurAlphaVal.curveIn;
            this.blurAlpher.from = this.blurAlphaVal.start;
            this.blurAlpher.to = this.blurAlphaVal.end;
            this.blurAlpher.ResetToBeginning();
        }
        else
        {
            blurAlpher.enabled = true;
            blurAlpher.duration = blurAlphaVal.durationOut;
            blurAlpher.delay = blurAlphaVal.delayOut;
            blurAlpher.animationCurve = blurAlphaVal.curveOut;
            // Fading out runs the blur backwards, from its end alpha back to its start.
            blurAlpher.from = blurAlphaVal.end;
            blurAlpher.to = blurAlphaVal.start;
            blurAlpher.ResetToBeginning();
        }
    }
    protected override void OnStartFinished()
    {
        StartCoroutine(this.FFPS_Finished());
    }
    protected override IEnumerator FFPS_Finished()
    {
        // Waiting until the end of the frame lets the finished tween settle before clicks are
        // enabled or the popup opens.
        yield return new WaitForEndOfFrame();
        if (mPanelType == PanelType.OldFriend)
        {
            // An existing friend found by ID search first gets an already-friend popup, and clicks
            // come back only when that popup closes.
            if (!isOpenFromSearchID)
            {
                AllowClick(true);
            }
            else
            {
                PopupWindow msgPop = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_ONLY, true, true, 1);
                msgPop.HeaderLabel = "already friend";
                msgPop.DescriptionLabel = "{username} is existing friend";
                msgPop.OKLabel = Localization.Get("ok_label");
                msgPop.onClosed = delegate()
                {
                    AllowClick(true);
                };
            }
        }
        else
        { 
            AllowClick(true);
        }

        if (onStartFinished != null)
        {
            onStartFinished();
        }
    }
    protected override void OnCloseFinished()
    {
        // onInsideCloseFinished runs before Destroy; Unity destroys the object at the end of the
        // frame, so onCloseFinished still runs afterwards.
        if (this.onInsideCloseFinished != null)
        {
            this.onInsideCloseFinished();
        }
        UnityEngine.Object.Destroy(this.gameObject);
        if (this.onCloseFinished != null)
        {
            this.onCloseFinished();
        }
    }

    /// <summary>
    /// Clicks stay disabled while the full card is open and are enabled again from its
    /// onCloseFinished.
    /// </summary>
    private void OpenProfile(FriendData _friend)
    {
        if (_friend.shared == null)
        {
            return;
        }

        AllowClick(false);
        GUIFullCardMainPanel fullCardPanel = Singleton<GUIServiceBackgroundManager>.Instance.CreateFullcard();
        fullCardPanel.onCloseFinished = delegate
        {
            AllowClick(true);
        };
        fullCardPanel.FadeIn(_friend.shared, _friend);
    }

    private void OnMenuButtonClick(GUIFriendMsgDisplayMenuButton _button)
    {
        // All clicks are turned off until the button's scale animation ends, so a second tap can't
        // start another action.
        AllowClick(false);
        // A locked button plays the reject sound and bounce, then re-enables clicks without doing
        // anything else.
        if (_button.IsLocked)
        {
            mySound.DiscPlaySound(true);
            _button.PlayButtonScaleOnTween(delegate
            {
                AllowClick(true);
            });
        }
        else
        {
            mySound.OkPlaySound(true);
            _button.PlayButtonScaleOnTween(delegate
            {
                // Profile is checked again for shared data; without it, clicks are simply
                // re-enabled.
                if (_button.MenuType == MenuTypes.Profile)
                {
                    if (mFriendData.shared != null)
                    {
                        OpenProfile(mFriendData);
                    }
                    else
                    {
                        AllowClick(true);
                    }
                }
                else
                {
                    if (onSelected != null)
                    {
                        onSelected(true, _button.MenuType);
                    }
                }
            });
        }
    }
}
