/*
 * Runs the panel where the player picks a musician for one instrument position of the selected
 * deck. SetValueOnStart collects the inventory characters of that instrument plus the Mystery ones
 * and builds an empty slot first. It adds one slot per character once sprites are loaded, then
 * waits a frame and a short delay before fading in. FFPS_Finished then wires the buttons and
 * enables input. A slot click either removes the current character or opens a message box whose
 * choice adds the character, opens evolution or returns. Exits set onInsideCloseFinished where
 * needed and call FadeOut, whose tween ends in OnCloseFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIDeckSelectMusicianPanel : GUIBaseFadePanel, GUIMomentumFluctuateListener, GUIIReduceReputation
{
    #region Variables
    /// <summary>
    /// Number of leading empty slots. The character slots that follow map slot index i to entry i -
    /// 1 of the current order.
    /// </summary>
    private const int EMPTY_SLOT_COUNT = 1;
    
    private MusicalInstrument mMusicainType;

    public TweenPosition mainMover;
    public GUIMoveValue mainMoveVal;
    public GUIMoveValue sortMoveVal;
    
    public UIGrid mGrid;
    private UIScrollView mScrollView;
    public UIPanel view;
    public GameObject slotPrefab;
    /// <summary>
    /// Slot 0 is the empty choice. Slot i for i &gt;= 1 shows entry i - 1 of the current order, or
    /// is hidden when the order is shorter.
    /// </summary>
    private GUIDeckSelectMusicianSlot[] itemSlots;
    private List<Character> itemList;
    /// <summary>
    /// Sprites loaded once for itemList in SetValueOnStart and reused when the slots are refilled
    /// after sorting.
    /// </summary>
    private SpriteProvider<Character> cacheImage;
    /// <summary>
    /// Characters found at start. Zero means the sort button and drag-scroll registration are never
    /// wired.
    /// </summary>
    private int countItems = 0;
    private int mDeck = 0;
    /// <summary>
    /// Character currently in this deck position, or null. It is removed when the empty slot is
    /// picked, and its stars are subtracted in Reputation.
    /// </summary>
    private Character mCharacter;

    //For Sort
    private int lastMusicianType = 0;
    private int lastGenre = 0;

    /// <summary>
    /// Raised after a profile card opened from this panel has closed. onSelected receives the info
    /// message box once it has finished fading in.
    /// </summary>
    public System.Action onOpenCardFinished;
    public System.Action<GUIMsgMainTextBox> onSelected;
    #endregion

    #region Function
    /// <summary>
    /// Index 0 is the empty slot.
    /// </summary>
    public Vector3 GetMusicianSlot(int index)
    {
        return itemSlots[index].transform.position;
    }

    public void SetEnableSortButton(bool status)
    {
        if (headTitle != null)
        {
            headTitle.AllowClick(status);
        }
    }

    /// <summary>
    /// Enables clicks on exactly one slot and disables the rest. An out-of-range index only logs an
    /// error and changes no slot.
    /// </summary>
    public void SetEnableItemSlot(int index, bool status)
    {
        if (index < itemSlots.Length)
        {
            for (int i = 0; i < itemSlots.Length; i++)
            {
                if (i == index)
                    itemSlots[index].AllowClick(status);
                else
                    itemSlots[i].AllowClick(false);
            }
        }
        else Debug.LogError("Index Out Of Range");
    }

    /// <summary>
    /// Applies to every slot, including the empty one.
    /// </summary>
    public void SetEnableItemPress(bool status)
    {
        foreach (GUIDeckSelectMusicianSlot item in itemSlots)
        {
            if (status) item.onPressed = OpenProfileCard;
            else item.onPressed = null;
        }
    }
    #endregion

    #region FadeIn FadeOut
    /// <summary>
    /// Stores the instrument and the current character, then rebuilds the whole list through
    /// SetValueOnStart. FadeBack does the same.
    /// </summary>
    public void FadeIn(MusicalInstrument _type, Character _character)
    {
        mMusicainType = _type;
        mCharacter = _character;

        SetValueOnStart();
    }

    public void FadeBack(MusicalInstrument _type, Character _character)
    {
        mMusicainType = _type;
        mCharacter = _character;

        SetValueOnStart();
    }

    /// <summary>
    /// Disables input and detaches the button handlers so they cannot fire during the closing
    /// tween. It destroys the scroll bar object, then plays the closing tween, which ends in
    /// OnCloseFinished.
    /// </summary>
    public void FadeOut()
    {
        AllowClick(false);
        
        if (headTitle != null)
            headTitle.FadeOut();
        
        if (btnHeadDisc.onClick != null)
            btnHeadDisc.onClick = null;

        if (btnMainmap.onClick != null)
            btnMainmap.onClick = null;

        if (mScrollView != null && mScrollView.verticalScrollBar != null)
        {
            Destroy(mScrollView.verticalScrollBar.gameObject);
        }

        PlayOnTween(false);
    }

    /// <summary>
    /// Reached from WaitForDataStreaming. It shows the musician title bar and plays the opening
    /// tween, which ends in OnStartFinished. The message is returned unchanged.
    /// </summary>
    protected override string FadeIn(string _msg)
    {
        headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Musician);
        PlayOnTween(true);

        return _msg;
    }

    /// <summary>
    /// The handler is cleared first so a second click cannot run it again. When the deck panel
    /// exists, a deck tab panel is created now but faded back in only after this panel has closed.
    /// </summary>
    protected override void OnHeadDiscButtonClick()
    {
        btnHeadDisc.onClick = null;

        if (myManager.DeckMainPanel != null)
        {
            GUIDeckTabMainPanel _deckTab = myManager.DeckMainPanel.CreateDeckTabMainPanel();
            onInsideCloseFinished = delegate() 
            {
                _deckTab.FadeBack(true);
            };
        }

        FadeOut();
    }

    /// <summary>
    /// After closing, this tells the deck main panel it has finished. It returns to the beginning
    /// when that panel has no onCloseFinished handler.
    /// </summary>
    protected override void OnMainmapButtonClick()
    {
        btnMainmap.onClick = null;

        if (myManager.DeckMainPanel != null)
        {
            onInsideCloseFinished = delegate()
            {
                myManager.DeckMainPanel.OnCloseFinished(true);

                if (myManager.DeckMainPanel.onCloseFinished == null)
                    myManager.BackToBeginning();
            };
        }


        FadeOut();
    }
    #endregion

    #region Override Method
    /// <summary>
    /// The this == null test catches a destroyed Unity object, because UnityEngine.Object overloads
    /// ==. The sort button is only touched when there are characters.
    /// </summary>
    public override void AllowClick(bool _isAllow)
    {
        if (this == null)
            return;

        if(countItems > 0 && headTitle != null)
            headTitle.AllowClick(_isAllow);

        foreach (GUIDeckSelectMusicianSlot slot in itemSlots)
            slot.AllowClick(_isAllow);

        if (btnHeadDisc != null)
            btnHeadDisc.AllowClick(_isAllow);

        if (btnMainmap != null)
            btnMainmap.AllowClick(_isAllow);
    }

    protected override void SetValueOnStart()
    {
        base.SetValueOnStart();

        // Registered before any slot is filled, so slots computing Over_Rep can read this panel's
        // Reputation through the manager.
        myManager.ReduceReputation = this;
        
        // The panel stays transparent while the slots are built. WaitForDataStreaming sets alpha
        // back to 1.
        GetComponent<UIPanel>().alpha = 0;
        
        transform.gameObject.SetActive(true);
        
        mDeck = DynamicSingleton<SceneLoader>.Instance.SelectedDeck;

        // Mystery characters are appended after the instrument's own ones. Example: 3 guitar
        // characters and 2 Mystery ones give countItems 5 and 6 slots.
        List<Character> _mysterius = DynamicSingleton<DataManager>.Instance.Inventory.FindByMucsicialType(MusicalInstrument.Mystery);

        itemList = DynamicSingleton<DataManager>.Instance.Inventory.FindByMucsicialType(mMusicainType);
        _mysterius.ForEach(x => itemList.Add(x));

        countItems = itemList.Count;

        mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);

        // One extra slot at the front for the empty choice.
        itemSlots = new GUIDeckSelectMusicianSlot[countItems + EMPTY_SLOT_COUNT];

        // The empty slot is built immediately with a null character, so it exists even when no
        // characters were found.
        for (int index = 0; index < EMPTY_SLOT_COUNT; index++)
        {
            itemSlots[index] = FunctionBeta.CreatePrefab<GUIDeckSelectMusicianSlot>(slotPrefab, mGrid.transform);
            itemSlots[index].name = "1_Musician Item Slot";
            itemSlots[index].SetValueOnMusicianSlot(mMusicainType, null, null, view);
            itemSlots[index].gameObject.SetActive(true);
            itemSlots[index].onClicked = OnItemSlotClick;
        }
        
        if (countItems > 0)
        {
            List<Character> itemsInitSort = GetInitialSort(itemList);

            // Character slots are created only in this sprite-loading callback. The grid
            // reposition, the cached sprites and AdjustAnchor therefore wait until the sprites are
            // ready. Sprites are looked up per character, so the sorted order does not matter.
            SpriteProviderFactory.Instance.GetSpriteProvider(itemList, delegate (SpriteProvider<Character> img)
                {
                    for (int index = 1; index < itemSlots.Length; index++)
                    {
                        itemSlots[index] = FunctionBeta.CreatePrefab<GUIDeckSelectMusicianSlot>(slotPrefab, mGrid.transform);
                        itemSlots[index].name = index + 1 + "_Musician Item Slot";

                        // When the sorted list is shorter than itemList, the extra slots are still
                        // created but hidden.
                        if (index - 1 < itemsInitSort.Count)
                        {
                            Character _item = itemsInitSort[index - 1];

                            itemSlots[index].SetValueOnMusicianSlot(mMusicainType, _item,
                                                                    img.GetSprite(_item),
                                                                    view);

                            itemSlots[index].gameObject.SetActive(true);
                        }
                        else
                            itemSlots[index].gameObject.SetActive(false);

                        itemSlots[index].onClicked = OnItemSlotClick;
                        itemSlots[index].onPressed = OpenProfileCard;
                    }

                    mGrid.Reposition();

                    cacheImage = img;
                    transform.gameObject.SetActive(true);
                    StartCoroutine(AdjustAnchor());
                });
        }
        else
        {
            mGrid.Reposition();
            transform.gameObject.SetActive(true);
            StartCoroutine(AdjustAnchor());
        }
    }

    /// <summary>
    /// Waits for the end of the frame and then WaitForDataStreaming's 0.135 s before the panel is
    /// shown.
    /// </summary>
    IEnumerator AdjustAnchor()
    {
        yield return new WaitForEndOfFrame();

        StartCoroutine(WaitForDataStreaming(0.135f));
    }
    
    /// <summary>
    /// Resets the scroll position, puts the main mover at its start position and makes the panel
    /// opaque. The opening then continues through FadeIn(string).
    /// </summary>
    protected override IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);

        mScrollView.ResetPosition();
        mainMover.transform.localPosition = mainMoveVal.start;
        GetComponent<UIPanel>().alpha = 1;
        FadeIn("edit..01/07/58");
    }

    /// <summary>
    /// Reads the saved sort filter and always starts with this instrument plus Mystery and the four
    /// listed genres. These are stored as lastMusicianType and lastGenre for the sort panel.
    /// </summary>
    private List<Character> GetInitialSort(List<Character> _input)
    {
        GUISortFilterTypes _filterSelected = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_Deck_Sort_Key);
        
        MusicalInstrument _typeSelected = mMusicainType | MusicalInstrument.Mystery;
        Genre _genreSelected = Genre.Rock | Genre.Jazz | Genre.Classic | Genre.Country;

        lastMusicianType = FunctionBeta.getEnumValue(_typeSelected);
        lastGenre = FunctionBeta.getEnumValue(_genreSelected);

        return GUISortFunction.GetInitSort(_input, _filterSelected, _typeSelected, _genreSelected, mDeck);
    }
    #endregion

    #region Override Tweening
    /// <summary>
    /// Fade-in ends in OnStartFinished and fade-out in OnCloseFinished.
    /// </summary>
    protected override void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
            PlayMainMoveOnTween(true, OnStartFinished);
        else
            PlayMainMoveOnTween(false, OnCloseFinished);
    }

    /// <summary>
    /// Earlier finish callbacks are cleared so only this call's callback runs when the tween ends.
    /// Fade-in moves from start to end with the In timing and curve, and fade-out runs end to start
    /// with the Out values.
    /// </summary>
    private void PlayMainMoveOnTween(bool _isFadeIn, System.Action _callback = null)
    {
        if (mainMover.onFinished.Count > 0)
            mainMover.onFinished.Clear();

        EventDelegate.Callback ed = delegate()
        {
            if (_callback != null)
                _callback();
        };

        if (_isFadeIn)
        {
            mainMover.enabled = true;
            mainMover.duration = mainMoveVal.durationIn;
            mainMover.delay = mainMoveVal.delayIn;
            mainMover.animationCurve = mainMoveVal.curveIn;
            mainMover.from = mainMoveVal.start;
            mainMover.to = mainMoveVal.end;
            mainMover.ResetToBeginning();
        }
        else
        {
            mainMover.enabled = true;
            mainMover.duration = mainMoveVal.durationOut;
            mainMover.delay = mainMoveVal.delayOut;
            mainMover.animationCurve = mainMoveVal.curveOut;
            mainMover.from = mainMoveVal.end;
            mainMover.to = mainMoveVal.start;
            mainMover.ResetToBeginning();
        }

        mainMover.AddOnFinished(ed);
    }

    /// <summary>
    /// Drives the same mainMover with sortMoveVal instead of mainMoveVal. It slides the list out
    /// and back in around a sort.
    /// </summary>
    private void PlaySortedMoveOnTween(bool _isFadeIn, System.Action _callback = null)
    {
        if (mainMover.onFinished.Count > 0)
            mainMover.onFinished.Clear();

        EventDelegate.Callback ed = delegate ()
        {
            if (_callback != null)
                _callback();
        };

        if (_isFadeIn)
        {
            mainMover.enabled = true;
            mainMover.duration = sortMoveVal.durationIn;
            mainMover.delay = sortMoveVal.delayIn;
            mainMover.animationCurve = sortMoveVal.curveIn;
            mainMover.from = sortMoveVal.start;
            mainMover.to = sortMoveVal.end;
            mainMover.ResetToBeginning();
        }
        else
        {
            mainMover.enabled = true;
            mainMover.duration = sortMoveVal.durationOut;
            mainMover.delay = sortMoveVal.delayOut;
            mainMover.animationCurve = sortMoveVal.curveOut;
            mainMover.from = sortMoveVal.end;
            mainMover.to = sortMoveVal.start;
            mainMover.ResetToBeginning();
        }

        mainMover.AddOnFinished(ed);
    }
    
    protected override void OnStartFinished()
    {
        StartCoroutine(FFPS_Finished());
    }

    /// <summary>
    /// Runs one frame after the opening tween ends. Button handlers, drag-scroll registration and
    /// the sort handler are attached only now, so nothing can be used during the opening.
    /// </summary>
    protected override IEnumerator FFPS_Finished()
    {
        yield return new WaitForEndOfFrame();

        btnHeadDisc.onClick = OnHeadDiscButtonClick;
        btnMainmap.onClick = OnMainmapButtonClick;

        mScrollView.UpdateScrollbars(true);
        RefreshMomentum(itemList.Count);
        
        if (countItems > 0)
        {
            myManager.AddDragScrollView(mScrollView);
            headTitle.onSortButtonClicked =OnSortButtonClicked;
        }


        AllowClick(true);

        if (onStartFinished != null)
            onStartFinished();
    }
    
    /// <summary>
    /// onInsideCloseFinished runs before Destroy, so the next panel is set up while this object
    /// still exists. Unity defers Destroy to the end of the frame, so onCloseFinished still runs
    /// afterwards.
    /// </summary>
    protected override void OnCloseFinished()
    {
        if (onInsideCloseFinished != null)
            onInsideCloseFinished();

        Destroy(gameObject);

        if (onCloseFinished != null)
            onCloseFinished();
    }
    #endregion

    #region Musicain SelectSlot
    /// <summary>
    /// Input is disabled at once. A slot marked Over_Rep only re-enables it. Otherwise the scale
    /// tween plays, and its end chooses between removing the current character and opening the info
    /// box.
    /// </summary>
    private void OnItemSlotClick(GUIDeckSelectMusicianSlot _slot)
    {
        AllowClick(false);

        if (!_slot.IsOverReputation)
        {
            mySound.OkPlaySound();

            _slot.PlayButtonScaleOnTween(delegate()
            {
                if (_slot.IsEmptySlot)
                    SelectEmptySlot();
                else
                    OpenInfoItemTextbox(_slot);

            });
        }
        else
            AllowClick(true);

    }

    /// <summary>
    /// Removes the current character from this deck, if there is one, then leaves as if the head
    /// disc button were pressed.
    /// </summary>
    private void SelectEmptySlot()
    {
        if (mCharacter != null)
            DynamicSingleton<DataManager>.Instance.Inventory.RemoveFromDeck(mDeck, mCharacter);

        OnHeadDiscButtonClick();
    }

    /// <summary>
    /// Adds the chosen character to the deck at this instrument, then leaves to the deck tab.
    /// </summary>
    private void SelectMusicianTextbox(Character _character)
    {
        DynamicSingleton<DataManager>.Instance.Inventory.AddToDeck(mDeck, _character, mMusicainType);

        OnHeadDiscButtonClick();
    }
    #endregion

    #region Character Profile Card
    /// <summary>
    /// Input stays off while the full card is open and is restored when the card closes.
    /// </summary>
    public void OpenProfileCard(Character _character)
    {
        AllowClick(false);
        mySound.OkPlaySound();

        GUIFullCardMainPanel fullCardMain = myManager.CreateFullcard();
        fullCardMain.onCloseFinished = delegate()
                {
                    AllowClick(true);
                    if (onOpenCardFinished != null) onOpenCardFinished();
                };

        fullCardMain.FadeIn(_character, null);
    }
    #endregion

    #region Text Box
    /// <summary>
    /// Input stays off while the box is open. The reply decides what runs after the box fades out:
    /// Select adds the character, Evolution opens the evolution panel, and Cancel or a refusal
    /// re-enables input.
    /// </summary>
    private void OpenInfoItemTextbox(GUIDeckSelectMusicianSlot _slot)
    {
        AllowClick(false);

        GUIMsgMainTextBox _msg = myManager.CreateMessageTextBoxMainPanel();
        NGUITools.SetLayer(_msg.gameObject, this.gameObject.layer);

        _msg.onStartFinished = delegate ()
        {
            if (onSelected != null)
                onSelected(_msg);
        } ;

        _msg.FadeIn(_slot.Value, _slot.Image, null, mDeck);

        _msg.onSelect += delegate(bool conf, GUIDialogButtonType types) {
            if (conf)
            {
                if (types == GUIDialogButtonType.Select)
                {
                    _msg.onCloseFinished = delegate() {
                        SelectMusicianTextbox(_slot.Value);
                    };
                }

                if (types == GUIDialogButtonType.Evolution)

                    _msg.onCloseFinished = delegate ()
                    {
                        OpenEvolutionPanel(_slot.Value, _slot.Image);
                    };

                if (types == GUIDialogButtonType.Cancel)

                    _msg.onCloseFinished = delegate ()
                    {
                        AllowClick(true);
                    };
            }
            else
            {
                _msg.onCloseFinished = delegate ()
                {
                    AllowClick(true);
                };
            }

            _msg.FadeOut();
        };
    }
    #endregion

    #region Sort Panel

    /// <summary>
    /// Opens the sort panel over itemList with the saved filter and the last type and genre values.
    /// </summary>
    private void OnSortButtonClicked()
    {
        AllowClick(false);
        mySound.OkPlaySound();

        GUISortFilterTypes _filterCache = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_Deck_Sort_Key);
        MusicalInstrument _typeCache = FunctionBeta.getEnum<MusicalInstrument>(lastMusicianType);
        Genre _genreCache = FunctionBeta.getEnum<Genre>(lastGenre);

        headTitle.OpenSortPanel(itemList, _filterCache, _typeCache, _genreCache, OnSortedCallback, mDeck);
    }

    /// <summary>
    /// A result without a chosen sort only re-enables input. Otherwise the list slides out, the
    /// slots are refilled in the new order, and the list slides back in before momentum is
    /// recomputed for the new count.
    /// </summary>
    private void OnSortedCallback(GUISortResultData _result)
    {
        if (_result.IsSelectedSort == false)
            AllowClick(true);
        else
        {
            PlaySortedMoveOnTween(false, delegate() 
            {
                SetItemsAfterSorted(_result, delegate() {
                    PlaySortedMoveOnTween(true, delegate()
                    {
                        Debug.Log("SortBeta Finished");
                        RefreshMomentum(_result.Characters.Count);
                        AllowClick(true);
                    });
                });
            });
        }
    }

    /// <summary>
    /// Saves the chosen filter so later slot fills and the next opening use it. Only the genre is
    /// remembered for the next sort panel, while lastMusicianType keeps its value from the start.
    /// </summary>
    private void SetItemsAfterSorted(GUISortResultData _result, System.Action _callback)
    {
        PlayerPrefs.SetString(GUIPlayerPrefKey.Instance.Musician_Deck_Sort_Key, _result.SortFilter.ToString());
        lastGenre = FunctionBeta.getEnumValue(_result.Genres);

        SetItemsNewAlinement(_result.Characters);

        _callback();
    }

    /// <summary>
    /// Refills the existing character slots in place and never creates new ones. Entries beyond
    /// itemSlots.Length - 1 are not shown, and a shorter list hides the remaining slots.
    /// </summary>
    private void SetItemsNewAlinement(List<Character> _input)
    {
        for (int index = 1; index < itemSlots.Length; index++)
        {
            if (index - 1 < _input.Count)
            {
                Character _item = _input[index - 1];

                itemSlots[index].SetValueOnMusicianSlot(mMusicainType, _item,
                                                        cacheImage.GetSprite(_item),
                                                        view);

                itemSlots[index].gameObject.SetActive(true);
            }
            else
                itemSlots[index].gameObject.SetActive(false);
        }

        mGrid.Reposition();
        mScrollView.ResetPosition();
    }
    #endregion

    #region Evolution Panel
    private void OpenEvolutionPanel(Character _character, Sprite _image)
    {
        GUIInventoryMusicianEvolutionPanel mPanel = myManager.DeckMainPanel.CreateEvolutionPanel();

        onInsideCloseFinished = delegate() {
            mPanel.FadeIn(_character, _image, mCharacter, mMusicainType); 
        };

        FadeOut();
    }
    #endregion

    #region For Reputation Optimization
    /// <summary>
    /// Momentum is the content count clamped to 45..500. For example, 10 items give 45, 120 give
    /// 120 and 800 give 500.
    /// </summary>
    public void RefreshMomentum(int _content)
    {
        float minRef = 45;
        float maxRef = 500;

        int critialCount = 50;

        if (mScrollView != null)
        {
            mScrollView.momentumAmount = Mathf.Clamp(_content, minRef, maxRef);
            if (_content > critialCount)
                mScrollView.momentumAmount = Mathf.Clamp(_content, minRef, maxRef);
        }


    }
    #endregion

    #region OmG....
    /// <summary>
    /// Star total of the deck's musicians plus the baton's stars, minus the character now in this
    /// position, since a new pick replaces it. Example: members with 3, 4 and 5 stars, a 2-star
    /// baton and a current 4-star character give 12 + 2 - 4 = 10.
    /// </summary>
    public int Reputation
    {
        get
        {
            int total = 0;

            Inventory mInventory = DynamicSingleton<DataManager>.Instance.Inventory;

            List<Character> _listMusician = mInventory.FindByDeck(mDeck);
            Baton _batton = mInventory.FindBatonByDeck(mDeck);

            foreach (Character mus in _listMusician)
                total += mus.Star;

            if (_batton != null)
                total += _batton.Stars;

            if (mCharacter != null)
                total -= mCharacter.Star;

            return total;
        }
    }
    #endregion
}
