/*
 * Shows the featuring friends for the current deck, lets the player pick at most one, previews
 * deck power with and without that pick, and starts the stage scene from the lets button. FadeIn()
 * calls SetValueOnStart, which builds one slot per friend once the sprite provider answers, then
 * plays the entry tween after a short wait. FFPS_Finished then moves the slots into the grid and
 * wires the buttons. moveSlots holds the tweens that the entry and exit animations play, and only
 * the last one carries the finish callback. Sorting reuses the same slots, refilling them from
 * cacheImage between two spring moves of the scroll panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIDeckSelectFeaturingPanel : GUIBaseFadePanel
{
    /// <summary>
    /// Targets and timing for the scroll panel's spring moves around a sort: the content springs
    /// down to bottomPosition, is refilled, then springs back to centerPosition.
    /// </summary>
    [Serializable]
    public class InnerSpringValue
    {
        public float centerDelay;
        /// <summary>
        /// The y of this default is overwritten at start with the scroll view's own local y, so
        /// only its x and z take effect.
        /// </summary>
        public Vector3 centerPosition = new Vector3(0f, 0f, 0f);
        public Vector3 bottomPosition = new Vector3(0f, -750f, 0f);
        public float centerStrength = 8f;
        public float bottomStrength = 8f;
        /// <summary>
        /// Seconds waited before the downward spring starts; centerDelay does the same for the
        /// return spring.
        /// </summary>
        public float bottomDelay = 0.35f;
    }

    public TweenScale noitemScaler;
    public GUISlotScrollMoveValue slotVal;
    public InnerSpringValue sortVal;
    public GUIScaleValue noitemScaleVal;
    public UIGrid mGrid;
    UIScrollView mScrollView;
    private UILabel mNoitemLabel;
    public UIPanel view;
    public GameObject slotPrefab;
    /// <summary>
    /// One slot per featuring friend, sized from the count at start. Sorting never changes its
    /// length, only which slots are active.
    /// </summary>
    GUIDeckSelectFeaturingSlot[] itemSlots;
    /// <summary>
    /// Only this many sorted slots get entry tweens when the list is first built.
    /// </summary>
    const int Fit_Move = 4;
    /// <summary>
    /// Tweens played by PlaySlotOnTween; the caller's callback is attached to the last entry only.
    /// </summary>
    List<TweenPosition> moveSlots = new List<TweenPosition>();
    PlayerStatusCalculator finalPlaycal, basePlaycal;
    GUIDetailDeckData detailData;
    GUIDeckLetsButton btnLets;
    Inventory invent;
    /// <summary>
    /// Deck index taken from the deck main panel and used to look up characters, baton and phantom
    /// key in the inventory.
    /// </summary>
    int myDeckName;
    FriendData mFriendSelected;
    List<FriendData> itemList;
    /// <summary>
    /// Sprites by friend, filled once at start so a re-sort needs no new sprite requests.
    /// </summary>
    Dictionary<FriendData, Sprite> cacheImage;
    /// <summary>
    /// Last value passed to AllowClick; Update restores the lets button to it once scrolling stops.
    /// </summary>
    bool isAllowClick;
    int countItems;

    public Action onLetsButtonClick;
    public Action onSlotClick;
    public Action onSlotClickSelect;
    public Action onSlotClickDeselect;
    public Action onOpenCardFinished;

    /// <summary>
    /// Musician type and genre filters kept as ints so the sort panel can reopen with the last
    /// choice.
    /// </summary>
    int lastMusicianType, lastGenre;
    bool isOnDraging;
    GUIDirection mDirection;

    public Vector3 GetFeaturingSlot(int index)
    {
        // Returns the world position of the slot, not its local one.
        return itemSlots[index].transform.position;
    }

    /// <summary>
    /// Makes the slot at index the only one set to status, and every other slot unclickable. An
    /// index at or past the array length logs an error and changes nothing.
    /// </summary>
    public void SetEnableItemSlot(int index, bool status)
    {
        if (index < itemSlots.Length)
        {
            for (int i = 0; i < itemSlots.Length; i++)
            {
                if (i == index) itemSlots[index].AllowClick(status);
                else itemSlots[i].AllowClick(false);
            }
        }

        else
            Debug.LogError("Index Out Of Range");
    }

    public void SetEnableAllItemSlots(bool status)
    {
        foreach (GUIDeckSelectFeaturingSlot slot in itemSlots)
        {
            slot.AllowClick(status);
        }
    }

    /// <summary>
    /// With status true, pressing any slot opens the friend's full card; false removes the press
    /// handler from every slot.
    /// </summary>
    public void SetEnableItemPress(bool status)
    {
        foreach (GUIDeckSelectFeaturingSlot itemslot in itemSlots)
        {
            if (status)
            {
                itemslot.onPressed = OpenProfile;
            }
            else
            {
                itemslot.onPressed = null;
            }
        }
    }

    /// <summary>
    /// Any vertical momentum keeps the lets button unclickable and marked as continuing. Once
    /// momentum is zero, the button returns to the last AllowClick value.
    /// </summary>
    void Update()
    {
        if (mScrollView != null)
        {
            if (Mathf.Abs(mScrollView.currentMomentum.y) > 0)
            {
                btnLets.IsContinue = true;
                btnLets.AllowClick(false);
            }
            else
            {
                btnLets.IsContinue = false;
                btnLets.AllowClick(isAllowClick);
            }
        }
    }

    /// <summary>
    /// Reached from WaitForDataStreaming after the slots exist; the end of the entry tween leads to
    /// OnStartFinished.
    /// </summary>
    protected override string FadeIn(string _msg)
    {
        headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Feat);
        PlayOnTween(true);
        return _msg;
    }

    /// <summary>
    /// Entry point for showing the panel: the slots start off to the right and slide in.
    /// </summary>
    public void FadeIn()
    {
        mDirection = GUIDirection.Right;
        SetValueOnStart();
    }

    /// <summary>
    /// Input is disabled first so no click lands during the exit tween, which ends in
    /// OnCloseFinished. The lets handler is dropped so it cannot fire again.
    /// </summary>
    public void FadeOut()
    {
        AllowClick(false);
        PlayOnTween(false);
        if (headTitle != null)
            headTitle.FadeOut();
        if (mScrollView != null && mScrollView.verticalScrollBar != null)
            mScrollView.verticalScrollBar.gameObject.SetActive(false);
        btnLets.onClicked = null;
    }

    /// <summary>
    /// Clears the old last tween's finish callbacks so its earlier callback does not fire again. It
    /// then collects tweens only from slots whose VerifyInvisibility returns true against the
    /// scroll panel; the exit tween moves just those.
    /// </summary>
    void GetsNewMoved()
    {
        if (moveSlots.Count > 0) moveSlots[moveSlots.Count - 1].onFinished.Clear();
        moveSlots.Clear();

        if (countItems > 0)
        {
            for (int i = 0; i < itemSlots.Length; i++)
            {
                if (itemSlots[i].VerifyInvisibility(mScrollView.panel))
                {
                    moveSlots.Add(itemSlots[i].GetMoved);
                }
            }
        }
    }

    /// <summary>
    /// Clearing onClick first stops a second tap from starting another close.
    /// </summary>
    protected override void OnHeadDiscButtonClick()
    {
        btnHeadDisc.onClick = null;
        GetsNewMoved();

        if (myManager.DeckMainPanel != null)
        {
            btnLets.FoldOut();

            // A deck tab panel is created now and faded back in once this panel has finished
            // closing.
            GUIDeckTabMainPanel deckTab = myManager.DeckMainPanel.CreateDeckTabMainPanel();
            onInsideCloseFinished = () =>
            {
                deckTab.FadeBack();
            };
        }

        mDirection = GUIDirection.Right;
        FadeOut();
    }

    /// <summary>
    /// After this panel closes, the deck main panel is closed too. When nothing else waits on that
    /// close, the manager's BackToBeginning runs.
    /// </summary>
    protected override void OnMainmapButtonClick()
    {
        btnMainmap.onClick = null;
        GetsNewMoved();

        if (myManager.DeckMainPanel != null)
        {
            onInsideCloseFinished = () =>
            {
				myManager.DeckMainPanel.OnCloseFinished(true);

                if (myManager.DeckMainPanel.onCloseFinished == null)
                {
					myManager.BackToBeginning ();
                }
            };
        }

        mDirection = GUIDirection.Right;

		// The detail data and lets button slide out together with the slots.
		myManager.DeckMainPanel.MoveDetialDataOnTween(false, mDirection);
		myManager.DeckMainPanel.MoveButtonLetsOnTween(false);
        FadeOut();
    }

    public override void AllowClick(bool _isAllow)
    {
        // Unity's overloaded == makes this true once the component is destroyed, so late callbacks
        // do nothing.
        if (this == null) return;

        // itemSlots exists only when there were friends at start.
        if (countItems > 0)
        {
            foreach (GUIDeckSelectFeaturingSlot slot in itemSlots)
            {
                slot.AllowClick(_isAllow);
            }
        }

        if (btnHeadDisc != null)
            btnHeadDisc.AllowClick(_isAllow);
        if (btnMainmap != null)
            btnMainmap.AllowClick(_isAllow);
        if (headTitle != null)
            headTitle.AllowClick(_isAllow);

        // While dragging, the lets button stays off whatever _isAllow says.
        if (isOnDraging) btnLets.AllowClick(false);
        else btnLets.AllowClick(_isAllow);

        isAllowClick = _isAllow;
    }

    /// <summary>
    /// Reads the deck, lets button, detail data and inventory, then builds the slots asynchronously
    /// through the sprite provider. The panel is activated before the sprites arrive. The fade-in
    /// coroutine starts inside the callback, or at once when there are no friends.
    /// </summary>
    protected override void SetValueOnStart()
    {
        base.SetValueOnStart();
        myDeckName = myManager.DeckMainPanel.Deck;
        btnLets = myManager.DeckMainPanel.LetsButtonDeck;
        detailData = myManager.DeckMainPanel.DetailDeckData;
        invent = DynamicSingleton<DataManager>.Instance.Inventory;



        FriendData[] itemArr = DynamicSingleton<DataManager>.Instance.Featurings;
        itemList = new List<FriendData>(itemArr);
        countItems = itemList.Count;

        // Keeps the no-item label invisible until its scale tween plays.
        noitemScaler.transform.localScale = Vector3.zero;
        btnLets.SetValueOnLetsButton(GUIDeckLetsButton.ButtonType.Battle);
        btnLets.AllowClick(false);
        btnLets.DropColor(true);
        // The lets button starts locked, unclickable and fully transparent; FoldIn in PlayOnTween
        // brings it back.
        btnLets.foldAlpher.GetComponent<UIRect>().alpha = 0;

        if (countItems > 0)
        {
            moveSlots.Clear();
            int startIndex = 0;
            int countSelected = 0;

            mFriendSelected = null;
            mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);
            // Keeps the x and z of centerPosition but takes y from the scroll view, so springing
            // back to center returns the content to where it began.
            sortVal.centerPosition = new Vector3(sortVal.centerPosition.x, mScrollView.transform.localPosition.y, sortVal.centerPosition.z);
            float mPos = mGrid.transform.localPosition.y;
            float mSpace = mGrid.cellHeight;
            // The enum's integer value is used as the starting x offset, so slots are placed off
            // to that side before sliding to x 0.
            float firstDirection = (int)mDirection;

            itemSlots = new GUIDeckSelectFeaturingSlot[countItems];
            List<Character> forHash = GUISortFunction.GetFilter<Character>(itemList);
            // Can return fewer friends than countItems when the saved filter removes some. An
            // empty result sets the filtered no-item text and leaves every sorted slot hidden.
            List<FriendData> itemsInitSort = GetInitialSort(itemList, mFriendSelected);
            if (itemsInitSort.Count <= 0)
            {
                GUISortFilterTypes sort = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_Feat_Sort_Key);
                NoitemSetText(sort);
            }
            gameObject.SetActive(true);

            SpriteProviderFactory.Instance.GetSpriteProvider(
                forHash,
                delegate(SpriteProvider<Character> images)
            {

                // A selected friend takes the first slot and always gets an entry tween; the
                // sorted rows then start one cell lower.
                if (mFriendSelected != null)
                {
                    itemSlots[startIndex] = FunctionBeta.CreatePrefab<GUIDeckSelectFeaturingSlot>(slotPrefab, mScrollView.transform);
                    itemSlots[startIndex].transform.localPosition = new Vector3(firstDirection, mPos);
                    itemSlots[startIndex].name = ((startIndex + 1) + "_Feat Slot");
                    if (mFriendSelected.shared != null)
                    {
                        itemSlots[startIndex].SetValueOnFeaturingSlot(mFriendSelected, images.GetSprite(mFriendSelected.shared), view);
                    }
                    else
                    {
                        itemSlots[startIndex].SetValueOnFeaturingSlot(mFriendSelected, null, view);
                    }
                    itemSlots[startIndex].gameObject.SetActive(true);
                    moveSlots.Add(itemSlots[startIndex].GetMoved);
                    itemSlots[startIndex].onClicked = OnSlotClick;
                    itemSlots[startIndex].onPressed = OpenProfile;
                    // Each slot sits one cellHeight below the last. With the grid at y 0 and
                    // cellHeight 150, slots land at 0, -150, -300.
                    mPos -= mSpace;
                    ++startIndex;
                    ++countSelected;
                    Debug.Log("has selected character");
                }
                // Fills the remaining slots. i counts sorted entries, while startIndex is the
                // array position, one ahead when a selected slot came first.
                for (int i = 0; i < itemSlots.Length - countSelected; i++)
                {
                    itemSlots[startIndex] = FunctionBeta.CreatePrefab<GUIDeckSelectFeaturingSlot>(slotPrefab, mScrollView.transform);
                    itemSlots[startIndex].transform.localPosition = new Vector3(firstDirection, mPos);
                    itemSlots[startIndex].name = ((startIndex + 1) + "_Feat Slot");
                    if (i < itemsInitSort.Count)
                    {
                        if (itemsInitSort[i].shared != null)
                        {
                            itemSlots[startIndex].SetValueOnFeaturingSlot(itemsInitSort[i], images.GetSprite(itemsInitSort[i].shared), view);

                        }
                        else
                        {
                            itemSlots[startIndex].SetValueOnFeaturingSlot(itemsInitSort[i], null, view);
                        }
                        itemSlots[startIndex].gameObject.SetActive(true);
                        // Example: with ten sorted friends, only the slots for i from 0 to 3 slide
                        // in; the grid's Reposition in FFPS_Finished places the rest.
                        if (i < Fit_Move)
                        {
                            moveSlots.Add(itemSlots[startIndex].GetMoved);
                        }
                    }
                    else
                    {
                        // Slots past the filtered list are kept but hidden so a later sort can
                        // fill them.
                        itemSlots[startIndex].gameObject.SetActive(false);
                    }
                    itemSlots[startIndex].onClicked = OnSlotClick;
                    itemSlots[startIndex].onPressed = OpenProfile;
                    mPos -= mSpace;
                    ++startIndex;
                }

                // finalPlaycal includes the featuring character. basePlaycal shares the deck,
                // baton, phantom key and inventory but has no featuring, so the detail view can
                // compare the two.
                finalPlaycal = new PlayerStatusCalculator();
                finalPlaycal.SetDeck(invent.FindCharactersByDeck(myDeckName));
                finalPlaycal.Baton = invent.FindBatonByDeck(myDeckName);
                finalPlaycal.PhantomKey = invent.FindPhantomKeyByDeck(myDeckName);
                finalPlaycal.Inventory = DynamicSingleton<DataManager>.Instance.Inventory;
                finalPlaycal.Featuring = mFriendSelected != null && mFriendSelected.shared != null ? mFriendSelected.shared : null;

                basePlaycal = new PlayerStatusCalculator();
                basePlaycal.Baton = finalPlaycal.Baton;
                basePlaycal.PhantomKey = finalPlaycal.PhantomKey;
                basePlaycal.Inventory = finalPlaycal.Inventory;
                basePlaycal.SetDeck(finalPlaycal.Deck);
                basePlaycal.Featuring = null;

                // At start only the final power is shown; later changes go through the
                // two-calculator overload.
                SetOnPreviewPowerDatas();
                HashInitialSetItemImages(itemList, images);

                // Waits 0.135 s before the entry tween starts.
                StartCoroutine(WaitForDataStreaming(0.135f));

            });
        }
        else
        {
            NoitemSetText(null);
            gameObject.SetActive(true);
            StartCoroutine(WaitForDataStreaming(0.135f));
        }


    }

    protected override IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);
        FadeIn("edit..13/08/58");
    }

    /// <summary>
    /// Removes the selected friend so it is not listed twice. The removal acts on the caller's list
    /// itself, because newListViewer refers to the same object.
    /// </summary>
    List<FriendData> GetInitialSort(List<FriendData> _input, FriendData _friendSelected)
    {

        List<FriendData> newListViewer = null;

        if (_friendSelected != null)
        {
            _input.Remove(_friendSelected);
        }

        newListViewer = _input;
        GUISortFilterTypes sort = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_Feat_Sort_Key);
        // The first sort sets every instrument and genre flag, so only the saved sort key decides
        // the order. The int forms of these flags are kept for the sort panel.
        MusicalInstrument mt = MusicalInstrument.String | MusicalInstrument.Keyboard | MusicalInstrument.Wind | MusicalInstrument.Percussion | MusicalInstrument.Mystery;
        Genre gl = Genre.Rock | Genre.Jazz | Genre.Classic | Genre.Country;
        lastMusicianType = FunctionBeta.getEnumValue(mt);
        lastGenre = FunctionBeta.getEnumValue(gl);
        return GUISortFunction.GetInitSort(newListViewer, sort, mt, gl);
    }

    /// <summary>
    /// Friends without a shared character are stored with a null sprite, so GetSprite still finds a
    /// key for them.
    /// </summary>
    void HashInitialSetItemImages(List<FriendData> _items, SpriteProvider<Character> _images)
    {
        cacheImage = new Dictionary<FriendData, Sprite>();
        foreach (FriendData item in _items)
        {
            if (item.shared != null)
            {
                cacheImage[item] = _images.GetSprite(item.shared);
            }
            else
            {
                cacheImage[item] = null;
            }

        }
    }

    /// <summary>
    /// Returns the entry in _friends that Equals the DataManager selection, or null when none
    /// matches.
    /// </summary>
    FriendData GetFriendSelected(List<FriendData> _friends)
    {
        FriendData v = DynamicSingleton<DataManager>.Instance.SelectedFeaturing;
        foreach (FriendData citem in _friends)
        {
            if (citem.Equals(v))
            {
                return citem;
            }
        }
        return null;
    }

    /// <summary>
    /// Uses the dictionary indexer, so a friend missing from cacheImage throws
    /// KeyNotFoundException.
    /// </summary>
    public Sprite GetSprite(FriendData _friend)
    {
        return cacheImage[_friend];
    }

    /// <summary>
    /// A null filter means there were no friends at all; a filter value means the sort left
    /// nothing. Once fetched, mNoitemLabel stays non-null, which steers PlayOnTween toward the
    /// no-item animation.
    /// </summary>
    void NoitemSetText(GUISortFilterTypes? _filter)
    {
        if (mNoitemLabel == null)
        {
            mNoitemLabel = noitemScaler.GetComponent<UILabel>();
        }

        if (_filter == null)
        {
            mNoitemLabel.text = "\"" + Localization.Get(LocalizeRuntimeMenu.Instance.no_item) + "\"";
        }
        else
        {
            mNoitemLabel.text = "\"" + Localization.Get(LocalizeRuntimeMenu.Instance.no_item_by_sort) + "\"";
        }
    }

    /// <summary>
    /// Fade-in uses the label scale tween whenever mNoitemLabel is set, otherwise the slot slide.
    /// Fade-out slides the slots when the label exists but is scaled to zero, as after a sort that
    /// found friends.
    /// </summary>
    protected override void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            if (mNoitemLabel != null)
            {
                PlayNoitemScaleOnTween(true, OnStartFinished);
            }
            else
            {
                PlaySlotOnTween(true, mDirection, OnStartFinished);
            }

            btnLets.FoldIn();
        }
        else
        {
            if (mNoitemLabel != null)
            {
                if (mNoitemLabel.transform.localScale.x > 0)
                {
                    PlayNoitemScaleOnTween(false, OnCloseFinished);
                }
                else
                {
                    PlaySlotOnTween(false, mDirection, OnCloseFinished);
                }
            }
            else
            {
                PlaySlotOnTween(false, mDirection, OnCloseFinished);
            }
        }
    }

    /// <summary>
    /// Expects moveSlots to hold at least one tween. Delays are staggered: delayIn 0.1 and
    /// delaySpace 0.05 give 0.1, 0.15, 0.2 and 0.25 for four slots. With equal durations the last
    /// tween ends last, so it carries the callback.
    /// </summary>
    protected override void PlaySlotOnTween(bool _isFadeIn, GUIDirection _direction, System.Action _callback)
    {
        // Clearing first keeps callbacks from an earlier play from piling up on the same tween.
        if (moveSlots[moveSlots.Count - 1].onFinished.Count > 0)
        {
            moveSlots[moveSlots.Count - 1].onFinished.Clear();
        }

        EventDelegate.Callback onFinished = delegate()
        {
            if (_callback != null) _callback();
        };

        float direction = (int)_direction;

        if (_isFadeIn)
        {
            float delay = slotVal.delayIn;
            foreach (TweenPosition target in moveSlots)
            {
                target.enabled = true;
                target.duration = slotVal.durationIn;
                target.delay = delay;
                target.animationCurve = slotVal.curveIn;
                // Fade-in keeps y and z and slides from the direction offset on x to x 0; fade-out
                // slides from the current position to that offset.
                target.from = new Vector3(direction, target.transform.localPosition.y, target.transform.localPosition.z);
                target.to = new Vector3(0, target.transform.localPosition.y, target.transform.localPosition.z);
                target.ResetToBeginning();
                delay += slotVal.delaySpace;
            }
        }
        else
        {
            float delay = slotVal.delayOut;
            foreach (TweenPosition target in moveSlots)
            {
                target.enabled = true;
                target.duration = slotVal.durationOut;
                target.delay = delay;
                target.animationCurve = slotVal.curveOut;
                target.from = target.transform.localPosition;
                target.to = new Vector3(direction, target.transform.localPosition.y, target.transform.localPosition.z);
                target.ResetToBeginning();
                delay += slotVal.delaySpace;
            }
        }

        moveSlots[moveSlots.Count - 1].AddOnFinished(onFinished);
    }

    /// <summary>
    /// Scales the no-item label between noitemScaleVal.start and end; the callback may be null.
    /// </summary>
    private void PlayNoitemScaleOnTween(bool _isFadeIn, System.Action _callback = null)
    {
        if (noitemScaler.onFinished.Count > 0)
        {
            noitemScaler.onFinished.Clear();
        }

        EventDelegate.Callback onFinished = delegate()
        {
            if (_callback != null) _callback();
        };

        if (_isFadeIn)
        {
            noitemScaler.enabled = true;
            noitemScaler.duration = noitemScaleVal.durationIn;
            noitemScaler.delay = noitemScaleVal.delayIn;
            noitemScaler.animationCurve = noitemScaleVal.curveIn;
            noitemScaler.from = noitemScaleVal.start;
            noitemScaler.to = noitemScaleVal.end;
            noitemScaler.ResetToBeginning();
        }
        else
        {
            noitemScaler.enabled = true;
            noitemScaler.duration = noitemScaleVal.durationOut;
            noitemScaler.delay = noitemScaleVal.delayOut;
            noitemScaler.animationCurve = noitemScaleVal.curveOut;
            noitemScaler.from = noitemScaleVal.end;
            noitemScaler.to = noitemScaleVal.start;
            noitemScaler.ResetToBeginning();
        }

        noitemScaler.AddOnFinished(onFinished);
    }


    void PlayContentOnSpring(bool _isToBottom, System.Action _callback)
    {
        StartCoroutine(SpringDelay(_isToBottom, _callback));
    }

    /// <summary>
    /// Waits the delay for the chosen side, then springs the scroll panel. _callback is invoked
    /// without a null check, so callers must pass one.
    /// </summary>
    IEnumerator SpringDelay(bool _isToBottom, System.Action _callback)
    {
        SpringPanel scrollSpring = null;
        float mDelay = _isToBottom ? sortVal.bottomDelay : sortVal.centerDelay;
        yield return new WaitForSeconds(mDelay);
        if (_isToBottom)
        {
            scrollSpring = SpringPanel.Begin(mScrollView.panel.gameObject, sortVal.bottomPosition, sortVal.bottomStrength);
        }
        else
        {
            scrollSpring = SpringPanel.Begin(mScrollView.panel.gameObject, sortVal.centerPosition, sortVal.centerStrength);
        }
        scrollSpring.onFinished = () =>
        {
            _callback();
        };
    }

    protected override void OnStartFinished()
    {
        StartCoroutine(FFPS_Finished());
    }

    /// <summary>
    /// Waits for the end of the frame, then moves every slot under the grid so Reposition lays them
    /// out; the hand-set positions served only the entry slide. Input and button handlers are wired
    /// only now, so nothing can be clicked during the tween.
    /// </summary>
    protected override IEnumerator FFPS_Finished()
    {
        yield return new WaitForEndOfFrame();
        if (countItems > 0)
        {
            foreach (GUIDeckSelectFeaturingSlot s in itemSlots)
            {
                s.transform.parent = mGrid.transform;
            }

            mGrid.Reposition();
            mScrollView.UpdateScrollbars(true);
            myManager.AddDragScrollView(mScrollView);
            // The lets button is unlocked only when a friend is already selected.
            if (mFriendSelected != null)
            {
                btnLets.UnLocked();
            }
            else
            {
                btnLets.Lock();
            }
            btnLets.onClicked = OnLetsButtonClick;
            headTitle.onSortButtonClicked = OnSortButtonClicked;
        }
        else
        {
            btnLets.Lock();
        }
        // The back and main map handlers are set here in both cases, since their click methods
        // clear them.
        btnHeadDisc.onClick = OnHeadDiscButtonClick;
        btnMainmap.onClick = OnMainmapButtonClick;
        AllowClick(true);

        // Refreshes the base-versus-final preview for an existing selection.
        if (mFriendSelected != null)
        {
            PreviewPowerCalculated(mFriendSelected, true);
        }


        if (onStartFinished != null) onStartFinished();
    }

    /// <summary>
    /// Runs the panel's own follow-up first, then Destroy, which Unity carries out at the end of
    /// the frame, then the outside listener.
    /// </summary>
    protected override void OnCloseFinished()
    {
        if (onInsideCloseFinished != null)
        {
            onInsideCloseFinished();
        }
        Destroy(gameObject);
        if (onCloseFinished != null)
        {
            onCloseFinished();
        }
    }

    /// <summary>
    /// Toggles the clicked slot. A selected slot is cleared; otherwise every other slot is cleared
    /// and this one selected, so this path leaves at most one selected. The choice is written to
    /// DataManager.SelectedFeaturing, and the lets button is locked exactly when nothing is
    /// selected.
    /// </summary>
    void OnSlotClick(GUIDeckSelectFeaturingSlot _slot)
    {
        AllowClick(false);
        if (_slot.IsOnSelecting)
        {
            if (onSlotClickDeselect != null)
            {
                onSlotClickDeselect();
            }
            mySound.CancelPlaySound(true);
            _slot.CancelSelected();
            mFriendSelected = null;
            PreviewPowerCalculated(_slot.Value, false);
        }
        else
        {
            if (onSlotClickSelect != null)
            {
                onSlotClickSelect();
            }
            mySound.OkPlaySound(true);
            ResetGoodSlots(_slot);
            _slot.Select();
            mFriendSelected = _slot.Value;
            PreviewPowerCalculated(_slot.Value, true);
        }

        if (mFriendSelected == null)
        {
            if (!btnLets.IsLocked) btnLets.Lock();
        }
        else
        {
            if (btnLets.IsLocked) btnLets.UnLocked();
        }

        DynamicSingleton<DataManager>.Instance.SelectedFeaturing = mFriendSelected;
        AllowClick(true);

        if (onSlotClick != null)
        {
            onSlotClick();
        }
    }

    /// <summary>
    /// Opens a message box for the slot's friend; any choice closes it and re-enables clicks.
    /// </summary>
    void TestFriendDailog(GUIDeckSelectFeaturingSlot _slot)
    {
        GUIMsgMainTextBox msg = myManager.CreateMessageTextBoxMainPanel();
        msg.FadeIn(_slot.Value, _slot.Image, null);
        msg.onSelect = (ok, type) =>
        {
            msg.onCloseFinished = () =>
            {
                AllowClick(true);
            };
            msg.FadeOut();
        };
    }

    /// <summary>
    /// With no argument, clears every slot; otherwise clears all slots except _slot.
    /// </summary>
    void ResetGoodSlots(GUIDeckSelectFeaturingSlot _slot = null)
    {
        if (_slot == null)
        {
            foreach (GUIDeckSelectFeaturingSlot item in itemSlots)
            {
                item.CancelSelected();
            }
        }
        else
        {
            foreach (GUIDeckSelectFeaturingSlot item in itemSlots)
            {
                if (!item.Equals(_slot)) item.CancelSelected();
            }
        }
    }

    /// <summary>
    /// Only the final calculator changes and the base one never has a featuring, so the preview
    /// shows the difference this friend makes.
    /// </summary>
    void PreviewPowerCalculated(FriendData _friend, bool _isSelect)
    {
        if (_isSelect)
        {
            finalPlaycal.Featuring = _friend.shared;
        }
        else
        {
            finalPlaycal.Featuring = null;
        }

        SetOnPreviewPowerDatas(basePlaycal, finalPlaycal);
    }

    private void SetOnPreviewPowerDatas()
    {
        detailData.SetFinalPower(finalPlaycal);
    }

    private void SetOnPreviewPowerDatas(PlayerStatusCalculator _baseCalculator, PlayerStatusCalculator _finalCalculator)
    {
        detailData.SetFinalPower(_baseCalculator, _finalCalculator);
    }

    /// <summary>
    /// Input is disabled at once, and the rest waits for the lets button's fold-out to finish.
    /// Stage setup then runs only for the Deck menu type.
    /// </summary>
    public void OnLetsButtonClick(GUIDeckLetsButton _button)
    {
        AllowClick(false);
        mySound.OkPlaySound(true);
        if (onLetsButtonClick != null)
        {
            onLetsButtonClick();
        }
        _button.onCloseFinished = () =>
        {
			// Example: with durationOut 0.4, the main sound sleeps for 0.8 s after delayOut.
			myManager.SleepMainSound (slotVal.durationOut * 2.0f, slotVal.delayOut);
            // Each non-null stage sets SelectedStage and subtracts its stamina. When several are
            // set, the last one checked is the one stored.
            if (myManager.DeckMainPanel.Type == GUIDeckMainPanel.MenuType.Deck)
            {
                if (myManager.DeckMainPanel.Stage != null)
                {
                    DynamicSingleton<SceneLoader>.Instance.SelectedStage = myManager.DeckMainPanel.Stage;
                    Player.Instance.Stamina -= myManager.DeckMainPanel.Stage.Stamina;
                }
                if (myManager.DeckMainPanel.MyEventStage != null)
                {
                    DynamicSingleton<SceneLoader>.Instance.SelectedStage = myManager.DeckMainPanel.MyEventStage;
                    Player.Instance.Stamina -= myManager.DeckMainPanel.MyEventStage.Stamina;
                }
                if (myManager.DeckMainPanel.MySideStoryStage != null)
                {
                    DynamicSingleton<SceneLoader>.Instance.SelectedStage = myManager.DeckMainPanel.MySideStoryStage;
                    Player.Instance.Stamina -= myManager.DeckMainPanel.MySideStoryStage.Stamina;
                }
            }

            // Runs from OnCloseFinished after the exit slide. It loads the world boss scene when
            // one is set, otherwise the game scene.
            onInsideCloseFinished = () =>
            {
                if (myManager.DeckMainPanel.WorldBoss == null)
                {
                    DynamicSingleton<SceneLoader>.Instance.LoadGameScene();
                }
                else
                {
                    Debug.Log("world boss play");
                    DynamicSingleton<SceneLoader>.Instance.LoadWorldBossScene();
                }
                myManager.DeckMainPanel.OnCloseFinished(false);
            };
            GetsNewMoved();
            // Left here, while both back exits use Right.
            mDirection = GUIDirection.Left;
            myManager.DeckMainPanel.MoveDetialDataOnTween(false, mDirection);

			myManager.DeckMainPanel.MoveButtonLetsOnTween(false);
            FadeOut();
        };
        _button.FoldOut();
    }

    /// <summary>
    /// A friend without a shared character has no card, so clicks are re-enabled and nothing opens.
    /// </summary>
    void OpenProfile(FriendData _friend)
    {
        AllowClick(false);
        if (_friend.shared == null)
        {
            AllowClick(true);
            return;
        }
        mySound.OkPlaySound(true);
        GUIFullCardMainPanel fPanel = myManager.CreateFullcard();
        fPanel.onCloseFinished = () =>
        {
            AllowClick(true);
        };
        fPanel.FadeIn(_friend.shared, _friend);
    }

    /// <summary>
    /// Reopens the sort panel over the full friend list, using the saved sort key and the last
    /// instrument and genre filters.
    /// </summary>
    void OnSortButtonClicked()
    {
        AllowClick(false);
        mySound.OkPlaySound(true);

        GUISortFilterTypes locked = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_Feat_Sort_Key);
        MusicalInstrument mt = FunctionBeta.getEnum<MusicalInstrument>(lastMusicianType);
        Genre gl = FunctionBeta.getEnum<Genre>(lastGenre);
        headTitle.OpenSortPanel(itemList, locked, mt, gl, OnSortedCallback);
    }

    /// <summary>
    /// A cancelled sort just re-enables input. Otherwise the no-item label shrinks if it shows and
    /// the content springs down. The slots are then refilled, and either the filtered no-item label
    /// shows with the lets button locked, or the content springs back to center. Clicks return only
    /// at the very end.
    /// </summary>
    void OnSortedCallback(GUISortResultData _result)
    {
        if (!_result.IsSelectedSort)
        {
            AllowClick(true);
            return;
        }

        if (mNoitemLabel != null)
        {
            if (noitemScaler.transform.localScale.y > 0)
            {
                PlayNoitemScaleOnTween(false, null);
            }
        }

        PlayContentOnSpring(true, () =>
            {
                SetItemsAfterSorted(_result, () =>
                    {
                        if (_result.Friends.Count <= 0)
                        {
                            NoitemSetText(_result.SortFilter);
                            btnLets.Lock();
                            PlayNoitemScaleOnTween(true, () => AllowClick(true));
                        }
                        else
                        {
                            PlayContentOnSpring(false, () => AllowClick(true));
                        }
                    });
            });
    }
    /// <summary>
    /// Saves the chosen sort to PlayerPrefs under the featuring key so the next start uses it, and
    /// keeps the filters as ints for the next sort panel.
    /// </summary>
    void SetItemsAfterSorted(GUISortResultData _result, System.Action _callback)
    {
        PlayerPrefs.SetString(GUIPlayerPrefKey.Instance.Musician_Feat_Sort_Key, _result.SortFilter.ToString());
        lastMusicianType = FunctionBeta.getEnumValue(_result.MusicianTypes);
        lastGenre = FunctionBeta.getEnumValue(_result.Genres);
        SetItemsNewAlinement(_result.Friends);
        _callback();
    }

    /// <summary>
    /// Reuses the existing slots in order. itemSlots keeps its start length, so results past it are
    /// not shown and leftover slots are hidden. Each refilled slot rechecks whether it holds the
    /// selected friend.
    /// </summary>
    void SetItemsNewAlinement(List<FriendData> _input)
    {
        for (int i = 0; i < itemSlots.Length; i++)
        {
            if (i < _input.Count)
            {
                itemSlots[i].SetValueOnFeaturingSlot(_input[i], GetSprite(_input[i]), view);
                itemSlots[i].VerifyFeatSelected(mFriendSelected);
                itemSlots[i].gameObject.SetActive(true);
            }
            else
            {
                itemSlots[i].gameObject.SetActive(false);
            }
        }
        mGrid.Reposition();
    }
}
