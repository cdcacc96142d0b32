/*
 * Runs the main map screen's GUI. Start builds the head bar and its buttons, locks input and drops
 * an overlay over the map. It then walks a chain of OpenAct steps; each step shows a popup only
 * when DataManager reports something to show, and otherwise moves on to the next. The chain ends
 * in Init, which restores the map and shortcut icons and unlocks clicks once they have faded in.
 * The class also loads panel prefabs from Resources paths held in InnerGuiPrefab, toggles buttons,
 * tweens the music and wraps sell and stamina requests so the status bar is refreshed. The steps
 * share isInitialized, the onBack and onBackCheckStory callbacks and the mainIconMenus and
 * leaderboardStaminaMainPanel references.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Ixrovel.SymphonicPuzzle;
using ChartboostSDK;

/// <summary>
/// GUI service background manager.
/// </summary>
public class GUIServiceBackgroundManager : Singleton<GUIServiceBackgroundManager>, IEventListener
{
	/// <summary>
	/// Default parent for most created panels. Most factories below also copy this manager's layer
	/// onto the new panel with NGUITools.SetLayer, so it is drawn by the same UI camera.
	/// </summary>
	public Transform guiMainRoot;
    /// <summary>
    /// Parent of the head title bars made by CreateHeadTitlebar. ClearHeadTitle destroys every
    /// child here.
    /// </summary>
    public Transform titlebarParent;
    /// <summary>
    /// Start sets its volume from SoundSettingManager and Music_Volume_Change events update it.
    /// WakeUpMainSound and SleepMainSound need a TweenVolume component on the same GameObject.
    /// </summary>
    public AudioSource mainBgMusic;
    public GUIMainmapBackgroundMainPanel mainmapBackgroundMainPanel;
    /// <summary>
    /// Begin is started from several opening steps and from Init, each guarded by IsInitailized so
    /// it runs once. WaitForMainmapFadeIn is the one caller without that guard.
    /// </summary>
    public GUIStamGuage pinStamina;
    /// <summary>
    /// Instantiated anew on every DropMainMap call.
    /// </summary>
    public GameObject mainmapDroperPrefab;
    public InnerGuiPrefab pref;

    /// <summary>
    /// Serializable, so these paths show in the Inspector and serialized values there replace the
    /// defaults below. Each path is passed to Resources.Load, so it is relative to a Resources
    /// folder and has no file extension; a wrong path makes the load return null.
    /// </summary>
    [System.Serializable]
    public class InnerGuiPrefab {
        public string loadingBoxPath = "GUI/Loading/Prefab/_Evolution Loading Panel";
        public string headtitlebarPrefabPath = "GUI/Headtitle/Prefab/_HeadTitleBar Panels";
        public string regionPanelPath = "GUI/Region/Prefab/[+]_Region Main Panel";
        public string deckMainPrefabPath = "GUI/Band/Prefab/[+]_Deck Main Panel";
        public string inventoryMainPrefPath = "GUI/Inventory/Prefab/[+]_InventoryMain Panel";
        public string storemainPrefabPath = "GUI/Store/Prefab/[+]_Store Main Panel";
        public string messageTextBoxPath = "GUI/MessageTexteBox/Prefab/[+]_Message TextBox Main Panel Main Panel";
        public string msgTradePopupPath = "GUI/MessageTexteBox/Prefab/_Msg Trade Popup Panel";
        public string friendPanelPrefPath = "GUI/Friend/Prefab/[+]_Friend Main Panel";
        public string totorialGuidePrefPath = "GUI/Tutorial/Prefab/+_Tutorial GUI Panel";
        public string morePanelPrefabPath = "GUI/More/Prefab/[+]_More Main Panel";
		public string mainmapShortcutIconPath = "GUI/Mainmap/Prefab/+_Mainmap Shortcut NewDemo Panel";
        public string leaderboardStaminaPath = "GUI/LeaderBoard/Prefab/[+]_Leaderboard Stamina Main Panel";
        public string leaderBoardPath = "GUI/LeaderBoard/Prefab/[+]_Leaderboard Main Panel";
    	public string optionPanelPath = "GUI/Option/Prefab/[+]_Options Panel";
        public string chartboostPath = "GUI/Chartboost/Prefab/Chartboost";
    	public string dailyBoxPath = "GUI/DailyBox/Prefab/[+]_DailyBox Main Panel Re";
        public string leaderboardAnnouncedPath = "GUI/DailyBox/Prefab/[+]_Leaderboard Announced Main Panel";
    	public string fullcardPrefPath = "GUI/FullCard/Prefab/_Full Card Detail Main Panel";
    	public string flashFullcardPrefPath = "GUI/FullCard/Prefab/$_Flash Full Card Detail Main Panel";
    	public string gachaHallPrefPath = "GUI/GachaHall/Prefab/[+]_Gacha Hall Main Panel";
    	public string dailyRewardPrize = "GUI/DailyBox/Prefab/[+]_Reward Prize Main Panel";
    	public string rewardPrizeDisplayPanel = "GUI/Reward/Prefab/_Reward Prize Display Panel";
    	public string giftboxRewardPrizePanel = "GUI/Reward/Prefab/_GiftBox Reward Daily Panel";
    }

	/// <summary>
	/// Overlay made by the latest DropMainMap call. UnDropMainMap fades it out, and
	/// RemoveDragScrollView reads its component, so DropMainMap must have run first.
	/// </summary>
	private GUIMainMapDropper mainmapDroper;
	/// <summary>
	/// Added to a dropper only while this is null. AddDragScrollView and ClearDragScrollView aim it
	/// at a scroll view, so drags on the overlay scroll that view.
	/// </summary>
	private UIDragScrollView draged;

    private GUIHeadDiscEvent btnHeadDisc;
    private GUIOnBackToMainmap btnMainmap;
    private GUIHeadBarResult playerStatusBar;
    private GUIHeadTitleBarMainPanel headTitleBar;
    /// <summary>
    /// Set by CreateMainmapShortcutPanel. The getters and setters below use shortcutIcons indexes 0
    /// to 4 for the band, inventory, leaderboard, friend and more icons, plus a separate storeIcon.
    /// </summary>
    private GUIMainmapShortcutPanel mainIconMenus;
	private GUIMoreMainPanel moreMainPanel;
    private GUILeaderboardStaminaMainPanel leaderboardStaminaMainPanel;

    /// <summary>
    /// Filled lazily by MainCamera.
    /// </summary>
    private Camera mainCamera;

	/// <summary>
	/// Set true by the first opening step that shows a popup, or by WaitForStartAllAllow.
	/// UnloadAllUnusedAsset reads it to choose between unlocking clicks at once and waiting
	/// startAllowDelay first.
	/// </summary>
	private bool isInitialized;
	private bool isAllowMusic = true;
	private bool isAllowSFX = true;
    /// <summary>
    /// Seconds between the dropper finishing its fade-in and OpenAct_1. WaitForMainmapFadeIn waits
    /// the same time.
    /// </summary>
    public float startOpenDelay = 2.25f;
    /// <summary>
    /// Seconds that WaitForStartAllAllow waits before unlocking clicks on the first return to the
    /// map.
    /// </summary>
    public float startAllowDelay = 2.0f;

	#region shortcut methods	
    /// <summary>
    /// These accessors dereference mainIconMenus, which BackToBeginning creates. Calling them
    /// earlier throws a NullReferenceException.
    /// </summary>
    public GUIMainShortcutIcons GetBandButton() 
    {
        return mainIconMenus.shortcutIcons [0];
    }

    public GUIMainShortcutIcons GetInventoryButton() 
    {
        return mainIconMenus.shortcutIcons [1];
    }

    public GUIMainShortcutIcons GetLeaderBoardButton() 
    {
        return mainIconMenus.shortcutIcons [2];
    }

    public GUIMainShortcutIcons GetFeatFriendButton() 
    {
        return mainIconMenus.shortcutIcons [3];
    }

    public GUIStoreMainShortcutIcon GetStoreButton() 
    {
        return mainIconMenus.storeIcon;
    }

    public Vector3 GetSettingButtonPos()
    {
        return btnHeadDisc.transform.position;
    }

    public Vector3 GetHomeButtonPos()
    {
        return btnMainmap.transform.position;
    }

    /// <summary>
    /// The index is not checked, so a value outside shortcutIcons throws.
    /// </summary>
    public Vector3 GetMainMapMenuButtonPos(int index)
    {
        return mainIconMenus.shortcutIcons[index].transform.position;
    }

    /// <summary>
    /// Indexes regionIcons the same way. An index out of range throws.
    /// </summary>
    public Vector3 GetMainMapTownButtonPos(int index)
    {
        return mainmapBackgroundMainPanel.regionIcons[index].transform.position;
    }

    public Vector3 GetStoreButtonPos()
    {
      	return mainIconMenus.storeIcon.transform.position;
    }

    public void SetEnableSettingButton(bool status)
    {
        btnHeadDisc.AllowClick(status);
    }
    public void SetEnableHomeButton(bool status)
    {
        btnMainmap.AllowClick(status);
    }
    /// <summary>
    /// Each shortcut setter pairs AllowClick(status) with DropItem(!status). Disabling therefore
    /// calls DropItem(true), and enabling calls DropItem(false).
    /// </summary>
    public void SetEnableBandButton(bool status)
    {
        mainIconMenus.shortcutIcons[0].AllowClick(status);
        mainIconMenus.shortcutIcons[0].DropItem(!status);
    }
    public void SetEnableInventoryButton(bool status)
    {
        mainIconMenus.shortcutIcons[1].AllowClick(status);
        mainIconMenus.shortcutIcons[1].DropItem(!status);
    }
    public void SetEnableLeaderBoardButton(bool status)
    {
        mainIconMenus.shortcutIcons[2].AllowClick(status);
        mainIconMenus.shortcutIcons[2].DropItem(!status);
    }
    public void SetEnableFeatFriendsButton(bool status)
    {
        mainIconMenus.shortcutIcons[3].AllowClick(status);
        mainIconMenus.shortcutIcons[3].DropItem(!status);
    }
    public void SetEnableMoreButton(bool status)
    {
        mainIconMenus.shortcutIcons[4].AllowClick(status);
        mainIconMenus.shortcutIcons[4].DropItem(!status);
    }
    public void SetEnableStoreButton(bool status)
    {
        mainIconMenus.storeIcon.AllowClick(status);
        mainIconMenus.storeIcon.DropItem(!status);
    }
    /// <summary>
    /// Covers every entry in shortcutIcons, index 4 included, but not storeIcon.
    /// SetEnableAllButtonOnMap handles the store icon separately.
    /// </summary>
    public void SetEnableAllMainMenuIcons(bool status)
    {
        foreach(GUIMainShortcutIcons icon in mainIconMenus.shortcutIcons)
        {
            icon.AllowClick(status);
            icon.DropItem(!status);
        }
    }

    /// <summary>
    /// Region getters map regionIcons 0 to 4 onto the five named map buttons.
    /// </summary>
    public GUIMainmapBackgroundRegionIcon GetDestraButton() 
    {
        return mainmapBackgroundMainPanel.regionIcons [0]; 
    }

    public GUIMainmapBackgroundRegionIcon GetFestraButton()
    { 
        return mainmapBackgroundMainPanel.regionIcons [1]; 
    }

    public GUIMainmapBackgroundRegionIcon GetGlanzandButton() 
    {
        return mainmapBackgroundMainPanel.regionIcons [2]; 
    }

    public GUIMainmapBackgroundRegionIcon GetHeimlichButton()
    { 
        return mainmapBackgroundMainPanel.regionIcons [3]; 
    }

    public GUIMainmapBackgroundRegionIcon GetMaestoHallButton()
    { 
        return mainmapBackgroundMainPanel.regionIcons [4];
    }

    /// <summary>
    /// Unlike the shortcut setters, the region setters only call AllowClick and never call
    /// DropItem.
    /// </summary>
    public void SetEnableDestraButton(bool status)
    {
        mainmapBackgroundMainPanel.regionIcons[0].AllowClick(status);
    }
    public void SetEnableFestaButton(bool status)
    {
        mainmapBackgroundMainPanel.regionIcons[1].AllowClick(status);
    }
    public void SetEnableGlanzendButton(bool status)
    {
        mainmapBackgroundMainPanel.regionIcons[2].AllowClick(status);
    }
    public void SetEnableHeimlichButton(bool status)
    {
        mainmapBackgroundMainPanel.regionIcons[3].AllowClick(status);
    }
    public void SetEnableMaestoHallButton(bool status)
    {
        mainmapBackgroundMainPanel.regionIcons[4].AllowClick(status);
    }
    public void SetEnableAllMapButtons(bool status)
    {
        foreach(GUIMainmapBackgroundRegionIcon icon in mainmapBackgroundMainPanel.regionIcons)
        {
            icon.AllowClick(status);
        }
    }

    /// <summary>
    /// Toggles the shortcuts, the region icons and the store icon. The head disc and home buttons
    /// have their own setters and are left as they are.
    /// </summary>
    public void SetEnableAllButtonOnMap(bool status)
    {
        this.SetEnableAllMainMenuIcons(status);
        this.SetEnableAllMapButtons(status);
        this.SetEnableStoreButton(status);
    }
	#endregion

	#region Getter Setter
    public bool IsInitialized
    {
        get { return this.isInitialized; }
    }

    /// <summary>
    /// The test `!this.mainCamera` uses Unity's object bool conversion. A camera that was destroyed
    /// also counts as missing and is fetched again from UICamera.mainCamera.
    /// </summary>
    public Camera MainCamera
    {
        get
        {
            if(!this.mainCamera)
                this.mainCamera = UICamera.mainCamera;
            return this.mainCamera;
        }
    }

	/// <summary>
	/// Looked up on every access, not cached.
	/// </summary>
	public GUIMainSound GUIMainSound 
	{
		get{ return Singleton<GUIMainSound>.Instance; }
	}

    public GUIHeadBarResult PlayerStatusBar
    {
        get{ return this.playerStatusBar; }
    }

    public GUIHeadDiscEvent HeadDiscButton
    {
        get{ return this.btnHeadDisc; }
    }

    public GUIOnBackToMainmap MainmapButton
    {
        get{ return this.btnMainmap; }
    }

    public bool IsAllowMusic
    {
        get{ return this.isAllowMusic; }
    }
    public bool IsAllowSFX
    {
        get{ return this.isAllowSFX; }
    }

	/// <summary>
	/// These counters live in PlayerPrefs under keys from GUIPlayerPrefKey, and read 0 when a key
	/// is absent. The setters write without calling PlayerPrefs.Save; QuitPopup saves explicitly.
	/// </summary>
	public int StoreCountTime
	{
		get{ return PlayerPrefs.GetInt(GUIPlayerPrefKey.Instance.Store_Count_Time_Key,0); }
		set { PlayerPrefs.SetInt(GUIPlayerPrefKey.Instance.Store_Count_Time_Key,value); }
	}

    /// <summary>
    /// Reset to 0 on every Start.
    /// </summary>
    public int SideStoryCountTime
    {
        get{ return PlayerPrefs.GetInt(GUIPlayerPrefKey.Instance.Side_Story_Time_Count_Key,0); }
        set { PlayerPrefs.SetInt(GUIPlayerPrefKey.Instance.Side_Story_Time_Count_Key,value); }
    }

    public int SideStoryCountAmt
    {
        get{ return PlayerPrefs.GetInt(GUIPlayerPrefKey.Instance.Side_Story_Amt_Count_Key,0); }
        set { PlayerPrefs.SetInt(GUIPlayerPrefKey.Instance.Side_Story_Amt_Count_Key,value); }
    }

    /// <summary>
    /// Reset to 0 in Start when DataManager has a chips reward.
    /// </summary>
    public int TomeCountTime
    {
        get{ return PlayerPrefs.GetInt(GUIPlayerPrefKey.Instance.Tome_Time_Count_Key, 0); }
        set { PlayerPrefs.SetInt(GUIPlayerPrefKey.Instance.Tome_Time_Count_Key, value); }
    }

    public int GiftBoxItemCount
    {
        get { return PlayerPrefs.GetInt(GUIPlayerPrefKey.Instance.GiftBox_Item_Count_Key, 0); }
        set { PlayerPrefs.SetInt(GUIPlayerPrefKey.Instance.GiftBox_Item_Count_Key, value); }
    }

    public GUIMainmapShortcutPanel MainIconMenus
    {
        get
        {
            return this.mainIconMenus;
        }
    }

	/// <summary>
	/// CreateHeadTitlebar also assigns this. UpdateValues only refreshes the title bar while it is
	/// non-null.
	/// </summary>
	public GUIHeadTitleBarMainPanel HeadTitleBar 
	{
		get { return this.headTitleBar; }
		set { headTitleBar = value; }
	}

    public GUILeaderboardStaminaMainPanel LeaderboardStaminaMainPanel
    {
        get{ return this.leaderboardStaminaMainPanel; }
    }

    /// <summary>
    /// These auto-properties are assigned by callers. The factory methods in this class return new
    /// panels but do not store them here.
    /// </summary>
    public GUIRegionMainPanel RegionMainPanel
    {
        get;
        set;
    }

    public GUIDeckMainPanel DeckMainPanel {
        get;
        set;
    }

	/// <summary>
	/// When non-null, UpdateValues passes it to HeadTitleBar.OnReputationChange.
	/// </summary>
	public GUIIReduceReputation ReduceReputation 
	{
		get; 
		set; 
	}

	public GUIInventoryMainPanel InventoryMainPanel
	{
		get;
		set;
	}
	
    public GUILeaderboardMainPanel LeaderboardMainPanel
    {
        get;
        set;
    }
    public GUILeaderboardMainDisplayPanel LeaderBoardDisplayMainPanel
    {
        get;
        set;
    }

	public GUIStoreMainPanel StoreMainPanel
	{
		get;
		set;
	}

    public GUIStoreMainmenuPanel StoreMainMenuPanel
    {
        get;
        set;
    }

	public GUIFriendMainPanel FriendMainPanel
	{
		get;
		set;
	}

    /// <summary>
    /// Shares its backing field with CreateMorePanel, which overwrites it on each call.
    /// </summary>
    public GUIMoreMainPanel MoreMainPanel
    {
        get{ return this.moreMainPanel; }
        set{ moreMainPanel =  value; }
    }

    public GUIMoreHallOfOrchMenuPanel.MenuType ShowViewHallType
    {
        get; 
        set;
    }

	public GUIOptionMainPanel OptionMainPanel
	{
		get;
		set;
	}

    public GUILeaderboardAnnouncedMainPanel LeaderboardAnnouncedMainPanel
    {
        get;
        set;
    }
	#endregion

	#region Start
    // Use this for initialization
    void Start () 
	{
		// Order matters here. The head buttons must exist before the onStartFinished handler locks
		// them, and that handler is set before mainmapBackgroundMainPanel.Init so it is in place
		// when the panel reports it has finished.
		if(DynamicSingleton<DataManager>.Instance.HaveChipsReward)
			this.TomeCountTime = 0;

        // Creates the status bar and the two head buttons that later steps enable, disable and
        // reposition.
        playerStatusBar = GUIHeadBarResult.Init();
        btnHeadDisc = GUIHeadDiscEvent.Init();
        btnMainmap = GUIOnBackToMainmap.Init();
		
		SideStoryCountTime = 0;

        // Reuses an existing Chartboost object when one is in the scene, so a repeated Start does
        // not add a second one.
        CreateChartboost();

        mainBgMusic.volume = SoundSettingManager.MusicVolume;

        // When the background panel finishes starting, all map and head clicks are locked and the
        // dropper overlay is shown. After its fade-in has closed the background, InitialStart
        // waits startOpenDelay and begins the OpenAct chain. The string passed to the callback is
        // ignored.
        mainmapBackgroundMainPanel.onStartFinished = delegate {
            AllowClick(false);
            btnHeadDisc.AllowClick(false);
            btnMainmap.AllowClick(false);

            DropMainMap(delegate(string error) {
                StartCoroutine(InitialStart());
                Debug.Log("is Drop Mainmap");
            });
        };

        mainmapBackgroundMainPanel.Init();
    }

    IEnumerator InitialStart() {
        yield return new WaitForSeconds(startOpenDelay);
        OpenAct_1();
    }

    /// <summary>
    /// Passes straight through to OpenAct_2.
    /// </summary>
    void OpenAct_1() {
        OpenAct_2();
    }
    
    /// <summary>
    /// Daily box step, taken when DataManager has a chips reward. It resets the store counter,
    /// hides the stamina panel and activity icons and shows the daily box. The chain continues only
    /// if the box closes with toMainmap true. isInitialized is set at once, so the later return to
    /// the map unlocks clicks without the startAllowDelay wait.
    /// </summary>
    void OpenAct_2() {
        Debug.Log("data login count: " + DynamicSingleton<DataManager>.Instance.LoginDaysCount);

        if (DynamicSingleton<DataManager>.Instance.HaveChipsReward) {
            this.StoreCountTime = 0;
            if(this.LeaderboardStaminaMainPanel != null)
                this.LeaderboardStaminaMainPanel.FadeOut();
            if(this.MainIconMenus != null)
                this.MainIconMenus.HideActivity();

            GUIDailyBoxMainPanel mPanel = CreateDailyBoxMainPanel();
            mPanel.onCloseFinished = delegate(bool toMainmap){
                if(toMainmap) {
                    OpenAct_3();
                }
            };
            mPanel.FadeIn();

            this.isInitialized = true;
        }
        else {
            OpenAct_3();
        }
    }

    /// <summary>
    /// World boss result step, taken when a stage-passed summary exists. It switches the head disc
    /// to its back type and shows the leaderboard with the stored leaderboard and league. Like the
    /// daily box, it continues only on a close with isTomainmap true.
    /// </summary>
    void OpenAct_3() {
        if(DynamicSingleton<DataManager>.Instance.WorldBossStagePassedSummary != null) {
            GUILeaderboardMainPanel mPanel = CreateLeaderboardMainPanel();
            DataManager mDMgr = DynamicSingleton<DataManager>.Instance;
            mPanel.onCloseFinished = delegate(bool isTomainmap) {
                if(isTomainmap) {
                    OpenAct_4();
                }
            };
            btnHeadDisc.ChangToBackType();
            mPanel.FadeIn(mDMgr.WorldBossLeaderboard,mDMgr.League);
            this.isInitialized = true;

            if(!this.pinStamina.IsInitailized)
                this.pinStamina.Begin();
        }
        else {
            OpenAct_4();
        }
    }

    /// <summary>
    /// Announcement step, taken when any one of the four leaderboard reward results is non-null.
    /// One panel covers all of them.
    /// </summary>
    void OpenAct_4() {
        if(DynamicSingleton<DataManager>.Instance.WorldBossRankRewarded != null
            || DynamicSingleton<DataManager>.Instance.WorldBossGlobalRewarded != null
            || DynamicSingleton<DataManager>.Instance.ComboLeaderboardRewarded != null
            || DynamicSingleton<DataManager>.Instance.SpentLeaderboardRewarded != null) {
            GUILeaderboardAnnouncedMainPanel mPanel = CreateLeaderboardAnnouncedPanel();
            mPanel.onCloseFinished = delegate(bool isTomainmap) {
                if(isTomainmap) {
                    OpenAct_4_1();
                }
            };
            mPanel.FadeIn();

            this.isInitialized = true;

            if(!this.pinStamina.IsInitailized)
                this.pinStamina.Begin();
        }
        else {
            OpenAct_4_1();
        }
    }
    
    /// <summary>
    /// Special reward step. The sprite provider arrives through an asynchronous callback, and the
    /// coroutine that shows the rewards runs only after that.
    /// </summary>
    void OpenAct_4_1() {
        if(DynamicSingleton<DataManager>.Instance.HaveSpecialReward) {
            SpriteProviderFactory.Instance.GetSpriteProvider(DynamicSingleton<DataManager>.Instance.SpecialRewards, delegate(GiftBoxSpriteProvider prov) {
                                                             
                StartCoroutine(_SpecialRewardProcessing(prov, delegate {
                        OpenAct_4_1_1();
                    }));
                
            });
        }
        else {
            OpenAct_4_1_1();
        }
    }

    /// <summary>
    /// Shows one gift box panel per special reward, in list order. Each loop polls once a frame
    /// until its panel reports it has closed, so panels never overlap. For example, 3 rewards give
    /// three panels one after another and then the callback; an empty list runs the callback at
    /// once. Count is read from DataManager on each pass.
    /// </summary>
    IEnumerator _SpecialRewardProcessing(GiftBoxSpriteProvider _prov, System.Action _callback) {

        for(int i = 0; i < DynamicSingleton<DataManager>.Instance.SpecialRewards.Count; ++i) {
            bool mFinish = false;
            GUIDailyGiftBoxRewardPanel _pal = CreateGiftBoxRewardPrizePanel();
            GiftBox g = DynamicSingleton<DataManager>.Instance.SpecialRewards[i]; 
            Sprite p = _prov.GetSprite(g);
            _pal.onCloseFinished = delegate {
                mFinish = true;
            };
            _pal.FadeIn(g,
                        p,
                        true,
                        false);

            while(!mFinish) {
                yield return null;
            }
        }

        if(_callback != null) {
            _callback();
        }
    }

    /// <summary>
    /// Daily diamond step. It wraps the diamond amount in a single GUISampleReward labelled with
    /// the localized "daily_ms" text and waits for its sprite. onInitialized is attached before
    /// InitSet so the fade-in can start once setup is done. Unlike the earlier steps, closing this
    /// panel always refreshes the status bar and continues.
    /// </summary>
    void OpenAct_4_1_1() {
        if(DynamicSingleton<DataManager>.Instance.HaveDailyDiamonds) {
            List<IReward> rewards = new List<IReward>();
            rewards.Add(new GUISampleReward(DynamicSingleton<DataManager>.Instance.DailyDiamonds,
                                                 GiftBoxType.DIAMONDS, Localization.Get("daily_ms")));
            SpriteProviderFactory.Instance.GetSpriteProvider(rewards, delegate(RewardSpriteProvider _img) {
                GUIRewardPrizeDisplayPanel mPanel = CreateRewardPrizeDisplayPanel();
                mPanel.onInitialized = delegate {
                    mPanel.FadeIn();
                };
                mPanel.onCloseFinished = delegate {
                    PlayerStatusBar.UpdateValue();
                    OpenAct_4_2();
                };
                mPanel.InitSet(rewards[0],
                               _img.GetSprite(rewards[0]),
                               true,
                               false);
                isInitialized = true;
            });
        }
        else {
            OpenAct_4_2();
        }
    }

    /// <summary>
    /// The condition reduces to: has stage rewards AND (the in-game tutorial is finished OR the
    /// world boss tutorial is waiting).
    /// </summary>
    void OpenAct_4_2() {
        Debug.Log("DataManager.Instance.HaveStageRewards : "+DynamicSingleton<DataManager>.Instance.HaveStageRewards);
		if((DynamicSingleton<DataManager>.Instance.HaveStageRewards && Player.Instance.IsFinishInGameTutorial)
            || (DynamicSingleton<DataManager>.Instance.HaveStageRewards && Player.Instance.IsWaitingWorldBossTutorial)) {
            GUIRewardPrizeMainPanel mPanel = CreateDailyRewardPrizePanel();
            mPanel.onCloseFinished = delegate(bool isTomainmap) {
                if(isTomainmap) {
                    OpenAct_4_3();
                }
            };
            mPanel.FadeIn();

            isInitialized = true;

            if(!this.pinStamina.IsInitailized)
                this.pinStamina.Begin();
        }
        else {
            OpenAct_4_3();
        }
    }

    /// <summary>
    /// Both branches continue to OpenAct_5.
    /// </summary>
    void OpenAct_4_3() {
        if(!Player.Instance.IsFinishInGameTutorial && DynamicSingleton<SceneLoader>.Instance.enableTutorial) {
            InGameTutorialController tutor = InGameTutorialController.Instance;
            OpenAct_5();
		}
        else {
            OpenAct_5();
        }
    }

    /// <summary>
    /// If a story is pending, this stores onBackCheckStory instead of showing it now.
    /// UnloadAllUnusedAsset runs it once the map is back and unlocked. It locks every button, plays
    /// the stories and then, for chapter 2, shows a marker and a popup before unlocking; otherwise
    /// it unlocks at once. Init runs in either case.
    /// </summary>
    void OpenAct_5() {
        if(DynamicSingleton<DataManager>.Instance.HasStory)
        {
            onBackCheckStory = delegate {
                this.AllowClick(false);
                this.SetEnableAllButtonOnMap(false);
                this.SetEnableSettingButton(false);
                this.SetEnableHomeButton(false);

                StoryPanelNew spn = StoryPanelNew.Show(NGUITools.GetRoot(gameObject), DynamicSingleton<DataManager>.Instance.Stories);
                spn.onFinished = delegate {
                    if(DynamicSingleton<DataManager>.Instance.IsStartChapter2) {
                        // Needs an active object named exactly "MainMapUIRoot(Clone)", the name
                        // Unity gives an instantiated copy of MainMapUIRoot. Find returns null
                        // when there is none, and the parent assignment below then throws.
                        GameObject mm = GameObject.Find("MainMapUIRoot(Clone)");
                        // The marker is parented under that root with unit scale and a local
                        // offset of 102 on the y axis.
                        GameObject here_MM_Reflect = Instantiate(Resources.Load("Tutorial/Prefabs/Here_MM_Reflect_Parent")) as GameObject;
                        Transform reflectTrans = here_MM_Reflect.transform;
                        reflectTrans.parent = mm.transform;
                        reflectTrans.localScale = new Vector3(1f, 1f, 1f);
                        reflectTrans.localPosition = new Vector3(0f,102f,0f);

                        // The popup has no buttons. Its onClosed handler hides the marker and
                        // restores the same button states as the non-chapter-2 branch.
                        PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.NO_BUTTON);
                        msg.headerLabel.text = Localization.Get("SideStory_Header");
                        msg.descriptionLabel.text = Localization.Get("SideStory_Description");
                        msg.onClosed = delegate {
							if(here_MM_Reflect != null)
								here_MM_Reflect.SetActive(false);
                            AllowClick(true);
                            this.SetEnableAllButtonOnMap(true);
                            this.SetEnableSettingButton(true);
                            this.SetEnableHomeButton(true);

                            // The leaderboard shortcut stays disabled until the world boss is
                            // unlocked, even after the general enable above.
                            if(!Player.Instance.IsUnlockWorldBoss)
                                this.SetEnableLeaderBoardButton(false);
                        };
                    }
                    else {
                        AllowClick(true);
                        this.SetEnableAllButtonOnMap(true);
                        this.SetEnableSettingButton(true);
                        this.SetEnableHomeButton(true);

                        if(!Player.Instance.IsUnlockWorldBoss)
                            this.SetEnableLeaderBoardButton(false);
                    }

                    // Runs as soon as the story panel finishes, before any chapter-2 popup closes.
                    // Nulling the callback makes the story flow run only once.
                    DynamicSingleton<DataManager>.Instance.ClearStory();
                    this.onBackCheckStory = null;
                };
            };
        }

        Init();
    }

    /// <summary>
    /// Last link of the opening chain. It rebuilds the map through BackToBeginning, starts the
    /// stamina pin if needed, subscribes to music volume changes and cancels pending stamina
    /// notifications.
    /// </summary>
    void Init()
    {
        BackToBeginning();

        if(!this.pinStamina.IsInitailized)
            this.pinStamina.Begin();
        
        EventManager.instance.AddListener(this, Events.Music_Volume_Change);

        DynamicSingleton<StaminaController>.Instance.CancelAllNotifications();
    }

    /// <summary>
    /// Parses the event name into the Events enum and only acts on Music_Volume_Change. Its data
    /// must be a boxed float, or the cast throws. The method always returns false.
    /// </summary>
    public bool HandleEvent(IEvent evt) {
        Events mevt = EnumHelper.Parse<Events>(evt.GetName());
        switch(mevt) {
        case Events.Music_Volume_Change:
            float musVol = (float)evt.GetData();
            this.mainBgMusic.volume = musVol;
            break;
        }

        return false;
    }
    #endregion

    #region InstantiateCustomMethod
	/// <summary>
	/// Shared factory pattern: load the prefab from its Resources path, instantiate it under
	/// guiMainRoot with FunctionBeta.CreatePrefab, then copy this object's layer onto the new
	/// panel.
	/// </summary>
	public GUIDailyBoxMainPanel CreateDailyBoxMainPanel() {
        GameObject droperPrefab = Resources.Load(this.pref.dailyBoxPath) as GameObject;
        GUIDailyBoxMainPanel daily = FunctionBeta.CreatePrefab<GUIDailyBoxMainPanel>(droperPrefab, guiMainRoot);
        NGUITools.SetLayer(daily.gameObject, this.gameObject.layer);
        return daily;
    }
    #endregion

	#region Method
    /// <summary>
    /// Locks the map, the shortcut icons and both head buttons together.
    /// </summary>
    private void PauseAllBackgroundButton()
    {
		AllowClick(false);
        this.HeadDiscButton.AllowClick(false);
        this.MainmapButton.AllowClick(false);
    }

    /// <summary>
    /// Unpauses all background button.
    /// </summary>
    [System.Obsolete]
    public void UnPauseAllBackgrondButton()
    {
        // Switches the head disc to its option type and creates a new shortcut panel, which
        // replaces mainIconMenus. All clicks are unlocked when that panel finishes starting. A
        // stamina panel is created only if none is recorded.
        this.btnHeadDisc.ChangeToOptionType();

        GUIMainmapShortcutPanel mIconPanel = CreateMainmapShortcutPanel();
        mIconPanel.FadeIn();
        mIconPanel.onStartFinished = delegate {
            Debug.Log("this on unpause all background");
            AllowClick(true); 
            btnHeadDisc.AllowClick(true);
            btnMainmap.AllowClick(true);
        };

        if(this.leaderboardStaminaMainPanel == null)
        {
            leaderboardStaminaMainPanel = CreateLeaderboardStaminaMainPanel();
            leaderboardStaminaMainPanel.FadeIn();
        }
    }

    /// <summary>
    /// Starts the stamina pin after startOpenDelay, without the IsInitailized check the other
    /// callers use.
    /// </summary>
    void MainmapFadeIn()
    {
        StartCoroutine(WaitForMainmapFadeIn());
    }

    IEnumerator WaitForMainmapFadeIn()
    {
        yield return new WaitForSeconds(this.startOpenDelay);
        this.pinStamina.Begin();
    }

	/// <summary>
	/// Undoes DropMainMap: it reopens the background and fades out the current dropper.
	/// CreateLeaderboardStaminaMainPanel stores its result in the field itself, so the FadeIn on
	/// the field below works even though the return value is discarded. Finally the drag view is
	/// detached from the dropper.
	/// </summary>
	public void UnDropMainMap() 
	{
		mainmapBackgroundMainPanel.Open();
        mainmapDroper.FadeOut();
        if(this.leaderboardStaminaMainPanel == null)
        {
            CreateLeaderboardStaminaMainPanel();
            leaderboardStaminaMainPanel.FadeIn();
        }

        RemoveDragScrollView();
	}

	/// <summary>
	/// Creates a new dropper on each call. Once its fade-in finishes, the background is closed and
	/// _callback receives "Finished", so _callback must be non-null. A UIDragScrollView is added
	/// only while draged is still null.
	/// </summary>
	public void DropMainMap(System.Action<string> _callback) 
	{
        mainmapDroper = FunctionBeta.CreatePrefab<GUIMainMapDropper>(mainmapDroperPrefab, guiMainRoot);
        mainmapDroper.FadeIn();
        mainmapDroper.onFadeInFinished = delegate{ 
            mainmapBackgroundMainPanel.Close();
            _callback("Finished"); 
        };

		if(draged == null)
			draged = mainmapDroper.gameObject.AddComponent<UIDragScrollView>();
	}

    /// <summary>
    /// Returns the screen to the plain main map. It makes sure the shortcut panel exists, removes
    /// the overlay and fades the icons in. Once they finish, it resets the head disc and title bars
    /// and starts the asset unload and unlock coroutine.
    /// </summary>
    public void BackToBeginning()
    {
        if(this.mainIconMenus == null)
            CreateMainmapShortcutPanel();
        UnDropMainMap();

        mainIconMenus.FadeIn();
        mainIconMenus.onStartFinished = delegate {
            btnHeadDisc.ChangeToOptionType();
            this.ClearHeadTitle();
            StartCoroutine(UnloadAllUnusedAsset());
        };
    }

    /// <summary>
    /// Waits for the end of the frame so objects destroyed this frame, such as the cleared title
    /// bars, are gone before unused assets are unloaded. Before initialization it defers unlocking
    /// to WaitForStartAllAllow. Otherwise it unlocks now and runs onBack, then onBackCheckStory.
    /// Empty_MainMap is queued in both cases, even while the unlock is still pending.
    /// </summary>
    IEnumerator UnloadAllUnusedAsset()
    {
        yield return new WaitForEndOfFrame();
        Resources.UnloadUnusedAssets();

        if(!this.isInitialized)
            StartCoroutine(WaitForStartAllAllow());
        else {
            AllowClick(true);
            btnHeadDisc.AllowClick(true);
            
            if(Player.Instance.IsUnlockWorldBoss)
                this.SetEnableLeaderBoardButton(true);
            else
                this.SetEnableLeaderBoardButton(false);
            
            if(this.onBack != null) {
                this.onBack();
            }

            if(this.onBackCheckStory != null) {
                this.onBackCheckStory();
            }
        }

        EventManager.instance.QueueEvent(new BaseEvent(Events.Empty_MainMap));
    }

    /// <summary>
    /// Runs on each return to the map, right after clicks are unlocked. Nothing in this class
    /// clears it. onBackCheckStory, by contrast, clears itself when its story finishes.
    /// </summary>
    public System.Action onBack;
    public System.Action onBackCheckStory;

    /// <summary>
    /// Same unlock sequence as the initialized branch of UnloadAllUnusedAsset, but delayed by
    /// startAllowDelay. It then sets isInitialized, so later returns unlock without waiting.
    /// </summary>
    IEnumerator WaitForStartAllAllow()
    {
        yield return new WaitForSeconds(this.startAllowDelay);
        AllowClick(true);
        btnHeadDisc.AllowClick(true);
        
        if(Player.Instance.IsUnlockWorldBoss)
            this.SetEnableLeaderBoardButton(true);
        else
            this.SetEnableLeaderBoardButton(false);
        
        if(this.onBack != null) {
            this.onBack();
        }

        if(this.onBackCheckStory != null) {
            this.onBackCheckStory();
        }

        this.isInitialized = true;
        Debug.Log("service background manager on initialize finished");
    }

	/// <summary>
	/// Does nothing until DropMainMap has created draged.
	/// </summary>
	public void AddDragScrollView(UIScrollView _scrollView) 
	{
		if(draged != null)
			draged.scrollView = _scrollView;
	}

	public void ClearDragScrollView() 
	{
		if(draged != null)
			draged.scrollView = null;
	}

	/// <summary>
	/// Destroys the UIDragScrollView on the current dropper. It is guarded by draged being set,
	/// since that component is only added then.
	/// </summary>
	private void RemoveDragScrollView() 
	{
		if(draged != null)
			GameObject.Destroy(mainmapDroper.GetComponent<UIDragScrollView>());
	}

	/// <summary>
	/// Skips the shortcut panel until it has been created. The background panel is always updated.
	/// </summary>
	public void AllowClick(bool _isAllow) 
	{
        if(this.mainIconMenus != null) {
            this.mainIconMenus.AllowClick(_isAllow);
        }
       
		mainmapBackgroundMainPanel.AllowClick (_isAllow);
	}

	/// <summary>
	/// Reuses the TweenVolume on the music object and restarts it from a volume of 0.015 up to the
	/// saved music volume. With the defaults it starts after 0.05 s and lasts 0.35 s. The tween is
	/// returned so callers can hook its end. A missing TweenVolume makes GetComponent return null
	/// and the next line throw.
	/// </summary>
	public TweenVolume WakeUpMainSound(float _duration = 0.35f, float _delay = 0.05f) 
	{
		TweenVolume volume = mainBgMusic.gameObject.GetComponent<TweenVolume> ();
		volume.enabled = true;
		volume.duration = _duration;
		volume.delay = _delay;
		volume.from = 0.015f;
		volume.to = SoundSettingManager.MusicVolume;
		volume.ResetToBeginning();
		return volume;
	}

	/// <summary>
	/// The reverse of WakeUpMainSound: it fades from the saved volume down to 0.015, by default
	/// over 0.15 s with no delay.
	/// </summary>
	public TweenVolume SleepMainSound(float _duration = 0.15f, float _delay = 0f) 
	{
		TweenVolume volume = mainBgMusic.gameObject.GetComponent<TweenVolume> ();
		volume.enabled = true;
		volume.duration = _duration;
		volume.delay = _delay;
		volume.from = SoundSettingManager.MusicVolume;
		volume.to = 0.015f;
		volume.ResetToBeginning();
		return volume;
	}

	/// <summary>
	/// Destroy is deferred to the end of the frame, so childCount and the child indexes stay the
	/// same during the loop and every child gets destroyed.
	/// </summary>
	public void ClearHeadTitle()
	{
		for(int i = 0; i < titlebarParent.childCount; ++i) {
			Destroy(titlebarParent.GetChild(i).gameObject);
		}
	}
	#endregion

	#region PopupMethod
	/// <summary>
	/// Locks input and plays the error sound before asking for confirmation. OK saves PlayerPrefs,
	/// schedules the stamina notification and quits once the popup has closed. Cancel re-enables
	/// the buttons after the close. onClosed is set inside onSelected, so this relies on the popup
	/// calling onSelected before onClosed.
	/// </summary>
	public void QuitPopup() 
	{
		AllowClick(false);
		btnHeadDisc.AllowClick(false);

		Singleton<GUIMainSound>.Instance.ErrorPlaySound(true);
		PopupWindow msgPop = PopupWindow.Show(NGUITools.GetRoot(this.gameObject),PopupWindow.Layout.OK_CANCEL,true,true,1);
		msgPop.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.exit_game_head);
		msgPop.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.exit_game_text);
		msgPop.onSelected = delegate(bool ok) {
			if(ok) {
                PlayerPrefs.Save();
                DynamicSingleton<StaminaController>.Instance.StaminaLocalNotification();
				msgPop.onClosed = delegate {
					Debug.Log("exit game! and save PlayerPref");
					Application.Quit();
				};
			}
			else {
				msgPop.onClosed = delegate {
					btnHeadDisc.AllowClick(true);
					AllowClick(true);
				};
			}
		};
	}
	#endregion

	#region CreatePanelMethod
	/// <summary>
	/// Same load, instantiate and set-layer pattern under guiMainRoot.
	/// </summary>
	public GUIEvolutionLoading CreateLoadingBox() {
		GameObject guiObj = Resources.Load(this.pref.loadingBoxPath) as GameObject;
		GUIEvolutionLoading obj = FunctionBeta.CreatePrefab<GUIEvolutionLoading>(guiObj,guiMainRoot);
		NGUITools.SetLayer(obj.gameObject,this.gameObject.layer);
		
		return obj;
	}

    /// <summary>
    /// Parents the bar under titlebarParent instead of guiMainRoot, records it as headTitleBar and
    /// does not set a layer.
    /// </summary>
    public GUIHeadTitleBarMainPanel CreateHeadTitlebar() {
        GameObject mHeadtitleBarPref = Resources.Load(this.pref.headtitlebarPrefabPath) as GameObject;
        GUIHeadTitleBarMainPanel mComponent = FunctionBeta.CreatePrefab<GUIHeadTitleBarMainPanel>(
                                                                        mHeadtitleBarPref, titlebarParent);
        this.headTitleBar = mComponent;
        
        return mComponent;
    }

    /// <summary>
    /// When no parent is given, guiMainRoot is used.
    /// </summary>
    public GUIRegionMainPanel CreateRegionMainPanel(Transform _parent = null) {
        if(_parent == null)
            _parent = guiMainRoot;

        GameObject reginPanelPref = Resources.Load(this.pref.regionPanelPath) as GameObject;
        GUIRegionMainPanel obj = FunctionBeta.CreatePrefab<GUIRegionMainPanel>(reginPanelPref, _parent);
        NGUITools.SetLayer(obj.gameObject, this.gameObject.layer);
        
        return obj;
    }

    public GUIDeckMainPanel CreateDeckMainPanel(Transform _parent = null) {
        if(_parent == null)
            _parent = guiMainRoot;

        GameObject deckMainPref = Resources.Load(this.pref.deckMainPrefabPath) as GameObject;
        GUIDeckMainPanel obj = FunctionBeta.CreatePrefab<GUIDeckMainPanel>(deckMainPref,_parent);
        NGUITools.SetLayer(obj.gameObject, this.gameObject.layer);

        return obj;
    }

    public GUIInventoryMainPanel CreateInventoryMainPanel() {
        GameObject invenPref = Resources.Load(this.pref.inventoryMainPrefPath) as GameObject;
        GUIInventoryMainPanel inv = FunctionBeta.CreatePrefab<GUIInventoryMainPanel>(invenPref,
                                                                    guiMainRoot.gameObject);
        NGUITools.SetLayer(inv.gameObject, this.gameObject.layer);

        return inv;
    }

	public GUIMsgMainTextBox CreateMessageTextBoxMainPanel() {
        GameObject preff = Resources.Load(this.pref.messageTextBoxPath) as GameObject;
		GUIMsgMainTextBox mComponent = FunctionBeta.CreatePrefab<GUIMsgMainTextBox>(preff,guiMainRoot);
		NGUITools.SetLayer(mComponent.gameObject, this.gameObject.layer);
		
		return mComponent;
	}

    /// <summary>
    /// Unlike most factories here, this one does not copy the layer.
    /// </summary>
    public GUIStoreMainPanel CreateStoreMainPanel() {
        GameObject storemainpref = Resources.Load(this.pref.storemainPrefabPath) as GameObject;
        GUIStoreMainPanel obj = FunctionBeta.CreatePrefab<GUIStoreMainPanel>(storemainpref,
                                                                    guiMainRoot.gameObject);

        return obj;
    }

	public GUIFriendMainPanel CreateFriendMainPanel() {
        GameObject friendpref = Resources.Load(this.pref.friendPanelPrefPath) as GameObject;
		GUIFriendMainPanel obj = FunctionBeta.CreatePrefab<GUIFriendMainPanel>(friendpref,guiMainRoot);
		NGUITools.SetLayer(obj.gameObject, this.gameObject.layer);
		
		return obj;
	}

	/// <summary>
	/// Records the new panel in moreMainPanel, which also backs MoreMainPanel.
	/// </summary>
	public GUIMoreMainPanel CreateMorePanel() {
        GameObject morePref = Resources.Load(this.pref.morePanelPrefabPath) as GameObject;
		moreMainPanel = FunctionBeta.CreatePrefab<GUIMoreMainPanel>(morePref, guiMainRoot);
		
		return moreMainPanel;
	}

    /// <summary>
    /// The default parent comes from btnMainmap, so Start must already have created it. The result
    /// overwrites the stored leaderboardStaminaMainPanel.
    /// </summary>
    public GUILeaderboardStaminaMainPanel CreateLeaderboardStaminaMainPanel(Transform _parent = null) {
        if(_parent == null)
            _parent = btnMainmap.leaderboardStaminaParent;

        GameObject bossStaminaPref = Resources.Load(this.pref.leaderboardStaminaPath) as GameObject;
        leaderboardStaminaMainPanel = FunctionBeta.CreatePrefab<GUILeaderboardStaminaMainPanel>(bossStaminaPref,_parent);
        
        NGUITools.SetLayer(leaderboardStaminaMainPanel.gameObject, this.gameObject.layer);
        
        return leaderboardStaminaMainPanel;
    }
    
    /// <summary>
    /// Overwrites mainIconMenus, so every shortcut getter and setter then uses the new panel.
    /// </summary>
    public GUIMainmapShortcutPanel CreateMainmapShortcutPanel(Transform _parent = null) {
        if(_parent == null)
            _parent = guiMainRoot;

        GameObject shortcutPref = Resources.Load(this.pref.mainmapShortcutIconPath) as GameObject;
        mainIconMenus = FunctionBeta.CreatePrefab<GUIMainmapShortcutPanel>(shortcutPref, _parent);
        
        return mainIconMenus;
    }
    
    public GameObject CreateChartboost() {
        GameObject result = null;
        Chartboost cb = (Chartboost)FindObjectOfType(typeof(Chartboost));
        if(cb == null) {
            result = Resources.Load(this.pref.chartboostPath) as GameObject;
            Instantiate(result);
        }
        else {
            result = cb.gameObject;
        }
        
        return result;
    }
    
    /// <summary>
    /// Parented under guiMainRoot without a layer change.
    /// </summary>
    public GUILeaderboardAnnouncedMainPanel CreateLeaderboardAnnouncedPanel() {
        GameObject mComponent = Resources.Load(this.pref.leaderboardAnnouncedPath) as GameObject;
        GUILeaderboardAnnouncedMainPanel obj = FunctionBeta.CreatePrefab<GUILeaderboardAnnouncedMainPanel>(mComponent,
                                                                                                        guiMainRoot);
        return obj;
    }

    public GUILeaderboardMainPanel CreateLeaderboardMainPanel() {
        GameObject leaderPref = Resources.Load(this.pref.leaderBoardPath) as GameObject;
        GUILeaderboardMainPanel obj = FunctionBeta.CreatePrefab<GUILeaderboardMainPanel>(leaderPref,guiMainRoot);
        NGUITools.SetLayer(obj.gameObject, this.gameObject.layer);
        return obj;
    }

	/// <summary>
	/// Optional parent that defaults to guiMainRoot. No layer is set.
	/// </summary>
	public GUIOptionMainPanel CreateOptionPanel(Transform _parent = null) {
        if(_parent == null)
            _parent = guiMainRoot;

        GameObject optionPref = Resources.Load(this.pref.optionPanelPath) as GameObject;
		GUIOptionMainPanel optionPanel = FunctionBeta.CreatePrefab<GUIOptionMainPanel>(optionPref,_parent);
		
		return optionPanel;
	}

	public GUIFullCardMainPanel CreateFullcard() {
        GameObject fullCardPref = Resources.Load(this.pref.fullcardPrefPath) as GameObject;
		GUIFullCardMainPanel fullcardPanel = FunctionBeta.CreatePrefab<GUIFullCardMainPanel>(fullCardPref,
        			                                                guiMainRoot);
		NGUITools.SetLayer(fullcardPanel.gameObject, this.gameObject.layer);
		
		return fullcardPanel;
	}

    public GUIFullcardFlashMainPanel CreateFlashFullcard()
    {
        GameObject preff = Resources.Load(this.pref.flashFullcardPrefPath) as GameObject;
        GUIFullcardFlashMainPanel fullA = FunctionBeta.CreatePrefab<GUIFullcardFlashMainPanel>(preff,
                                                                            	guiMainRoot);
        NGUITools.SetLayer(fullA.gameObject, this.gameObject.layer);

        return fullA;
    }

    /// <summary>
    /// Uses a plain Instantiate with no parent, so the hall sits at the scene root with the
    /// prefab's own layer.
    /// </summary>
    public GUIGachaHallMainPanel CreateGachaHallPanel() {
        GameObject hallGPref = Resources.Load(this.pref.gachaHallPrefPath) as GameObject;
		GameObject hallGob = Instantiate(hallGPref) as GameObject;
		GUIGachaHallMainPanel hall = hallGob.GetComponent<GUIGachaHallMainPanel>();

		return hall;
	}

    /// <summary>
    /// Used by OpenAct_4_2 for stage rewards.
    /// </summary>
    public GUIRewardPrizeMainPanel CreateDailyRewardPrizePanel()
    {
        GameObject mComponent = Resources.Load(this.pref.dailyRewardPrize) as GameObject;
        GUIRewardPrizeMainPanel obj = FunctionBeta.CreatePrefab<GUIRewardPrizeMainPanel>(mComponent, guiMainRoot);
        NGUITools.SetLayer(obj.gameObject, this.gameObject.layer);
        return obj;
    }

    public GUIMsgTradePopupPanel CreateMsgTradePopupPanel()
    {
        GameObject mComponent = Resources.Load(this.pref.msgTradePopupPath) as GameObject;
        GUIMsgTradePopupPanel obj = FunctionBeta.CreatePrefab<GUIMsgTradePopupPanel>(mComponent,
                                                                    guiMainRoot);
        NGUITools.SetLayer(obj.gameObject, this.gameObject.layer);

        return obj;
    }

    public GUIRewardPrizeDisplayPanel CreateRewardPrizeDisplayPanel()
    {
        GameObject mComponent = Resources.Load(this.pref.rewardPrizeDisplayPanel) as GameObject;
        GUIRewardPrizeDisplayPanel obj = FunctionBeta.CreatePrefab<GUIRewardPrizeDisplayPanel>(mComponent,
                                                                                        guiMainRoot);
        NGUITools.SetLayer(obj.gameObject, this.gameObject.layer);

        return obj;
    }

    public GUIDailyGiftBoxRewardPanel CreateGiftBoxRewardPrizePanel()
    {
        GameObject mComponent = Resources.Load(this.pref.giftboxRewardPrizePanel) as GameObject;
        GUIDailyGiftBoxRewardPanel obj = FunctionBeta.CreatePrefab<GUIDailyGiftBoxRewardPanel>(
                                                                                        mComponent,guiMainRoot);
        NGUITools.SetLayer(obj.gameObject, this.gameObject.layer);

        return obj;
    }
    #endregion

    #region InnerMethod
    /// <summary>
    /// Refreshes whatever parts of the head UI exist: the status bar values, then the title bar's
    /// chips and inventory weight. The reputation display is updated only when ReduceReputation is
    /// set.
    /// </summary>
    public void UpdateValues() {
        if(this.PlayerStatusBar != null) {
            this.PlayerStatusBar.UpdateValue();
        }

        if(this.HeadTitleBar != null) {
            this.HeadTitleBar.UpdateChipsRemaining();
            this.HeadTitleBar.UpdateInventoryWeight();

			if(this.ReduceReputation != null) {
                this.HeadTitleBar.OnReputationChange(this.ReduceReputation);
            }		
		}
    }

    public void OpenProfile(Character _character, FriendData _friend, System.Action<GUIFullCardMainPanel> _callback) 
    {
    }

    /// <summary>
    /// Each SellItems overload puts its list on DataManager's shared SellItemCommand and sends the
    /// sale. The caller's callback gets the error, null on success, and the coin amount first. The
    /// head UI is refreshed afterwards, only on success and only when _synUserStatus is true.
    /// </summary>
    public void SellItems(List<Character> _characters, System.Action<string,int> _callback, bool _synUserStatus = true) {
        DataManager mDMgr = DynamicSingleton<DataManager>.Instance;
        mDMgr.SellItemCommand.characters = _characters;
        mDMgr.SellItems(delegate(string error, int coin){
            _callback(error,coin);
            if(error == null && _synUserStatus)
            {
                UpdateValues();
            }
        },_synUserStatus);
    }

    public void SellItems(List<PhantomKey> _phantomkey, System.Action<string,int> _callback, bool _synUserStatus = true) {
        DataManager mDMgr = DynamicSingleton<DataManager>.Instance;
        mDMgr.SellItemCommand.phantomKeys = _phantomkey;
        mDMgr.SellItems(delegate(string error, int coin){
            _callback(error,coin);
            if(error == null && _synUserStatus)
            {
                UpdateValues();
            }
        },_synUserStatus);
    }

    public void SellItems(List<Baton> _baton, System.Action<string,int> _callback, bool _synUserStatus = true) {
        DataManager mDMgr = DynamicSingleton<DataManager>.Instance;
        mDMgr.SellItemCommand.batons = _baton;
        mDMgr.SellItems(delegate(string error, int coin){
            _callback(error,coin);
            if(error == null && _synUserStatus)
            {
                UpdateValues();
            }
        },_synUserStatus);
    }

    public void SellItems(List<SellItemSlot> _items, System.Action<string,int> _callback, bool _synUserStatus = true) {
        DataManager mDMgr = DynamicSingleton<DataManager>.Instance;
        mDMgr.SellItemCommand.items = _items;
        mDMgr.SellItems(delegate(string error, int coin){
            _callback(error,coin);
            if(error == null && _synUserStatus)
            {
                UpdateValues();
            }
        },_synUserStatus);
    }

    /// <summary>
    /// Wraps one item group in a single-slot list. For example, (group, 3) becomes
    /// [SellItemSlot{item = group, quantity = 3}], then the list overload handles it.
    /// </summary>
    public void SellItems(ItemGroup _item, int _quantity, System.Action<string,int> _callback, bool _synUserStatus = true) {
        List<SellItemSlot> mList = new List<SellItemSlot>(){(new SellItemSlot(){item = _item, quantity = _quantity})};
        this.SellItems(mList,_callback,_synUserStatus);
    }

    /// <summary>
    /// Asks DataManager to refill the regular stamina. On success it refreshes the status bar and
    /// plays the fill sound before passing the error on. The callback is optional.
    /// </summary>
    public void RaiseBlueStamina(System.Action<string> _callback) {
        DynamicSingleton<DataManager>.Instance.RaiseStamina(delegate(string _error) {
            if(_error == null) {
                this.PlayerStatusBar.UpdateValue();
                this.GUIMainSound.FillStaminaPlaySound();
            }
            if(_callback != null)
                _callback(_error);
        });
    }

    /// <summary>
    /// Same flow as RaiseBlueStamina, but for the leaderboard stamina.
    /// </summary>
    public void RaiseYellowStamina(System.Action<string> _callback) {
        DynamicSingleton<DataManager>.Instance.RaiseLeaderboardStamina(delegate(string _error) {
            if(_error == null) {
                this.PlayerStatusBar.UpdateValue();
                this.GUIMainSound.FillStaminaPlaySound();
            }
            if(_callback != null)
                _callback(_error);
        });
    }
    #endregion
}
