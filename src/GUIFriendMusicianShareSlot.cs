/*
 * Displays one character as a selectable slot in a share list, marks it with status tags, and
 * greys it out while it is selected or locked. SetValueOnMusicianSlot must run first. It fills the
 * base slot, clears any earlier selection, rebuilds the tags, wires the image press and caches the
 * scale tween that PlayButtonScaleOnTween needs. Clicks and image presses reach their callbacks
 * only while clicks are allowed and the slot is not locked.
 */
using System;
using UnityEngine;

public class GUIFriendMusicianShareSlot : GUICharacterBaseSlotNumerousInfo, GUIIButton
{
    private bool isAllowClick;
    private TweenScale mScaler;
    private GUIPressImageOnScrollView btnImagePress;
    private bool isOnFeat;
    private bool isInBand;
    private bool isLocked;
    private bool isOverReputation;
    private bool isOnSelecting;

    public Action<GUIFriendMusicianShareSlot> onClicked;
    public Action<Character> onPressed;
    /// <summary>
    /// Built on the first DropItem call from the slot's sprites and labels; these are the widgets
    /// tinted grey or white.
    /// </summary>
    private UIWidget[] mWidgets;

    public void SetValueOnMusicianSlot(Character _character, Sprite _image, UIPanel _view)
    {
        SetValue(_character, _image, _view);
        GUISortFilterTypes filter = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_Share_Sort_Key);
        DisplayUnderData(filter, _character);

        // A non-null tag animation means the slot is being reused, so the old selection tint is
        // cleared and the tags restarted before they are rebuilt. isLocked is left as it was.
        if (tagAnimation != null)
        {
            tagAnimation.Stop();
            CancelSelected();
        }

        CheckStatusTags();
        SetValueOnImageButton();

        if (mScaler == null)
        {
            mScaler = GetComponent<TweenScale>();
        }
    }
    /// <summary>
    /// Selection state does not block this; only the allow flag and the lock do.
    /// </summary>
    private void OnClick()
    {
        if (isAllowClick)
        {
            if (!isLocked)
            {
                if (onClicked != null)
                {
                    onClicked(this);
                }
            }
        }
    }
    private void OnImagePress()
    {
        if (isAllowClick)
        {
            if (!isLocked)
            {
                if (onPressed != null)
                {
                    onPressed(this.Value);
                }
            }
        }
    }
    /// <summary>
    /// Before SetValueOnImageButton has run there is no press component, so only the flag is set.
    /// </summary>
    public void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;
        if (btnImagePress != null)
        {
            btnImagePress.AllowClick(_isAllow);
        }
    }

    protected override void DisplayUnderData(GUISortFilterTypes _filter, Character _character)
    {
        base.DisplayUnderData(_filter, _character);
    }
    private void SetValueOnImageButton()
    {
        if (btnImagePress == null)
        {
            btnImagePress = gameObject.GetComponent<GUIPressImageOnScrollView>();
            btnImagePress.Init();
        }

        // With no character, the press handler is cleared so pressing the image does nothing.
        if (Value != null)
        {
            btnImagePress.onPressed = this.OnImagePress;
        }
        else
        {
            btnImagePress.onPressed = null;
        }
    }
    /// <summary>
    /// Relies on mScaler, which is fetched only in SetValueOnMusicianSlot. Old finish callbacks are
    /// cleared so each play fires only the latest callback.
    /// </summary>
    public void PlayButtonScaleOnTween(Action _callback = null)
    {
        if (mScaler.onFinished.Count > 0)
        {
            mScaler.onFinished.Clear();
        }
        EventDelegate.Callback onFinished = delegate
        {
            if (_callback != null)
            {
                _callback();
            }
        };
        mScaler.enabled = true;
        mScaler.ResetToBeginning();
        mScaler.AddOnFinished(onFinished);
    }
    protected override void CheckStatusTags()
    {
        if (tagAnimation == null)
        {
            tagAnimation = gameObject.GetComponent<GUITagStatusAnimation>();
            if (tagAnimation == null)
            {
                tagAnimation = gameObject.AddComponent<GUITagStatusAnimation>();
            }
            tagAnimation.InitSet(this.tagStausSprite, this.tagStatusLabel);
        }

        tagAnimation.Clear();

        // Tags fill from slot 0 in order: a character that is both the shared one and in a deck
        // gets Feat at 0 and In_Band at 1, while one that is only in a deck gets In_Band at 0.
        int index = 0;

        isOnFeat = false;
        isInBand = false;
        Character sharedCharacter = DynamicSingleton<DataManager>.Instance.GetSharedCharacter();
        if (sharedCharacter != null)
        {
            if (sharedCharacter.Equals(this.Value))
            {
                GUITagStatusType feat = GUITagStatusType.Feat;
                tagAnimation.tags[index] = feat;
                tagAnimation.spriteNames[index] = tagAnimation.getTagSpriteName(feat);
                isOnFeat = true;
                index++;
            }
        }

        // Membership in any deck counts as being in a band; Value must already be set.
        if (Value.Decks.Count > 0)
        {
            GUITagStatusType inBand = GUITagStatusType.In_Band;
            tagAnimation.tags[index] = inBand;
            tagAnimation.spriteNames[index] = tagAnimation.getTagSpriteName(inBand);
            isInBand = true;
            index++;
        }

        tagAnimation.Play();
    }
    /// <summary>
    /// Selecting greys the slot and stops the tag cycle; CancelSelected reverses both.
    /// </summary>
    public void Select()
    {
        DropItem(true);
        tagAnimation.Stop();
        isOnSelecting = true;
    }
    public void CancelSelected()
    {
        DropItem(false);
        tagAnimation.Play();
        isOnSelecting = false;
    }

    public bool IsLocked
    {
        get { return isLocked; }
    }
    public bool IsOnSelecting
    {
        get { return isOnSelecting; }
    }
    private void DropItem(bool _isDrop)
    {
        if (mWidgets == null)
        {
            mWidgets = new UIWidget[] { slotSprite, profileImage2dSprite, tagStatusLabel, tagStausSprite,
                typeGenreCircleSprite, typeGenreSprite };
        }

        // Select and Lock share the grey tint, so calling CancelSelected on a locked slot turns it
        // white while it stays locked.
        if (_isDrop)
        {
            foreach (UIWidget widget in mWidgets)
            {
                widget.color = Color.gray;
            }
        }
        else
        {
            foreach (UIWidget widget in mWidgets)
            {
                widget.color = Color.white;
            }
        }
    }
    public void Lock()
    {
        DropItem(true);
        isLocked = true;
    }
    public void UnLocked()
    {
        DropItem(false);
        isLocked = false;
    }

    public bool IsOnFeat
    {
        get { return isOnFeat; }
    }
    public bool IsInBand
    {
        get { return isInBand; }
    }
    public bool IsOverReputation
    {
        get { return isOverReputation; }
    }
}
