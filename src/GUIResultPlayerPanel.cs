/*
 * Runs the player's stage-result screen. Init reads the stage summary from DataManager, fills the
 * coin, combo, exp and level labels with the player's pre-stage values, and parks the sliding rows
 * off-screen. It then builds one slot per dropped item after their sprites load, and raises
 * onInitialized. FadeIn wires the skip button, slides the rows in (except on the first result),
 * and plays the row scale tweens one at a time. It then fills the exp bar level by level through
 * the server's level-up list, with a level-up panel between levels, and finally animates the item
 * slots. mPlayerIndex and isSkiped are shared by these coroutines and callbacks, and skipping
 * jumps everything to its final values.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GUIResultPlayerPanel : MonoBehaviour
{
    #region - enum - 
    /// <summary>
    /// Tags a scale row; the HighestCombo row is skipped unless the stage summary's isComboNewHigh
    /// is true.
    /// </summary>
    public enum ItemType
    {
        Coin = 0,
        Combo,
        HighestCombo,
        Exp
    };
    #endregion
    #region - class -
    [System.Serializable]
    public class InnerItemMovementValue
    {
        public TweenPosition mover;

        public Vector3 left = new Vector3(-850f, 0f, 0f);
        public Vector3 center = new Vector3(0f, 0f, 0f);
        public Vector3 right = new Vector3(850f, 0f, 0f);
    }

    [System.Serializable]
    public class InnerItemScaleValue
    {
        public AudioSource scaleAudio;
        public TweenScale scaler;
        public GUIPingpongScaleValue scaleVal;

        public ItemType type;
    }

    [System.Serializable]
    public class InnerNewBestValue
    {
        public TweenAlpha alpher;
        public GUIAlphaOnceValue alphaVal;

        /// <summary>
        /// Zero scale keeps the badge unseen while its object is active.
        /// </summary>
        public void Init()
        {
            alpher.transform.localScale = Vector3.zero;
            alpher.gameObject.SetActive(true);
        }
        public void Play()
        {
            // Disabling before copying the values and re-enabling afterwards restarts the tween
            // with the new settings; ResetToBeginning then rewinds it to from.
            if (alpher.enabled)
                alpher.enabled = false;

            alpher.style = alphaVal.style;
            alpher.duration = alphaVal.duration;
            alpher.delay = alphaVal.delay;
            alpher.animationCurve = alphaVal.curve;
            alpher.from = alphaVal.from;
            alpher.to = alphaVal.to;
            alpher.enabled = true;
            alpher.ResetToBeginning();
        }
        public void Stop()
        {
            // Disabling and rewinding leaves the badge at the tween's start value.
            alpher.enabled = false;
            alpher.ResetToBeginning();
        }
    }
    #endregion
    #region - field - 
    /// <summary>
    /// Item 출현 Animation x, y delay 조정
    /// </summary>
    public GUISlotScrollMoveValue itemMoveVal;
    /// <summary>
    /// Row i's mover goes to itemsMover[i], and GetPosition reads itemsPosVal[i], so both
    /// collections must keep the same order.
    /// </summary>
    public InnerItemMovementValue[] itemsPosVal;
    /// <summary>
    /// Played in array order by PlayResultAnimations, so this order is the on-screen sequence.
    /// </summary>
    public InnerItemScaleValue[] resultAnimations;
    public InnerNewBestValue newBestAnimation;

    public AudioSource playerExpUpSound;

    public UIGrid dropItemGrid;

    public UILabel comboLabel;
    public UILabel coinLabel;
    public UILabel stageExpLabel;
    public UILabel playerLevelLabel;
    public UILabel playerExpLabel;
    public UILabel playerPercentLabel;


    public UISprite resultExpTubeSprite;

    public GUIResultMsgLevelup msgLevelupPanel;
    public GUILevelupTextPlus levelupTextPlus;

    public GameObject itemSlotPrefab;
    /// <summary>
    /// Created only in the sprite-provider callback of SetValueOnStart, one per dropped item; it
    /// stays unset when nothing dropped, so each use checks countItems first.
    /// </summary>
    GUIResultItemDroppedSlot[] itemSlots;

    public GameObject fullcardPrefab;
    public GameObject msgTextBoxPrefab;

    private GUIResultBackgroundManager myManager;
    private GUIMainSound mySound;

    private GUIResultSkipButton btnSkip;
    private GUIResultUnderButton btnUnder;

    private GUIHeadBarResult headStatusBar;


    /// <summary>
    /// Server level-up entries for this stage, ending with the player's final state; a run with two
    /// level-ups has three entries.
    /// </summary>
    private List<UserLevelUpInfo> myUserLevelupInfo;

    /// <summary>
    /// Entry being animated; PlayerExpCounting advances it each time the bar reaches that entry's
    /// end, and OpenLevelupPanel reads this entry and the one before it.
    /// </summary>
    private int mPlayerIndex;
    /// <summary>
    /// Last valid index into myUserLevelupInfo; three entries give 2.
    /// </summary>
    private int mFinalPlayerIndex;
    /// <summary>
    /// Set once by OnSkipAnimation; the coroutines and the level-up close handler check it to stop
    /// normal playback.
    /// </summary>
    private bool isSkiped;
    private bool isInitialized;

    /// <summary>
    /// Movers in itemsPosVal order; the last one carries the completion callback in
    /// PlayItemsMoveOnTween.
    /// </summary>
    private List<TweenPosition> itemsMover = new List<TweenPosition>();

    /// <summary>
    /// PlayerExpCounting uses this value squared as the seconds per level; the default 1.0 gives
    /// one second.
    /// </summary>
    public float playerExpDurationPerLevel = 1.0f;

    /// <summary>
    /// Raised once the panel is ready, which may be after one or two asynchronous sprite loads.
    /// </summary>
    public System.Action onInitialized;
    /// <summary>
    /// Raised only after the under button reports that its fade-in finished at the end of the start
    /// sequence.
    /// </summary>
    public System.Action onStartFinished;
    public System.Action onCloseFinished;
    public System.Action onInsideCloseFinished;
    /// <summary>
    /// Receives each item-detail box right after its FadeIn call, before its select handler is
    /// attached.
    /// </summary>
    public System.Action<GUIMsgMainTextBox> onMsgPopUp;

    /// <summary>
    /// When true, the panel stays active after init, rows start at their left positions, and FadeIn
    /// goes straight to the scale animations without sliding.
    /// </summary>
    private bool isFirstResult;
    /// <summary>
    /// Number of dropped items; it gates every access to itemSlots.
    /// </summary>
    private int countItems;

    /// <summary>
    /// Side the rows slide from or to, passed to GetPosition.
    /// </summary>
    private GUIDirection mDirection;

    /// <summary>
    /// Fetched lazily from playerLevelLabel on the first level-up.
    /// </summary>
    private TweenScale mPlayerLevelScaler;
    private TweenColor mPlayerLevelColorTweener;
    #endregion
    #region - method - 
    /// <summary>
    /// Must run before FadeIn, because SetValueOnStart fills myManager, btnSkip, btnUnder and
    /// headStatusBar, which FadeIn and the later steps use.
    /// </summary>
    public void Init(bool _isFirstResult)
    {
        isFirstResult = _isFirstResult;
        SetValueOnStart();
    }

    public void FadeIn()
    {
        if (!this.gameObject.activeSelf)
            this.transform.gameObject.SetActive(true);

        // Calls the private string overload; its argument is only returned and the result is
        // ignored here.
        FadeIn("edit..20/07/58");
    }

    public void FadeOut()
    {
        AllowClick(false);
        // Rebuilds itemsMover from itemsPosVal before the result main panel fades out.
        GetNewMover();
        mDirection = GUIDirection.Right;
        myManager.ResultMainPanel.FadeOut();
    }
    void GetNewMover()
    {
        // Clearing first keeps one mover per row instead of appending duplicates.
        itemsMover.Clear();

        for (int i = 0; i < itemsPosVal.Length; i++)
        {
            itemsMover.Add(itemsPosVal[i].mover);
        }
    }
    public void AllowClick(bool _isAllow)
    {
        // Unity's overloaded equality reports a destroyed component as null, so callbacks that
        // arrive after destruction return here.
        if (this == null)
            return;
        if (btnUnder != null)
            btnUnder.AllowClick(_isAllow);
        // itemSlots exists only when items dropped, so it is guarded by countItems.
        if (countItems > 0)
        {
            foreach (GUIResultItemDroppedSlot slots in itemSlots)
            {
                slots.AllowClick(_isAllow);
            }
        }
    }

    private void SetValueOnStart()
    {
        // Both singletons must exist before Init; the skip button, under button and header bar all
        // come from the background manager.
        myManager = Singleton<GUIResultBackgroundManager>.Instance;
        mySound = Singleton<GUIMainSound>.Instance;
        btnSkip = myManager.ResultMainPanel.btnSkip;
        btnUnder = myManager.ResultMainPanel.btnUnder;
        headStatusBar = myManager.HeadStatusBar;
        newBestAnimation.Init();
        // Get userLevelup infomation from server
        myUserLevelupInfo = DynamicSingleton<DataManager>.Instance.StagePassedSummary.userLevelUpInfos;
        // Get Max Playerindex
        mFinalPlayerIndex = myUserLevelupInfo.Count - 1;

        // Get Combo and coin of player
        coinLabel.text = "+" + DynamicSingleton<DataManager>.Instance.StagePassedSummary.coins.ToString("#,0");
        // "#,0" inserts the culture's group separator, so 12345 shows as 12,345 in an English
        // culture.
        comboLabel.text = DynamicSingleton<DataManager>.Instance.StagePassedSummary.highestCombo.ToString("#,0");
        stageExpLabel.text = "+" + DynamicSingleton<DataManager>.Instance.StagePassedSummary.exp.ToString("#,0");

        // Set featuring if not null and non default
        var mFeaturing = DynamicSingleton<DataManager>.Instance.SelectedFeaturing;
        // A friend's featuring is treated as no featuring, so no featuring image is loaded for it.
        if (mFeaturing == null)
            myManager.ResultMainPanel.Featuring = null;
        else
            myManager.ResultMainPanel.Featuring = mFeaturing.isFriend ? null : mFeaturing;

        // Player Exp Set
        var player = Player.Instance;

        // Float casts avoid integer division, so 450 of 1000 exp gives 0.45, which P0 shows as
        // 45%.
        var percentVal = (float)player.Exp / (float)player.NextLevelExp;
        resultExpTubeSprite.fillAmount = percentVal;
        playerExpLabel.text = player.Exp.ToString("#,0") + " / " + player.NextLevelExp.ToString("#,0");
        playerLevelLabel.text = "LV." + player.Level.ToString("#,0");
        playerPercentLabel.text = percentVal.ToString("P0");

        // Non-first results start right of center, and PlayItemsMoveOnTween slides them in from
        // there.
        mDirection = isFirstResult ? GUIDirection.Left : GUIDirection.Right;
        int i;

        for (i = 0; i < itemsPosVal.Length; i++)
        {
            itemsMover.Add(itemsPosVal[i].mover);

            // Parks each row at its start side until FadeIn slides it.
            itemsMover [i].transform.localPosition = GetPosition(mDirection, i);
        }

        // Create Item Prefabs if List not null
        // Items Prefabs
        var itemDroped = DynamicSingleton<DataManager>.Instance.StagePassedSummary.itemDrops;
        // willItemDroped gives each slot's type in display order, while itemDroped keeps batons,
        // phantom keys and items in separate lists.
        var willItemDroped = DynamicSingleton<DataManager>.Instance.StagePassedSummary.willDropItems;
        countItems = itemDroped.Count;
        if (countItems > 0)
        {
            itemSlots = new GUIResultItemDroppedSlot[itemDroped.Count];
            // Slots are built only after the sprites arrive, so OnInitialized is raised from
            // inside this callback.
            SpriteProviderFactory.Instance.GetSpriteProvider(
                itemDroped, (SpriteProvider<object> sp) =>
                {
                    // One cursor per typed list, with each slot's type choosing which list to
                    // consume next; types Baton, Item, Baton take batons[0], items[0] and
                    // batons[1].
                    int itemIndex = 0;
                    int batonIndex = 0;
                    int phantomkeyIndex = 0;
                    for (int j = 0; j < itemSlots.Length; j++)
                    {
                        itemSlots [j] = FunctionBeta.CreatePrefab<GUIResultItemDroppedSlot>(
                            itemSlotPrefab, dropItemGrid.transform);
                        itemSlots [j].name = j + 1 + "_Item Dropped Result Slot";
                        var mType = willItemDroped [j].ItemType;

                        // All four baton box types read the baton list, and the type is passed on
                        // so the slot can tell the boxes apart.
                        if (mType == DropItemType.GoldenBatonBox || mType == DropItemType.SilverBatonBox ||
                            mType == DropItemType.CopperBatonBox || mType == DropItemType.EpicBatonBox)
                        {
                            var baton = itemDroped.batons [batonIndex];
                            itemSlots [j].SetValueOnItemSlot(baton, sp.GetSprite(baton), mType);
                            batonIndex++;
                        }

                        if (mType == DropItemType.PhantomKeyCard)
                        {
                            var phantomkey = itemDroped.phantomKeys [phantomkeyIndex];
                            itemSlots [j].SetValueOnItemSlot(phantomkey, sp.GetSprite(phantomkey));
                            phantomkeyIndex++;
                        }

                        if (mType == DropItemType.ItemBag)
                        {
                            var item = itemDroped.items [itemIndex];
                            itemSlots [j].SetValueOnItemSlot(item, sp.GetSprite(item));
                            
                            itemIndex++;
                        }

                        itemSlots [j].onClicked = OnItemSlotClick;
                        itemSlots [j].onPressed = OnItemSlotPress;
                    }

                    // The featuring image needs a second asynchronous load, and OnInitialized
                    // waits for it.
                    if (myManager.ResultMainPanel.Featuring != null)
                    {
                        // Featuring image get on this place
                        // when get the image then setting featuring image
                        var list = new List<Character>();
                        list.Add(myManager.ResultMainPanel.Featuring.shared);
                        SpriteProviderFactory.Instance.GetSpriteProvider(
                            list, (SpriteProvider<Character> image) =>
                            {
                                myManager.ResultMainPanel.FeaturingImage =
                                    image.GetSprite(myManager.ResultMainPanel.Featuring.shared);
                                OnInitialized();
                            });
                    }
                    else
                    {
                        // OnInitialized sets the same active state right after this.
                        this.transform.gameObject.SetActive(isFirstResult);
                        OnInitialized();
                    }
                });
        }
        else
        {
            // Without drops no slots are built, but the featuring image is still loaded when
            // present.
            if (myManager.ResultMainPanel.Featuring != null)
            {
                // Featuring image get on this place
                // when get the image then setting featuring image
                var list = new List<Character>();
                list.Add(myManager.ResultMainPanel.Featuring.shared);
                SpriteProviderFactory.Instance.GetSpriteProvider(
                    list, (SpriteProvider<Character> image) =>
                    {
                        myManager.ResultMainPanel.FeaturingImage =
                                image.GetSprite(myManager.ResultMainPanel.Featuring.shared);
                        OnInitialized();
                    });
            }
            else
            {
                OnInitialized();
            }
        }
    }
    void OnInitialized()
    {
        // Only the first result stays visible after init; the others stay inactive until FadeIn
        // activates them.
        this.transform.gameObject.SetActive(isFirstResult);
        isInitialized = true;
        if (onInitialized != null)
            onInitialized();
    }
    private string FadeIn(string _msg)
    {
        // Skipping is possible from the start of the sequence; FFPS_Finished or OnSkipAnimation
        // removes the handler again.
        btnSkip.onClicked = OnSkipAnimation;
        btnSkip.AllowClick(true);
        PlayOnTween(true);
        return _msg;
    }
        
    private void PlayExpUpSound()
    {
        playerExpUpSound.Play();
    }

    private void StopExpUpSound()
    {
        playerExpUpSound.Stop();
    }

    private void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            // The first result skips the row slide and starts the scale animations at once.
            if (isFirstResult)
            {
                StartAnimation(OnStartFinished);
            }
            else
            {
                // The scale animations begin only after the last row reaches center.
                PlayItemsMoveOnTween(true, mDirection, () =>
                    {
                        StartAnimation(OnStartFinished);
                    });
            }
        }
        else
        {
            // The false branch loads the main map scene instead of animating.
            DynamicSingleton<SceneLoader>.Instance.LoadMainMapScene();
        }
    }
    /// <summary>
    /// Slides every row between its side position and center with staggered delays; with delayIn
    /// 0.1 and delaySpace 0.05, three rows start at 0.1, 0.15 and 0.2 seconds.
    /// </summary>
    private void PlayItemsMoveOnTween(bool _isFadeIn, GUIDirection _direction, System.Action _callback = null)
    {
        // Removes the last row's old finish callbacks so repeated calls do not fire earlier
        // callbacks again.
        if (itemsMover[itemsMover.Count - 1].onFinished.Count > 0)
        {
            itemsMover[itemsMover.Count - 1].onFinished.Clear();
        }
        var callback = new EventDelegate.Callback( 
            () =>
        {
            if (_callback != null)
                _callback();
        });
        var i = 0;
        if (_isFadeIn)
        {
            var delayVal = itemMoveVal.delayIn;
            foreach (var items in itemsMover)
            {                
                items.enabled = true;                
                items.duration = itemMoveVal.durationIn;
                items.delay = delayVal;
                items.animationCurve = itemMoveVal.curveIn;
                items.from = GetPosition(_direction, i);
                items.to = GetPosition(GUIDirection.Center, i);
                items.ResetToBeginning();
                delayVal += itemMoveVal.delaySpace;
                i++;
            }
        }
        else
        {
            var delayVal = itemMoveVal.delayOut;
            foreach (var items in itemsMover)
            {                
                items.enabled = true;
                items.duration = itemMoveVal.durationOut;
                items.delay = delayVal;
                items.animationCurve = itemMoveVal.curveOut;
                // Fading out reverses the path, from center to the given side.
                items.from = GetPosition(GUIDirection.Center, i);
                items.to = GetPosition(_direction, i);
                items.ResetToBeginning();                
                delayVal += itemMoveVal.delaySpace;
                i++;
            }
        }

        // The callback sits on the last row, which has the largest delay, so it fires once all
        // rows with equal durations have finished.
        itemsMover[itemsMover.Count - 1].AddOnFinished(callback);
    }
    private Vector3 GetPosition(GUIDirection _direction, int _index)
    {
        // Unmatched directions fall back to the left position after the log in the default case.
        Vector3 returnVal = itemsPosVal[_index].left;
        switch (_direction)
        {
        case GUIDirection.Left:
            returnVal = itemsPosVal[_index].left;
            break;
        case GUIDirection.Center:
            returnVal = itemsPosVal[_index].center;
            break;
        case GUIDirection.Right:
            returnVal = itemsPosVal[_index].right;
            break;
        default:
            Debug.Log("case not match!!");
            break;
        }
        return returnVal;
    }

    private void OnStartFinished()
    {
        // The coroutine defers the end-of-sequence work to the end of the current frame.
        StartCoroutine(FFPS_Finished());
    }
    IEnumerator FFPS_Finished()
    {
        yield return new WaitForEndOfFrame();
        // After a skip, OnSkipAnimation has already unwired the skip button.
        if (!isSkiped)
        {
            btnSkip.onClicked = null;
            btnSkip.AllowClick(false);
        }
        // fill underButton
        btnUnder.onClicked = OnUnderButtonClick;
        

        if (DynamicSingleton<DataManager>.Instance.StagePassedSummary.isComboNewHigh)
            newBestAnimation.Play();

        // Copies the final level-up entry into Player so it matches the server once the sequence
        // ends.
        UserLevelUpInfo mInfo = myUserLevelupInfo [myUserLevelupInfo.Count - 1];
        Player mPlayer = Player.Instance;
        mPlayer.Exp = mInfo.exp;
        mPlayer.NextLevelExp = mInfo.nextLevelExp;
        mPlayer.MaxReputation = mInfo.reputation;
        mPlayer.Level = mInfo.level;

        if (DynamicSingleton<DataManager>.Instance.StagePassedSummary != null)
            mPlayer.Coins += DynamicSingleton<DataManager>.Instance.StagePassedSummary.coins;

        btnUnder.NameLabel = Localization.Get(LocalizeRuntimeMenu.Instance.complete);
        btnUnder.FadeIn();
        // Item and under-button clicks come back only after the under button reports that its
        // fade-in is complete.
        btnUnder.onStartFinished = () =>
        {
            AllowClick(true);
            if (onStartFinished != null)
                onStartFinished();
        };
    }
    void OnCloseFinished()
    {
        if (onInsideCloseFinished != null)
            onInsideCloseFinished();
        this.transform.gameObject.SetActive(false);
        if (onCloseFinished != null)
            onCloseFinished();
    }

    private void StartAnimation(System.Action _callback)
    {
        StartCoroutine(PlayResultAnimations(_callback));
    }
    private void OnSkipAnimation()
    {
        // The flag makes later clicks do nothing and tells the running coroutines to stop.
        if (!isSkiped)
        {
            isSkiped = true;
            StopExpUpSound();
            btnSkip.onClicked = null;
            btnSkip.AllowClick(false);
            AllowClick(false);
            mySound.OkPlaySound(true);
            bool isNewBest = DynamicSingleton<DataManager>.Instance.StagePassedSummary.isComboNewHigh;

            for (int i = 0; i < resultAnimations.Length; i++)
            {
                // Clearing onFinished first keeps the PlayResultAnimations callbacks from firing;
                // setting the factor to 1 jumps the tween to its end.
                resultAnimations[i].scaler.onFinished.Clear();
                resultAnimations[i].scaler.tweenFactor = 1.0f;
                resultAnimations[i].scaler.enabled = false;
                bool isNewBestImage = resultAnimations[i].type == ItemType.HighestCombo;
                // The HighestCombo row keeps its start scale unless the combo is a new high.
                if (isNewBestImage && !isNewBest)
                {
                    continue;
                }
                resultAnimations[i].scaler.transform.localScale = Vector3.one;
            }

            UserLevelUpInfo mInfo = myUserLevelupInfo [mFinalPlayerIndex];
            // Shows the last entry's values at once; 800 of 1000 exp fills the bar to 0.8.
            var expPercentval = (float)mInfo.exp / (float)mInfo.nextLevelExp;
            playerExpLabel.text = mInfo.exp.ToString("#,0") + " / " + mInfo.nextLevelExp.ToString("#,0");
            playerPercentLabel.text = EnhancedMath.RoundDown(expPercentval, 2).ToString("P0");
            resultExpTubeSprite.fillAmount = expPercentval;
            headStatusBar.ExpPercent = expPercentval;
            headStatusBar.Coin = Player.Instance.Coins + DynamicSingleton<DataManager>.Instance.StagePassedSummary.coins;
            // If level-ups remain unshown, one level-up panel goes straight from the
            // second-to-last entry to the final one, and the item slots play after it closes.
            if (mPlayerIndex < mFinalPlayerIndex)
            {
                mPlayerIndex = mFinalPlayerIndex;
                OpenLevelupPanel(() =>
                    {
                        if (countItems > 0)
                        {
                            // The last slot's finish ends the sequence through OnStartFinished.
                            itemSlots [itemSlots.Length - 1].onPlayFinished = OnStartFinished;
                            foreach (var items in itemSlots)
                            {
                                items.StartAnimation();
                            }
                        }
                        else
                        {
                            OnStartFinished();
                        }
                    });
            }
            else
            {
                if (countItems > 0)
                {
                    itemSlots [itemSlots.Length - 1].onPlayFinished = OnStartFinished;
                    foreach (var items in itemSlots)
                    {
                        items.StartAnimation();
                    }
                }
                else
                {
                    OnStartFinished();
                }
            }
        }
    }
    /// <summary>
    /// Plays each scale row in turn, waiting frame by frame until that row's tween reports
    /// completion, and stops early on skip. It then counts exp and finally plays the item slots, or
    /// calls _callback directly when nothing dropped.
    /// </summary>
    private IEnumerator PlayResultAnimations(System.Action _callback = null)
    {
        bool mFinish = false;
        for (int i = 0; i < resultAnimations.Length; i++)
        {
            if (isSkiped)
                break;
            // Reset per row, so each wait loop waits only for the current row's tween.
            mFinish = false;
            bool isNewBest = resultAnimations[i].type == ItemType.HighestCombo;
            if (isNewBest && !DynamicSingleton<DataManager>.Instance.StagePassedSummary.isComboNewHigh)
            {
                continue;
            }

            PlayResultItemAnimationOnTween(resultAnimations[i], () =>
                {
                    Debug.Log("Tween " + (i + 1) + " Is :" + resultAnimations[i].type.ToString());
                    // The coin row's finish is when the header shows the coins earned in the
                    // stage.
                    if (resultAnimations[i].type == ItemType.Coin)
                    {
                        headStatusBar.Coin = Player.Instance.Coins +
                        DynamicSingleton<DataManager>.Instance.StagePassedSummary.coins;
                    }

                    // if true, call next animation
                    mFinish = true;
                });
            // wait until last animation finished
            while (!mFinish)
            {
                // A skip leaves the wait at once, because OnSkipAnimation has cleared the tween's
                // callback and mFinish would never become true.
                if (isSkiped)
                    break;
                yield return null;
            }
        }
        // when animations is finish, play player exp count
        if (!isSkiped)
            StartCoroutine(PlayerExpCounting(() =>
                {
                    if (countItems > 0)
                    {
                        // The last slot's finish hands control to _callback, which ends the
                        // sequence.
                        if (_callback != null)
                            itemSlots [itemSlots.Length - 1].onPlayFinished = _callback;
                        foreach (var items in itemSlots)
                        {
                            items.StartAnimation();
                        }
                    }
                    else
                    {
                        _callback();
                    }
                }));
    }

    /// <summary>
    /// Copies the scale tuning into the tween, restarts it and sets its finish callback; the sound
    /// plays at once, without waiting for the tween's delay.
    /// </summary>
    private void PlayResultItemAnimationOnTween(InnerItemScaleValue _val, System.Action _callback = null)
    {
        if (_val.scaler.onFinished.Count > 0)
        {
            // Prevents callbacks left from an earlier play from firing again.
            _val.scaler.onFinished.Clear();
        }
        var callback = new EventDelegate.Callback(() =>
            {
                if (_callback != null)
                    _callback();
            });

        _val.scaler.duration = _val.scaleVal.duration;
        _val.scaler.delay = _val.scaleVal.delay;
        _val.scaler.animationCurve = _val.scaleVal.curve;
        _val.scaler.from = _val.scaleVal.from;
        _val.scaler.to = _val.scaleVal.to;
        _val.scaler.enabled = true;
        _val.scaler.ResetToBeginning();
        _val.scaler.SetOnFinished(callback);
        _val.scaleAudio.Play();
    }
    private void OnUnderButtonClick()
    {
        AllowClick(false);
        mySound.OkPlaySound(true);
        // Fades out the under button, then After_Most fades out the rows and the main panel.
        btnUnder.FadeOut();
        After_Most();
    }
    private void After_Most()
    {
        // ItemsPart FadeOut
        mDirection = GUIDirection.Left;
        FadeOut();
    }

    private void OnItemSlotClick(GUIResultItemDroppedSlot _slot)
    {
        // Clicks stay off while the detail box is open; its close handler turns them back on.
        AllowClick(false);
        mySound.OkPlaySound(true);
        OpenMsgBoxItemDetail(_slot);
    }

    private void OnItemSlotPress(GUIResultItemDroppedSlot _slot)
    {
        // Only slots without item details, meaning batons and phantom keys, open a full card when
        // pressed.
        if (_slot.ItemDetails == null)
        {
            if (_slot.BatonItem != null)
            {
                OpenProfile(_slot.BatonItem);
            }
            if (_slot.PhantomkeyItem != null)
            {
                OpenProfile(_slot.PhantomkeyItem);
            }
        }
    }


    private void OpenMsgBoxItemDetail(GUIResultItemDroppedSlot _slot)
    {
        // The box is created under this panel and moved to its layer so the same camera renders
        // it.
        var msgTextBox = FunctionBeta.CreatePrefab<GUIMsgMainTextBox> (msgTextBoxPrefab, gameObject);
        NGUITools.SetLayer(msgTextBox.gameObject, gameObject.layer);
        if (_slot.BatonItem != null)
        {
            msgTextBox.FadeIn(_slot.BatonItem, _slot.Image, DynamicSingleton<DataManager>.Instance.StagePassedSummary, 0);
        }
        if (_slot.PhantomkeyItem != null)
        {
            msgTextBox.FadeIn(_slot.PhantomkeyItem, _slot.Image, DynamicSingleton<DataManager>.Instance.StagePassedSummary, 0);
        }
        if (_slot.ItemDetails != null)
        {
            msgTextBox.FadeIn(_slot.Item, _slot.Image, DynamicSingleton<DataManager>.Instance.StagePassedSummary, 1);
        }

        if (onMsgPopUp != null)
            onMsgPopUp(msgTextBox);

        // On select the box fades out, and its close either opens the sell confirmation or
        // restores clicks. Otherwise the box is not faded here, and clicks return only when its
        // close finishes.
        msgTextBox.onSelect = (bool select, GUIDialogButtonType type) =>
        {
            if (select)
            {
                msgTextBox.onCloseFinished = () =>
                {
                    if (type == GUIDialogButtonType.Sell)
                    {
                        OpenMsgBoxSellConfirm(_slot);
                    }
                    else
                    {
                        AllowClick(true);
                    }
                };
                msgTextBox.FadeOut();
            }
            else
            {
                msgTextBox.onCloseFinished = () =>
                {
                    AllowClick(true);
                };
            }
        };
    }

    /// <summary>
    /// Asks for sale confirmation. On Ok, the sale goes through myManager, and the slot is marked
    /// sold when the manager's coin callback runs.
    /// </summary>
    private void OpenMsgBoxSellConfirm(GUIResultItemDroppedSlot _slot)
    {
        AllowClick(false);
        var msg = FunctionBeta.CreatePrefab<GUIMsgMainTextBox> (msgTextBoxPrefab, gameObject);
        NGUITools.SetLayer(msg.gameObject, gameObject.layer);

        if (_slot.PhantomkeyItem != null)
        {
            msg.FadeIn(_slot.PhantomkeyItem, GUIAlertType.Sell);
        }
        if (_slot.BatonItem != null)
        {
            msg.FadeIn(_slot.BatonItem, GUIAlertType.Sell);
        }
        if (_slot.ItemDetails != null)
        {
            msg.FadeIn(_slot.Item, 1, GUIAlertType.Sell);
        } 
        msg.onSelect = (bool isSelect, GUIDialogButtonType mType) =>
        {
            if (isSelect)
            {
                msg.onCloseFinished = () =>
                {
                    if (mType == GUIDialogButtonType.Ok)
                    {
                        if (_slot.PhantomkeyItem != null)
                        {
                            myManager.SellItems(_slot.PhantomkeyItem, (int coin) =>
                                {
                                    _slot.SoldOut();
                                }, true);
                        }  
                        if (_slot.BatonItem != null)
                        {
                            myManager.SellItems(_slot.BatonItem, (int coin) =>
                                {
                                    _slot.SoldOut();
                                }, true);
                        }  
                        if (_slot.ItemDetails != null)
                        {
                            myManager.SellItems(_slot.Item, 1, (int coin) =>
                                {
                                    _slot.SoldOut();
                                }, true);
                        }
                    }
                    // Clicks come back right after the sale request, without waiting for it to
                    // complete.
                    AllowClick(true);
                };
                msg.FadeOut();
            }
            else
            {
                msg.onCloseFinished = () =>
                {
                    AllowClick(true);
                };
            }
        };
    }

    private void OpenProfile(PhantomKey _phantomkey)
    {
        AllowClick(false);
        mySound.OkPlaySound(true);
        // Create new prefab, when click item
        var fullCard = FunctionBeta.CreatePrefab<GUIFullCardMainPanel> (fullcardPrefab, gameObject);
        NGUITools.SetLayer(fullCard.gameObject, gameObject.layer);
        // Clicks come back when the full card finishes closing.
        fullCard.onCloseFinished = () =>
        {
            AllowClick(true);
        };
        fullCard.FadeIn(_phantomkey);
    }  
    private void OpenProfile(Baton _baton)
    {
        AllowClick(false);
        mySound.OkPlaySound(true);
        // Create new prefab, when click item
        var fullCard = FunctionBeta.CreatePrefab<GUIFullCardMainPanel> (fullcardPrefab, gameObject);
        NGUITools.SetLayer(fullCard.gameObject, gameObject.layer);
        fullCard.onCloseFinished = () =>
        {
            AllowClick(true);
        };
        fullCard.FadeIn(_baton);
    }  

    /// <summary>
    /// Fills the exp bar for the entry at mPlayerIndex. For the first entry it starts from the
    /// player's pre-stage fraction, and for later entries from 0. With Exp 300/1000 and an entry of
    /// 800/1000, the fill runs from 0.3 to 0.8; at countTime 0.5 it shows 550 / 1,000. At the end
    /// of an entry it opens the level-up panel, and that panel's close starts a new run for the
    /// next entry.
    /// </summary>
    private IEnumerator PlayerExpCounting(System.Action _callback = null)
    {
        // Play "ExpUp" sound
        PlayExpUpSound();
        float countTime = 0.0f;
        while (!isSkiped)
        {
            UserLevelUpInfo currentInfo = myUserLevelupInfo [mPlayerIndex];
            float start = (mPlayerIndex == 0 ? (float)(Player.Instance.Exp) / (float)(Player.Instance.NextLevelExp) : 0);
            float end = (float)currentInfo.exp / (float)currentInfo.nextLevelExp;
            float duration = playerExpDurationPerLevel * playerExpDurationPerLevel;
            // countTime can pass 1 on the last frame, but Mathf.Lerp clamps its parameter, so
            // target stops at end.
            countTime += Time.deltaTime / duration;
            float target = Mathf.Lerp(start, end, countTime);
            playerExpLabel.text = (currentInfo.nextLevelExp * target).ToString("#,0") + " / " + currentInfo.nextLevelExp.ToString("#,0");
            playerPercentLabel.text = EnhancedMath.RoundDown(target, 2).ToString("P0");
            resultExpTubeSprite.fillAmount = target;
            headStatusBar.ExpPercent = target;
            if (countTime >= 1)
            {
                // Moving past the final entry ends counting, and the callback below runs.
                // Otherwise this run ends, and the level-up panel continues the sequence.
                if (++mPlayerIndex > mFinalPlayerIndex)
                    break;
                else
                {
                    OpenLevelupPanel(_callback);
                    yield break;
                }
            }			
            yield return null;
        }
        countTime = 0;
        // After a skip, OnSkipAnimation drives the rest, so the callback is left out.
        if (_callback != null && !isSkiped)
        {
            StopExpUpSound();
            _callback();
        }
    }
    /// <summary>
    /// Needs mPlayerIndex of at least 1, because the panel shows the previous entry and the new
    /// one; the skip button stays disabled while it is open.
    /// </summary>
    private void OpenLevelupPanel(System.Action _callback)
    {
        if (btnSkip.onClicked != null)
            btnSkip.AllowClick(false);
        StopExpUpSound();
        msgLevelupPanel.onCloseFinished = () =>
        {
            // Counting resumes only when not skipped; otherwise, and after the last level-up shown
            // on skip, the callback moves on.
            if (!isSkiped && mPlayerIndex <= mFinalPlayerIndex)
            {
                if (btnSkip.onClicked != null)
                    btnSkip.AllowClick(true);

                StartCoroutine(PlayerExpCounting(_callback));
            }
            else
            {
                _callback();
            }

            
            // Applies the new level's stamina and adds the full new maximum to the current
            // stamina, then updates the header and label.
            Player.Instance.MaxStamina = myUserLevelupInfo [mPlayerIndex].stamina;
            Player.Instance.Stamina += Player.Instance.MaxStamina;
            headStatusBar.Level = myUserLevelupInfo [mPlayerIndex].level;
            playerLevelLabel.text = "LV." + myUserLevelupInfo [mPlayerIndex].level.ToString("#,0");
            PlayerLevelScaleColorOnTween(()=>{
                levelupTextPlus.Play();
            });
        };
        msgLevelupPanel.FadeIn(myUserLevelupInfo [mPlayerIndex - 1], myUserLevelupInfo [mPlayerIndex]);
    }
    /// <summary>
    /// Pulses the level label on each level-up and calls _callback when the scale tween finishes.
    /// </summary>
    private void PlayerLevelScaleColorOnTween(System.Action _callback = null)
    {
        if (mPlayerLevelColorTweener == null)
        {
            mPlayerLevelColorTweener = playerLevelLabel.GetComponent<TweenColor>();
        }
        if (mPlayerLevelScaler == null)
        {
            mPlayerLevelScaler = playerLevelLabel.GetComponent<TweenScale>();
        }
        // Old callbacks are cleared so levelupTextPlus plays once per level-up.
        if (mPlayerLevelScaler.onFinished.Count > 0)
        {
            mPlayerLevelScaler.onFinished.Clear();
        }
        var callback = new EventDelegate.Callback(() =>
            {
                if (_callback != null)
                    _callback();
            });
        // The color tween runs only while the label is not already at its target color, so later
        // level-ups only pulse the scale.
        if (playerLevelLabel.color != mPlayerLevelColorTweener.to)
        {
            mPlayerLevelColorTweener.enabled = true;
            mPlayerLevelColorTweener.ResetToBeginning();
        }

        mPlayerLevelScaler.enabled = true;
        mPlayerLevelScaler.ResetToBeginning();
        mPlayerLevelScaler.AddOnFinished(callback);
    }

    /// <summary>
    /// True once OnInitialized has run, which can be after asynchronous sprite loads.
    /// </summary>
    public bool IsInitialized { get { return isInitialized; } }
    #endregion
}
