/*
 * Shows one inventory character, or the empty choice, as a slot in the musician selection list.
 * SetValueOnMusicianSlot resets state and then either fills the slot from a character and builds
 * status tags or shows the empty placeholder. It then wires the press helper and caches the scale
 * tween. CheckStatusTags sets the Feat, In_Band and Over_Rep flags that the panel reads. Over_Rep
 * compares the registered Reputation plus this character's stars with the allowed reputation.
 */
using System;
using UnityEngine;

public class GUIDeckSelectMusicianSlot : GUICharacterBaseSlotNumerousInfo, GUIIButton
{
    #region Variables
    private MusicalInstrument mType;
    private bool isAllowClick = false;
    private TweenScale mScaler;
    private GUIPressImageOnScrollView btnImagePress;

    private bool isOnFeat = false;
    private bool isInBand = false;
    private bool isEmptySlot = false;
    private bool isOverReputation = false;
    private bool isOnSelecting = false;

    public Action<GUIDeckSelectMusicianSlot> onClicked;
    public Action<Character> onPressed;

    private UIWidget[] mWidgets = null;

    #endregion

    #region Function
    /// <summary>
    /// A null character turns this into the empty slot. When tags already exist, the animation is
    /// stopped and the slot unselected before CheckStatusTags rebuilds them. On the first fill,
    /// CheckStatusTags creates the tag component itself.
    /// </summary>
    public void SetValueOnMusicianSlot(MusicalInstrument _type, Character _character, Sprite _image, UIPanel _view)
    {
        ResetToBegin();
        
        mType = _type;

        if (_character != null)
        {
            SetValue(_character, _image, _view);

            // The saved sort filter chooses which data is shown under the portrait.
            GUISortFilterTypes _filter = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_Deck_Sort_Key);

            DisplayUnderData(_filter, _character);

            if (tagAnimation != null)
            {
                tagAnimation.Stop();
                CancelSelected();
            }

            CheckStatusTags();
        }
        else
        {
            SetValue(_view);

            SetValueOnEmptySlot();
        }
        
        SetValueOnImageButton();

