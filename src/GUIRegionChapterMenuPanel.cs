/*
 * Builds and animates a scrollable list of region menu buttons: the chapters of a region or of one
 * side story, the list of all side stories, or event chapters and stages. An entry point (FadeIn
 * or FadeBack) records the region, an optional side story and the slide direction, and then
 * SetValueOnStart fills the table and starts the fade-in after a short wait. A click that leaves
 * the panel disables input, stores the next panel's opening in onInsideCloseFinished, sets the
 * direction and calls FadeOut. When the last mover tween ends, OnCloseFinished opens that panel
 * and destroys this one. itemsMover holds the tweens animated in each direction, and its last
 * entry carries the completion callback.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUIRegionChapterMenuPanel : GUIBaseFadePanel
{
    /// <summary>
    /// Caps how many newly built buttons get a mover for the entry slide. With 8 chapters, only the
    /// buttons at table positions 0 to 4 animate in.
    /// </summary>
    private const int MAX_MOVE = 5;
    /// <summary>
    /// Slide direction for the current tween. It is Right for forward entries and for closes
    /// through the header disc, main map or inventory, and Left for FadeBack and for opening a
    /// stage menu, deck or BGM panel. PlaySlotOnTween casts it to float as the x offset, and
    /// FFPS_Finished and PlayOnTween read it.
    /// </summary>
    private GUIDirection mDirection = GUIDirection.Right;
    
    /// <summary>
    /// Durations, delays, curves and stagger spacing shared by the slot tweens and the alternative
    /// BGM button tween.
    /// </summary>
    public GUISlotScrollMoveValue slotMoveVal;

    public UITable mTable;
    UIScrollView mScrollView;

    public GameObject chapterButtonPrefab;
    public GameObject stageButtonPrefab;

    /// <summary>
    /// Every button created by the Set... methods, in table order. AllowClick and GetNewMover walk
    /// all of them.
    /// </summary>
    List<GUIRegionBaseButton> buttons = new List<GUIRegionBaseButton>();
    /// <summary>
    /// Tweens that the next PlaySlotOnTween animates. The last entry carries the completion
    /// callback, so this list is filled by a Set... method or rebuilt by GetNewMover before a tween
    /// runs.
    /// </summary>
    List<TweenPosition> itemsMover = new List<TweenPosition>();

    /// <summary>
    /// Taken from the region main panel in SetValueOnStart, so it stays null until an entry point
    /// has run. AllowClick and FadeOut use it.
    /// </summary>
    GUIRegionAlternetiveBgmButton btnMusic;

    /// <summary>
    /// mRegion selects which list SetValueOnStart builds. mSideStory is non-null after a side story
    /// entry point, and it also picks the header title and some of the close animations.
    /// </summary>
    Region mRegion;
    SideStory mSideStory;

    /// <summary>
    /// Forwards to the region main panel's stage menu panel and holds no state of its own.
    /// </summary>
    [Obsolete("Use GUIServiceBackgroundManager.Instance.RegionMainPanel.StagePanel")]
    public GUIRegionStageMenuPanel StagePanel
    {
        get
        {
            return GUIServiceBackgroundManager.Instance.RegionMainPanel.StageMenuPanel;
        }
    }

    /// <summary>
    /// Set by OnMainmapButtonClick. A rightward close then fades the header and BGM button even
    /// when a side story is shown.
    /// </summary>
    bool isBackTomainmap;
    /// <summary>
    /// True while leaving for the deck or inventory. A leftward close fades the header only when
    /// this is set and the BGM menu is not being opened.
    /// </summary>
    bool intoDeck;
    /// <summary>
    /// Set when opening the BGM menu, which keeps the header from fading on the leftward close.
    /// </summary>
    bool intoBgmMenu;
    /// <summary>
    /// Set by FadeBack. It lets a leftward entry still bring the header image and BGM button back
    /// in.
    /// </summary>
    bool isFirstMenu;

    /// <summary>
    /// Invoked just before leaving for a stage menu or deck panel, once the weight or stamina
    /// checks have passed.
    /// </summary>
    public Action onSelected;

    /// <summary>
    /// World position of a chapter button. The index must lie within buttons.
    /// </summary>
    public Vector3 GetChapterButtonPos(int index){
        return buttons[index].transform.position;
    }

    /// <summary>
    /// Makes only the button at index clickable. With 4 buttons and index 2, buttons 0, 1 and 3 are
    /// disabled. An index at or past the count logs an error and changes nothing.
    /// </summary>
    public void SetEnableChanpter(int index){
        if (index < buttons.Count) {
            for (int i = 0; i < buttons.Count; i++) {
                if (i == index) {
                    buttons[index].AllowClick(true);
                }else {
                    buttons[i].AllowClick(false);
                }
            }
        }else {
            Debug.LogError("Index Out Of Range");
        }
    }

    #region IGUIPanel implementation
    /// <summary>
    /// Forward entry into a region's list. SetValueOnStart picks the list from mRegion; for
    /// Side_Story with no story set, that list is all side stories.
    /// </summary>
    public void FadeIn(Region _region)
    {
        mDirection = GUIDirection.Right;
        mRegion = _region;
        SetValueOnStart();
    }

    /// <summary>
    /// Return entry with the Left direction. _firstMenu marks a return to the first menu, so
    /// PlayOnTween also brings the header image and BGM button back in.
    /// </summary>
    public void FadeBack(Region _region, bool _firstMenu = false)
    {
        isFirstMenu = _firstMenu;
        mDirection = GUIDirection.Left;
        mRegion = _region;
        SetValueOnStart();
    }

    /// <summary>
    /// Sets the region to Side_Story with a non-null mSideStory, which makes SetValueOnStart list
    /// that story's chapters.
    /// </summary>
    public void FadeIn(SideStory _sideStory)
    {
        mDirection = GUIDirection.Right;
        mRegion = Region.Side_Story;
        mSideStory = _sideStory;
        SetValueOnStart();
    }

    /// <summary>
    /// Return entry into one side story's chapter list, sliding with the Left direction.
    /// </summary>
    public void FadeBack(SideStory _sideStory)
    {
        mDirection = GUIDirection.Left;
        mRegion = Region.Side_Story;
        mSideStory = _sideStory;
        SetValueOnStart();
    }

    /// <summary>
    /// Disables input and unhooks the header and BGM handlers before the outgoing tween, so no
    /// click can start a second transition. FFPS_Finished hooks them again on the next entry.
    /// Callers set mDirection and onInsideCloseFinished, and usually rebuild the movers, before
    /// calling this.
    /// </summary>
    public void FadeOut()
    {
        AllowClick(false);
        
        btnHeadDisc.onClick = null;
        btnMainmap.onClick = null;
        btnMusic.onClicked = null;
        headTitle.FadeOut();
        
        // The scroll bar is hidden only if one is assigned. FFPS_Finished shows it again.
        if(mScrollView.verticalScrollBar != null)
            mScrollView.verticalScrollBar.gameObject.SetActive(false);
        
        // Stops the manager routing drags to this scroll view while the panel animates away.
        myManager.ClearDragScrollView();
        
        PlayOnTween(false);
    }
    #endregion

    /// <summary>
    /// Runs after the delay set up in SetValueOnStart and makes the panel visible. The header title
    /// is the side story's name with movie sound on, or otherwise the region enum's name with it
    /// muted. It then starts the entry tween and returns the message unchanged.
    /// </summary>
    protected override string FadeIn(string _msg)
    {
        gameObject.GetComponent<UIPanel>().alpha = 1;
        
        string toTitle = string.Empty;
        bool isMovieMute = false;

        if(mSideStory != null) {
            toTitle = mSideStory.Name;
            isMovieMute = false;
        }
        else {
            toTitle = mRegion.ToString();
            isMovieMute = true;
        }
        
        headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Region_Menu, toTitle, isMovieMute);
        
        PlayOnTween(true);
        
        return _msg;
    }

    /// <summary>
    /// Rebuilds itemsMover for a close. It first drops the completion callback from the previous
    /// last mover so the entry callback cannot fire again. It then keeps the movers of buttons
    /// whose VerifyInvisibility check against the scroll view's panel returns true.
    /// </summary>
    void GetNewMover()
    {
        if(itemsMover.Count > 0)
            itemsMover[itemsMover.Count - 1].onFinished.Clear();
        itemsMover.Clear();

        foreach (var _item in buttons)
        {
            if(_item.VerifyInvisibility(mScrollView.panel))
                itemsMover.Add(_item.Mover);
        }
    }

    /// <summary>
    /// Header disc. When one side story's chapters are shown, the side story menu panel is created
    /// now and faded back in after this panel closes; otherwise the region main panel closes toward
    /// the main map. Without a region main panel, nothing new is queued and the panel just closes.
    /// </summary>
    protected override void OnHeadDiscButtonClick()
    {
        intoDeck = false;

        if (myManager.RegionMainPanel != null)
        {
            GUIRegionSideStoryMenuPanel mPanel = null;

            if (mSideStory != null)
                mPanel = myManager.RegionMainPanel.CreateSideStoryMenuPanel();

            onInsideCloseFinished = () => {
                if(mPanel == null)
                    myManager.RegionMainPanel.OnCloseFinished(_isToMainmap: true);
                else
                    mPanel.FadeBack();
            };
        }

        GetNewMover();
        mDirection = GUIDirection.Right;
        FadeOut();
    }

    /// <summary>
    /// Main map button. After the rightward slide, the region main panel closes toward the main
    /// map.
    /// </summary>
    protected override void OnMainmapButtonClick()
    {
        intoDeck = false;
        isBackTomainmap = true;

        if (myManager.RegionMainPanel != null) {
            onInsideCloseFinished = () => {
                myManager.RegionMainPanel.OnCloseFinished(_isToMainmap: true);
            };
        }

        GetNewMover();
        mDirection = GUIDirection.Right;
        FadeOut();
    }

    /// <summary>
    /// Turns clicking on or off for every list button and for the header disc, main map and BGM
    /// buttons together.
    /// </summary>
    public override void AllowClick(bool _isAllow)
    {
        // Destroyed Unity objects compare equal to null, so this returns early when a popup or
        // shop callback arrives after the panel has been destroyed.
        if(this == null) return;
        
        if(buttons.Count > 0){
            foreach (var _button in buttons)
            {
                _button.AllowClick(_isAllow);
            }
        }
        btnHeadDisc.AllowClick(_isAllow);
        btnMainmap.AllowClick(_isAllow);
        btnMusic.AllowClick(_isAllow);
    }

    /// <summary>
    /// Shared start for every entry point. The panel starts hidden at alpha 0 and picks the list to
    /// build from mRegion and mSideStory. It then lays out the table and fades in after 0.135
    /// seconds. The Set... methods append to buttons and itemsMover.
    /// </summary>
    protected override void SetValueOnStart()
    {
        base.SetValueOnStart();

        btnMusic = myManager.RegionMainPanel.btnMusic;
        
        gameObject.GetComponent<UIPanel>().alpha = 0;
        itemsMover.Clear();

        // The scroll view is the nearest UIScrollView above the table. The tween, scroll bar and
        // drag code all use it.
        mScrollView = NGUITools.FindInParents<UIScrollView>(mTable.gameObject);

        transform.gameObject.SetActive(true);
        // Tomb lists events. Side_Story pins the head texture to headFixedPosition and lists one
        // story's chapters when a story is set, or all side stories otherwise. Any other region
        // lists its own chapters.
        if(mRegion == Region.Tomb) {
            SetValueOnEventChapters();
        }
        else if (mRegion == Region.Side_Story) {
            myManager.RegionMainPanel.regionHeadTexture.transform.localPosition = myManager.RegionMainPanel.headFixedPosition;

            if (mSideStory != null) {
                SetValueOnNormalChapters();
            }
            else {
                SetValueOnSideStoryChapters();
            }
        }
        else {
            SetValueOnNormalChapters();
        }

        // Repositioning now places the new buttons, so the entry tween reads their laid-out y and
        // z.
        mTable.repositionNow = true;
        mTable.Reposition();
       
        StartCoroutine(WaitForDataStreaming(0.135f));
    }

    /// <summary>
    /// Waits _time seconds after the list is built before showing the panel.
    /// </summary>
    protected override IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);
        FadeIn("edit...25/09/58");
    }

    /// <summary>
    /// Builds chapter buttons for the selected side story, or for mRegion when none is set, walking
    /// the list from its last entry. With 3 chapters, buttons 1, 2 and 3 show chapters 2, 1 and 0.
    /// Only the top button gets a status from IsNew, cast to DataStatus value 0 when new and 1
    /// otherwise; the rest are Clear.
    /// </summary>
    void SetValueOnNormalChapters()
    {
        List<Chapter> stages = mSideStory != null
            ? DynamicSingleton<DataManager>.Instance.FindChaptersBySideStory(mSideStory)
            : DynamicSingleton<DataManager>.Instance.FindChaptersByRegion(mRegion);

        int index = stages.Count - 1;
        for (int i = 0; i < stages.Count; i++)
        {
            var _button = FunctionBeta.CreatePrefab<GUIRegionChapterButton>(chapterButtonPrefab, mTable.transform);
            _button.name = (i + 1) + "_Chapter Menu Button";
            
            if(i == 0) {
                var _isNewData = (GUIRegionMainPanel.DataStatus)(stages[index].IsNew ? 0 : 1); 
                _button.SetValue(stages[index], _isNewData);
            }
            else
                _button.SetValue(stages[index], GUIRegionMainPanel.DataStatus.Clear);
            
            _button.onClicked = OnMenuButtonClick;
            
            buttons.Add(_button);
            // Only the first MAX_MOVE buttons get a slide-in tween; the table places later ones
            // without one.
            if(i < MAX_MOVE)
                itemsMover.Add(_button.Mover);

            index--;
        }

        // For a side story, the region head texture is loaded from Resources using the story's
        // image name.
        if (mSideStory != null)
        {
            string resource = "GUI/Region/Images/" + myManager.RegionMainPanel.FindSideStoryHeadImageName(mSideStory.Id);
            myManager.RegionMainPanel.regionHeadTexture.mainTexture = Resources.Load(resource) as Texture2D;
        }
    }

    /// <summary>
    /// Builds the Tomb list from events. The daily event takes key 0 when present, followed by
    /// season events and then one-time events on consecutive keys. A daily event, two season events
    /// and one one-time event give keys 0, 1, 2 and 3. A leaf event becomes a stage button for its
    /// first stage, and any other event becomes a chapter button.
    /// </summary>
    void SetValueOnEventChapters()
    {
        Dictionary<int, GUIRegionMenuFilter> items = new Dictionary<int, GUIRegionMenuFilter>();

        EventDetails dailyEvent = DynamicSingleton<DataManager>.Instance.DailyEvent;
        if (dailyEvent != null) {
            if (dailyEvent.IsLeaf) {
                items.Add(0, new GUIRegionStageMenuFilter(dailyEvent.Stages[0]));
            }else{
                items.Add(0, new GUIRegionChapterMenuFilter(dailyEvent));
            }
        }


        List<EventDetails> seasonEvents = DynamicSingleton<DataManager>.Instance.SeasonEvents;
        // Season keys start after the daily slot, or at 0 when there is no daily event.
        int i = dailyEvent == null ? 0 : 1;
        foreach (var seasonEvent in seasonEvents) {
            Debug.Log("debug all event :"+seasonEvent.Name);
            if(seasonEvent.IsLeaf){
                items.Add(i, new GUIRegionStageMenuFilter(seasonEvent.Stages[0]));
            }else{
                items.Add(i, new GUIRegionChapterMenuFilter(seasonEvent));
            }
            i+=1;
        }

        var oneTimeEvents = DynamicSingleton<DataManager>.Instance.OneTimeEvents;
        foreach (var onceEvent in oneTimeEvents)
        {
            Debug.Log("debug one time event :"+onceEvent.Name);
            if(onceEvent.IsLeaf){
                items.Add(i, new GUIRegionStageMenuFilter(onceEvent.Stages[0]));
            }else{
                items.Add(i, new GUIRegionChapterMenuFilter(onceEvent));
            }
            i+=1;
        }

        // The keys are consecutive from 0, so items[j] exists for each j below Count and the
        // buttons follow insertion order.
        for (int j = 0; j < items.Count; j++)
        {
            var _item = items[j];
            if (_item.ButtonType == GUIRegionMainPanel.ButtonType.Chapter) {
                var _button = FunctionBeta.CreatePrefab<GUIRegionChapterButton>(chapterButtonPrefab, mTable.transform);
                _button.name = (j + 1) + "_Chapter Menu Button";
                EventDetails Event = (EventDetails)_item.Value;
                
                // Only the top entry gets a new-or-not status, taken from the player's progress;
                // all others are Clear.
                if(j == 0){
                    var _isNewData = (GUIRegionMainPanel.DataStatus)(Event.IsNew(Player.Instance.UserProgress) ? 0 : 1);
                    _button.SetValue(Event, _isNewData);
                }
                else
                    _button.SetValue(Event, GUIRegionMainPanel.DataStatus.Clear);

                _button.onClicked = OnMenuButtonClick;
            
                buttons.Add(_button);
                if(j < MAX_MOVE)
                    itemsMover.Add(_button.Mover);
            }else{
                var _button =  FunctionBeta.CreatePrefab<GUIRegionStageButton>(stageButtonPrefab, mTable.transform);
                _button.name = (j + 1) + "_Stage Menu Button";
                EventStage _stage = (EventStage)_item.Value;

                if(j == 0){
                    // For a leaf event at the top, the status reflects whether its stage is the
                    // player's current stage.
                    var _dataNew = (GUIRegionMainPanel.DataStatus)(_stage.IsCurrentStage(Player.Instance.UserProgress) ? 0 : 1);
                    _button.SetValue(_stage, _dataNew);
                }
                else
                    _button.SetValue(_stage, GUIRegionMainPanel.DataStatus.Clear);
                
                _button.onClicked = OnMenuButtonClick;
            
                buttons.Add(_button);
                if(j < MAX_MOVE)
                    itemsMover.Add(_button.Mover);
            }
        }
    }

    /// <summary>
    /// Lists all side stories in reverse order, one chapter button each. Unlike the chapter lists,
    /// every button here gets its own IsNew status.
    /// </summary>
    void SetValueOnSideStoryChapters()
    {
        List<SideStory> chapters = DynamicSingleton<DataManager>.Instance.FindAllSideStories();
        
        int index = chapters.Count - 1;
        for (int i = 0; i < chapters.Count; i++)
        {
            var _button = FunctionBeta.CreatePrefab<GUIRegionChapterButton>(chapterButtonPrefab, mTable.transform);
            _button.name = (i + 1) + "_Side Story Menu Button";
            
            var _isNewData = (GUIRegionMainPanel.DataStatus)(chapters[index].IsNew ? 0 : 1); 
            _button.SetValue(chapters[index], _isNewData);
            _button.onClicked = OnMenuButtonClick;
            
            buttons.Add(_button);
            if(i < MAX_MOVE)
                itemsMover.Add(_button.Mover);

            index--;
        }
    }

    /// <summary>
    /// Slots always tween, with OnStartFinished on entry and OnCloseFinished on exit. The header
    /// image alpha and BGM button move play on a rightward entry, and on a leftward entry only for
    /// the first menu. On exit they play leftward only when heading to the deck or inventory and
    /// not the BGM menu, and they play on every rightward exit.
    /// </summary>
    protected override void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            PlaySlotOnTween(true, mDirection, OnStartFinished);

            if (mDirection == GUIDirection.Right)
            {
                if (mSideStory == null) {
                    PlayAlternativeMove(true, mDirection);
                    myManager.RegionMainPanel.PlayHeadImageAlphaOnTween(true);
                }
                else {
                    PlayAlternativeMove(true, mDirection);
                    myManager.RegionMainPanel.PlayHeadImageAlphaOnTween(true);
                }
            }
            else {
                if (isFirstMenu) {
                    PlayAlternativeMove(true, mDirection);
                    myManager.RegionMainPanel.PlayHeadImageAlphaOnTween(true);
                }
            }
        }
        else
        {
            PlaySlotOnTween(false, mDirection, OnCloseFinished);

            if (mDirection == GUIDirection.Left) {
                if (intoDeck && !intoBgmMenu) {
                    PlayAlternativeMove(false, mDirection);
                    myManager.RegionMainPanel.PlayHeadImageAlphaOnTween(false);
                }
            }
            else {
                if (mSideStory == null || isBackTomainmap) {
                    PlayAlternativeMove(false, mDirection);
                    myManager.RegionMainPanel.PlayHeadImageAlphaOnTween(false);    
                }
                
                if(mSideStory != null) {
                    PlayAlternativeMove(false, mDirection);
                    myManager.RegionMainPanel.PlayHeadImageAlphaOnTween(false);
                }
            }
        }
    }

    /// <summary>
    /// Moves the alternative BGM button in step with the slots, using the same in or out timing.
    /// Tomb and Side_Story lists get no such move.
    /// </summary>
    void PlayAlternativeMove(bool _isFadeIn, GUIDirection _direction)
    {
        if(mRegion == Region.Tomb || mRegion == Region.Side_Story)
            return;

        if(_isFadeIn)
            myManager.RegionMainPanel.PlayAltenativeBgmMoveOnTween(
                true, _direction, 
                slotMoveVal.durationIn, 
                slotMoveVal.delayIn, 
                slotMoveVal.curveIn);
        else
            myManager.RegionMainPanel.PlayAltenativeBgmMoveOnTween(
                false, _direction,
                slotMoveVal.durationOut,
                slotMoveVal.delayOut,
                slotMoveVal.curveOut);
    }

    /// <summary>
    /// Slides each mover horizontally, staggered by delaySpace. The last mover starts latest and
    /// fires _callback when it finishes. With delayIn 0.1 and delaySpace 0.05, three movers get
    /// delays 0.15, 0.20 and 0.25.
    /// </summary>
    protected override void PlaySlotOnTween(bool _isFadeIn, GUIDirection _direction, Action _callback)
    {
        // With no entry in itemsMover there is nothing to animate, so the callback runs at once;
        // every Set... method adds up to MAX_MOVE movers, so a region with no chapters reaches
        // here with none.
        if (itemsMover.Count == 0)
        {
            if (_callback != null)
                _callback();
            return;
        }
        var _lastItem = itemsMover[itemsMover.Count - 1];

        // Clearing first keeps an earlier completion from running alongside the new one.
        if(_lastItem.onFinished.Count > 0)
            _lastItem.onFinished.Clear();
        
        EventDelegate.Callback _complete = () => {
            
            if(_callback != null)
                _callback();
        };

        if (_isFadeIn)
        {
            // On entry, each item slides from the table's x offset plus the direction value to the
            // offset itself, keeping its y and z. With the table at local x -40, the offset is 40,
            // so items slide from 40 plus the direction value to 40.
            float _fromX = (float)_direction;
            var _delay = slotMoveVal.delayIn + slotMoveVal.delaySpace;

            var _xPos = Mathf.Abs(mTable.transform.localPosition.x);
            var _xFrom = _fromX + _xPos;
            
            for (int i = 0; i < itemsMover.Count; i++)
            {
                var _item = itemsMover[i];

                _item.duration = slotMoveVal.durationIn;
                _item.delay = _delay;
                _item.animationCurve = slotMoveVal.curveIn;
                _item.from = new Vector3(_xFrom, _item.transform.localPosition.y, _item.transform.localPosition.z);
                _item.to = new Vector3(_xPos, _item.transform.localPosition.y, _item.transform.localPosition.z);
                _item.enabled = true;
                // Restarts the tween from its new from value with the new delay.
                _item.ResetToBeginning();
                                
                _delay += slotMoveVal.delaySpace;
            }
        }
        else
        {
            // On exit, each item leaves from its current position for the offset plus the
            // direction value.
            var _delay = slotMoveVal.delayOut + slotMoveVal.delaySpace;
            
            var _xFrom = (float)_direction;
            var _xPos = Mathf.Abs(mTable.transform.localPosition.x);
            var _xTo = _xFrom + _xPos;
            
            for (int i = 0; i < itemsMover.Count; i++)
            {
                var _item = itemsMover[i];
                
                _item.duration = slotMoveVal.durationOut;
                _item.delay = _delay;
                _item.animationCurve = slotMoveVal.curveOut;
                _item.from = _item.transform.localPosition;
                _item.to = new Vector3(_xTo, _item.transform.localPosition.y, _item.transform.localPosition.z);
                _item.enabled = true;
                _item.ResetToBeginning();
                                
                _delay += slotMoveVal.delaySpace;
            }
        }
        
        _lastItem.SetOnFinished(_complete);
    }

    protected override void OnStartFinished()
    {
        StartCoroutine(FFPS_Finished());
    }

    /// <summary>
    /// After the frame ends, this enables dragging and the scroll bar, hooks the header and BGM
    /// handlers, counts a Tomb visit on the manager and re-enables input. The region main panel is
    /// notified only after a rightward entry, and onStartFinished runs last.
    /// </summary>
    protected override IEnumerator FFPS_Finished()
    {
        yield return new WaitForEndOfFrame();
        
        myManager.AddDragScrollView(mScrollView);
        mScrollView.verticalScrollBar.gameObject.SetActive(true);
        mScrollView.UpdateScrollbars(true);             
        btnHeadDisc.onClick = OnHeadDiscButtonClick;
        btnMainmap.onClick = OnMainmapButtonClick;
        btnMusic.onClicked = OnMusicButtonClick;
        
        if(mRegion == Region.Tomb)
            myManager.TomeCountTime++;
        
        AllowClick(true);
        if (mDirection == GUIDirection.Right && myManager.RegionMainPanel != null)
            myManager.RegionMainPanel.OnStartFinished();
        
        if(onStartFinished != null)
            onStartFinished();
    }
    
    /// <summary>
    /// Completes a close in order: the queued next panel opens, this object is destroyed (Unity
    /// does this at the end of the frame), and then the outer onCloseFinished runs.
    /// </summary>
    protected override void OnCloseFinished()
    {
        if(onInsideCloseFinished != null)
            onInsideCloseFinished();
        
        Destroy(gameObject);
        
        if(onCloseFinished != null)
            onCloseFinished();
    }

    /// <summary>
    /// Input stays off while the button's scale tween plays. A locked button plays the disc sound
    /// and re-enables input. An unlocked one routes by type, Chapter to the stage menu and Stage to
    /// the deck, and any other type throws.
    /// </summary>
    void OnMenuButtonClick(GUIRegionBaseButton _button)
    {
        AllowClick(false);
        
        if (_button.IsLocked)
        {
            mySound.DiscPlaySound(true);
            _button.PlayScaleOnTween(() => AllowClick(true));
        }
        else
        {
            mySound.OkPlaySound(true);
            _button.PlayScaleOnTween(() => {
                switch (_button.ButtonType)
                {
                    case GUIRegionMainPanel.ButtonType.Chapter:
                        OpenStageMenuPanel(_button);
                        break;
                    case GUIRegionMainPanel.ButtonType.Stage:
                        OpenDeckPanel(_button);
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            });
        }
    }

    /// <summary>
    /// The disc part toggles the music volume and returns input at once. The other part sets
    /// intoBgmMenu, creates the BGM menu panel and opens it for this region with no chapter once
    /// this panel has slid left and closed.
    /// </summary>
    void OnMusicButtonClick(bool _isDisc, GUIRegionAlternetiveBgmButton _button)
    {
        AllowClick(false);

        if (_isDisc) {
            mySound.OkPlaySound(true);
            _button.PlayMusicVolumeOnTween(null, _button.IsPlaying, null);
            AllowClick(true);
        }else{
            mySound.OkPlaySound(true);
            intoBgmMenu = true;
            _button.PlayMainScaleOnTween(() => {
                GUIRegionAlternativeBgmMenuPanel mPanel = myManager.RegionMainPanel.CreateAlternativeBgmMenuPanel();

                onInsideCloseFinished = () => {
                    mPanel.FadeIn(mRegion, (Chapter)null);
                };

                GetNewMover();
                mDirection = GUIDirection.Left;
                FadeOut();
            });
        }
    }

    /// <summary>
    /// Checks inventory weight first: with weight 105 against a maximum of 100, a warning appears
    /// instead. In that warning, Ok extends slots and Inventory opens the inventory, each once the
    /// dialog has closed; declining re-enables input. Otherwise the next panel is chosen by region
    /// and opens after this one slides left.
    /// </summary>
    void OpenStageMenuPanel(GUIRegionBaseButton _button)
    {
        if (DynamicSingleton<DataManager>.Instance.Inventory.GetWeight() > Player.Instance.MaxWeight) {
            var msg = myManager.CreateMessageTextBoxMainPanel();
            
            NGUITools.SetLayer(msg.gameObject, gameObject.layer);
            
            msg.FadeIn(GUIWarningType.Weight_Overflow);
            msg.onSelect = (conf, types) => {
                if (conf) {
                    if (types == GUIDialogButtonType.Ok) {
                        msg.onCloseFinished = () => RequestExtendSlot();
                        msg.FadeOut();
                    }
                    
                    if (types == GUIDialogButtonType.Inventory) {
                        msg.onCloseFinished = () => CreateInventoryPanel();
                        msg.FadeOut();
                    }
                }else {
                    msg.FadeOut();
                    msg.onCloseFinished = () => AllowClick(true);
                }
            };
        }else {
            if (onSelected != null) {
                onSelected();
            }
            intoDeck = false;

            // Tomb opens a stage menu for the event. In the side story list, a new chapter menu
            // panel opens for the chosen story. A side story's chapter, or any other region's
            // chapter, opens a stage menu.
            onInsideCloseFinished = () => {
                if(mRegion == Region.Tomb){
                    GUIRegionStageMenuPanel _mPanel = myManager.RegionMainPanel.CreateStageMenuPanel();
                    EventDetails _chapter = (EventDetails)_button.Value;
                    _mPanel.FadeIn(mRegion, _chapter);
                }else if (mRegion == Region.Side_Story) {
                    if(mSideStory == null){
                        GUIRegionChapterMenuPanel _mPanel = myManager.RegionMainPanel.CreateChapterMenuPanel();
                        var _chapter = (SideStory) _button.Value;
                        _mPanel.FadeIn(_chapter);
                    }else{
                        GUIRegionStageMenuPanel _mPanel = myManager.RegionMainPanel.CreateStageMenuPanel();
                        Chapter _chapter = (Chapter)_button.Value;
                        _mPanel.FadeIn(mRegion, _chapter);
                    }
                
                }else{
                    GUIRegionStageMenuPanel _mPanel = myManager.RegionMainPanel.CreateStageMenuPanel();
                    Chapter _chapter = (Chapter)_button.Value;
                    _mPanel.FadeIn(mRegion, _chapter);
                }
            };
            
            GetNewMover();
            mDirection = GUIDirection.Left;
            FadeOut();
        }
    }

    /// <summary>
    /// The rightward close fades the header. Then the inventory fades in and the region main panel
    /// closes without returning to the main map.
    /// </summary>
    void CreateInventoryPanel()
    {
        intoDeck = true;
        
        var inventoryPanel = myManager.CreateInventoryMainPanel();
        NGUITools.SetLayer(inventoryPanel.gameObject, gameObject.layer);
        onInsideCloseFinished = () => {
            inventoryPanel.FadeIn();
            myManager.RegionMainPanel.OnCloseFinished(_isToMainmap: false);
        };
        
        mDirection = GUIDirection.Right;
        FadeOut();
    }

    /// <summary>
    /// Checks a stage's stamina cost. A cost above the player's maximum brings up an OK-only
    /// notice. A cost above only the current stamina offers to buy stamina at StaminaPrice: with
    /// cost 12, maximum 50 and current 8, the offer appears. Otherwise onSelected runs and the deck
    /// panel opens after this one slides left.
    /// </summary>
    void OpenDeckPanel(GUIRegionBaseButton _button)
    {
        IStage _stage = (IStage)_button.Value;
        
        if (_stage.Stamina > Player.Instance.MaxStamina) {
            var _msg = PopupWindow.Show(NGUITools.GetRoot(gameObject),
                PopupWindow.Layout.OK_ONLY,
                posIndex: 1
            );
            _msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.over_max_stamina_head);
            _msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.over_max_stamina_text);
            _msg.onClosed = () => AllowClick(true);
        }
        else if (_stage.Stamina > Player.Instance.Stamina) {
            var msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), 
                PopupWindow.Layout.OK_CANCEL,
                posIndex: 1
            );
            
            msg.HeaderLabel = Localization.Get("stamina_not_header");
            msg.DescriptionLabel = Localization.Get("stamina_not_text").Replace("{price}", DynamicSingleton<DataManager>.Instance.StaminaPrice.ToString());
            // onClosed is set inside onSelected, so the chosen action runs after the popup has
            // closed.
            msg.onSelected = (ok) =>
            {
                msg.onClosed = () => {
                    if (ok)
                        RequestRaiseStamina();
                    else
                        AllowClick(true);
                };
            };
        }
        else
        {
            if (onSelected != null)
                onSelected();

            intoDeck = true;
            GUIDeckMainPanel _mPanel = myManager.CreateDeckMainPanel();
            onInsideCloseFinished = () =>
            {
                // Tomb stages are passed on as event stages; all others as Stage.
                if(mRegion == Region.Tomb)
                    _mPanel.FadeIn(mRegion, (EventStage)_stage);
                else{
                    Stage stage = (Stage)_stage;
                    _mPanel.FadeIn(mRegion, stage);
                }
                    
                myManager.RegionMainPanel.OnCloseFinished(_isToMainmap: false);
            };

            GetNewMover();
            mDirection = GUIDirection.Left;
            FadeOut();
        }
    }

    /// <summary>
    /// Buys inventory slots with diamonds. With a price of 50 and only 30 diamonds, the shop offer
    /// appears instead. A failed request shows the error, and OK retries by calling this method
    /// again. Success refreshes the inventory weight and the status bar, then re-enables input.
    /// </summary>
    void RequestExtendSlot()
    {
        int DEFAULT_PRICE = DynamicSingleton<DataManager>.Instance.ExtendSlotPrice;

        if(Player.Instance.Diamonds >= DEFAULT_PRICE){
            var loadBox = myManager.CreateLoadingBox();
            loadBox.FadeIn();
            DynamicSingleton<DataManager>.Instance.ExtendSlot((error) => {
                loadBox.FadeOut();
                if(error != null) {
                    var msg = PopupWindow.Show(NGUITools.GetRoot(gameObject),
                        PopupWindow.Layout.OK_CANCEL,
                        posIndex: 1
                    );

                    msg.HeaderLabel = error;
                    msg.DescriptionLabel = "try again ?";
                    msg.onSelected = (ok) => {
                        msg.onClosed = () => {
                            if (ok)
                                RequestExtendSlot();
                            else
                                AllowClick(true);
                        };
                    };
                }else{
                    headTitle.UpdateInventoryWeight();
                    myManager.PlayerStatusBar.UpdateValue();
                    AllowClick(true);
                }
            });
        }else{
            var msg = PopupWindow.Show(NGUITools.GetRoot(gameObject),
                 PopupWindow.Layout.OK_CANCEL,
                posIndex: 1
            );
            msg.HeaderLabel = Localization.Get("melodianstone_not_header");
            msg.DescriptionLabel = Localization.Get("melodianstone_not_text");
            msg.onSelected = (_ok) => {
                msg.onClosed = () => {
                    if(_ok)
                        OpenMelodainStoneShop();
                    else
                        AllowClick(true);
                };
            };
        }
    }

    /// <summary>
    /// Follows the same flow as RequestExtendSlot, for stamina. It checks diamonds against
    /// StaminaPrice, asks the manager to raise stamina behind a loading box, and offers a retry on
    /// error or the shop when diamonds are short.
    /// </summary>
    void RequestRaiseStamina()
    {
        int DEFAULT_PRICE = DynamicSingleton<DataManager>.Instance.StaminaPrice;

        if(Player.Instance.Diamonds >= DEFAULT_PRICE) {
            var loadingBox = myManager.CreateLoadingBox();
            loadingBox.FadeIn();
            
            myManager.RaiseBlueStamina(error => {
                loadingBox.FadeOut();
                
                if(error != null) {
                    var msgPop = PopupWindow.Show(NGUITools.GetRoot(gameObject), 
                        PopupWindow.Layout.OK_CANCEL,
                        posIndex: 1
                    );
                    
                    msgPop.HeaderLabel = error;
                    msgPop.DescriptionLabel = Localization.Get("try_again_message");
                    msgPop.OKLabel = Localization.Get("ok_label");
                    msgPop.CancelLabel = Localization.Get("cancel_label");
                    msgPop.onSelected = (_ok) => {
                        msgPop.onClosed = () => {
                            if (_ok)
                                RequestRaiseStamina();
                            else
                                AllowClick(true);
                        };
                    };
                }else{
                    myManager.PlayerStatusBar.UpdateValue();
                    AllowClick(true);
                }
            });
        }else{
            var msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), 
                PopupWindow.Layout.OK_CANCEL,
                posIndex: 1
            );
            msg.HeaderLabel = Localization.Get("melodianstone_not_header");
            msg.DescriptionLabel = Localization.Get("melodianstone_not_text");
            msg.onSelected = (_ok) => {
                msg.onClosed = () => {
                    if(_ok)
                        OpenMelodainStoneShop();
                    else
                        AllowClick(true);
                };
            };
        }
    }

    /// <summary>
    /// Opens the shop over the UI root. Each purchase refreshes the status bar, and closing the
    /// shop returns input to this panel.
    /// </summary>
    void OpenMelodainStoneShop()
    {
        var shop = MelodianStoneShop.Show(NGUITools.GetRoot(gameObject), true);
        shop.onBuySuccess = () => {
            myManager.PlayerStatusBar.UpdateValue();
        };
        shop.onCloseFinished = () => AllowClick(true);
    }
}
