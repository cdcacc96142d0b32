/*
 * Lists the stages of one chapter as buttons, slides them in and out, and routes clicks to the
 * chapter menu, the main map, the alternative BGM menu or the deck panel. A FadeIn or FadeBack
 * overload stores the region, the chapter and the slide direction; SetValueOnStart then builds the
 * buttons, waits briefly and fades the panel in, and FFPS_Finished wires up the header and music
 * buttons. Each exit route sets onInsideCloseFinished, collects the visible buttons with
 * GetNewMover, sets mDirection and calls FadeOut. When the last tween ends, OnCloseFinished runs
 * that action, destroys the panel and raises onCloseFinished. Picking an open stage also checks
 * stamina and can offer a purchase through popups before the deck opens.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUIRegionStageMenuPanel : GUIBaseFadePanel {
    /// <summary>
    /// Only the first MAX_MOVE buttons get entry tweens, and drag scrolling is turned on only when
    /// there are at least this many buttons.
    /// </summary>
    private const int MAX_MOVE = 4;
    /// <summary>
    /// Right is used for forward entry and for exits to the chapter menu or main map; Left is used
    /// for FadeBack, the deck panel and the BGM menu. The numeric value of this direction is also
    /// used as the x offset in PlaySlotOnTween.
    /// </summary>
    private GUIDirection mDirection = GUIDirection.Right;

    public GUISlotScrollMoveValue slotMoveVal;
    public UITable mTable;

    // Button
    public GameObject stageButtonPrefab;
    /// <summary>
    /// Buttons in display order. itemsMover holds the tweens of the buttons that move in the
    /// current fade, and only its last entry gets the finish callback.
    /// </summary>
    private List<GUIRegionBaseButton> buttons = new List<GUIRegionBaseButton>();
    private List<TweenPosition> itemsMover = new List<TweenPosition>();
    private UIScrollView mScrollView;
    private GUIRegionAlternetiveBgmButton btnMusic;

    private Region mRegion;
    private Chapter mChapter;
    /// <summary>
    /// Set only by the EventDetails overloads; when it is non-null, the header shows its name
    /// instead of mChapter's.
    /// </summary>
    private EventDetails mEventChapter;

    /// <summary>
    /// backTomainmap, intoBgmMenu and infromBgmMenu decide in PlayOnTween whether the alternative
    /// BGM button and the head image animate along with the slots.
    /// </summary>
    private bool backTomainmap = false;
    private bool intoBgmMenu = false;
    private bool infromBgmMenu = false;

    public System.Action onSelected = null;

    public Vector3 GetStageButtonPos(int index) {
        return buttons[index].transform.position;
    }

    /// <summary>
    /// Makes only the button at index clickable; an index at or past the count changes nothing and
    /// logs an error. Example: with 5 buttons, index 2 enables button 2 and disables buttons 0, 1,
    /// 3 and 4.
    /// </summary>
    public void SetEnableStages(int index) {
        if (index < this.buttons.Count) {
            for (int i = 0; i < this.buttons.Count; i++) {
                if (i == index) {
                    this.buttons[index].AllowClick(true);
                }
                else {
                    this.buttons[i].AllowClick(false);
                }
            }
        }
        else {
            Debug.LogError("Index Out Of Range");
        }
    }

    public void FadeIn(Region _region, Chapter _chapter) {
        this.mDirection = GUIDirection.Right;

        this.mRegion = _region;
        this.mChapter = _chapter;

        this.infromBgmMenu = false;

        this.SetValueOnStart();
    }

    /// <summary>
    /// _fromBgm marks a return from the alternative BGM menu. It skips the head-image and
    /// BGM-button tweens on entry and, in Side_Story, snaps the head texture to its fixed position.
    /// </summary>
    public void FadeBack(Region _region, Chapter _chapter, bool _fromBgm = false) {
        this.mDirection = GUIDirection.Left;

        this.mRegion = _region;
        this.mChapter = _chapter;

        this.infromBgmMenu = _fromBgm;

        this.SetValueOnStart();
    }

    public void FadeIn(Region _region, EventDetails _chapter) {
        this.mDirection = GUIDirection.Right;

        this.mRegion = _region;
        this.mEventChapter = _chapter;

        this.infromBgmMenu = false;

        this.SetValueOnStart();
    }

    public void FadeBack(Region _region, EventDetails _chapter) {
        this.mDirection = GUIDirection.Left;

        this.mRegion = _region;
        this.mEventChapter = _chapter;

        this.infromBgmMenu = false;

        this.SetValueOnStart();
    }

    /// <summary>
    /// Starts the exit: clicks go off, the header fades out, scrolling is detached, and the slot
    /// tweens play, with the last one calling OnCloseFinished. Callers set onInsideCloseFinished
    /// and refresh itemsMover before calling this.
    /// </summary>
    public void FadeOut() {
        this.AllowClick(false);

        this.headTitle.FadeOut();

        // Allow Drag
        if (this.mScrollView.verticalScrollBar != null) this.mScrollView.verticalScrollBar.gameObject.SetActive(false);
        this.myManager.ClearDragScrollView();

        this.PlayOnTween(false);
    }

    /// <summary>
    /// Runs after the short delay started by SetValueOnStart; the panel stays at alpha 0 until this
    /// point. The message is returned unchanged.
    /// </summary>
    protected override string FadeIn(string _msg) {
        base.gameObject.GetComponent<UIPanel>().alpha = 1;

        string mText = string.Empty;
        if (this.mEventChapter != null) {
            mText = this.mEventChapter.Name;
        }
        else {
            mText = this.mChapter.Name;    
        }
 
        this.headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Region_Menu, mText, false);

        this.PlayOnTween(true);
        return _msg;
    }

    /// <summary>
    /// Rebuilds itemsMover for an exit tween from the buttons for which VerifyInvisibility returns
    /// true against the scroll panel, instead of the first MAX_MOVE. The old last mover's
    /// onFinished is cleared first, so a leftover entry callback cannot fire during the exit.
    /// </summary>
    private void GetNewMover() {
        if (this.itemsMover.Count > 0) this.itemsMover[this.itemsMover.Count - 1].onFinished.Clear();
        this.itemsMover.Clear();

        foreach (GUIRegionBaseButton item in this.buttons) {
            if (item.VerifyInvisibility(this.mScrollView.panel)) {
                this.itemsMover.Add(item.Mover);
            }
        }
    }

    protected override void OnHeadDiscButtonClick() {
        // Both header handlers are detached so that a second click cannot start another exit;
        // FFPS_Finished reattaches them on the next fade-in.
        this.btnHeadDisc.onClick = null;
        this.btnMainmap.onClick = null;

        this.backTomainmap = false;

        if(this.myManager.RegionMainPanel != null) {
            base.onInsideCloseFinished = () => {
                GUIRegionChapterMenuPanel mPanel = this.myManager.RegionMainPanel.CreateChapterMenuPanel();
                // Side story chapters go back to the chapter menu of their side story; other
                // regions go back by region.
                if (this.mRegion == Region.Side_Story)
                {
                    mPanel.FadeBack(mChapter.SideStory);
                }
                else
                {
                    mPanel.FadeBack(this.mRegion);
                }
            };
        }
        GetNewMover();
        // Right makes the slots leave in the forward direction. With backTomainmap false,
        // PlayOnTween moves only the slots.
        this.mDirection = GUIDirection.Right;

        this.FadeOut();
    }

    protected override void OnMainmapButtonClick() {
        this.btnHeadDisc.onClick = null;
        this.btnMainmap.onClick = null;

        this.backTomainmap = true;

        if (this.myManager.RegionMainPanel != null) {
            base.onInsideCloseFinished = () => {
                this.myManager.RegionMainPanel.OnCloseFinished(true);
            };
        }
        this.GetNewMover();

        this.mDirection = GUIDirection.Right;
        this.FadeOut();
    }

    public override void AllowClick(bool _isAllow) {
        // May be called after the GameObject has been destroyed in OnCloseFinished()
        if (this == null) {
            return;
        }

        if (this.buttons.Count > 0) {
            foreach (GUIRegionBaseButton item in this.buttons) {
                item.AllowClick(_isAllow);
            }
        }

        this.btnHeadDisc.AllowClick(_isAllow);
        this.btnMainmap.AllowClick(_isAllow);
        this.btnMusic.AllowClick(_isAllow);
    }

    /// <summary>
    /// Runs for every FadeIn and FadeBack. It hides the panel with alpha 0, finds the scroll view
    /// above the table and builds buttons for the region type. It then forces the table to lay them
    /// out now, so the tweens read settled local positions.
    /// </summary>
    protected override void SetValueOnStart() {
        base.SetValueOnStart();

        // The music button belongs to the region main panel, so its click handler is reassigned in
        // FFPS_Finished.
        this.btnMusic = this.myManager.RegionMainPanel.btnMusic;

        base.gameObject.GetComponent<UIPanel>().alpha = 0;

        this.itemsMover.Clear();
        this.mScrollView = NGUITools.FindInParents<UIScrollView>(this.mTable.gameObject);

        this.transform.gameObject.SetActive(true);

        // Region.Tomb uses event stages from mEventChapter, while Side_Story and every other
        // region load stages from DataManager by chapter.
        if (this.mRegion == Region.Tomb) {
            this.SetValueOnTomeStages();
        }
        else if (this.mRegion == Region.Side_Story) {
            if (this.mDirection == GUIDirection.Left && this.infromBgmMenu) {
                this.myManager.RegionMainPanel.regionHeadTexture.transform.localPosition = myManager.RegionMainPanel.headFixedPosition;
            }
            this.SetValueOnSideStoryStages();
        }
        else {
            this.SetValueOnNormalStages();
        }

        this.mTable.repositionNow = true;
        this.mTable.Reposition();

        // Delay for the head image tween and the alternative bgm tween
        StartCoroutine(WaitForDataStreaming(0.135f));
    }

    protected override IEnumerator WaitForDataStreaming(float _time) {
        yield return new WaitForSeconds(_time);

        this.FadeIn("edit...25/09/58");
    }

    private void SetValueOnNormalStages() {
        List<Stage> mStages = DynamicSingleton<DataManager>.Instance.FindStagesByRegionAndChapter(this.mRegion, this.mChapter);
        // Buttons are filled from the end of the list backwards: with 3 stages, button 1 shows
        // stage 2, button 2 shows stage 1 and button 3 shows stage 0. Only button 1 can get the
        // New status, and only when its stage is the player's current one.
        int mIndex = mStages.Count - 1;

        for (int i = 0; i < mStages.Count; ++i) {
            GUIRegionStageButton mButton = FunctionBeta.CreatePrefab<GUIRegionStageButton>(this.stageButtonPrefab, this.mTable.transform);
            mButton.name = ((i + 1).ToString() + "_Stage Button");
            
            if (i == 0) {
                GUIRegionMainPanel.DataStatus mStatus = GUIRegionMainPanel.DataStatus.Clear;
                if (mStages[mIndex].IsCurrentStage(Player.Instance.UserProgress)) {
                    mStatus = GUIRegionMainPanel.DataStatus.New;
                }
                mButton.SetValue(mStages[mIndex], mStatus);
            }
            else {
                mButton.SetValue(mStages[mIndex], GUIRegionMainPanel.DataStatus.Clear);
            }

            mButton.onClicked = this.OnMenuButtonClick;
            
            this.buttons.Add(mButton);

            // Entry tweens cover only the first MAX_MOVE buttons; the later buttons are not added
            // to itemsMover.
            if (i < GUIRegionStageMenuPanel.MAX_MOVE) {
                this.itemsMover.Add(mButton.Mover);
            }
            mIndex--;
        }
    }

    private void SetValueOnTomeStages() {
        // Same reverse fill as for normal stages, using the event chapter's own stage list.
        List<EventStage> mStages = this.mEventChapter.Stages;
        int mIndex = mStages.Count - 1;

        for (int i = 0; i < mStages.Count; ++i) {
            GUIRegionStageButton mButton = FunctionBeta.CreatePrefab<GUIRegionStageButton>(this.stageButtonPrefab, this.mTable.transform);
            mButton.name = ((i + 1).ToString() + "_Stage Button");

            if (i == 0) {
                GUIRegionMainPanel.DataStatus mStatus = GUIRegionMainPanel.DataStatus.Clear;
                if (mStages[mIndex].IsCurrentStage(Player.Instance.UserProgress)) {
                    mStatus = GUIRegionMainPanel.DataStatus.New;
                }
                mButton.SetValue(mStages[mIndex], mStatus);
            }
            else {
                mButton.SetValue(mStages[mIndex], GUIRegionMainPanel.DataStatus.Clear);
            }

            mButton.onClicked = this.OnMenuButtonClick;

            this.buttons.Add(mButton);

            if (i < GUIRegionStageMenuPanel.MAX_MOVE) {
                this.itemsMover.Add(mButton.Mover);
            }

            mIndex--;
        }
    }

    private void SetValueOnSideStoryStages() {
        // Same reverse fill, with side story stages looked up by chapter; the count and each stage
        // name are logged first.
        List<SideStoryStage> mStages = DynamicSingleton<DataManager>.Instance.FindSideStoryStagesByChapter(this.mChapter);
        Debug.Log("Side Story Stage Count: " + mStages.Count);
        foreach (SideStoryStage eachStage in mStages)
        {
            Debug.Log("Stage " + eachStage.Name);
        }
        int mIndex = mStages.Count - 1;

        for (int i = 0; i < mStages.Count; ++i) {
            GUIRegionStageButton mButton = FunctionBeta.CreatePrefab<GUIRegionStageButton>(this.stageButtonPrefab, this.mTable.transform);
            mButton.name = ((i + 1).ToString() + "_Stage Button");

            if (i == 0)
            {
                GUIRegionMainPanel.DataStatus mStatus = GUIRegionMainPanel.DataStatus.Clear;
                if (mStages[mIndex].IsCurrentStage(Player.Instance.UserProgress))
                {
                    mStatus = GUIRegionMainPanel.DataStatus.New;
                }
                mButton.SetValue(mStages[mIndex], mStatus);
            }
            else
            {
                mButton.SetValue(mStages[mIndex], GUIRegionMainPanel.DataStatus.Clear);
            }
            
            mButton.onClicked = this.OnMenuButtonClick;

            this.buttons.Add(mButton);

            if (i < GUIRegionStageMenuPanel.MAX_MOVE) {
                this.itemsMover.Add(mButton.Mover);
            }

            mIndex--;
        }
    }

    /// <summary>
    /// On fade-in, the BGM button and head image tween in only on a Left return that is not from
    /// the BGM menu. On fade-out, they tween out when leaving Left to anywhere except the BGM menu,
    /// or Right to the main map; going back to the chapter menu moves only the slots.
    /// </summary>
    protected override void PlayOnTween(bool _isFadeIn) {
        if (_isFadeIn) {
            this.PlaySlotOnTween(true, this.mDirection, this.OnStartFinished);

            if (this.mDirection == GUIDirection.Left && this.infromBgmMenu == false) {
                this.PlayAlternativeMove(_isFadeIn, this.mDirection);
                this.myManager.RegionMainPanel.PlayHeadImageAlphaOnTween(true);
            }
        }
        else {
            this.PlaySlotOnTween(false, this.mDirection, this.OnCloseFinished);

            if (this.mDirection == GUIDirection.Left) {
                if (this.intoBgmMenu == false) {
                    this.PlayAlternativeMove(_isFadeIn, this.mDirection);
                    this.myManager.RegionMainPanel.PlayHeadImageAlphaOnTween(false);
                }
            }
            else if (this.backTomainmap) {
                this.PlayAlternativeMove(_isFadeIn, this.mDirection);
                this.myManager.RegionMainPanel.PlayHeadImageAlphaOnTween(false);
            }
        }
    }

    private void PlayAlternativeMove(bool _isFadeIn, GUIDirection _direction) {
        // Tomb and Side_Story panels skip the alternative BGM tween.
        if (this.mRegion == Region.Tomb || this.mRegion == Region.Side_Story) {
            return;
        }
        
        if (_isFadeIn) {
            this.myManager.RegionMainPanel.PlayAltenativeBgmMoveOnTween(_isFadeIn, _direction, this.slotMoveVal.durationIn, 
            this.slotMoveVal.delayIn, this.slotMoveVal.curveIn);
        }
        else {
            this.myManager.RegionMainPanel.PlayAltenativeBgmMoveOnTween(_isFadeIn, _direction, this.slotMoveVal.durationOut, 
            this.slotMoveVal.delayOut, this.slotMoveVal.curveOut);
        }
    }

    /// <summary>
    /// Slides every tween in itemsMover in or out with staggered delays, then attaches _callback to
    /// the last tween, which starts latest and, with equal durations, ends last. itemsMover must
    /// hold at least one entry, or the first line throws.
    /// </summary>
    protected override void PlaySlotOnTween(bool _isFadeIn, GUIDirection _direction, System.Action _callback) {
        TweenPosition mLastOne = this.itemsMover[this.itemsMover.Count - 1];
        if(mLastOne.onFinished.Count > 0) {
            mLastOne.onFinished.Clear();
        }
        EventDelegate.Callback mCallback = () => {
            if(_callback != null) {
                _callback(); // OnStartFinished, OnCloseFinished
            }
        };

        // The numeric value of the direction enum becomes the x distance, added to the table's
        // absolute x.
        float mDirection = (int) _direction;
        if (_isFadeIn) {
            // Delays step by delaySpace, starting one step after delayIn. With delayIn 0.1 and
            // delaySpace 0.05, four items start at 0.15, 0.2, 0.25 and 0.3.
            float mDelay = this.slotMoveVal.delayIn + this.slotMoveVal.delaySpace;
            float mAbsLPosX = Mathf.Abs(this.mTable.transform.localPosition.x);
            float mFrom = mDirection + mAbsLPosX;

            foreach (TweenPosition item in this.itemsMover) {
                item.duration = this.slotMoveVal.durationIn;
                item.delay = mDelay;
                item.animationCurve = this.slotMoveVal.curveIn;

                item.from = new Vector3(mFrom, item.transform.localPosition.y, item.transform.localPosition.z);
                item.to = new Vector3(mAbsLPosX, item.transform.localPosition.y, item.transform.localPosition.z);

                item.enabled = true;
                // ResetToBeginning puts each tween back at its from value before it plays, so a
                // reused mover starts from the new positions.
                item.ResetToBeginning();

                mDelay += this.slotMoveVal.delaySpace;
            }
        }
        else {
            float mDelay = this.slotMoveVal.delayOut + this.slotMoveVal.delaySpace;
            float mAbsLPosX = Mathf.Abs(this.mTable.transform.localPosition.x);
            float mTo = mDirection + mAbsLPosX;

            foreach (TweenPosition item in this.itemsMover) {
                item.duration = this.slotMoveVal.durationOut;
                item.delay = mDelay;
                item.animationCurve = this.slotMoveVal.curveOut;

                // Exit tweens start from where each button sits now, so a scrolled list leaves
                // from its current position.
                item.from = item.transform.localPosition;
                item.to = new Vector3(mTo, item.transform.localPosition.y, item.transform.localPosition.z);

                item.enabled = true;
                item.ResetToBeginning();

                mDelay += this.slotMoveVal.delaySpace;
            }
        }

        // Any earlier handler on this tween was cleared above, so only the current entry or exit
        // callback fires.
        mLastOne.SetOnFinished(mCallback);
    }

    protected override void OnStartFinished() {
        StartCoroutine(this.FFPS_Finished());
    }

    /// <summary>
    /// Waits until the end of the frame after the entry tweens finish. It then turns on drag
    /// scrolling for lists of MAX_MOVE or more buttons, reattaches the header and music handlers
    /// and enables clicks before raising onStartFinished.
    /// </summary>
    protected override IEnumerator FFPS_Finished() {
        yield return new WaitForEndOfFrame();

        // Allow Drag
        if (this.buttons.Count >= GUIRegionStageMenuPanel.MAX_MOVE) {
            this.myManager.AddDragScrollView(this.mScrollView);
            mScrollView.verticalScrollBar.gameObject.SetActive(true);
            this.mScrollView.UpdateScrollbars(true);
        }

        this.btnHeadDisc.onClick = this.OnHeadDiscButtonClick;
        this.btnMainmap.onClick = this.OnMainmapButtonClick;
        this.btnMusic.onClicked = this.OnMusicButtonClick;

        this.AllowClick(true);

        if (this.onStartFinished != null) {
            this.onStartFinished();
        }
    }

    protected override void OnCloseFinished() {
        // The navigation step runs before Destroy, which Unity applies later in the frame, so the
        // next panel is created while this one still exists.
        if(this.onInsideCloseFinished != null) {
            this.onInsideCloseFinished();
        }

        Destroy(base.gameObject);
        if(this.onCloseFinished != null) {
            this.onCloseFinished();
        }
    }

    private void OnMenuButtonClick(GUIRegionBaseButton _button) {
        this.AllowClick(false);

        // A locked stage plays the disc sound and bounces, and then clicks come back. An open
        // stage bounces and then goes to OpenDeckPanel, which restores clicks itself on each popup
        // path.
        if (_button.IsLocked) {
            this.mySound.DiscPlaySound(true);
            _button.PlayScaleOnTween(() => {
                this.AllowClick(true);
            });
        }
        else {
            this.mySound.OkPlaySound(true);
            _button.PlayScaleOnTween(() => {
                this.OpenDeckPanel(_button);
            });
        }
    }

    private void OnMusicButtonClick(bool _isDisc, GUIRegionAlternetiveBgmButton _button) {
        this.AllowClick(false);

        // With _isDisc, the button only toggles the music volume and the panel stays; otherwise
        // the panel exits Left into the BGM menu once the scale tween ends.
        if (_isDisc) {
            this.mySound.OkPlaySound(true);
            _button.PlayMusicVolumeOnTween(null, _button.IsPlaying);
            this.AllowClick(true);
        }
        else {
            this.mySound.OkPlaySound(true);
            // Set before FadeOut so that PlayOnTween leaves the BGM button and the head image in
            // place for the BGM menu.
            this.intoBgmMenu = true;

            _button.PlayMainScaleOnTween(() => {
                GUIRegionAlternativeBgmMenuPanel mPanel = this.myManager.RegionMainPanel.CreateAlternativeBgmMenuPanel();

                base.onInsideCloseFinished = () => {
                    mPanel.FadeIn(this.mRegion, this.mChapter);
                };
                GetNewMover();

                this.mDirection = GUIDirection.Left;
                this.FadeOut();
            });
        }
    }
    
    /// <summary>
    /// Three outcomes by stamina: a cost above the player's maximum shows an OK-only notice, and a
    /// cost above current stamina offers a refill for StaminaPrice. Otherwise the deck panel opens
    /// with the stage cast back to the type that its region uses.
    /// </summary>
    private void OpenDeckPanel(GUIRegionBaseButton _button) {
        IStage mStage = (IStage)_button.Value;

        if (mStage.Stamina > Player.Instance.MaxStamina)
        {
            PopupWindow mPopup = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_ONLY, true, true, 1, false);
            mPopup.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.over_max_stamina_head);
            mPopup.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.over_max_stamina_text);

            mPopup.onClosed = () =>
            {
                this.AllowClick(true);
            };
        }
        else if (mStage.Stamina > Player.Instance.Stamina) {
            PopupWindow mPopup = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
            mPopup.HeaderLabel = Localization.Get("stamina_not_header");
            mPopup.DescriptionLabel = Localization.Get("stamina_not_text").Replace("{price}", DynamicSingleton<DataManager>.Instance.StaminaPrice.ToString());

            // onClosed is set inside onSelected, so the follow-up runs only after the popup has
            // closed, with the choice captured in ok.
            mPopup.onSelected = (ok) => {
                mPopup.onClosed = () => {
                    if (ok) {
                        this.RequestRaiseStamina();
                    }
                    else {
                        this.AllowClick(true);
                    }
                };
            };
        }
        else {
            if (this.onSelected != null) {
                this.onSelected();
            }

            GUIDeckMainPanel mPanel = this.myManager.CreateDeckMainPanel();
            // The deck panel is created now but fades in only after this panel's exit tweens end;
            // the region main panel is closed in the same step.
            base.onInsideCloseFinished = () => {
                if (this.mRegion == Region.Tomb) {
                    mPanel.FadeIn(this.mRegion, (EventStage)mStage);
                }
                else if (this.mRegion == Region.Side_Story) {
                    mPanel.FadeIn(this.mRegion, (SideStoryStage)mStage);
                }
                else {
                    var mRawStage = (Stage)mStage;
                    mPanel.FadeIn(this.mRegion, mRawStage);
                }

                this.myManager.RegionMainPanel.OnCloseFinished(false);
            };
            this.GetNewMover();

            this.mDirection = GUIDirection.Left;
            this.FadeOut();
        }
    }
    
    #region RaiseStamina
    /// <summary>
    /// Buys a stamina refill with diamonds when the player has at least StaminaPrice. A loading box
    /// with a float.MaxValue duration stays up until the server reply calls FadeOut. An error
    /// offers a retry that calls this method again, and success refreshes the status bar. With too
    /// few diamonds, the shop is offered instead.
    /// </summary>
    private void RequestRaiseStamina() {
        int mCost = DynamicSingleton<DataManager>.Instance.StaminaPrice;
        if (Player.Instance.Diamonds >= mCost) {
            GUIEvolutionLoading mLoading = this.myManager.CreateLoadingBox();
            mLoading.FadeIn(float.MaxValue, false);

            this.myManager.RaiseBlueStamina(error => {
                mLoading.FadeOut();
                if (error != null) {
                    PopupWindow msgPop = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
                    msgPop.HeaderLabel = error;
                    msgPop.DescriptionLabel = Localization.Get("try_again_message");
                    msgPop.OKLabel = Localization.Get("ok_label");
                    msgPop.CancelLabel = Localization.Get("cancel_label");

                    msgPop.onSelected = ok => {
                        msgPop.onClosed = () => {
                            if (ok) {
                                this.RequestRaiseStamina();
                            } else {
                                this.AllowClick(true);
                            }
                        };
                    };
                }
                else {
                    this.myManager.PlayerStatusBar.UpdateValue();
                    this.AllowClick(true);
                }
            });
        }
        else {
            PopupWindow msgPop = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
            msgPop.HeaderLabel = Localization.Get("melodianstone_not_header");
            msgPop.DescriptionLabel = Localization.Get("melodianstone_not_text");

            msgPop.onSelected = _ok => {
                msgPop.onClosed = () => {
                    if (_ok) {
                        this.OpenMelodainStoneShop();
                    }
                    else {
                        this.AllowClick(true);
                    }
                };
            };
        }
    }

    /// <summary>
    /// Purchases in the shop refresh the status bar, and clicks come back only when the shop
    /// finishes closing.
    /// </summary>
    private void OpenMelodainStoneShop() {
        MelodianStoneShop mShop = MelodianStoneShop.Show(NGUITools.GetRoot(this.gameObject), true);
        mShop.onBuySuccess = () => {
            this.myManager.PlayerStatusBar.UpdateValue();
        };
        mShop.onCloseFinished = () => {
            this.AllowClick(true);
        };
    }
    #endregion
}
