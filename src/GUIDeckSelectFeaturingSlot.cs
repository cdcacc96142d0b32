/*
 * Shows one friend entry as a selectable slot in a scroll view. SetValueOnFeaturingSlot resets the
 * slot, fills it through the base class, wires the profile-image press helper and rebuilds the
 * status tags. Clicks reach onClicked only after AllowClick(true). A press on the image reaches
 * onPressed only when the friend's shared value is set. Select and CancelSelected swap between the
 * aura sprite and the plain slot sprite, and VerifyInvisibility checks whichever of the two is
 * active.
 */
using System;
using UnityEngine;

public class GUIDeckSelectFeaturingSlot : GUIFriendBaseNoteSlotNumerousInfo, GUIIButton
{
    #region Variables
    private GUIPressImageOnScrollView btnImagePress;
    private TweenPosition mMoved;
    private bool isAllowClick = false;
    private bool isOnSelecting = false;

    public Action<GUIDeckSelectFeaturingSlot> onClicked;
    public Action<FriendData> onPressed;
    #endregion

    #region Function
    /// <summary>
    /// ResetToBegin runs first so an earlier selection is cleared before the new friend is applied.
    /// The tag animation is stopped here and is played again at the end of CheckStatusTag with the
    /// rebuilt tags.
    /// </summary>
    public void SetValueOnFeaturingSlot(FriendData _friend, Sprite _image, UIPanel _view)
    {
        ResetToBegin();

        SetValue(_friend, _image, _view);
        SetValueOnImageButton();

        if (tagAnimation != null)
            tagAnimation.Stop();

        SetLevel(_friend);

        CheckStatusTag();
    }
    
    private void OnClick()
    {
        if (isAllowClick)
            if(onClicked != null)
                onClicked(this);
    }

    private void OnImagePress()
    {
        if (onPressed != null)
            onPressed(Value);
    }

    /// <summary>
    /// The press helper is wired only when the slot has a UIDragScrollView. It is taken from the
    /// profile image and initialised with that scroll view once, then reused on later refills.
    /// onPressed is cleared when the friend has no shared value, so a handler from an earlier
    /// friend cannot fire.
    /// </summary>
    private void SetValueOnImageButton()
    {
        UIDragScrollView _dv = gameObject.GetComponent<UIDragScrollView>();

        if (_dv == null)
            return;

        if (btnImagePress == null)
        {
            btnImagePress = profileImage2dSprite.GetComponent<GUIPressImageOnScrollView>();
            btnImagePress.Init(_dv.scrollView);
        }

        btnImagePress.onClicked = OnClick;

        if (Value.shared != null)
            btnImagePress.onPressed = OnImagePress;
        else
            btnImagePress.onPressed = null;
    }

    /// <summary>
    /// Returns true only when the panel can see the frame sprite currently shown and the slot
    /// object itself is active. The frame is the plain sprite normally and the aura sprite while
    /// selected.
    /// </summary>
    public bool VerifyInvisibility(UIPanel _panel)
    {
        bool isVisibility = false;

        UIWidget _verify = slotSprite.gameObject.activeSelf ? slotSprite : auraSlotSprite;
        
        isVisibility = _panel.IsVisible(_verify) && transform.gameObject.activeSelf;

        return isVisibility;
    }

    /// <summary>
    /// A null _feat or any other friend cancels the selection.
    /// </summary>
    public void VerifyFeatSelected(FriendData _feat)
    {
        if (_feat != null && Value.Equals(_feat))
            Select();
        else
            CancelSelected();
    }
    
    /// <summary>
    /// Also forwards the flag to the press helper, which exists only after SetValueOnImageButton
    /// found a UIDragScrollView.
    /// </summary>
    public void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;

        if (btnImagePress != null)
            btnImagePress.AllowClick(_isAllow);
    }
    #endregion

    #region Override Method
    protected override void ResetToBegin()
    {
        base.ResetToBegin();

        tagSelect.gameObject.SetActive(false);

        CancelSelected();
    }

    protected override void CheckStatusTag()
    {
        base.CheckStatusTag();

        // Index starts at 0, so the Not_Friend tag takes the first tag position.
        int index = 0;
        if (Value != null && !Value.isFriend)
        {
            GUITagStatusType tagType = GUITagStatusType.Not_Friend;

            tagAnimation.tags[index] = tagType;
            tagAnimation.spriteNames[index] = tagAnimation.getTagSpriteName(tagType);
            index++;
        }

        tagAnimation.Play();
    }
    #endregion

    #region Select
    /// <summary>
    /// Selecting shows the select tag and the aura frame and stops the tag animation.
    /// CancelSelected reverses all three, and ResetToBegin calls it so every refill starts
    /// unselected.
    /// </summary>
    public void Select()
    {
        isOnSelecting = true;
        
        if (tagAnimation != null)
            tagAnimation.Stop();

        tagSelect.gameObject.SetActive(true);

        auraSlotSprite.gameObject.SetActive(true);
        slotSprite.gameObject.SetActive(false);
    }

    public void CancelSelected()
    {
        isOnSelecting = false;

        if (tagAnimation != null)
            tagAnimation.Play();

        tagSelect.gameObject.SetActive(false);

        auraSlotSprite.gameObject.SetActive(false);
        slotSprite.gameObject.SetActive(true);
    }
    #endregion

    #region Lock
    /// <summary>
    /// Lock and UnLocked have empty bodies, and IsLocked always returns false.
    /// </summary>
    public void Lock()
    {

    }
    
    public void UnLocked()
    {

    }
    
    public bool IsLocked
    {
        get { return false; }
    }

    public bool IsOnSelecting
    {
        get { return isOnSelecting; }
    }
    #endregion

    #region Tween
    /// <summary>
    /// Fetches the TweenPosition on first access and returns the cached component afterwards.
    /// </summary>
    public TweenPosition GetMoved
    {
        get
        {
            if (mMoved == null)
                mMoved = GetComponent<TweenPosition>();

            return mMoved;
        }
    }
    #endregion
}
