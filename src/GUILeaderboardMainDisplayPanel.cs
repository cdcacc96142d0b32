/*
 * Drives a leaderboard display panel with three views (world boss battle, spending and max combo)
 * and animates it in and out with NGUI tweens. The public FadeIn stores the battle leaderboard and
 * league and calls SetValueOnStart, which builds fourteen rank slots, fills them and the reward
 * slots, then starts a coroutine that waits one frame end plus 0.135 s before the protected
 * FadeIn(string) sets the countdown and plays the entry chain. When the chain ends, FFPS_Finished
 * moves the slots under the grid and turns clicks on. A tab button click plays the exit slide,
 * asks DataManager for that leaderboard, refills slots and rewards in a WaitingForSetup coroutine
 * and then plays the entry slide. State shared between these steps includes the season field that
 * every season check writes, the rankSlotMovers list that the staggered slide reads, and
 * cacheLeagueTime with isStopLeagueCalculated, which steer the one countdown coroutine.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUILeaderboardMainDisplayPanel : GUIBaseFadePanel
{
    #region ENUM
    /// <summary>
    /// Views of the panel. Each tab button carries one of these in buttonType. The value picks
    /// which timeout overlay shows and which side the cover image slides to: Spending goes left,
    /// Battle stays centered, MaxCombo goes right.
    /// </summary>
    public enum PanelType
    {
        Spending,
        Battle,
        MaxCombo,
    }
    /// <summary>
    /// Result of the three season checks. Not_League means the season object is null. Playing means
    /// StartTime &lt;= now &lt; EndTime. TimeOut means now has reached EndTime. UpComing covers
    /// every remaining case, i.e. now is before StartTime.
    /// </summary>
    public enum Season
    {
        Not_League,
        UpComing,
        Playing,
        TimeOut,
    }
    #endregion

    #region CONST
    public const string DEFAULT_REWARD_IMAGE = "GUI/Reward/default_item_reward";
    /// <summary>
    /// Number of rank row slots created once in SetValueOnStart and reused by every view. A
    /// leaderboard with more ranks shows only its first fourteen; with fewer, the leftover slots
    /// are hidden or left inactive.
    /// </summary>
    private const int MAX_RANK_ITEM_SLOT = 14;
    private const int MAX_RANK_MOVER = 7;
    private const float MILLI_PER_SECOND = 1000f;
    /// <summary>
    /// Cover shown for the battle view when the remote cover download reports an error. Like the
    /// two paths below, it is loaded from Resources at first use and kept in a cache field.
    /// </summary>
    private const string BATTLE_DEFAULT_COVER_IMAGE = "GUI/Region/Images/UNDEAD";
    private const string COMBO_COVER_IMAGE = "GUI/LeaderBoard/Images/MAX COMBO COVER";
    private const string SPENDING_COVER_IMAGE = "GUI/LeaderBoard/Images/SPEND MS COVER";
    #endregion

    #region FIELD
    #region Serialize
    //------------------------------
    // unity editor tab transform
    private Season season;
    /// <summary>
    /// Tween components that the Play*OnTween methods retarget and restart. Each one pairs with the
    /// value object of the same prefix below, which supplies start and end, in and out durations,
    /// delays and curves.
    /// </summary>
    public TweenScale middleScaler;
    public TweenAlpha middleAlpher;
    public TweenAlpha mainBackgroundAlpher;
    public TweenPosition topPanelsMover;
    public TweenPosition bottomPanelsMover;
    public TweenPosition timeRemainMover;
    public TweenPosition coverImagePanelMover;
    public TweenAlpha damageGoalAlpher;
    public TweenPosition battleBonusMover;
    public TweenPosition chartHeadMover;
    public TweenPosition topRewardPanelMover;
    public TweenPosition bottomRewardPanelMover;
    //-------------------------------
    // value tab transform
    public GUIScaleValue middleScaleVal;
    public GUIAlphaValue middleAlphaVal;
    public GUIAlphaValue mainBackgroundAlphaVal;
    public GUIMoveValue topPanelsMoveVal;
    public GUIMoveValue bottomPanelsMoveVal;
    public GUIMoveValue timeRemainMoveVal;
    /// <summary>
    /// Holds left, center and right positions instead of a start and an end. GetCoverImagePosition
    /// picks the side from the direction that PlayChangTypeAnimation derives from the view type.
    /// </summary>
    public GUIMultiDirectionMoveValue coverImagePanelMoveVal;
    public GUIAlphaValue damageGoalAlphaVal;
    public GUIMoveValue battleBonusMoveVal;
    /// <summary>
    /// Used by PlayRanksSlotOnTween for the whole staggered chain: delayIn or delayOut is the first
    /// mover's delay, and delaySpace is added for each following mover.
    /// </summary>
    public GUISlotScrollMoveValue rankSlotMoveVal;
    public GUIMoveValue topRewardPanelMoveVal;
    public GUIMoveValue bottomRewardPanelMoveVal;
    //-------------------------------
    // all transform position
    public Transform[] startHideItems;
    /// <summary>
    /// Slot layout starts from this grid's local y and cellHeight. The slots are created under the
    /// scroll view and are moved under this grid only in FFPS_Finished, which then calls
    /// Reposition.
    /// </summary>
    public UIGrid mGrid;
    /// <summary>
    /// Found in SetValueOnStart as an ancestor of mGrid. It is the first parent of new slots, the
    /// panel used for visibility checks in GetNewSlotMover, and is reset before each incoming view
    /// slide.
    /// </summary>
    private UIScrollView mScrollView;

    //--------------------------------
    // header label
    public UITexture coverImageTexture;
    public UILabel damageGoalLabel;
    public UILabel leagueTopLabel;
    public UILabel leagueTopRemainingTimeLabel;
    //--------------------------------
    // reward slot
    public GUILeaderboardDisplaySpecialRewardSlot specialRewardSlot;
    /// <summary>
    /// Filled in order from the season's rank reward list. Slot i takes class i from a three-entry
    /// Gold, Silver, Copper array, so a fill needs i below 3.
    /// </summary>
    public GUILeaderboardDisplayRankRewardSlot[] rankRewardSlots;
    //--------------------------------
    // leaderboard button
    public GUILeaderboardDisplayButton[] leaderboardButtons;
    //--------------------------------
    // battle bonus
    public Transform battleBonusPanels;
    public UILabel battleBonusTimeLabel;
    public UILabel battleBonusPercentLabel;
    public Transform spendingTimeoutPanels;
    public Transform battleTimeoutPanels;
    public Transform maxcomboTimeOutPanel;


    //---------------------------------
    // less root transform
    public UILabel headLeagueLabel;
    public UISprite swordDamageGoalSprite;

    //--------------------------------
    // rank item slot
    public GameObject rankItemSlotPrefab;
    /// <summary>
    /// Null until SetValueOnStart allocates the fourteen slots. GetNewSlotMover and the spending
    /// and combo setups check it for null before looping.
    /// </summary>
    private GUILeaderboardDisplayUserRankInfoSlot[] rankItemSlots;

    //--------------------------------
    // msg reward panel
    public GUILeaderboardMsgRewardPanel msgRewardPanel;
    #endregion

    // leaderboard stamina main panel
    private GUILeaderboardStaminaMainPanel leaderboardStaminaPanel;
    /// <summary>
    /// Set true only when SetValueOnStart had to create the stamina panel itself. Only in that case
    /// does the entry chain call its FadeIn.
    /// </summary>
    private bool isNewLeaderboardStaminaPanel;
    /// <summary>
    /// Battle data. It is replaced whenever the battle view reloads, and the deck panel receives
    /// this leaderboard when a battle is entered.
    /// </summary>
    private WorldBossLeaderboard mWorldbossLeaderboard;
    private WorldBossLeague mWorldbossLeague;
    /// <summary>
    /// Rank entry of the shown slot that reports IsMyRank. It is reset to null before each refill,
    /// so it stays null when the player is not among the first fourteen ranks. Reward slots read it
    /// to mark the player's reward.
    /// </summary>
    private LeaderboardRank playerRankingStill;    

    // cover image cache
    private UnityEngine.Texture2D cacheBattleCover;
    /// <summary>
    /// With cacheBattleCover above, these textures are loaded from Resources at first use and
    /// reused on later view switches for the life of the panel.
    /// </summary>
    private UnityEngine.Texture2D cacheComboCover;
    private UnityEngine.Texture2D cacheSpendingCover;

    // request cache
    private GUIEvolutionLoading loadingBox;
    /// <summary>
    /// Checked inside the cover download callback when the result arrives, not when the request is
    /// made. The spending and combo setups set it false, so a battle cover that arrives late does
    /// not replace their fixed covers. The battle setup sets it back to true before asking again.
    /// </summary>
    private bool isRequestImage = true;

    // league timer cache
    private TimeSpan leagueDateTimeRemiaining;
    /// <summary>
    /// Absolute server time in milliseconds that the countdown runs toward: the season's StartTime
    /// when upcoming, its EndTime otherwise. LeagueTimeSpanCalculating subtracts
    /// Server.CurrentTimeMillis from it on every frame.
    /// </summary>
    private long cacheLeagueTime;

    // battle bonus
    private float cacheBattleBonusTime;
    /// <summary>
    /// A single enumerator created in SetValueOnStart. SetStartBattleBonusTime stops this same
    /// object before starting it, so one object is never run twice at once. The spending and combo
    /// setups stop it.
    /// </summary>
    private IEnumerator battleBonusCoroutine;

    //------------------------------------
    public bool isInGameTutorial;
    /// <summary>
    /// Ordered movers for the staggered rank slide. Setup code fills it with chartHeadMover first,
    /// then the movers of at most the first six filled slots. GetNewSlotMover rebuilds it from the
    /// visible slots before an exit slide.
    /// </summary>
    private List<TweenPosition> rankSlotMovers = new List<TweenPosition>();

    /// <summary>
    /// Set in FFPS_Finished. It ends the per-frame stamina panel loop in StaminaPanelUpdating.
    /// </summary>
    private bool isStopStaminaPanelUpdate = false;
    /// <summary>
    /// Read by the countdown coroutine once per frame after its yield. StopLeagueTime sets it, and
    /// SetStartLeagueTime clears it.
    /// </summary>
    private bool isStopLeagueCalculated = false;
    private static Action cra;
    #endregion
    //----------------------------------------------------------------------------------------------------

    #region INTERFACE
    public void SetEnableEveryButton(bool status)
    {
        // Toggles the reward slots and the tab buttons only. Unlike AllowClick, it leaves the head
        // disc and main map buttons as they are.
        foreach (GUILeaderboardDisplayRankRewardSlot reward in rankRewardSlots)
        {
            reward.AllowClick(status);
        }
        
        foreach (GUILeaderboardDisplayButton button in leaderboardButtons)
        {
            button.AllowClick(status);
        }

        specialRewardSlot.AllowClick(status);
    }

    /// <summary>
    /// Returns the first tab button whose type is Battle, or null when none has that type.
    /// </summary>
    public GUILeaderboardDisplayButton GetWorldBossBattleButton()
    {
        foreach (GUILeaderboardDisplayButton button in leaderboardButtons)
        {
            if (button.buttonType == PanelType.Battle)
            {
                return button;
            }
        }
        return null;
    }

    /// <summary>
    /// World position of the first Battle tab button. Returns Vector3.zero when there is none, a
    /// value that is also a valid position.
    /// </summary>
    public Vector3 GetWorldBossBattleButtonPos()
    {
        foreach (GUILeaderboardDisplayButton button in leaderboardButtons)
        {
            if (button.buttonType == PanelType.Battle)
            {
                return button.transform.position;                
            }
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Applies to every button of Battle type, not only the first.
    /// </summary>
    public void SetEnableWorldBossBattleButton(bool status)
    {
        foreach (GUILeaderboardDisplayButton button in leaderboardButtons)
        {
            if (button.buttonType == PanelType.Battle)
            {
                button.AllowClick(status);
            }
        }
    }

    /// <summary>
    /// Entry point. Both objects are stored before SetValueOnStart reads them. When the league is
    /// non-null, SetValueOnStart reads the leaderboard's Ranks without a null check, so a
    /// leaderboard must be given with it.
    /// </summary>
    public void FadeIn(WorldBossLeaderboard _leaderboard, WorldBossLeague _league)
    {
	
        mWorldbossLeaderboard = _leaderboard;
        mWorldbossLeague = _league;
        SetValueOnStart();
    }

    /// <summary>
    /// Turns off clicks and starts the reverse tweens. OnCloseFinished, reached when the middle
    /// scale tween ends, destroys the panel. The head title object is destroyed at once rather than
    /// at the end of the tween.
    /// </summary>
    public void FadeOut()
    {
        AllowClick(false);
        PlayOnTween(false);
        if (headTitle != null)
            Destroy(headTitle.gameObject);
    }
    #endregion

    #region METHOD
    /// <summary>
    /// Runs once, 0.135 s after the end of the frame in which SetValueOnStart ran. It sets the top
    /// label and countdown for the battle season, shows the start items and plays the entry chain.
    /// The message comes back unchanged.
    /// </summary>
    protected override string FadeIn(string _msg)
    {
        // top and bottom panels
        topPanelsMover.transform.localPosition = topPanelsMoveVal.start;
        bottomPanelsMover.transform.localPosition = bottomPanelsMoveVal.start;

        //***************************************
        // for setup display
        bool _isActiveBattleBonus = false;
        // Besides returning the season, this call writes the season field, which
        // VerifyAfterTopMoved reads once the top panels finish moving.
        switch (BattleCurrentSeason(mWorldbossLeague))
        {
            // No league: the countdown and bonus stay off. damageGoalAlpher keeps the inactive
            // state set in SetValueOnStart.
            case Season.Not_League:
                leagueTopLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.next_round);
                leagueTopRemainingTimeLabel.text = "--:--:--";
                _isActiveBattleBonus = false;
                Debug.Log("League Is Empty!!!");
                break;
            case Season.UpComing:
                leagueTopLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.next_round);
                // Before the season starts, the countdown targets its start. During play it
                // targets the end.
                cacheLeagueTime = mWorldbossLeague.StartTime;
                damageGoalAlpher.gameObject.SetActive(false);
                _isActiveBattleBonus = true;
                break;
            case Season.Playing:
                leagueTopLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.time_remaining);
                cacheLeagueTime = mWorldbossLeague.EndTime;
                // Remaining bonus in seconds. The bonus coroutine lowers it by Time.deltaTime each
                // frame. The bonus panel itself is only shown later, by VerifyAfterTopMoved.
                cacheBattleBonusTime = mWorldbossLeaderboard.BonusRemainingSeconds;                
                if (cacheBattleBonusTime > 0)
                {
                    SetStartBattleBonusTime();
                }
                damageGoalAlpher.gameObject.SetActive(true);                
                _isActiveBattleBonus = true;
                break;
            // The labels show dashes here. The timeout overlay is switched on later, by
            // VerifyAfterTopMoved.
            case Season.TimeOut:
                leagueTopLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.next_round);
                leagueTopRemainingTimeLabel.text = "--:--:--";
                damageGoalAlpher.gameObject.SetActive(false);
                _isActiveBattleBonus = false;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        if (_isActiveBattleBonus)
        {
            if (season != Season.Not_League)
            {
                // league time
                leagueDateTimeRemiaining = TimeSpan.FromMilliseconds(cacheLeagueTime);
                string frmDays = string.Format("{0} DAY(S) {1:00}:{2:00}:{3:00}",
                    leagueDateTimeRemiaining.Days, leagueDateTimeRemiaining.Hours, leagueDateTimeRemiaining.Minutes, leagueDateTimeRemiaining.Seconds);
                leagueTopRemainingTimeLabel.text = frmDays;
                SetStartLeagueTime();
            }
        }

        // Makes the start items visible again after SetValueOnStart hid them.
        HideStartItems(false);
        // start fade in animation
        PlayOnTween(true);

        return _msg;
    }


    /// <summary>
    /// Rebuilds the exit slide list from chartHeadMover plus only those slots the scroll panel
    /// reports as visible. Slots scrolled out of view do not animate, and the chain's finish
    /// callback lands on the last visible slot.
    /// </summary>
    private void GetNewSlotMover()
    {
        rankSlotMovers.Clear();

        rankSlotMovers.Add(chartHeadMover);

        if (rankItemSlots != null)
        {
            foreach (GUILeaderboardDisplayUserRankInfoSlot trans in rankItemSlots)
            {
                // Needs mScrollView, which is set in SetValueOnStart.
                if(trans.VerifyIsInVisibility(mScrollView.panel))
                    rankSlotMovers.Add(trans.Mover);
            }
        }

    }


    protected override void OnHeadDiscButtonClick()
    {
        // The handler is removed before the fade so a second click during the exit tween cannot
        // start another close. FFPS_Finished is the only place that assigns it.
        btnHeadDisc.onClick = null;
        if (myManager.LeaderboardMainPanel != null)
            onInsideCloseFinished = () => { myManager.LeaderboardMainPanel.OnCloseFinished(true); };

        FadeOut();
    }

    protected override void OnMainmapButtonClick()
    {
        btnMainmap.onClick = null;
        if (myManager.LeaderboardMainPanel != null)
            onInsideCloseFinished = () => { myManager.LeaderboardMainPanel.OnCloseFinished(true); };

        FadeOut();
    }

    /// <summary>
    /// Covers the close buttons, reward slots and tab buttons. The buttons that close the panel are
    /// null-checked; the other widgets are assumed present.
    /// </summary>
    public override void AllowClick(bool _isAllow)
    {
        // Unity's overloaded comparison is true for a destroyed component, so a popup or tween
        // callback that arrives after Destroy returns here instead of touching dead widgets.
        if (this == null)
            return;

        if (btnHeadDisc != null)
            btnHeadDisc.AllowClick(_isAllow);
        if (btnMainmap != null)
            btnMainmap.AllowClick(_isAllow);

        specialRewardSlot.AllowClick(_isAllow);

        foreach (GUILeaderboardDisplayRankRewardSlot reward in rankRewardSlots)
        {
            reward.AllowClick(_isAllow);
        }

        foreach (GUILeaderboardDisplayButton button in leaderboardButtons)
        {
            button.AllowClick(_isAllow);
        }
    }

    /// <summary>
    /// Builds the panel before its entry animation. It registers the panel with the manager, puts
    /// every tween target at its start, creates and fills the rank slots, fills rewards, cover and
    /// header for the battle view, wires the tab buttons, then schedules FadeIn(string).
    /// </summary>
    protected override void SetValueOnStart()
    {
        base.SetValueOnStart();
        myManager.LeaderBoardDisplayMainPanel = this;

        // updating stamina panel
        if (myManager.LeaderboardStaminaMainPanel == null)
        {
            // A stamina panel is created only when the manager has none. The flag lets the entry
            // chain fade in only a panel created here.
            isNewLeaderboardStaminaPanel = true;
            leaderboardStaminaPanel = myManager.CreateLeaderboardStaminaMainPanel();
        }

        // set init value
        middleScaler.transform.localScale = middleScaleVal.start;
        middleAlpher.GetComponent<UIWidget>().alpha = middleAlphaVal.start;
        mainBackgroundAlpher.GetComponent<UIWidget>().alpha = mainBackgroundAlphaVal.start;

        battleBonusMover.transform.localPosition = battleBonusMoveVal.start;

        bottomRewardPanelMover.transform.localPosition = bottomRewardPanelMoveVal.start;
        // Kept inactive until the bottom panels finish moving in. The entry chain then activates
        // it and slides it up.
        bottomRewardPanelMover.gameObject.SetActive(false);

        topRewardPanelMover.transform.localPosition = topRewardPanelMoveVal.start;

        battleBonusPanels.gameObject.SetActive(false);
        damageGoalAlpher.gameObject.SetActive(false);

        // Hidden until FadeIn(string) shows them again, so nothing shows through during the 0.135
        // s wait.
        HideStartItems(true);
        transform.gameObject.SetActive(true);

        // Calls ResettingLayer on the stamina panel on every frame until FFPS_Finished sets the
        // stop flag, then one last time.
        StartCoroutine(StaminaPanelUpdating());

        // short cut
        coverImageTexture.mainTexture = null;
        // The scroll view is an ancestor of the grid, and new slots are parented to it.
        // FFPS_Finished moves them under the grid later.
        mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);
        rankSlotMovers.Clear();        

        //---------------------------
        // init chart display
        rankItemSlots = new GUILeaderboardDisplayUserRankInfoSlot[MAX_RANK_ITEM_SLOT];
        // Each slot sits one cellHeight below the previous one, starting at the grid's y, at x =
        // -750, where the rank slide starts. For example, grid y 100 and cellHeight 60 give 100,
        // 40, -20 and so on down to the fourteenth slot.
        float _sY = mGrid.transform.localPosition.y;
        float _space = mGrid.cellHeight;
        for (int i = 0; i < rankItemSlots.Length; i++)
        {
            rankItemSlots[i] = FunctionBeta.CreatePrefab<GUILeaderboardDisplayUserRankInfoSlot>(rankItemSlotPrefab, mScrollView.transform);
            rankItemSlots[i].transform.localPosition = new Vector3(-750f, _sY, 0f);
            // Names run from "1_Rank Item Slot" to "14_Rank Item Slot", matching the rank order.
            rankItemSlots[i].name = (i + 1) + "_Rank Item Slot";
            rankItemSlots[i].gameObject.SetActive(false);
            _sY -= _space;
        }

        Season _season = BattleCurrentSeason(mWorldbossLeague);
        switch (_season)
        {
            case Season.Not_League:
                for (int i = 0; i < rankItemSlots.Length; i++)
                {
                    rankItemSlots[i].gameObject.SetActive(false);
                }
                break;
            default:
                // With ranks present, only the first min(count, 14) slots are filled and shown.
                // Slots beyond the count stay inactive from the creation loop.
                if (mWorldbossLeaderboard.Ranks.Count > 0)
                {
                    for (int i = 0; i < rankItemSlots.Length; i++)
                    {
                        if (i < mWorldbossLeaderboard.Ranks.Count)
                        {
                            rankItemSlots[i].gameObject.SetActive(true);
                            LeaderboardRank _rank = mWorldbossLeaderboard.Ranks[i];
                            rankItemSlots[i].SetValueOnUserRankInfo(_rank);
                            if (rankItemSlots[i].IsMyRank)
                            {
                                playerRankingStill = rankItemSlots[i].RankInfo;
                                Debug.Log("Your Ranking :" + playerRankingStill.User.username + " Rank :" + playerRankingStill.Rank);
                            }

                            // Only the first six filled slots join the slide. The rest get no
                            // tween and are placed by mGrid.Reposition in FFPS_Finished.
                            if (i < 6)
                            {
                                rankSlotMovers.Add(rankItemSlots[i].Mover);
                            }
                        }
                    }
                }
                else
                {
                    // With an empty rank list, all fourteen slots are shown and filled through the
                    // index overload instead of rank data.
                    for (int i = 0; i < rankItemSlots.Length; i++)
                    {
                        rankItemSlots[i].SetValueOnUserRankInfo(i);
                        rankItemSlots[i].gameObject.SetActive(true);
                        if (i < 6)
                        {
                            rankSlotMovers.Add(rankItemSlots[i].Mover);
                        }
                    }
                }
                break;
        }

        #region REMOVE
        // For any non-null leaderboard, whatever the season, the rank fill is run again. It then
        // sets the bonus text and the damage goal and, when a league exists, the header, the cover
        // download and both reward areas.
        if (mWorldbossLeaderboard != null)
        {
            Debug.Log("Has Leaderboard Ranks: "+mWorldbossLeaderboard.Ranks.Count);
            if (mWorldbossLeaderboard.Ranks.Count > 0)
            {
                for (int i = 0; i < rankItemSlots.Length; i++)
                {
                    if (i < mWorldbossLeaderboard.Ranks.Count)
                    {
                        rankItemSlots[i].gameObject.SetActive(true);
                        LeaderboardRank _rank = mWorldbossLeaderboard.Ranks[i];
                        rankItemSlots[i].SetValueOnUserRankInfo(_rank);
                        if (rankItemSlots[i].IsMyRank)
                        {
                            playerRankingStill = rankItemSlots[i].RankInfo;
                            Debug.Log("Your Ranking :" + playerRankingStill.User.username + " Rank :" + playerRankingStill.Rank);
                        }

                        if (i < 6)
                        {
                            rankSlotMovers.Add(rankItemSlots[i].Mover);
                        }
                    }
                }
            }
            else
            {
                for (int i = 0; i < rankItemSlots.Length; i++)
                {
                    rankItemSlots[i].SetValueOnUserRankInfo(i);
                    rankItemSlots[i].gameObject.SetActive(true);
                    if (i < 6)
                    {
                        rankSlotMovers.Add(rankItemSlots[i].Mover);
                    }
                }
            }
            // bonus
            battleBonusPercentLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.recent_bonus) + " +" + mWorldbossLeaderboard.Bonus.ToString("P0");
            // damage goal
            SetSwordDamageGoal(mWorldbossLeaderboard);
            // display panel
            if (mWorldbossLeague != null)
            {
                // header

                SetHeadLeagueName();
                // cover image
                StartCoverImagLoader(mWorldbossLeague);
                // reward display
                StartSpecialRewardImageLoader();
                // Rewards are filled after the rank slots so InitCheckPlayerRank sees the
                // playerRankingStill found during the fill.
                StartRankRewardImageLoder();
            }
        }
        #endregion

        // leaderboard button
        foreach (GUILeaderboardDisplayButton button in leaderboardButtons)
        {
            // Every tab button is reset and routed to the same click handler, which branches on
            // the button's type.
            button.InitSet();
            button.onClicked = new Action<GUILeaderboardDisplayButton>(OnLeaderboardDisplayButtonClick);
        }

        // Created here but not started. FadeIn(string) and the battle setup start it through
        // SetStartBattleBonusTime, and both run only after this line.
        battleBonusCoroutine = BattleBonusTimeCalculating();

        // The delay chain below ensures that FadeIn(string), which needs the slots and the
        // enumerator above, runs after this method returns.
        StartCoroutine(AnchorsAdjusting());
    }

    private IEnumerator AnchorsAdjusting()
    {
        // One end-of-frame wait, then a further 0.135 s, before the panel's own FadeIn starts the
        // animation.
        yield return new WaitForEndOfFrame();
        StartCoroutine(WaitForDataStreaming(0.135f));
    }

    protected override IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);
        // FadeIn(string) returns the text unchanged, and nothing here reads the result.
        FadeIn("update 08/06/58");
    }

    /// <summary>
    /// Repeats ResettingLayer on every frame while a stamina panel exists and the stop flag is
    /// false. The final call after the loop covers the frame on which the flag turned true.
    /// </summary>
    private IEnumerator StaminaPanelUpdating()
    {
        while (myManager.LeaderboardStaminaMainPanel != null && !isStopStaminaPanelUpdate)
        {
            myManager.LeaderboardStaminaMainPanel.ResettingLayer();
            yield return null;
        }
        if (myManager.LeaderboardStaminaMainPanel != null)
            myManager.LeaderboardStaminaMainPanel.ResettingLayer();
    }

    /// <summary>
    /// true deactivates every listed item and false activates them. FFPS_Finished sets the array to
    /// null, so this can only run before start-up finishes.
    /// </summary>
    private void HideStartItems(bool _isHide)
    {
        foreach (Transform _trans in startHideItems)
        {
            _trans.gameObject.SetActive(!_isHide);
        }
    }

    /// <summary>
    /// A goal of zero or less counts as reached and shows the aura sprite with SUCCESS. Otherwise
    /// the remaining goal is shown with thousands separators, e.g. 1234567 gives "1,234,567". The
    /// bracketed codes are NGUI color tags. A null leaderboard leaves sprite and label as they
    /// were.
    /// </summary>
    private void SetSwordDamageGoal(WorldBossLeaderboard _leaderboard)
    {
        GUISpriteNameResident _spriteResident = GUISpriteNameResident.Instance;
        if (_leaderboard != null)
        {
            if (_leaderboard.DamageGoal <= 0)
            {
                swordDamageGoalSprite.spriteName = _spriteResident.Leaderboard_Sword_Aura_Damage_Goal;
                damageGoalLabel.text = "[33c909]SUCCESS[-]";
            }
            else
            {
                swordDamageGoalSprite.spriteName = _spriteResident.Leaderboard_Sword_Damage_Goal;
                damageGoalLabel.text = "DMG.GOAL : [33c909]" + _leaderboard.DamageGoal.ToString("#,0") + "[-]";
            }
        }
    }

    /// <summary>
    /// For example, levels 10 to 20 with next levels 21 to 30 give "&lt;league&gt; LV.10-20
    /// (&lt;next&gt; LV.21-30)", where the bracketed words are the localized strings.
    /// </summary>
    private void SetHeadLeagueName()
    {         
        headLeagueLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.league) + " LV." + mWorldbossLeague.LowerLevel.ToString("#,0") + "-" + mWorldbossLeague.UpperLevel.ToString("#,0")
            + " (" + Localization.Get(LocalizeRuntimeMenu.Instance.next) + " LV." + mWorldbossLeague.NextLowerLevel.ToString("#,0") + "-" + mWorldbossLeague.NextUpperLevel.ToString("#,0") + ")";
    }

    /// <summary>
    /// Asynchronous download through DataManager. The callback can run after a view switch, so it
    /// checks isRequestImage when it arrives.
    /// </summary>
    private void StartCoverImagLoader(WorldBossLeague _league)
    {
        DynamicSingleton<DataManager>.Instance.GetImage(_league.CoverImageUrl, (_error, _result) =>
        {
            if (isRequestImage)
            {
                if (_error != null)
                {
                    // The fallback texture is loaded once and cached for later failures.
                    if (cacheBattleCover == null)
                    {
                        cacheBattleCover = Resources.Load(BATTLE_DEFAULT_COVER_IMAGE) as UnityEngine.Texture2D;
                    }
                    coverImageTexture.mainTexture = cacheBattleCover;
                }
                else
                {
                    coverImageTexture.mainTexture = _result;
                }
            }
        });
    }

    /// <summary>
    /// Shows the global reward slot only when the league has one. InitCheckDamageGoal receives
    /// playerRankingStill, which is null when the player is not among the shown ranks.
    /// </summary>
    private void StartSpecialRewardImageLoader()
    {

        #region set on specila reward complete
        if (mWorldbossLeague.GlobalReward != null)
        {
            specialRewardSlot.SetValueOnRewardSlot(mWorldbossLeague.GlobalReward, null);
            specialRewardSlot.InitCheckDamageGoal(playerRankingStill, mWorldbossLeaderboard);
            specialRewardSlot.onClicked = new Action<GUILeaderboardDisplaySpecialRewardSlot>(OnSpecialRewardClick);
            specialRewardSlot.gameObject.SetActive(true);
        }
        else
        {
            specialRewardSlot.gameObject.SetActive(false);
        }
        #endregion
    }

    /// <summary>
    /// Fills one slot per rank reward, hides slots beyond the reward count and hides all slots when
    /// the league has no list. Every slot gets the click handler, hidden ones included.
    /// </summary>
    private void StartRankRewardImageLoder()
    {
        if (mWorldbossLeague.RankRewards != null)
        {
            List<RankReward> _rankRewards = mWorldbossLeague.RankRewards;
            GUILeaderboardMsgRewardPanel.RewardClass[] _rclass = new GUILeaderboardMsgRewardPanel.RewardClass[3]
            {
                GUILeaderboardMsgRewardPanel.RewardClass.Gold,
                GUILeaderboardMsgRewardPanel.RewardClass.Silver,
                GUILeaderboardMsgRewardPanel.RewardClass.Copper,
            };
            for (int i = 0; i < rankRewardSlots.Length; i++)
            {
                if (i < _rankRewards.Count)
                {
                    #region set on complete
                    // The null argument is passed for the slot's second parameter. The third picks
                    // the medal class by position: first Gold, second Silver, third Copper.
                    rankRewardSlots[i].SetValueOnRewardSlot(_rankRewards[i], null, _rclass[i]);
                    rankRewardSlots[i].InitCheckPlayerRank(playerRankingStill);
                    rankRewardSlots[i].gameObject.SetActive(true);
                    #endregion
                }
                else
                {
                    rankRewardSlots[i].gameObject.SetActive(false);
                }

                rankRewardSlots[i].onClicked = new Action<GUILeaderboardDisplayRankRewardSlot>(OnRankRewardClick);
            }
        }
        else
        {
            for (int i = 0; i < rankRewardSlots.Length; i++)
            {
                rankRewardSlots[i].gameObject.SetActive(false);
            }
        }

    }

    /// <summary>
    /// StartCoroutine runs the countdown up to its first yield at once, and the stop flag is first
    /// checked only after that yield. Clearing the flag after the start is therefore early enough
    /// to keep a true left by StopLeagueTime from ending the new run.
    /// </summary>
    private void SetStartLeagueTime()
    {
        StartCoroutine(LeagueTimeSpanCalculating());
        isStopLeagueCalculated = false;
    }

    /// <summary>
    /// A running countdown sees the flag after its next yield, leaves its loop and writes
    /// "--:--:--".
    /// </summary>
    private void StopLeagueTime()
    {
        isStopLeagueCalculated = true;
    }

    /// <summary>
    /// Stopping first guarantees the shared enumerator is not advanced by two coroutine runs at
    /// once.
    /// </summary>
    private void SetStartBattleBonusTime()
    {
        StopCoroutine(battleBonusCoroutine);
        StartCoroutine(battleBonusCoroutine);
    }

    /// <summary>
    /// Recomputes the remaining time every frame until it drops to zero or the stop flag is set,
    /// then shows dashes. For example, 90,061,000 ms left is 1 day, 1 h, 1 min, 1 s, shown as "1
    /// &lt;day&gt; 01:01:01". With less than a day left, only "01:01:01" shows.
    /// </summary>
    private IEnumerator LeagueTimeSpanCalculating()
    {
        string _strDay = " " + Localization.Get(LocalizeRuntimeMenu.Instance.day) + " ";
        while (leagueDateTimeRemiaining.TotalMilliseconds > 0)
        {
            // Uses the server clock, so the countdown does not depend on the device clock.
            leagueDateTimeRemiaining = TimeSpan.FromMilliseconds(cacheLeagueTime - Server.CurrentTimeMillis);
            string frmRemaining = string.Format("{0:00}:{1:00}:{2:00}",
                leagueDateTimeRemiaining.Hours, leagueDateTimeRemiaining.Minutes, leagueDateTimeRemiaining.Seconds);
            if (leagueDateTimeRemiaining.Days > 0)
            {
                leagueTopRemainingTimeLabel.text = leagueDateTimeRemiaining.Days.ToString("#,0") + _strDay + frmRemaining;
            }
            else
            {
                leagueTopRemainingTimeLabel.text = frmRemaining;
            }
            yield return null;

            // Checked after the yield, so a stop issued this frame takes effect on the next one,
            // and the label still reads dashes at the end.
            if (isStopLeagueCalculated)
            {
                break;
            }                
        }
        leagueTopRemainingTimeLabel.text = "--:--:--";
    }

    /// <summary>
    /// Counts the bonus down on every frame as minutes and seconds, dropping whole hours. For
    /// example, 125.4 s gives sec = floor(5.4) = 5 and min = floor(2.09) = 2, shown "02:05". 3700 s
    /// shows "01:40".
    /// </summary>
    private IEnumerator BattleBonusTimeCalculating()
    {
        string _battle = Localization.Get(LocalizeRuntimeMenu.Instance.bonus_time) + " ";
        while (cacheBattleBonusTime > 0)
        {
            int sec = Mathf.FloorToInt(cacheBattleBonusTime % 60);
            int min = Mathf.FloorToInt((cacheBattleBonusTime / 60) % 60);
            string frmTimes = string.Format("{0:00}:{1:00}", min, sec);
            battleBonusTimeLabel.text = _battle + frmTimes;
            yield return null;
            // The frame's deltaTime is subtracted after the yield, so the label shown last is the
            // one from before the value went to zero or below.
            cacheBattleBonusTime -= Time.deltaTime;
        }
        // When time runs out with the battle tab selected, the bonus panel slides out, is
        // deactivated and its mover slides back in, leaving the slot empty.
        if (getSelectedType == PanelType.Battle)
        {
            PlayBattleBonusMoveOnTween(false, () => 
            {
                battleBonusPanels.gameObject.SetActive(false);
                PlayBattleBonusMoveOnTween(true);
            });
        }
    }

    /// <summary>
    /// Not timed out hides all three overlays. Timed out shows only the overlay of the given view
    /// and hides the other two.
    /// </summary>
    private void VerifyDisplayLeagueTimeout(bool _isTimeout, PanelType _type)
    {
        if (!_isTimeout)
        {
            spendingTimeoutPanels.gameObject.SetActive(false);
            battleTimeoutPanels.gameObject.SetActive(false);
            maxcomboTimeOutPanel.gameObject.SetActive(false);
        }
        else
        {
            switch (_type)
            {
                case PanelType.Spending:
                    spendingTimeoutPanels.gameObject.SetActive(true);
                    battleTimeoutPanels.gameObject.SetActive(false);
                    maxcomboTimeOutPanel.gameObject.SetActive(false);
                    break;
                case PanelType.Battle:
                    spendingTimeoutPanels.gameObject.SetActive(false);
                    battleTimeoutPanels.gameObject.SetActive(true);
                    maxcomboTimeOutPanel.gameObject.SetActive(false);
                    break;
                case PanelType.MaxCombo:
                    spendingTimeoutPanels.gameObject.SetActive(false);
                    battleTimeoutPanels.gameObject.SetActive(false);
                    maxcomboTimeOutPanel.gameObject.SetActive(true);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

    }

    /// <summary>
    /// Runs the battle view setup as a coroutine. The callback is called when it ends, including in
    /// the no-league case.
    /// </summary>
    private void SetBattleRankValue(WorldBossLeaderboard _leaderboard, Action _callback)
    {
        StartCoroutine(WaitingForSetupBattleRank(_leaderboard, _callback));
    }

    /// <summary>
    /// Battle view refill after a successful battle request. It stops the countdown, clears the
    /// player rank and movers, takes the league from DataManager, sets labels, overlay, bonus and
    /// damage goal by season, refills rank and reward slots, restarts the countdown and cover
    /// download, and places the sword sprite.
    /// </summary>
    private IEnumerator WaitingForSetupBattleRank(WorldBossLeaderboard _leaderboard, Action _callback)
    {
        // Work is deferred to the end of the current frame. The callback below runs from this
        // coroutine, not from the caller.
        yield return new WaitForEndOfFrame();

        StopLeagueTime();

        playerRankingStill = null;
        battleBonusPanels.gameObject.SetActive(false);
        playerRankingStill = null;
        rankSlotMovers.Clear();
        rankSlotMovers.Add(chartHeadMover);

        specialRewardSlot.gameObject.SetActive(false);
        // The league comes from DataManager's current value rather than from a parameter, and it
        // replaces the stored league.
        WorldBossLeague _league = DynamicSingleton<DataManager>.Instance.League;
        mWorldbossLeaderboard = _leaderboard;
        mWorldbossLeague = _league;

        Season _season = BattleCurrentSeason(_league);
        switch (_season)
        {
            // With no league, every rank and reward slot is hidden and the countdown is not
            // restarted. The mover list holds only chartHeadMover, so the entry slide moves just
            // the chart head.
            case Season.Not_League:
                leagueTopLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.next_round);
                leagueTopRemainingTimeLabel.text = "--:--:--";
                damageGoalAlpher.gameObject.SetActive(false);
                for (int i = 0; i < rankItemSlots.Length; i++)
                {
                    rankItemSlots[i].gameObject.SetActive(false);
                }
                for (int i = 0; i < rankRewardSlots.Length; i++)
                {
                    rankRewardSlots[i].gameObject.SetActive(false);
                }
                break;
            default:
                // UpComing counts to the start and shows the battle timeout overlay. Playing
                // counts to the end, runs the bonus and hides the overlays. TimeOut, the final
                // else, keeps EndTime as target and shows the overlay.
                if (_season == Season.UpComing)
                {
                    leagueTopLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.next_round);
                    cacheLeagueTime = _league.StartTime;
                    VerifyDisplayLeagueTimeout(true, PanelType.Battle);
                    damageGoalAlpher.gameObject.SetActive(false);
                }
                else if (_season == Season.Playing)
                {
                    // A positive remaining bonus shows the panel and restarts the shared
                    // enumerator. Otherwise the enumerator is stopped and the panel hidden.
                    cacheBattleBonusTime = mWorldbossLeaderboard.BonusRemainingSeconds;
                    if (cacheBattleBonusTime > 0)
                    {
                        battleBonusPanels.gameObject.SetActive(true);
                        SetStartBattleBonusTime();
                    }
                    else
                    {
                        StopCoroutine(battleBonusCoroutine);
                        battleBonusPanels.gameObject.SetActive(false);
                    }                    
                    damageGoalAlpher.gameObject.SetActive(true);
                    leagueTopLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.time_remaining);
                    cacheLeagueTime = _league.EndTime;
                    VerifyDisplayLeagueTimeout(false, PanelType.Battle);
                    SetSwordDamageGoal(_leaderboard);
                    damageGoalAlpher.gameObject.SetActive(true);
                }
                else
                {
                    leagueTopLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.next_round);
                    cacheLeagueTime = _league.EndTime;
                    VerifyDisplayLeagueTimeout(true, PanelType.Battle);
                    SetSwordDamageGoal(_leaderboard);
                    damageGoalAlpher.gameObject.SetActive(false);
                }


                // Unlike the start-up fill, slots beyond the rank count are deactivated here,
                // since earlier views may have left them active.
                List<LeaderboardRank> _ranks = _leaderboard.Ranks;
                if (_ranks != null && _ranks.Count > 0)
                {
                    for (int i = 0; i < rankItemSlots.Length; i++)
                    {
                        if (i < _ranks.Count)
                        {
                            rankItemSlots[i].gameObject.SetActive(true);

                            rankItemSlots[i].SetValueOnUserRankInfo(_ranks[i]);
                            if (rankItemSlots[i].IsMyRank)
                            {
                                playerRankingStill = rankItemSlots[i].RankInfo;
                                Debug.Log("Your Ranking :" + playerRankingStill.User.username + " Rank :" + playerRankingStill.Rank);
                            }

                            if (i < 6)
                            {
                                rankSlotMovers.Add(rankItemSlots[i].Mover);
                            }
                        }
                        else
                        {
                            rankItemSlots[i].gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    // With a null or empty list, all fourteen slots are filled through the index
                    // overload and shown.
                    for (int i = 0; i < rankItemSlots.Length; i++)
                    {
                        rankItemSlots[i].SetValueOnUserRankInfo(i);
                        rankItemSlots[i].gameObject.SetActive(true);
                        if (i < 6)
                        {
                            rankSlotMovers.Add(rankItemSlots[i].Mover);
                        }
                    }
                }


                // Only value and visibility are set here. The click handler assigned during
                // start-up, if one was assigned, stays on the slot.
                if (_league.GlobalReward != null)
                {
                    specialRewardSlot.SetValueOnRewardSlot(_league.GlobalReward, null);
                    specialRewardSlot.gameObject.SetActive(true);
                }



                List<RankReward> _rewards = _league.RankRewards;
                if (_rewards != null && _rewards.Count > 0)
                {
                    GUILeaderboardMsgRewardPanel.RewardClass[] _rclass = new GUILeaderboardMsgRewardPanel.RewardClass[3]
                    {
                        GUILeaderboardMsgRewardPanel.RewardClass.Gold,
                        GUILeaderboardMsgRewardPanel.RewardClass.Silver,
                        GUILeaderboardMsgRewardPanel.RewardClass.Copper,
                    };

                    for (int i = 0; i < rankRewardSlots.Length; i++)
                    {
                        if (i < _rewards.Count)
                        {
                            rankRewardSlots[i].SetValueOnRewardSlot(_rewards[i], null, _rclass[i]);
                            rankRewardSlots[i].InitCheckPlayerRank(playerRankingStill);
                            rankRewardSlots[i].gameObject.SetActive(true);
                        }
                        else
                        {
                            rankRewardSlots[i].gameObject.SetActive(false);
                        }
                        rankRewardSlots[i].onClicked = new Action<GUILeaderboardDisplayRankRewardSlot>(OnRankRewardClick);
                    }
                }
                else
                {
                    for (int i = 0; i < rankRewardSlots.Length; i++)
                    {
                        rankRewardSlots[i].gameObject.SetActive(false);
                    }
                }

                SetHeadLeagueName();
                // Re-enables the cover callback, which the spending and combo views turn off,
                // before requesting this league's cover.
                isRequestImage = true;
                StartCoverImagLoader(_league);
                // The span is seeded so the countdown loop body runs at least once, as in
                // FadeIn(string).
                leagueDateTimeRemiaining = TimeSpan.FromMilliseconds(cacheLeagueTime);
                SetStartLeagueTime();

                // The battle view shows the sword at x = -25. The combo view hides it and moves it
                // to x = 15.
                swordDamageGoalSprite.enabled = true;             
                swordDamageGoalSprite.transform.localPosition = new Vector3(-25f, 0f, 0f);   
                break;
        }
        // Runs in every season, so the caller's incoming slide and click re-enable always follow.
        _callback();
    }

    /// <summary>
    /// Runs the spending view setup as a coroutine and calls the callback when it ends.
    /// </summary>
    private void SetSpendingRankValue(Leaderboard _leaderboard, Action _callback)
    {
        StartCoroutine(WaitingForSetupSpendingRank(_leaderboard, _callback));
    }

    /// <summary>
    /// Spending view refill. It stops the countdown and bonus, sends every slot back to x = -750
    /// for the next slide, then sets season labels, overlay, rank and reward slots and the
    /// countdown from DataManager's spending season. It ends by hiding battle-only widgets and
    /// showing the fixed spending cover.
    /// </summary>
    private IEnumerator WaitingForSetupSpendingRank(Leaderboard _leaderboard, Action _callback)
    {
        yield return new WaitForEndOfFrame();

        StopLeagueTime();
        playerRankingStill = null;
        StopCoroutine(battleBonusCoroutine);
        rankSlotMovers.Clear();
        rankSlotMovers.Add(chartHeadMover);
        if (rankItemSlots != null)
        {
            for (int i = 0; i < rankItemSlots.Length; i++)
            {
                // Only x is reset, so each slot keeps its grid row and slides in from the left
                // edge.
                rankItemSlots[i].transform.localPosition = new Vector3(-750f, rankItemSlots[i].transform.localPosition.y, rankItemSlots[i].transform.localPosition.z);
            }
        }

        LeaderboardSeason _league = DynamicSingleton<DataManager>.Instance.SpentLeaderboardSeason;
        Season _season = SpendingCurrentSeason(_league);

        switch (_season)
        {
            case Season.Not_League:
                leagueTopLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.next_round);
                leagueTopRemainingTimeLabel.text = "--:--:--";
                for (int i = 0; i < rankItemSlots.Length; i++)
                {
                    rankItemSlots[i].gameObject.SetActive(false);
                }
                for (int i = 0; i < rankRewardSlots.Length; i++)
                {
                    rankRewardSlots[i].gameObject.SetActive(false);
                }
                // With no season, the target is zeroed and no countdown is started, so the dashes
                // set above stay.
                cacheLeagueTime = 0;
                VerifyDisplayLeagueTimeout(true, PanelType.Spending);
                Debug.Log("spending not have league");
                break;
            default:
                if (_season == Season.UpComing)
                {
                    leagueTopLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.next_round);
                    cacheLeagueTime = _league.StartTime;
                    VerifyDisplayLeagueTimeout(true, PanelType.Spending);
                }
                else if (_season == Season.Playing)
                {
                    leagueTopLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.time_remaining);
                    cacheLeagueTime = _league.EndTime;
                    VerifyDisplayLeagueTimeout(false, PanelType.Spending);
                }
                else if (_season == Season.TimeOut)
                {
                    leagueTopLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.next_round);
                    cacheLeagueTime = _league.EndTime;
                    VerifyDisplayLeagueTimeout(true, PanelType.Spending);
                }


                List<LeaderboardRank> _ranks = _leaderboard.Ranks;
                if (_ranks != null && _ranks.Count > 0)
                {
                    for (int i = 0; i < rankItemSlots.Length; i++)
                    {
                        if (i < _ranks.Count)
                        {
                            rankItemSlots[i].gameObject.SetActive(true);

                            rankItemSlots[i].SetValueOnUserRankInfo(_ranks[i]);
                            if (rankItemSlots[i].IsMyRank)
                            {
                                playerRankingStill = rankItemSlots[i].RankInfo;
                                Debug.Log("Your Ranking :" + playerRankingStill.User.username + " Rank :" + playerRankingStill.Rank);
                            }

                            if (i < 6)
                            {
                                rankSlotMovers.Add(rankItemSlots[i].Mover);
                            }
                        }
                        else
                        {
                            rankItemSlots[i].gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < rankItemSlots.Length; i++)
                    {
                        rankItemSlots[i].SetValueOnUserRankInfo(i);
                        rankItemSlots[i].gameObject.SetActive(true);
                        if (i < 6)
                        {
                            rankSlotMovers.Add(rankItemSlots[i].Mover);
                        }
                    }
                }


                List<RankReward> _rewards = _league.RankRewards;
                if (_rewards != null && _rewards.Count > 0)
                {
                    GUILeaderboardMsgRewardPanel.RewardClass[] _rclass = new GUILeaderboardMsgRewardPanel.RewardClass[3]
                    {
                        GUILeaderboardMsgRewardPanel.RewardClass.Gold,
                        GUILeaderboardMsgRewardPanel.RewardClass.Silver,
                        GUILeaderboardMsgRewardPanel.RewardClass.Copper,
                    };

                    for (int i = 0; i < rankRewardSlots.Length; i++)
                    {
                        if (i < _rewards.Count)
                        {
                            rankRewardSlots[i].SetValueOnRewardSlot(_rewards[i], null, _rclass[i]);
                            rankRewardSlots[i].InitCheckPlayerRank(playerRankingStill);
                            rankRewardSlots[i].gameObject.SetActive(true);
                        }
                        else
                        {
                            rankRewardSlots[i].gameObject.SetActive(false);
                        }
                        rankRewardSlots[i].onClicked = new Action<GUILeaderboardDisplayRankRewardSlot>(OnRankRewardClick);
                    }
                }
                else
                {
                    for (int i = 0; i < rankRewardSlots.Length; i++)
                    {
                        rankRewardSlots[i].gameObject.SetActive(false);
                    }
                }

                leagueDateTimeRemiaining = TimeSpan.FromMilliseconds(cacheLeagueTime);
                SetStartLeagueTime();
                break;
        }

        // Common tail for every season: battle-only widgets are hidden, the header is emptied and
        // the fixed cover is shown.
        battleBonusPanels.gameObject.SetActive(false);
        damageGoalAlpher.gameObject.SetActive(false);
        specialRewardSlot.gameObject.SetActive(false);
        headLeagueLabel.text = string.Empty;
        // Turned off before the cover is set, so a battle cover download still in flight cannot
        // replace the spending cover when it arrives.
        isRequestImage = false;
        if (cacheSpendingCover == null)
            cacheSpendingCover = Resources.Load(SPENDING_COVER_IMAGE) as UnityEngine.Texture2D;
        coverImageTexture.mainTexture = cacheSpendingCover;
        _callback();
    }

    /// <summary>
    /// Runs the max combo view setup as a coroutine and calls the callback when it ends.
    /// </summary>
    private void SetMaxcomboRankValue(Leaderboard _leaderboard, Action _callback)
    {
        StartCoroutine(WaitingForSetupMaxComboRank(_leaderboard, _callback));
    }

    /// <summary>
    /// Max combo view refill, following the spending setup but using DataManager's combo season. It
    /// ends with the fixed combo cover, the sword hidden and the player's highest combo in the goal
    /// label.
    /// </summary>
    private IEnumerator WaitingForSetupMaxComboRank(Leaderboard _leaderboard, Action _callback)
    {
        yield return new WaitForEndOfFrame();

        playerRankingStill = null;
        StopLeagueTime();
        rankSlotMovers.Clear();
        rankSlotMovers.Add(chartHeadMover);
        if (rankItemSlots != null)
        {
            for (int i = 0; i < rankItemSlots.Length; i++)
            {
                rankItemSlots[i].transform.localPosition = new Vector3(-750f, rankItemSlots[i].transform.localPosition.y, rankItemSlots[i].transform.localPosition.z);
            }
        }
        StopCoroutine(battleBonusCoroutine);
        battleBonusPanels.gameObject.SetActive(false);
        damageGoalAlpher.gameObject.SetActive(false);
        LeaderboardSeason lb_season = DynamicSingleton<DataManager>.Instance.ComboLeaderboardSeason;
        Season _season = MaxcomboCurrentSeason(lb_season);
        switch (_season)
        {
            case Season.Not_League:
                leagueTopLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.next_round);
                leagueTopRemainingTimeLabel.text = "--:--:--";
                for (int i = 0; i < rankItemSlots.Length; i++)
                {
                    rankItemSlots[i].gameObject.SetActive(false);
                }
                for (int i = 0; i < rankRewardSlots.Length; i++)
                {
                    rankRewardSlots[i].gameObject.SetActive(false);
                }
                VerifyDisplayLeagueTimeout(true, PanelType.MaxCombo);
                break;
            default:
                if (_season == Season.UpComing)
                {
                    leagueTopLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.next_round);
                    // The start and end targets are read from DataManager's combo season again
                    // rather than from the local lb_season.
                    cacheLeagueTime = DynamicSingleton<DataManager>.Instance.ComboLeaderboardSeason.StartTime;
                    VerifyDisplayLeagueTimeout(true, PanelType.MaxCombo);
                }
                else if (_season == Season.Playing)
                {
                    leagueTopLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.time_remaining);
                    cacheLeagueTime = DynamicSingleton<DataManager>.Instance.ComboLeaderboardSeason.EndTime;
                    VerifyDisplayLeagueTimeout(false, PanelType.MaxCombo);
                }
                else
                {
                    leagueTopLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.next_round);
                    cacheLeagueTime = DynamicSingleton<DataManager>.Instance.ComboLeaderboardSeason.EndTime;
                    VerifyDisplayLeagueTimeout(true, PanelType.MaxCombo);
                }


                List<LeaderboardRank> _ranks = _leaderboard.Ranks;
                if (_ranks != null && _ranks.Count > 0)
                {
                    for (int i = 0; i < rankItemSlots.Length; i++)
                    {
                        if (i < _ranks.Count)
                        {
                            rankItemSlots[i].gameObject.SetActive(true);

                            rankItemSlots[i].SetValueOnUserRankInfo(_ranks[i]);
                            if (rankItemSlots[i].IsMyRank)
                            {
                                playerRankingStill = rankItemSlots[i].RankInfo;
                                Debug.Log("Your Ranking :" + playerRankingStill.User.username + " Rank :" + playerRankingStill.Rank);
                            }
                            if (i < 6)
                                rankSlotMovers.Add(rankItemSlots[i].Mover);
                        }
                        else
                        {
                            rankItemSlots[i].gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < rankItemSlots.Length; i++)
                    {
                        rankItemSlots[i].SetValueOnUserRankInfo(i);
                        rankItemSlots[i].gameObject.SetActive(true);
                        if (i < 6)
                            rankSlotMovers.Add(rankItemSlots[i].Mover);
                    }
                }

                List<RankReward> _rewards = lb_season.RankRewards;
                if (_rewards != null && _rewards.Count > 0)
                {
                    GUILeaderboardMsgRewardPanel.RewardClass[] _rclass = new GUILeaderboardMsgRewardPanel.RewardClass[3]
                    {
                        GUILeaderboardMsgRewardPanel.RewardClass.Gold,
                        GUILeaderboardMsgRewardPanel.RewardClass.Silver,
                        GUILeaderboardMsgRewardPanel.RewardClass.Copper,
                    };

                    for (int i = 0; i < rankRewardSlots.Length; i++)
                    {
                        if (i < _rewards.Count)
                        {
                            rankRewardSlots[i].SetValueOnRewardSlot(_rewards[i], null, _rclass[i]);
                            rankRewardSlots[i].InitCheckPlayerRank(playerRankingStill);
                            rankRewardSlots[i].gameObject.SetActive(true);
                        }
                        else
                        {
                            rankRewardSlots[i].gameObject.SetActive(false);
                        }
                        rankRewardSlots[i].onClicked = new Action<GUILeaderboardDisplayRankRewardSlot>(OnRankRewardClick);
                    }
                }
                else
                {
                    for (int i = 0; i < rankRewardSlots.Length; i++)
                    {
                        rankRewardSlots[i].gameObject.SetActive(false);
                    }
                }

                leagueDateTimeRemiaining = TimeSpan.FromMilliseconds(cacheLeagueTime);
                SetStartLeagueTime();

                break;
        }
        swordDamageGoalSprite.enabled = false;
        swordDamageGoalSprite.transform.localPosition = new Vector3(15f, 0f, 0f);   
        specialRewardSlot.gameObject.SetActive(false);
        headLeagueLabel.text = string.Empty;
        isRequestImage = false;
        if (cacheComboCover == null)
            cacheComboCover = Resources.Load(COMBO_COVER_IMAGE) as UnityEngine.Texture2D;
        coverImageTexture.mainTexture = cacheComboCover;
        // The goal label here shows the player's best combo, e.g. 1500 as "1,500", and its holder
        // is shown again after the earlier hide.
        damageGoalLabel.text = "BEST COMBO : [33c909]" + Player.Instance.HighestCombo.ToString("#,0") + "[-]";
        damageGoalAlpher.gameObject.SetActive(true);
        _callback();
    }

    /// <summary>
    /// Runs when the top panels finish sliding in during entry. It reads the season field, which at
    /// that point holds the battle season written in FadeIn(string). Every season other than
    /// Playing shows the battle timeout overlay; Playing shows the bonus panel only while bonus
    /// time remains.
    /// </summary>
    private void VerifyAfterTopMoved()
    {
        switch (season)
        {
            case Season.Not_League:
                VerifyDisplayLeagueTimeout(true, PanelType.Battle);
                break;
            case Season.UpComing:
                VerifyDisplayLeagueTimeout(true, PanelType.Battle);
                break;
            case Season.Playing:
                if (cacheBattleBonusTime > 0)
                {
                    battleBonusPanels.gameObject.SetActive(true);
                }
                else
                {
                    battleBonusPanels.gameObject.SetActive(false);
                }
                break;
            case Season.TimeOut:
                VerifyDisplayLeagueTimeout(true, PanelType.Battle);
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Entry order: middle scale and alpha start together. When the alpha ends, the stamina panel,
    /// background, top panels and bottom panels start. The top panels' end brings in bonus and top
    /// rewards; the bottom panels' end brings in bottom rewards and then the rank slide, whose end
    /// calls OnStartFinished. Exit runs all reverses at once, and only the middle scale's end calls
    /// OnCloseFinished, so its delay and duration decide when the panel is destroyed.
    /// </summary>
    protected override void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            PlayMiddleScaleOnTween(true);
            PlayMiddleAlphaOnTween(true, () =>
            {
                if (isNewLeaderboardStaminaPanel)
                {
                    leaderboardStaminaPanel.FadeIn();
                }
                PlayMainBackgroundAlphaOnTween(true);
                PlayTopPanelsMoveOnTween(true, () =>
                {
                    VerifyAfterTopMoved();
                    PlayBattleBonusMoveOnTween(true);
                    PlayTopRewardPanelMoveOnTween(true);
                });
                PlayBottomPanelsMoveOnTween(true, () =>
                {
                    bottomRewardPanelMover.gameObject.SetActive(true);
                    PlayBottomRewardPanelMoveOnTween(true);
                    // With no movers, the rank slide is skipped and start-up finishes directly,
                    // since the slide method needs a non-empty list.
                    if (rankSlotMovers.Count > 0)
                    {
                        PlayRanksSlotOnTween(true, OnStartFinished);
                    }
                    else
                    {
                        OnStartFinished();
                    }
                });
            });
        }
        else
        {
            PlayTopPanelsMoveOnTween(false);
            PlayBottomPanelsMoveOnTween(false, () => {
            });
            PlayMainBackgroundAlphaOnTween(false);
            PlayMiddleAlphaOnTween(false);
            PlayMiddleScaleOnTween(false, OnCloseFinished);
        }
    }

    /// <summary>
    /// Slides the view-specific parts out (false) or in (true): the reward panels, time label,
    /// bonus panel, cover and rank slots. The callback runs when the last rank mover ends. The
    /// cover side comes from the type: Spending left, Battle center, MaxCombo right.
    /// </summary>
    private void PlayChangTypeAnimation(bool _isFadeIn, PanelType _type, Action _callback = null)
    {
        GUIDirection _direc = GUIDirection.Center;
        switch (_type)
        {
            case PanelType.Spending:
                _direc = GUIDirection.Left;
                break;
            case PanelType.Battle:
                break;
            case PanelType.MaxCombo:
                _direc = GUIDirection.Right;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        if (_isFadeIn)
        {
            // The scroll view returns to its top before new content slides in.
            mScrollView.ResetPosition();
            PlayTopRewardPanelMoveOnTween(true);
            PlayBottomRewardPanelMoveOnTween(true);

            PlayTimeRemainMoveOnTween(true);
            PlayBattleBonusMoveOnTween(true);
            PlayCoverImageMoveOnTween(true, _direc);
            PlayRanksSlotOnTween(true, () =>
            {
                if (_callback != null)
                {
                    _callback();
                }
            });
        }
        else
        {
            // Before sliding out, the mover list is rebuilt from the slots now visible, replacing
            // the list used for the last entry.
            GetNewSlotMover();
            PlayTopRewardPanelMoveOnTween(false);
            PlayBottomRewardPanelMoveOnTween(false);
            PlayTimeRemainMoveOnTween(false);
            PlayBattleBonusMoveOnTween(false);
            PlayCoverImageMoveOnTween(false, _direc);
            PlayRanksSlotOnTween(false, () =>
            {
                if (_callback != null)
                {
                    _callback();
                }
            });
        }
    }

    /// <summary>
    /// Same pattern as the other single-tween Play methods. Finished handlers from an earlier play
    /// are cleared so they cannot fire again. The tween's timing and direction are set,
    /// ResetToBeginning restarts it from its from value, and the new callback is added last.
    /// </summary>
    private void PlayMiddleScaleOnTween(bool _isFadeIn, System.Action _callback = null)
    {
        if (middleScaler.onFinished.Count > 0)
            middleScaler.onFinished.Clear();
        // add callback method
        EventDelegate.Callback _evDelFinish = new EventDelegate.Callback(() =>
        {
            if (_callback != null)
            {
                _callback();
            }
        });

        if (_isFadeIn)
        {
            middleScaler.enabled = true;
            middleScaler.duration = middleScaleVal.durationIn;
            middleScaler.delay = middleScaleVal.delayIn;
            middleScaler.animationCurve = middleScaleVal.curveIn;
            middleScaler.from = middleScaleVal.start;
            // Entry scales up to Vector3.one rather than to middleScaleVal.end. Exit goes from one
            // to end.
            middleScaler.to = Vector3.one;
            middleScaler.ResetToBeginning();
        }
        else
        {
            middleScaler.enabled = true;
            
            middleScaler.duration = middleScaleVal.durationOut;
            middleScaler.delay = middleScaleVal.delayOut;
            middleScaler.animationCurve = middleScaleVal.curveOut;
            middleScaler.from = Vector3.one;
            middleScaler.to = middleScaleVal.end;
            middleScaler.ResetToBeginning();
        }

        // plus callback method
        middleScaler.AddOnFinished(_evDelFinish);
    }

    /// <summary>
    /// Entry fades from middleAlphaVal.start to end, and exit runs the same range backwards. The
    /// entry chain continues from this tween's finish callback.
    /// </summary>
    private void PlayMiddleAlphaOnTween(bool _isFadeIn, System.Action _callback = null)
    {
        if (middleAlpher.onFinished.Count > 0)
            middleAlpher.onFinished.Clear();
        // add callback method
        EventDelegate.Callback _evDelFinish = new EventDelegate.Callback(() =>
        {
            if (_callback != null)
            {
                _callback();
            }
        });

        if (_isFadeIn)
        {
            middleAlpher.enabled = true;
            middleAlpher.duration = middleAlphaVal.durationIn;
            middleAlpher.delay = middleAlphaVal.delayIn;
            middleAlpher.animationCurve = middleAlphaVal.curveIn;
            middleAlpher.from = middleAlphaVal.start;
            middleAlpher.to = middleAlphaVal.end;
            middleAlpher.ResetToBeginning();
        }
        else
        {
            middleAlpher.enabled = true;
            middleAlpher.duration = middleAlphaVal.durationOut;
            middleAlpher.delay = middleAlphaVal.delayOut;
            middleAlpher.animationCurve = middleAlphaVal.curveOut;
            middleAlpher.from = middleAlphaVal.end;
            middleAlpher.to = middleAlphaVal.start;
            middleAlpher.ResetToBeginning();
        }

        // plus callback method
        middleAlpher.AddOnFinished(_evDelFinish);
    }

    /// <summary>
    /// Fades the background widget between mainBackgroundAlphaVal.start and end, following the same
    /// in and out pattern. The calls in this class pass no callback.
    /// </summary>
    private void PlayMainBackgroundAlphaOnTween(bool _isFadeIn, System.Action _callback = null)
    {
        if (mainBackgroundAlpher.onFinished.Count > 0)
            mainBackgroundAlpher.onFinished.Clear();
        // add callback method
        EventDelegate.Callback _evDelFinish = new EventDelegate.Callback(() =>
        {
            if (_callback != null)
            {
                _callback();
            }
        });

        if (_isFadeIn)
        {
            mainBackgroundAlpher.enabled = true;
            mainBackgroundAlpher.duration = mainBackgroundAlphaVal.durationIn;
            mainBackgroundAlpher.delay = mainBackgroundAlphaVal.delayIn;
            mainBackgroundAlpher.animationCurve = mainBackgroundAlphaVal.curveIn;
            mainBackgroundAlpher.from = mainBackgroundAlphaVal.start;
            mainBackgroundAlpher.to = mainBackgroundAlphaVal.end;
            mainBackgroundAlpher.ResetToBeginning();
        }
        else
        {
            mainBackgroundAlpher.enabled = true;
            mainBackgroundAlpher.duration = mainBackgroundAlphaVal.durationOut;
            mainBackgroundAlpher.delay = mainBackgroundAlphaVal.delayOut;
            mainBackgroundAlpher.animationCurve = mainBackgroundAlphaVal.curveOut;
            mainBackgroundAlpher.from = mainBackgroundAlphaVal.end;
            mainBackgroundAlpher.to = mainBackgroundAlphaVal.start;
            mainBackgroundAlpher.ResetToBeginning();
        }

        // plus callback method
        middleAlpher.AddOnFinished(_evDelFinish);
    }

    /// <summary>
    /// Slides the top group from start to end on entry and back on exit. On entry its callback runs
    /// VerifyAfterTopMoved and brings in the bonus and top reward panels.
    /// </summary>
    private void PlayTopPanelsMoveOnTween(bool _isFadeIn, System.Action _callback = null)
    {
        if (topPanelsMover.onFinished.Count > 0)
            topPanelsMover.onFinished.Clear();
        // add callback method
        EventDelegate.Callback _evDelFinish = new EventDelegate.Callback(() =>
        {
            if (_callback != null)
            {
                _callback();
            }
        });

        if (_isFadeIn)
        {
            topPanelsMover.enabled = true;
            topPanelsMover.duration = topPanelsMoveVal.durationIn;
            topPanelsMover.delay = topPanelsMoveVal.delayIn;
            topPanelsMover.animationCurve = topPanelsMoveVal.curveIn;
            topPanelsMover.from = topPanelsMoveVal.start;
            topPanelsMover.to = topPanelsMoveVal.end;
            topPanelsMover.ResetToBeginning();
        }
        else
        {
            topPanelsMover.enabled = true;
            topPanelsMover.duration = topPanelsMoveVal.durationOut;
            topPanelsMover.delay = topPanelsMoveVal.delayOut;
            topPanelsMover.animationCurve = topPanelsMoveVal.curveOut;
            topPanelsMover.from = topPanelsMoveVal.end;
            topPanelsMover.to = topPanelsMoveVal.start;
            topPanelsMover.ResetToBeginning();
        }

        // plus callback method
        topPanelsMover.AddOnFinished(_evDelFinish);
    }

    /// <summary>
    /// Slides the bottom group from start to end on entry and back on exit. On entry its callback
    /// starts the bottom reward panel and then the rank slide.
    /// </summary>
    private void PlayBottomPanelsMoveOnTween(bool _isFadeIn, System.Action _callback = null)
    {
        if (bottomPanelsMover.onFinished.Count > 0)
            bottomPanelsMover.onFinished.Clear();
        // add callback method
        EventDelegate.Callback _evDelFinish = new EventDelegate.Callback(() =>
        {
            if (_callback != null)
            {
                _callback();
            }
        });

        if (_isFadeIn)
        {
            bottomPanelsMover.enabled = true;
            bottomPanelsMover.duration = bottomPanelsMoveVal.durationIn;
            bottomPanelsMover.delay = bottomPanelsMoveVal.delayIn;
            bottomPanelsMover.animationCurve = bottomPanelsMoveVal.curveIn;
            bottomPanelsMover.from = bottomPanelsMoveVal.start;
            bottomPanelsMover.to = bottomPanelsMoveVal.end;
            bottomPanelsMover.ResetToBeginning();
        }
        else
        {
            bottomPanelsMover.enabled = true;
            bottomPanelsMover.duration = bottomPanelsMoveVal.durationOut;
            bottomPanelsMover.delay = bottomPanelsMoveVal.delayOut;
            bottomPanelsMover.animationCurve = bottomPanelsMoveVal.curveOut;
            bottomPanelsMover.from = bottomPanelsMoveVal.end;
            bottomPanelsMover.to = bottomPanelsMoveVal.start;
            bottomPanelsMover.ResetToBeginning();
        }

        // plus callback method
        bottomPanelsMover.AddOnFinished(_evDelFinish);
    }
     
    /// <summary>
    /// Every mover tweens only its x: from where it is now to 0 on entry, or to -750 on exit,
    /// keeping y and z. The delays grow by delaySpace, e.g. delayIn 0.2 with delaySpace 0.05 gives
    /// 0.2, 0.25 and 0.3 to the first three movers.
    /// </summary>
    private void PlayRanksSlotOnTween(bool _isFadeIn, System.Action _callback = null)
    {
        // The rank chain's finish callback goes only on the last mover in the list. Each mover
        // starts later than the one before, so the last one finishes last. Every mover's list is
        // cleared first: the slots are reused, so one that was last in an earlier, shorter chain
        // would fire that chain's callback again. The list must hold at least one mover, or the
        // index below throws; callers keep chartHeadMover in it for that reason.
        foreach (TweenPosition trans in rankSlotMovers)
            trans.onFinished.Clear();
        // add callback method
        EventDelegate.Callback _evDelFinish = new EventDelegate.Callback(() =>
        {
            if (_callback != null)
            {
                _callback();
            }
        });

        if (_isFadeIn)
        {
            float _dX = rankSlotMoveVal.delayIn;
            foreach (TweenPosition trans in rankSlotMovers)
            {
                trans.enabled = true;
                trans.duration = rankSlotMoveVal.durationIn;
                trans.delay = _dX;
                trans.animationCurve = rankSlotMoveVal.curveIn;
                // Starting from the current position lets a slide that starts while a slot is off
                // its rest x continue from where the slot is instead of jumping.
                trans.from = trans.transform.localPosition;
                trans.to = new Vector3(0, trans.transform.localPosition.y, trans.transform.localPosition.z);
                trans.ResetToBeginning();
                _dX += rankSlotMoveVal.delaySpace;
            }
        }
        else
        {
            float _dX = rankSlotMoveVal.delayOut;
            foreach (TweenPosition trans in rankSlotMovers)
            {
                trans.enabled = true;
                trans.duration = rankSlotMoveVal.durationOut;
                trans.delay = _dX;
                trans.animationCurve = rankSlotMoveVal.curveOut;
                trans.from = trans.transform.localPosition;
                trans.to = new Vector3(-750f, trans.transform.localPosition.y, trans.transform.localPosition.z);
                trans.ResetToBeginning();
                _dX += rankSlotMoveVal.delaySpace;
            }
        }
        // plus callback method
        rankSlotMovers[rankSlotMovers.Count - 1].AddOnFinished(_evDelFinish);
    }

    /// <summary>
    /// Entry slides the cover from the side position to center, and exit from center to the side.
    /// For Battle, both ends are the center position, so the cover does not move.
    /// </summary>
    private void PlayCoverImageMoveOnTween(bool _isFadeIn, GUIDirection _direction, System.Action _callback = null)
    {
        if (coverImagePanelMover.onFinished.Count > 0)
            coverImagePanelMover.onFinished.Clear();
        // add callback method
        EventDelegate.Callback _evDelFinish = new EventDelegate.Callback(() =>
        {
            if (_callback != null)
            {
                _callback();
            }
        });
        Vector3 _directionPos = GetCoverImagePosition(_direction);
        if (_isFadeIn)
        {
            coverImagePanelMover.enabled = true;
            coverImagePanelMover.duration = coverImagePanelMoveVal.durationIn;
            coverImagePanelMover.delay = coverImagePanelMoveVal.delayIn;
            coverImagePanelMover.animationCurve = coverImagePanelMoveVal.curveIn;
            coverImagePanelMover.from = _directionPos;
            coverImagePanelMover.to = coverImagePanelMoveVal.center;
            coverImagePanelMover.ResetToBeginning();
        }
        else
        {
            coverImagePanelMover.enabled = true;
            coverImagePanelMover.duration = coverImagePanelMoveVal.durationOut;
            coverImagePanelMover.delay = coverImagePanelMoveVal.delayOut;
            coverImagePanelMover.animationCurve = coverImagePanelMoveVal.curveOut;
            coverImagePanelMover.from = coverImagePanelMoveVal.center;
            coverImagePanelMover.to = _directionPos;
            coverImagePanelMover.ResetToBeginning();
        }

        // plus callback method
        coverImagePanelMover.AddOnFinished(_evDelFinish);
    }

    /// <summary>
    /// Maps Left, Center and Right to the stored positions. Any other direction is logged and
    /// throws.
    /// </summary>
    private Vector3 GetCoverImagePosition(GUIDirection _direction)
    {
        Vector3 _directionPos = Vector3.zero;
        switch (_direction)
        {
            case GUIDirection.Left:
                _directionPos = coverImagePanelMoveVal.left;
                break;
            case GUIDirection.Center:
                _directionPos = coverImagePanelMoveVal.center;
                break;
            case GUIDirection.Right:
                _directionPos = coverImagePanelMoveVal.right;
                break;
            default:
                Debug.Log("case not match!!");
                throw new ArgumentOutOfRangeException();
        }
        return _directionPos;
    }

    /// <summary>
    /// Slides the remaining time label between start and end. Used only by view switches.
    /// </summary>
    private void PlayTimeRemainMoveOnTween(bool _isFadeIn, System.Action _callback = null)
    {
        if (timeRemainMover.onFinished.Count > 0)
            timeRemainMover.onFinished.Clear();
        // add callback method
        EventDelegate.Callback _evDelFinish = new EventDelegate.Callback(() =>
        {
            if (_callback != null)
            {
                _callback();
            }
        });

        if (_isFadeIn)
        {
            timeRemainMover.enabled = true;
            timeRemainMover.duration = timeRemainMoveVal.durationIn;
            timeRemainMover.delay = timeRemainMoveVal.delayIn;
            timeRemainMover.animationCurve = timeRemainMoveVal.curveIn;
            timeRemainMover.from = timeRemainMoveVal.start;
            timeRemainMover.to = timeRemainMoveVal.end;
            timeRemainMover.ResetToBeginning();
        }
        else
        {
            timeRemainMover.enabled = true;
            timeRemainMover.duration = timeRemainMoveVal.durationOut;
            timeRemainMover.delay = timeRemainMoveVal.delayOut;
            timeRemainMover.animationCurve = timeRemainMoveVal.curveOut;
            timeRemainMover.from = timeRemainMoveVal.end;
            timeRemainMover.to = timeRemainMoveVal.start;
            timeRemainMover.ResetToBeginning();
        }

        // plus callback method
        timeRemainMover.AddOnFinished(_evDelFinish);
    }

    /// <summary>
    /// Slides the bonus panel between start and end. Also used by the bonus coroutine to slide the
    /// panel out once its time ends.
    /// </summary>
    private void PlayBattleBonusMoveOnTween(bool _isFadeIn, System.Action _callback = null)
    {
        if (battleBonusMover.onFinished.Count > 0)
            battleBonusMover.onFinished.Clear();
        // add callback method
        EventDelegate.Callback _evDelFinish = new EventDelegate.Callback(() =>
        {
            if (_callback != null)
            {
                _callback();
            }
        });

        if (_isFadeIn)
        {
            battleBonusMover.enabled = true;
            battleBonusMover.duration = battleBonusMoveVal.durationIn;
            battleBonusMover.delay = battleBonusMoveVal.delayIn;
            battleBonusMover.animationCurve = battleBonusMoveVal.curveIn;
            battleBonusMover.from = battleBonusMoveVal.start;
            battleBonusMover.to = battleBonusMoveVal.end;
            battleBonusMover.ResetToBeginning();
        }
        else
        {
            battleBonusMover.enabled = true;
            battleBonusMover.duration = battleBonusMoveVal.durationOut;
            battleBonusMover.delay = battleBonusMoveVal.delayOut;
            battleBonusMover.animationCurve = battleBonusMoveVal.curveOut;
            battleBonusMover.from = battleBonusMoveVal.end;
            battleBonusMover.to = battleBonusMoveVal.start;
            battleBonusMover.ResetToBeginning();
        }

        // plus callback method
        battleBonusMover.AddOnFinished(_evDelFinish);
    }


    /// <summary>
    /// Slides the top reward panel between start and end, during entry and on view switches.
    /// </summary>
    private void PlayTopRewardPanelMoveOnTween(bool _isFadeIn, System.Action _callback = null)
    {
        if (topRewardPanelMover.onFinished.Count > 0)
            topRewardPanelMover.onFinished.Clear();
        // add callback method
        EventDelegate.Callback _evDelFinish = new EventDelegate.Callback(() =>
        {
            if (_callback != null)
            {
                _callback();
            }
        });

        if (_isFadeIn)
        {
            topRewardPanelMover.enabled = true;
            topRewardPanelMover.duration = topRewardPanelMoveVal.durationIn;
            topRewardPanelMover.delay = topRewardPanelMoveVal.delayIn;
            topRewardPanelMover.animationCurve = topRewardPanelMoveVal.curveIn;
            topRewardPanelMover.from = topRewardPanelMoveVal.start;
            topRewardPanelMover.to = topRewardPanelMoveVal.end;
            topRewardPanelMover.ResetToBeginning();
        }
        else
        {
            topRewardPanelMover.enabled = true;
            topRewardPanelMover.duration = topRewardPanelMoveVal.durationOut;
            topRewardPanelMover.delay = topRewardPanelMoveVal.delayOut;
            topRewardPanelMover.animationCurve = topRewardPanelMoveVal.curveOut;
            topRewardPanelMover.from = topRewardPanelMoveVal.end;
            topRewardPanelMover.to = topRewardPanelMoveVal.start;
            topRewardPanelMover.ResetToBeginning();
        }

        // plus callback method
        topRewardPanelMover.AddOnFinished(_evDelFinish);
    }

    /// <summary>
    /// Slides the bottom reward panel between start and end. On entry, its object is activated just
    /// before this call.
    /// </summary>
    private void PlayBottomRewardPanelMoveOnTween(bool _isFadeIn, System.Action _callback = null)
    {
        if (bottomRewardPanelMover.onFinished.Count > 0)
            bottomRewardPanelMover.onFinished.Clear();
        // add callback method
        EventDelegate.Callback _evDelFinish = new EventDelegate.Callback(() =>
        {
            if (_callback != null)
            {
                _callback();
            }
        });

        if (_isFadeIn)
        {
            bottomRewardPanelMover.enabled = true;
            bottomRewardPanelMover.duration = bottomRewardPanelMoveVal.durationIn;
            bottomRewardPanelMover.delay = bottomRewardPanelMoveVal.delayIn;
            bottomRewardPanelMover.animationCurve = bottomRewardPanelMoveVal.curveIn;
            bottomRewardPanelMover.from = bottomRewardPanelMoveVal.start;
            bottomRewardPanelMover.to = bottomRewardPanelMoveVal.end;
            bottomRewardPanelMover.ResetToBeginning();
        }
        else
        {
            bottomRewardPanelMover.enabled = true;
            bottomRewardPanelMover.duration = bottomRewardPanelMoveVal.durationOut;
            bottomRewardPanelMover.delay = bottomRewardPanelMoveVal.delayOut;
            bottomRewardPanelMover.animationCurve = bottomRewardPanelMoveVal.curveOut;
            bottomRewardPanelMover.from = bottomRewardPanelMoveVal.end;
            bottomRewardPanelMover.to = bottomRewardPanelMoveVal.start;
            bottomRewardPanelMover.ResetToBeginning();
        }

        // plus callback method
        bottomRewardPanelMover.AddOnFinished(_evDelFinish);
    }

    /// <summary>
    /// End of the rank slide, or of the bottom panels when there are no movers, passes to the
    /// coroutine below.
    /// </summary>
    protected override void OnStartFinished()
    {
        StartCoroutine(FFPS_Finished());
    }

    /// <summary>
    /// Completes start-up after the frame ends. It moves every slot under the grid and repositions
    /// it, connects the close buttons only now so a close cannot start during entry, drops the
    /// start item list, stops the stamina loop, enables clicks and calls onStartFinished.
    /// </summary>
    protected override IEnumerator FFPS_Finished()
    {
        // for reposition when change deck and back
        // reposition slot should be in scroll Panel, because some object disable after hide!
        yield return new WaitForEndOfFrame();

        foreach (GUILeaderboardDisplayUserRankInfoSlot _trans in rankItemSlots)
        {
            // All fourteen slots are moved, inactive ones included, so each stays in the grid
            // order for later views.
            _trans.transform.parent = mGrid.transform;
        }
        mGrid.Reposition();

        btnHeadDisc.onClick = new Action(OnHeadDiscButtonClick);
        btnMainmap.onClick = new Action(OnMainmapButtonClick);

        startHideItems = null;
        isStopStaminaPanelUpdate = true;
        AllowClick(true);
        if (onStartFinished != null)
        {
            onStartFinished();
        }
    }

    /// <summary>
    /// The inner callback runs first; it may open the next panel or tell the leaderboard main panel
    /// to close. Unity then destroys this object at the end of the frame, and the outer callback
    /// runs last.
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
    /// Clicks stay off until the chosen flow re-enables them. For Spending and MaxCombo, a click on
    /// the tab already selected only plays a cancel sound and re-enables clicks; otherwise the
    /// current view slides out and the new leaderboard is requested. A click on the selected Battle
    /// tab starts the battle entry checks, and a click on it while unselected switches to the
    /// battle view.
    /// </summary>
    private void OnLeaderboardDisplayButtonClick(GUILeaderboardDisplayButton _button)
    {
        AllowClick(false);

        switch (_button.buttonType)
        {
            case PanelType.Spending:
                _button.PlayScaleOnTween(() =>
                {
                    if (_button.IsOnSelecting)
                    {
                        mySound.CancelPlaySound(true);
                        AllowClick(true);
                    }
                    else
                    {
                        mySound.OkPlaySound(true);
                        PlayChangTypeAnimation(false, _button.buttonType, () =>
                        {
                            RequestSpending();
                        });
                    }
                });
                break;
            case PanelType.Battle:
                mySound.OkPlaySound(true);
                _button.PlayScaleOnTween(() =>
                {
                    if (_button.IsOnSelecting)
                    {
                        if (CheckCanBattle())
                        {
                            // The entry price shown is fixed at 1 and replaces {price} in the
                            // localized text.
                            int _price = 1;
                            PopupWindow.Layout _layout = isInGameTutorial ? PopupWindow.Layout.OK_ONLY : PopupWindow.Layout.OK_CANCEL;
                            PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), _layout, true, true, 1, false);
                            msg.HeaderLabel = Localization.Get("are_you_sure");
                            msg.DescriptionLabel = Localization.Get("enter_worldboss_text").Replace("{price}", _price.ToString("#,0"));
                            // The choice is stored from onSelected, and the action runs in
                            // onClosed, after the popup has closed. OK opens the deck panel;
                            // cancel re-enables clicks.
                            msg.onSelected = (bool ok) =>
                            {
                                msg.onClosed = () =>
                                {
                                    if (ok)
                                    {
                                        OpenDeckMainPanel();
                                    }
                                    else
                                    {
                                        AllowClick(true);
                                    }
                                };
                            };
                        }

                    }
                    else
                    {
                        // getSelectedType still returns the previous view here, so its cover
                        // slides out to that view's side.
                        PlayChangTypeAnimation(false, getSelectedType, () =>
                        {
                            Debug.Log("Request for world boss match");
                            RequestRankBattleLeague();
                        });
                    }
                });
                break;
            case PanelType.MaxCombo:
                _button.PlayScaleOnTween(() =>
                {
                    if (_button.IsOnSelecting)
                    {
                        mySound.CancelPlaySound(true);
                        AllowClick(true);
                    }
                    else
                    {
                        mySound.OkPlaySound(true);
                        PlayChangTypeAnimation(false, _button.buttonType, () =>
                        {
                            RequestMaxCombo();
                        });
                    }
                });
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Three checks in order, each showing a dialog and returning false when it fails: the battle
    /// season must be Playing, the inventory weight must not exceed the player's maximum, and
    /// leaderboard stamina must be above zero. Each dialog's handlers later either re-enable clicks
    /// or go on to a follow-up action.
    /// </summary>
    private bool CheckCanBattle()
    {
        Season _season = BattleCurrentSeason(mWorldbossLeague);
        if (_season != Season.Playing)
        {
            PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_ONLY, true, true, 1, false);
            msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.leaderboard_close_head);
            msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.leaderboard_close_text);
            msg.onClosed = () =>
            {
                AllowClick(true);
            };
            return false;
        }

        // Over the weight limit, an Ok choice extends slots and an Inventory choice opens the
        // inventory, both after the box closes. Declining re-enables clicks.
        if (DynamicSingleton<DataManager>.Instance.Inventory.GetWeight() > Player.Instance.MaxWeight)
        {
            GUIMsgMainTextBox msg = myManager.CreateMessageTextBoxMainPanel();
            msg.FadeIn(GUIWarningType.Weight_Overflow);
            msg.onSelect = (conf, types) =>
            {
                if (conf)
                {
                    if (types == GUIDialogButtonType.Ok)
                    {
                        msg.onCloseFinished = () => { RequestExtendSlot(); };
                    }
                    if (types == GUIDialogButtonType.Inventory)
                    {

                        msg.onCloseFinished = () => { OpenInventoryMenu(); };
                    }

                    msg.FadeOut();
                }
                else
                {
                    msg.onCloseFinished = () => { AllowClick(true); };
                    msg.FadeOut();
                }
            };
            return false;
        }

        // With no stamina left, OK tries to buy a refill at the price from DataManager. Cancel
        // re-enables clicks.
        if (Player.Instance.LeaderboardStamina <= 0)
        {
            PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
            msg.HeaderLabel = Localization.Get("not_enough_gatenote_header");
            msg.DescriptionLabel = Localization.Get("not_enough_gatenote_text").Replace("{price}", DynamicSingleton<DataManager>.Instance.LeaderboardStaminaPrice.ToString());
            msg.onSelected = (ok) =>
            {
                msg.onClosed = () =>
                {
                    if (ok)
                    {
                        FillLeaderboardStamina();
                    }
                    else
                    {
                        AllowClick(true);
                    }
                };
            };
            return false;
        }

        return true;
    }

    /// <summary>
    /// Below the diamond price, the store is offered. Otherwise a loading box stays up, with a
    /// float.MaxValue duration, until the raise request answers. An error offers a retry that calls
    /// this method again, and success refreshes values and re-enables clicks. The battle is not
    /// started; the player clicks again.
    /// </summary>
    private void FillLeaderboardStamina()
    {
        if (Player.Instance.Diamonds < DynamicSingleton<DataManager>.Instance.LeaderboardStaminaPrice)
        {
            PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
            msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.ms_not_head);
            msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.ms_not_text);
            msg.onSelected = (_ok) =>
            {
                msg.onClosed = () =>
                {
                    if (_ok)
                    {
                        OpenMelodainStoneShop();
                    }
                    else
                    {
                        AllowClick(true);
                    }
                };
            };
        }
        else
        {
            GUIEvolutionLoading loading = myManager.CreateLoadingBox();
            loading.FadeIn(float.MaxValue, false, null);
            myManager.RaiseYellowStamina((error) =>
            {
                loading.FadeOut();
                if (error != null)
                {
                    PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
                    msg.HeaderLabel = error;
                    msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                    msg.onSelected = (ok) =>
                    {
                        msg.onClosed = () =>
                        {
                            if (ok)
                            {
                                FillLeaderboardStamina();
                            }
                            else
                            {
                                AllowClick(true);
                            }
                        };
                    };
                }
                else
                {
                    myManager.UpdateValues();
                    AllowClick(true);
                }

            });
        }

    }

    /// <summary>
    /// Same structure for extending inventory slots. Without enough diamonds the store is offered;
    /// an error offers a retry; success refreshes the weight display and status bar and re-enables
    /// clicks.
    /// </summary>
    private void RequestExtendSlot()
    {
        int _price = DynamicSingleton<DataManager>.Instance.ExtendSlotPrice;
        if (Player.Instance.Diamonds >= _price)
        {
            GUIEvolutionLoading loadBox = myManager.CreateLoadingBox();
            loadBox.FadeIn(float.MaxValue, false, null);
            DynamicSingleton<DataManager>.Instance.ExtendSlot((error) =>
            {
                loadBox.FadeOut();
                if (error != null)
                {
                    PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);

                    msg.HeaderLabel = error;
                    msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                    msg.onSelected = (ok) =>
                    {
                        msg.onClosed = () =>
                        {
                            if (ok)
                            {
                                RequestExtendSlot();
                            }
                            else
                            {
                                AllowClick(true);
                            }
                        };
                    };
                }
                else
                {
                    headTitle.UpdateInventoryWeight();
                    myManager.PlayerStatusBar.UpdateValue();
                    AllowClick(true);
                }
            });
        }
        else
        {
            PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
            msg.HeaderLabel = Localization.Get("melodianstone_not_header");
            msg.DescriptionLabel = Localization.Get("melodianstone_not_text");
            msg.onSelected = (_ok) =>
            {
                msg.onClosed = () =>
                {
                    if (_ok)
                    {
                        OpenMelodainStoneShop();
                    }
                    else
                    {
                        AllowClick(true);
                    }
                };
            };
        }
    }

    /// <summary>
    /// Clicks come back when the store closes, whether or not anything was bought. A purchase
    /// refreshes the status bar right away.
    /// </summary>
    private void OpenMelodainStoneShop()
    {
        MelodianStoneShop msg = MelodianStoneShop.Show(NGUITools.GetRoot(gameObject), true);
        msg.onBuySuccess = () =>
        {
            myManager.PlayerStatusBar.UpdateValue();
        };
        msg.onCloseFinished = () =>
        {
            AllowClick(true);
        };
    }

    /// <summary>
    /// The inventory fades in inside onInsideCloseFinished, after this panel's exit tween and
    /// before it is destroyed. The stamina panel is faded out alongside.
    /// </summary>
    private void OpenInventoryMenu()
    {
        GUIInventoryMainPanel inventory = myManager.CreateInventoryMainPanel();
        onInsideCloseFinished = () =>
        {
            if (myManager.LeaderboardMainPanel != null)
            {
                myManager.LeaderboardMainPanel.OnCloseFinished(false);
            }
            inventory.FadeIn();

        };

        if (myManager.LeaderboardStaminaMainPanel != null)
            myManager.LeaderboardStaminaMainPanel.FadeOut();
        FadeOut();
    }

    /// <summary>
    /// The deck panel receives the current battle leaderboard once this panel's exit tween ends.
    /// LeaderboardMainPanel is used there without a null check.
    /// </summary>
    private void OpenDeckMainPanel()
    {
        GUIDeckMainPanel deckPanel = myManager.CreateDeckMainPanel();
        onInsideCloseFinished = () =>
        {
            deckPanel.FadeIn(mWorldbossLeaderboard);
            myManager.LeaderboardMainPanel.OnCloseFinished(false);
        };

        if (myManager.LeaderboardStaminaMainPanel != null)
            myManager.LeaderboardStaminaMainPanel.FadeOut();
        FadeOut();
    }

    /// <summary>
    /// Clicks are off while the reward message is open and come back through its onCloseFinished.
    /// </summary>
    private void OnSpecialRewardClick(GUILeaderboardDisplaySpecialRewardSlot _slot)
    {
        AllowClick(false);
        mySound.OkPlaySound(true);
        _slot.PlayGlassScaleOnTween(null);
        msgRewardPanel.onCloseFinished = () =>
        {
            AllowClick(true);
        };
        msgRewardPanel.FadeIn(_slot.ItemGlobalReward, _slot.SpriteProvider);
    }

    /// <summary>
    /// Same as the special reward, also passing the slot's medal class to the message panel.
    /// </summary>
    private void OnRankRewardClick(GUILeaderboardDisplayRankRewardSlot _slot)
    {
        AllowClick(false);
        mySound.OkPlaySound(true);
        _slot.PlayGlassScaleOnTween(null);
        msgRewardPanel.onCloseFinished = () =>
        {
            AllowClick(true);
        };
        msgRewardPanel.FadeIn(_slot.ItemRankReward, _slot.RewardClass, _slot.SpriteProvider);
    }

    /// <summary>
    /// With null, every selected tab button is unselected. Otherwise every selected button except
    /// the given one is unselected.
    /// </summary>
    private void ResetGoodButton(GUILeaderboardDisplayButton _button)
    {
        foreach (GUILeaderboardDisplayButton button in leaderboardButtons)
        {
            if (_button == null)
            {
                if (button.IsOnSelecting)
                {
                    button.CancelSelected();
                }
            }
            else if(!button.Equals(_button))
            {
                if (button.IsOnSelecting)
                {
                    button.CancelSelected();
                }
            }
        }
    }

    /// <summary>
    /// Reloads the battle leaderboard. The loading box is created once and reused by all three
    /// requests. On error, retry calls this method again, and cancel slides the previous view back
    /// in without reloading. On success, the leaderboard and league are stored, the battle setup
    /// runs, and then the incoming slide starts and the Battle button is selected.
    /// </summary>
    private void RequestRankBattleLeague()
    {
        GUILeaderboardDisplayButton mButton = GetLeaderBoardButton(PanelType.Battle);

        if (loadingBox == null)
        {
            loadingBox = myManager.CreateLoadingBox();
        }
        loadingBox.FadeIn(float.MaxValue, false, null);
        DynamicSingleton<DataManager>.Instance.GetWorldBossLeaderboard((_error, _leaderboard) =>
        {
            loadingBox.FadeOut();

            if (_error != null)
            {
                PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);

                msg.HeaderLabel = _error;
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                msg.onSelected = (ok) =>
                {
                    msg.onClosed = () =>
                    {
                        if (ok)
                        {
                            RequestRankBattleLeague();
                        }
                        else
                        {
                            PlayChangTypeAnimation(true, getSelectedType, () =>
                            {
                                mGrid.Reposition();
                                AllowClick(true);
                            });
                        }
                    };
                };
            }
            else
            {
                mWorldbossLeaderboard = _leaderboard;
                mWorldbossLeague = DynamicSingleton<DataManager>.Instance.League;
                SetBattleRankValue(_leaderboard, () =>
                {
                    PlayChangTypeAnimation(true, getSelectedType, () =>
                    {
                        mGrid.Reposition();
                        AllowClick(true);
                    });
                    // Selection happens after the slide call above has already read
                    // getSelectedType.
                    mButton.Select();
                    ResetGoodButton(mButton);
                });
            }
        });
    }

    /// <summary>
    /// Reloads the spending leaderboard, with the same error handling as the battle request. On
    /// success the Spending button is selected before the incoming slide, so the slide uses the
    /// Spending direction.
    /// </summary>
    private void RequestSpending()
    {
        GUILeaderboardDisplayButton mButton = GetLeaderBoardButton(PanelType.Spending);

        if (loadingBox == null)
        {
            // When no loading box exists yet, this request builds one from the Resources prefab as
            // a child of this panel and puts it on the panel's layer, instead of asking the
            // manager.
            GameObject _prefab = Resources.Load(ResourcePathBeta.Instance.Evo_Loading_Box_Prefab) as GameObject;
            loadingBox = FunctionBeta.CreatePrefab<GUIEvolutionLoading>(_prefab, gameObject);
            NGUITools.SetLayer(loadingBox.gameObject, gameObject.layer);
        }
        loadingBox.FadeIn(float.MaxValue, false, null);
        DynamicSingleton<DataManager>.Instance.GetSpentLeaderboard((_error, _leaderboard) =>
        {
            loadingBox.FadeOut();

            if (_error != null)
            {
                PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
                msg.HeaderLabel = _error;
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                msg.onSelected = (ok) =>
                {
                    msg.onClosed = () =>
                    {
                        if (ok)
                        {
                            RequestSpending();
                        }
                        else
                        {
                            PlayChangTypeAnimation(true, getSelectedType, () =>
                            {
                                mGrid.Reposition();
                                AllowClick(true);
                            });
                        }
                    };
                };
            }
            else
            {
                SetSpendingRankValue(_leaderboard, () =>
                {
                    mButton.Select();
                    ResetGoodButton(mButton);
                    PlayChangTypeAnimation(true, mButton.buttonType, () =>
                    {
                        mGrid.Reposition();
                        AllowClick(true);
                    });
                });
            }
        });
    }

    /// <summary>
    /// Reloads the max combo leaderboard, with the same flow as the spending request. The combo
    /// button is selected before the incoming slide.
    /// </summary>
    private void RequestMaxCombo()
    {
        GUILeaderboardDisplayButton mButton = GetLeaderBoardButton(PanelType.MaxCombo);

        if (loadingBox == null)
        {
            loadingBox = myManager.CreateLoadingBox();
        }
        loadingBox.FadeIn(float.MaxValue, false, null);
        DynamicSingleton<DataManager>.Instance.GetComboLeaderboard((_error, _leaderboard) =>
        {
            loadingBox.FadeOut();

            if (_error != null)
            {
                PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
                msg.HeaderLabel = _error;
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                msg.onSelected = (ok) =>
                {
                    msg.onClosed = () =>
                    {
                        if (ok)
                        {
                            RequestMaxCombo();
                        }
                        else
                        {
                            PlayChangTypeAnimation(true, getSelectedType, () =>
                            {
                                mGrid.Reposition();
                                AllowClick(true);
                            });
                        }
                    };
                };
            }
            else
            {
                SetMaxcomboRankValue(_leaderboard, () =>
                {
                    mButton.Select();
                    ResetGoodButton(mButton);
                    PlayChangTypeAnimation(true, mButton.buttonType, () =>
                    {
                        mGrid.Reposition();
                        AllowClick(true);
                    });
                });
            }
        });
    }

    /// <summary>
    /// First tab button of the given type, or null. The request methods call Select on the result
    /// without a check, so each view type needs a button.
    /// </summary>
    private GUILeaderboardDisplayButton GetLeaderBoardButton(PanelType _type)
    {
        foreach (GUILeaderboardDisplayButton _button in leaderboardButtons)
        {
            if (_button.buttonType == _type)
            {
                return _button;
            }
        }
        return null;
    }

    /// <summary>
    /// The three season methods apply the same rule to different season objects, and each one
    /// writes the shared season field. With StartTime 1000 and EndTime 2000, now = 500 gives
    /// UpComing, 1500 gives Playing, and 2000 or later gives TimeOut.
    /// </summary>
    private Season BattleCurrentSeason(WorldBossLeague _league)
    {
        if (_league == null)
            season = Season.Not_League;
        else if (Server.CurrentTimeMillis >= _league.StartTime && Server.CurrentTimeMillis < _league.EndTime)
            season = Season.Playing;
        else if (Server.CurrentTimeMillis >= _league.StartTime && Server.CurrentTimeMillis >= _league.EndTime)
            season = Season.TimeOut;
        else
            season = Season.UpComing;

        return season;
    }

    /// <summary>
    /// Same rule as BattleCurrentSeason, applied to the combo season.
    /// </summary>
    private Season MaxcomboCurrentSeason(LeaderboardSeason _league)
    {
        if (_league == null)
            season = Season.Not_League;
        else if (Server.CurrentTimeMillis >= _league.StartTime && Server.CurrentTimeMillis < _league.EndTime)
            season = Season.Playing;
        else if (Server.CurrentTimeMillis >= _league.StartTime && Server.CurrentTimeMillis >= _league.EndTime)
            season = Season.TimeOut;
        else
            season = Season.UpComing;

        return season;
    }

    /// <summary>
    /// Same rule as BattleCurrentSeason, applied to the spending season.
    /// </summary>
    private Season SpendingCurrentSeason(LeaderboardSeason _league)
    {
        if (_league == null)
            season = Season.Not_League;
        else if (Server.CurrentTimeMillis >= _league.StartTime && Server.CurrentTimeMillis < _league.EndTime)
            season = Season.Playing;
        else if (Server.CurrentTimeMillis >= _league.StartTime && Server.CurrentTimeMillis >= _league.EndTime)
            season = Season.TimeOut;
        else
            season = Season.UpComing;

        return season;
    }
    #endregion

    #region PROPERTY
    /// <summary>
    /// Type of the first button that reports IsOnSelecting. Falls back to Battle when none is
    /// selected.
    /// </summary>
    private PanelType getSelectedType
    {
        get
        {
            PanelType _type = PanelType.Battle;
            foreach (GUILeaderboardDisplayButton button in leaderboardButtons)
            {
                if (button.IsOnSelecting)
                {
                    _type = button.buttonType;
                    break;
                }
            }
            return _type;
        }
    }

    /// <summary>
    /// True with no league and before the league starts, false only while now is between StartTime
    /// and EndTime, and true again from EndTime on. With start 1000 and end 2000, now 500 gives
    /// true, 1500 false and 2500 true.
    /// </summary>
    public bool IsTimeOut
    {
        get
        {
            bool result = true;
            if (mWorldbossLeague != null && Server.CurrentTimeMillis >= mWorldbossLeague.StartTime)
            {
                if (Server.CurrentTimeMillis >= mWorldbossLeague.EndTime)
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }

            return result;
        }
    }

    /// <summary>
    /// True when leaderboard stamina is zero or negative.
    /// </summary>
    public bool IsStaminaEmpty
    {
        get
        {
            return Player.Instance.LeaderboardStamina <= 0;
        }
    }
    #endregion
}