        // Cached on the first fill. PlayButtonScaleOnTween depends on it.
        if (mScaler == null)
            mScaler = GetComponent<TweenScale>();
        
    }

    private void OnClick()
    {
        if (isAllowClick)
            if(onClicked != null)
                onClicked(this);
    }

    /// <summary>
    /// Presses exist only for filled slots, because SetValueOnImageButton removes onPressed when
    /// Value is null.
    /// </summary>
    private void OnImagePress()
    {
        if (isAllowClick)
            if(onPressed != null)
                onPressed(Value);
    }

    public void AllowClick(bool _isAllow)
    {
        isAllowClick = _isAllow;

        if (btnImagePress != null)
            btnImagePress.AllowClick(_isAllow);
    }

    #endregion

    #region Override Method
    protected override void DisplayUnderData(GUISortFilterTypes _filter, Character _character)
    {
        base.DisplayUnderData(_filter, _character);
    }

    /// <summary>
    /// The helper is taken from this object and initialised once. With no character, the press
    /// handler is removed so the empty slot opens no profile card.
    /// </summary>
    private void SetValueOnImageButton()
    {
        if (btnImagePress == null)
        {
            btnImagePress = gameObject.GetComponent<GUIPressImageOnScrollView>();

            btnImagePress.Init();
        }

        if (Value != null)
        {
            btnImagePress.onPressed = OnImagePress;
        }
        else
        {
            btnImagePress.onPressed = null;
        }      
    }

    /// <summary>
    /// Clears the character and shows the placeholder visuals and "none" labels. isEmptySlot tells
    /// the panel to remove the current character on click.
    /// </summary>
    private void SetValueOnEmptySlot()
    {

        mCharacter = null;

        SetValueOnMusicainType(mType);

        bookmarkSprite.gameObject.SetActive(false);
        profileImage2dSprite.sprite2D = null;
        profileImage2dSprite.enabled = false;
        noneProfileSprite.gameObject.SetActive(true);
        
        levelLabel.text = "none";
        displayLabel.text = "none";
        defaultUnderPanels.gameObject.SetActive(true);
        reputationUnderPanels.gameObject.SetActive(false);
        
        typeGenreCircleSprite.gameObject.SetActive(false);
        tagStausSprite.gameObject.SetActive(false);
        isEmptySlot = true;
    }

    /// <summary>
    /// Clears the status flags and restores the visuals that SetValueOnEmptySlot hides, so a slot
    /// can switch between empty and filled.
    /// </summary>
    protected override void ResetToBegin()
    {
        isInBand = false;
        isEmptySlot = false;
        isOverReputation = false;
        isOnFeat = false;

        profileImage2dSprite.enabled = true;
        noneProfileSprite.gameObject.SetActive(false);
        reputationUnderPanels.gameObject.SetActive(false);
        typeGenreCircleSprite.gameObject.SetActive(true);
        
    }

    /// <summary>
    /// Replaces earlier finish callbacks and replays the scale tween from the start. The callback
    /// runs when it ends, and mScaler must already be cached.
    /// </summary>
    public void PlayButtonScaleOnTween(System.Action _callback = null)
    {
        if (mScaler.onFinished.Count > 0)
            mScaler.onFinished.Clear();

        EventDelegate.Callback ed = delegate()
        {
            if (_callback != null)
                _callback();
        };

        mScaler.enabled = true;
        mScaler.ResetToBeginning();
        mScaler.AddOnFinished(ed);
    }

    /// <summary>
    /// Tags fill positions from 0 in the order Feat, In_Band, Over_Rep, each only when it applies.
    /// The flags are reset first so a refill keeps no earlier values.
    /// </summary>
    protected override void CheckStatusTags()
    {
        if (tagAnimation == null)
        {
            tagAnimation = gameObject.GetComponent<GUITagStatusAnimation>();

            if (tagAnimation == null)
                tagAnimation = gameObject.AddComponent<GUITagStatusAnimation>();
            
            tagAnimation.InitSet(tagStausSprite, tagStatusLabel);
        }

        tagAnimation.Clear();

        int index = 0;
        isOnFeat = false;
        isInBand = false;
        isOverReputation = false;

        Character _character = DynamicSingleton<DataManager>.Instance.GetSharedCharacter();

        if (_character != null)
        {
            if (_character.Equals(Value))
            {
                GUITagStatusType tagType = GUITagStatusType.Feat;

                tagAnimation.tags[index] = tagType;
                tagAnimation.spriteNames[index] = tagAnimation.getTagSpriteName(tagType);

                isOnFeat = true;
                index++;
            }
        }

        if (Value.Decks.Count > 0)
        {
            if (Value.Decks.Contains(DynamicSingleton<SceneLoader>.Instance.SelectedDeck))
            {
                GUITagStatusType tagType = GUITagStatusType.In_Band;

                tagAnimation.tags[index] = tagType;
                tagAnimation.spriteNames[index] = tagAnimation.getTagSpriteName(tagType);

                isInBand = true;
                index++;
            }
        }

        // Without a registered ReduceReputation the deck total counts as 0, and a fixed cost
        // replaces the player's total when set. Example: total 10, a 4-star candidate and a limit
        // of 13 give 14 > 13, so Over_Rep is set and the panel ignores this slot's clicks.
        int _repRed = Singleton<GUIServiceBackgroundManager>.Instance.ReduceReputation != null ? Singleton<GUIServiceBackgroundManager>.Instance.ReduceReputation.Reputation : 0;

        int _rep = Singleton<GUIServiceBackgroundManager>.Instance.DeckMainPanel.IsFixedCost ? Singleton<GUIServiceBackgroundManager>.Instance.DeckMainPanel.FixedCost : Player.Instance.TotalReputation;

        if (_repRed + Value.Star > _rep)
        {
            GUITagStatusType tagType = GUITagStatusType.Over_Rep;

            tagAnimation.tags[index] = tagType;
            tagAnimation.spriteNames[index] = tagAnimation.getTagSpriteName(tagType);

            isOverReputation = true;
            index++;
        }

        tagAnimation.Play();
    }
    #endregion

    #region Select
    /// <summary>
    /// Select greys the slot widgets and stops the tags. CancelSelected turns them white again and
    /// replays the tags.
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

    private void DropItem(bool _isDrop)
    {
        // The widget list is built once, on first use.
        if (mWidgets == null)
            mWidgets = new UIWidget[] { slotSprite, profileImage2dSprite, tagStatusLabel,tagStausSprite, 
                                        typeGenreCircleSprite, typeGenreSprite };

        if (_isDrop)
        {
            foreach (UIWidget widget in mWidgets)
                widget.color = Color.gray;
            
        }
        else
        {
            foreach (UIWidget widget in mWidgets)
                widget.color = Color.white;
            
        }
    }
    #endregion

    public bool IsOnFeat
    {
        get { return isOnFeat; }
    }
    
    public bool IsInBand
    {
        get { return isInBand; }
    }

    public bool IsEmptySlot
    {
        get { return isEmptySlot; }
    }

    public bool IsOverReputation
    {
        get { return isOverReputation; }
    }
}
