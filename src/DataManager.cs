using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using SimpleJSON;
using UnityEngine;
using System;
using System.Linq;


/// <summary>
/// Acts as the stage and side-story repositories by forwarding to the flat-file repositories it
/// owns, and as an event listener for inventory initialization and language changes.
/// </summary>
public class DataManager : DynamicSingleton<DataManager>, SideStoryStageRepository, StageRepository, IEventListener
{
    /// <summary>
    /// Stays null until HandleEvent receives Inventory_Initialized; code reached through
    /// DoWhenInitialized or SyncUserData runs only after that.
    /// </summary>
    private Inventory inventory;

    /// <summary>
    /// Both repository fields are created in OnAwake and replaced with new instances on every
    /// ChangeLanguage event, so the forwarding methods at the end of the class always read the
    /// current language's data.
    /// </summary>
    private StageRepository stageRepository;
    private SideStoryStageRepository sideStoryStageRepository;

    /// <summary>
    /// Helpers from the last sync that carry isFriend false unless their own JSON says otherwise;
    /// DelayedRefreshDetails refreshes their shared characters.
    /// </summary>
    private HashSet<FriendData> featurings = new HashSet<FriendData>();
    /// <summary>
    /// Replaced as a whole whenever a sync reply has a friends key; GetFriendsList and the Friends
    /// property return this same set, not a copy.
    /// </summary>
    private HashSet<FriendData> friends = new HashSet<FriendData>();
    /// <summary>
    /// Featured helpers who are friends, parsed with isFriend true; the Featurings and
    /// FriendFeaturings properties copy from it.
    /// </summary>
    private HashSet<FriendData> friendFeaturings = new HashSet<FriendData>();

    /// <summary>
    /// Shared completion flag: set false when SyncData, PassStage, PassWorldBossStage or a Load
    /// method sends its request and true when its reply is handled, error or not. It describes
    /// whichever of those requests set it last.
    /// </summary>
    private bool isDone;
    /// <summary>
    /// Error string from the last request that set isDone, null on success; written before isDone
    /// becomes true so a poller sees both together.
    /// </summary>
    private string error;
    private GameService gameService;

    /// <summary>
    /// Result of the last successful PassStage; cleared at the start of each PassStage so a failed
    /// pass leaves null here.
    /// </summary>
    private StagePassedSummary stagePassedSummary;
    /// <summary>
    /// Result of the last successful world boss pass; a failed pass leaves the earlier value in
    /// place.
    /// </summary>
    private WorldBossStagePassedSummary worldBossStagePassedSummary;

    /// <summary>
    /// init becomes true only in HandleEvent; initializing is true between OnAwake starting
    /// PersistenceInventory.Init and that event, so a second OnAwake call does not start it again.
    /// </summary>
    private bool init = false;
    private bool initializing = false;

    private static DataManager instance;
    /// <summary>
    /// Login bonuses from the last sync that carried them; SyncData also adds rewardChips and
    /// featuringPoint to Chips and dailyDiamonds to Diamonds at the time it stores them.
    /// </summary>
    private int rewardChips;
    private int dailyDiamonds;
    private int featuringPoint;
    private int featuringCount;
    private int loginDaysCount;
    /// <summary>
    /// Collects what the player has chosen to sell; SellItems sends it and clears it only after the
    /// server accepts the sale.
    /// </summary>
    private SellItemsCommand sellItemsComand = new SellItemsCommand();
    /// <summary>
    /// Rebuilt on every successful sync, empty when the reply has none, so it reflects only the
    /// most recent sync.
    /// </summary>
    private List<GiftBox> newGiftBoxes;
    /// <summary>
    /// Kept from the last sync reply that carried specialRewards; a reply without that key leaves
    /// the old list in place.
    /// </summary>
    private List<GiftBox> specialRewards;

    /// <summary>
    /// Event lists start empty so the filtering getters never loop over null; SyncData and the Load
    /// methods replace them.
    /// </summary>
    private List<EventDetails> seasonEvents = new List<EventDetails>(0);
    private List<EventDetails> oneTimeEvents = new List<EventDetails>(0);
    private List<EventDetails> unlockableEvents = new List<EventDetails>(0);
    /// <summary>
    /// Full stage list per event, recorded the first time the event is filtered, so the filtering
    /// getters can rebuild the visible stages from it on every read.
    /// </summary>
    private Dictionary<EventDetails, List<EventStage>> allEventStages = new Dictionary<EventDetails, List<EventStage>>();
    /// <summary>
    /// Null until a sync or LoadDailyEvent supplies a daily event, and can become null again when
    /// the event factory gives null for the reply.
    /// </summary>
    private EventDetails dailyEvent;
    private WorldBossLeague league;
    private WorldBossLeaderboard worldBossLeaderboard;
    private LeaderboardSeason comboLeaderboardSeason;
    private LeaderboardSeason spentLeaderboardSeason;
    /// <summary>
    /// The four Rewarded fields hold what the server last reported as granted for the world boss
    /// and the two leaderboards; each is only replaced when its key is in a sync reply.
    /// </summary>
    private LeaderboardRewarded worldBossGlobalRewarded;
    private LeaderboardRewarded worldBossRankRewarded;
    private LeaderboardRewarded comboLeaderboardRewarded;
    private LeaderboardRewarded spentLeaderboardRewarded;

    private List<Announcement> announcements = new List<Announcement>(0);
    /// <summary>
    /// Rewards from the last passed stage that carried stageRewards; a later pass without that key
    /// keeps the old list.
    /// </summary>
    private List<IReward> stageRewards=new List<IReward>(0);
    public List<MelodianStonePack> melodianStonePacks = new List<MelodianStonePack>();


    /// <summary>
    /// Only ever set to true here, by PassStage when the player passes a stage of chapter 1 and the
    /// current stage becomes one of chapter 2.
    /// </summary>
    private bool isStartChapter2;
    /// <summary>
    /// Post-stage story conversations loaded by PassStage; ClearStory sets it back to null once
    /// shown.
    /// </summary>
    private List<StoryConversation> stories;

    /// <summary>
    /// Nothing in this class sets it back to false, so it stays true for the rest of the session
    /// once set.
    /// </summary>
    public bool IsStartChapter2{
        get
        {
            return isStartChapter2;
        }
    }

    public List<StoryConversation> Stories
    {
        get { return stories; }
    }

    public LeaderboardSeason SpentLeaderboardSeason
    {
        get { return spentLeaderboardSeason; }
    }

    public LeaderboardSeason ComboLeaderboardSeason
    {
        get { return comboLeaderboardSeason; }
    }

    public LeaderboardRewarded SpentLeaderboardRewarded
    {
        get { return spentLeaderboardRewarded; }
    }

    public LeaderboardRewarded ComboLeaderboardRewarded
    {
        get { return comboLeaderboardRewarded; }
    }

    public LeaderboardRewarded WorldBossGlobalRewarded
    {
        get { return worldBossGlobalRewarded; }
    }

    public LeaderboardRewarded WorldBossRankRewarded
    {
        get { return worldBossRankRewarded; }
    }


    public bool HaveAnnouncements
    {
        // Null and empty both count as having no announcements.
        get { return announcements != null && announcements.Count > 0; }
    }

    public List<Announcement> Announcements
    {
        get { return announcements; }
    }

    public FriendData[] FriendFeaturings
    {
        // Builds a new array on every read, so callers can reorder or keep it without changing the
        // stored set.
        get { return new List<FriendData>(friendFeaturings).ToArray(); }
    }

    public List<IReward> StageRewards
    {
        get
        {
            // Returns the stored list itself; changes made by a caller are seen by later readers.
            return stageRewards;
        }
    }

    public bool HaveStageRewards
    {
        // Null and empty both count as no stage rewards.
        get { return stageRewards != null && stageRewards.Count > 0; }
    }

    public WorldBossStagePassedSummary WorldBossStagePassedSummary
    {
        get { return worldBossStagePassedSummary; }
    }

    public WorldBossLeaderboard WorldBossLeaderboard
    {
        get { return worldBossLeaderboard; }
    }

    public WorldBossLeague League
    {
        get { return league; }
    }

    public List<EventDetails> SeasonEvents {
        // Each read rebuilds the visible stages of every season event in place from the player's
        // current progress, then returns the stored list.
        get { return FilterEventStages(this.seasonEvents, Player.Instance.UserProgress.seasonEventProgress); }
    }

    public List<EventDetails> OneTimeEvents {
        // Each read marks events in the player's completed set; the flag is only ever set, never
        // cleared, by this getter.
        get { return FilterCompleted(this.oneTimeEvents, Player.Instance.UserProgress.oneTimeEventCompleted); }
    }

    public List<EventDetails> UnlockableEvents
    {
        get
        {
            // Same in-place stage filtering as SeasonEvents, using unlockable-event progress.
            return FilterEventStages(unlockableEvents, Player.Instance.UserProgress.unlockableEventProgress);
        }
    }

    public EventDetails DailyEvent
    {
        get
        {
            // Without a daily event there is nothing to filter and null is returned.
            if (dailyEvent != null)
            {
                return FilterEventStages(dailyEvent, Player.Instance.UserProgress.dailyEventProgress);
            }
            return null;
        }
    }

    /// <summary>
    /// Filters every event in the list through the single-event overload and returns the same list
    /// it was given.
    /// </summary>
    private List<EventDetails> FilterEventStages(List<EventDetails> data, Dictionary<int, int> progress) {
        for (int i = 0; i < data.Count; i++) {
            FilterEventStages(data[i], progress);
        }
        return data;
    }

    private EventDetails FilterEventStages(EventDetails data, Dictionary<int, int> progress) {
        // Replaces the visible stages with every stage the player can reach, taken from the full
        // stage list kept for this EventDetails object, so a later read can show newly reached
        // stages. Example: progress 3 keeps sequences 1 to 4.
        List<EventStage> allStages;
        // The saved full list is taken from data.Stages the first time this event is filtered, so
        // at that moment Stages must still hold every stage; CreateEvent sets it that way.
        if (!allEventStages.TryGetValue(data, out allStages)) {
            allStages = new List<EventStage>(data.Stages);
            allEventStages[data] = allStages;
        }
        // Works on a copy so RemoveAll below never shrinks the saved full list.
        List<EventStage> stages = new List<EventStage>(allStages);
        data.Stages = stages;
        stages.RemoveAll(delegate(EventStage o) {
            // With no progress for this event, or no progress map, only the stage with sequence 1
            // is kept; for example a new daily event with stages 1 to 5 shows stage 1 alone.
            if (progress == null || !progress.ContainsKey(data.Id)) {
                return o.Sequence != 1;
            }
            // The progress value is the sequence of the last passed stage, as PassStage writes it,
            // so one stage beyond it stays playable.
            return o.Sequence > progress[data.Id] + 1;
        });
        return data;
    }

    private List<EventDetails> FilterCompleted(List<EventDetails> data, HashSet<int> completed)
    {
        // A null completed set marks nothing; events not in the set keep whatever IsCompleted
        // value they already had.
        for (int i = 0; i < data.Count; i++)
        {
            if (completed != null && completed.Contains(data[i].Id))
            {
                data[i].IsCompleted = true;
            }
        }
        return data;
    }

    public bool HaveChipsReward
    {
        // The three Have properties below are true only for a positive amount from the last sync;
        // zero or a missing key reads as nothing to show.
        get { return rewardChips > 0; }
    }

    public bool HaveDailyDiamonds
    {
        get { return dailyDiamonds > 0; }
    }

    public int DailyDiamonds
    {
        get { return dailyDiamonds; }
    }

    public bool HaveFeaturingPoint
    {
        get { return featuringPoint > 0; }
    }

    // 開始遊戲時，顯示Story Finished Scene
    public bool IsOpenStoryFinished
    {
        // Read from ObscuredPrefs with false as the default; no code in this class writes this
        // key.
        get { return ObscuredPrefs.GetBool(Keys.OpenStoryFinishedKey, false); }
    }

    // 世界首領summary結果
    public bool IsWorldBossSummary
    {
        // A summary exists only after a world boss pass succeeded, so this tells a results screen
        // whether there is anything to show.
        get { return worldBossStagePassedSummary != null; }
    }

    // 是否有新的禮物盒
    public bool HaveNewGiftBoxes
    {
        // Null and empty both read as false, though SyncData always stores a list.
        get { return newGiftBoxes != null && newGiftBoxes.Count > 0; }
    }

    // 禮品盒清單
    public List<GiftBox> NewGiftBoxes
    {
        get { return newGiftBoxes; }
    }

    // 是否有特別獎勵
    public bool HaveSpecialReward
    {
        // Null before the first sync that carried special rewards.
        get { return specialRewards != null && specialRewards.Count > 0; }
    }

    // 特別獎勵
    public List<GiftBox> SpecialRewards
    {
        get { return specialRewards; }
    }

    //============================================================================================================================
    // 新手獎勵
    //============================================================================================================================
    public void GetStartCharacters(Action<string, List<Character>> callback)
    {
        // Waits until the inventory exists, since every returned character is added to it.
        DoWhenInitialized(delegate
        {
            gameService.GetStartCharacters(delegate(string error, JSONNode data)
            {
                if (error != null)
                {
                    callback(error, null);
                }
                else
                {
                    // Capacity comes from the reply; a missing characters key counts as zero in
                    // SimpleJSON.
                    List<Character> characters = new List<Character>(data["characters"].Count);
                    foreach (JSONNode characterNode in data["characters"].AsArray)
                    {
                        // Parsed with the default isNew true, so the characters appear as new in
                        // the inventory.
                        Character character = CreateCharacterFromJSON(characterNode);
                        inventory.AddCharacter(character);
                        characters.Add(character);
                    }
                    // One flush after all additions writes the inventory once instead of once per
                    // character.
                    inventory.Flush();
                    callback(null, characters);
                }
            });
        });
    }

    public void GetStartDiamonds(Action<string, int> callback)
    {
        DoWhenInitialized(delegate
        {
            // Requests the same start-reward reply as GetStartCharacters and reads only its
            // diamonds count from it.
            gameService.GetStartCharacters(delegate(string error, JSONNode data)
            {
                if (error != null)
                {
                    // -1 tells the caller that no diamonds were granted.
                    callback(error, -1);
                }
                else
                {
                    int number = data["diamonds"].AsInt;
                    // Added to the local balance rather than replaced, because the reply gives the
                    // granted amount.
                    Player.Instance.Diamonds += number;
                    callback(null, number);
                }
            });
        });
    }

    //============================================================================================================================
    // 剪刀石頭布玩法
    //============================================================================================================================
    public void Spin(Action<string, SpinResult> callback)
    {
        // Pulls fresh user and inventory data first, so the chip balance checked below and the
        // item counts used to compute deltas match the server.
        SyncUserData(delegate (string _error)
        {
            // SpinChipsPrice reads 0 from ObscuredPrefs until a sync has stored it, in which case
            // any balance passes this check.
            if (Player.Instance.Chips < SpinChipsPrice)
            {
                callback(Errors.FromErrorCode(ErrorCode.NOT_ENOUGH_CHIP), null);
            }
            else if (_error != null)
            {
                callback(_error, null);
            }
            else
            {
                gameService.Spin(delegate (string error, JSONNode data)
                {
                    if (error != null)
                    {
                        callback(error, null);
                    }
                    else
                    {
                        SpinResult result = new SpinResult();
                        bool haveInventoryUpdates = false;

                        // SimpleJSON reports a missing key as equal to null, so each of these
                        // checks means the spin result contains that reward; currency rewards are
                        // added to the local balances.
                        if (data["diamonds"] != null)
                        {
                            result.diamonds = data["diamonds"].AsInt;
                            Player.Instance.Diamonds += result.diamonds;
                        }

                        if (data["chips"] != null)
                        {
                            result.chips = data["chips"].AsInt;
                            Player.Instance.Chips += result.chips;
                        }

                        if (data["coins"] != null)
                        {
                            result.coins = data["coins"].AsInt;
                            Player.Instance.Coins += result.coins;
                        }

                        if (data["item"] != null)
                        {
                            // The reply's item is the slot's new total, not the amount won.
                            ItemGroup updatedSlot = CreateItemGroup(data["item"]);
                            ItemGroup currentSlot = inventory.FindItemSlotById(updatedSlot.id);
                            int quantity = updatedSlot.number;
                            if (currentSlot != null)
                            {
                                // The win is the new total minus what the slot held before; for
                                // example 5 owned and a reply of 8 gives 3, and with no existing
                                // slot the whole 8 counts as won.
                                quantity = quantity - currentSlot.number;
                            }
                            result.item = new ItemGroup();
                            result.item.itemDetails = updatedSlot.itemDetails;
                            result.item.number = quantity;
                            // The slot is saved only after the delta has been worked out from the
                            // slot as it was before.
                            inventory.SaveOrUpdateItemSlot(updatedSlot);
                            haveInventoryUpdates = true;
                        }

                        if (data["phantomKey"] != null)
                        {
                            // Spin rewards are parsed with isNew true, so they show as new in the
                            // inventory.
                            PhantomKey card = CreatePhantomKeyFromJson(data["phantomKey"]);
                            result.phantomKey = card;
                            inventory.AddPhantomKey(card);
                            haveInventoryUpdates = true;
                        }

                        if (data["baton"] != null)
                        {
                            Baton baton = CreateBatonFromJson(data["baton"]);
                            result.baton = baton;
                            inventory.AddBaton(baton);
                            haveInventoryUpdates = true;
                        }

                        if (data["character"] != null)
                        {
                            Character character = CreateCharacterFromJSON(data["character"]);
                            result.character = character;
                            inventory.AddCharacter(character);
                            haveInventoryUpdates = true;
                        }

                        if (data["giftBox"] != null)
                        {
                            GiftBox giftBox = CreateGiftBox(data["giftBox"]);
                            result.giftBox = giftBox;
                            inventory.SaveOrUpdateGiftBox(giftBox);
                            haveInventoryUpdates = true;
                        }

                        // Currency changes live on Player, so the inventory is flushed only when
                        // an inventory entry changed.
                        if (haveInventoryUpdates)
                        {
                            inventory.Flush();
                        }

                        // The spin cost is taken locally after rewards are added; with 10 chips, a
                        // price of 3 and 2 chips won the balance ends at 9.
                        Player.Instance.Chips -= SpinChipsPrice;

                        callback(null, result);
                    }
                });
            }
        });
    }

    //============================================================================================================================
    // 好友列表
    //============================================================================================================================
    private static FriendOperationResponse CreateFriendOperationResponseFromJson(JSONNode data)
    {
        // Both flags default to false when the reply omits them.
        return new FriendOperationResponse(
            data["myFriendIsFull"].AsBool,
            data["theirFriendIsFull"].AsBool);
    }

    // 取得好友列表
    public void GetFriendsList(Action<string, HashSet<FriendData>> callback)
    {
        // Starts a sync of friends only; the coroutine below waits on the shared isDone flag that
        // this sync sets when it finishes.
        SyncData(GameDataFlags.FRIENDS);
        StartCoroutine(_GetFriendList(callback));
    }

    private System.Collections.IEnumerator _GetFriendList(Action<string, HashSet<FriendData>> callback)
    {
        // Checks once per frame until a request that uses the shared flag has completed.
        while (!isDone)
        {
            yield return null;
        }
        if (error != null)
        {
            callback(error, null);
        }
        else
        {
            // Hands over the live friends set that the finished sync stored.
            callback(null, friends);
        }
    }

    // 加友通知
    [System.Obsolete]
    public void AcceptFriendRequest(FriendData friend, Action<string> callback)
    {
    }

    // 更新好友數跟好友邀請數量
    private void UpdateFriendsAndRequestsCount(JSONNode data)
    {
        // Each count is only overwritten when the reply contains it, so a partial reply leaves the
        // other count as it was.
        if (data["friendsCount"] != null)
        {
            Player.Instance.FriendsCount = data["friendsCount"].AsInt;
        }
        if (data["friendRequestsCount"] != null)
        {
            Player.Instance.FriendRequestsCount = data["friendRequestsCount"].AsInt;
        }
    }

    /// <summary>
    /// Wraps a friend-operation callback into the raw service callback shape: an error is passed
    /// through with a null response, while a success first refreshes the friend and request counts
    /// and then builds the response flags. Send, accept, reject and remove all use it.
    /// </summary>
    private Action<string, JSONNode> HandleFriendOperation(Action<string, FriendOperationResponse> handler)
    {
        return delegate (string _error, JSONNode data)
        {
            if (_error != null)
            {
                handler(_error, null);
            }
            else
            {
                UpdateFriendsAndRequestsCount(data);
                handler(null, CreateFriendOperationResponseFromJson(data));
            }
        };
    }

    public void SendFriendRequest(FriendData friend, Action<string, FriendOperationResponse> callback)
    {
        // Convenience overload that forwards the friend's user id.
        SendFriendRequest(friend.userId, callback);
    }

    public void SendFriendRequest(string friendUserId, Action<string, FriendOperationResponse> callback)
    {
        // Goes straight to the service without waiting for initialization; only Player counts are
        // updated on success.
        gameService.SendFriendRequest(friendUserId, HandleFriendOperation(callback));
    }

    public void AcceptFriendRequest(FriendData friend, Action<string, FriendOperationResponse> callback)
    {
        // The server reply refreshes the counts; no local friend set changes here, so Friends
        // updates only with the next friends sync.
        gameService.AcceptFriendRequest(friend.userId, HandleFriendOperation(callback));
    }
    // 拒絕好友邀請
    [System.Obsolete]
    public void RejectFriendRequest(FriendData friend, Action<string> callback)
    {
    }

    public void RejectFriendRequest(FriendData friend, Action<string, FriendOperationResponse> callback)
    {
        // Same flow as accepting, through the shared friend-operation handler.
        gameService.RejectFriendRequest(friend.userId, HandleFriendOperation(callback));
    }

    public void RejectAllFriendRequests(System.Action<string> callback)
    {
        gameService.RejectAllFriendRequests(
            delegate(string _error, JSONNode data)
            {
                if (_error == null)
                {
                    // The local request count is cleared only when the server reports success; the
                    // callback runs either way with the error or null.
                    Player.Instance.FriendRequestsCount = 0;
                }
                callback(_error);
            }
        );
    }

    [System.Obsolete]
    public void RemoveFriend(FriendData friend, Action<string> callback)
    {
    }

    public void RemoveFriend(FriendData friend, Action<string, FriendOperationResponse> callback)
    {
        // Removing a friend updates only the counts from the reply, not the local friends set.
        gameService.RemoveFriend(friend.userId, HandleFriendOperation(callback));
    }

    public void GetFriendRequests(Action<string, List<FriendData>> callback)
    {
        gameService.GetFriendRequests(
            (_error, data) =>
            {
                if (_error != null)
                {
                    callback(_error, null);
                }
                else
                {
                    List<FriendData> users = null;
                    // An empty reply gives an empty list, never null, so callers can always
                    // iterate the result.
                    if (data.Count > 0)
                    {
                        // Built from a hash set, so the order of requests in the list follows the
                        // set, not the reply.
                        users = new List<FriendData>(CreateFriendsFromJson(data, false));
                    }
                    else
                    {
                        users = new List<FriendData>(0);
                    }
                    callback(null, users);
                }
            }
        );
    }

    public void FindUser(String userid, Action<string, FriendData> callback){
        gameService.FindUser(userid,(_error, data) =>
            {
                if (_error != null)
                {
                    callback(_error, null);
                }
                else
                {
                    // A null reply with no error means no user matched; the caller gets success
                    // with a null friend.
                    if (data != null) {
                        callback(null, CreateFriendDataFromJSON(data));
                    }else{
                        callback(null, null);
                    }
                }
            }
        );
    }


    // 取得登入獎勵 - 1.5版本為 獎勵抽牌券
    public int RewardChips
    {
        // Chips granted as the last login reward; the same amount was already added to
        // Player.Chips by SyncData.
        get { return rewardChips; }
    }

    public int FeaturingPoint
    {
        // Also already added to Player.Chips when the sync stored it.
        get { return featuringPoint; }
    }

    public int LoginDaysCount
    {
        get { return loginDaysCount; }
    }

    public int FeaturingCount
    {
        get { return featuringCount; }
    }

    [System.Obsolete("use RewardChips instead")]
    public int GetRewardChips()
    {
        // Returns the same value as the RewardChips property.
        return rewardChips;
    }

    [System.Obsolete("use FeaturingPoint instead")]
    public int GetFeaturingPoint()
    {
        return featuringPoint;
    }

    //============================================================================================================================
    // 故事
    //============================================================================================================================
    public bool HasStory
    {
        // True while post-stage story is waiting to be shown; ClearStory ends it.
        get { return stories != null && stories.Count > 0; }
    }

    public void ClearStory()
    {
        // Called after the story has been shown so HasStory returns false until another stage pass
        // loads one.
        this.stories = null;
    }

    //============================================================================================================================
    // 價格
    //============================================================================================================================
    public int StaminaPrice
    {
        // Every price and size below is kept in ObscuredPrefs so it survives restarts; the getter
        // gives 0 until SyncData has written a value, and only SyncData sets it.
        get { return ObscuredPrefs.GetInt(Keys.StaminaPrice, 0); }
        private set { ObscuredPrefs.SetInt(Keys.StaminaPrice, value); }
    }

    public int LeaderboardStaminaPrice
    {
        get { return ObscuredPrefs.GetInt(Keys.LeaderboardStaminaPrice, 0); }
        private set { ObscuredPrefs.SetInt(Keys.LeaderboardStaminaPrice, value); }
    }

    public int StoreItemDiamondsPrice
    {
        get { return ObscuredPrefs.GetInt(Keys.StoreItemDiamondsPriceKey, 0); }
        private set { ObscuredPrefs.SetInt(Keys.StoreItemDiamondsPriceKey, value); }
    }

    public int StoreBatonDiamondsPrice
    {
        get { return ObscuredPrefs.GetInt(Keys.StoreBatonDiamondsPriceKey, 0); }
        private set { ObscuredPrefs.SetInt(Keys.StoreBatonDiamondsPriceKey, value); }
    }

    public int SpinChipsPrice
    {
        // The key name is used exactly as Keys defines it; renaming it would lose prices already
        // stored on devices.
        get { return ObscuredPrefs.GetInt(Keys.SpingChipsPriceKey, 0); }
        private set { ObscuredPrefs.SetInt(Keys.SpingChipsPriceKey, value); }
    }

    public int ExchangeRate
    {
        get { return ObscuredPrefs.GetInt(Keys.ExchangeRateKey, 0); }
        private set { ObscuredPrefs.SetInt(Keys.ExchangeRateKey, value); }
    }

    public int ExtendSlotPrice
    {
        get { return ObscuredPrefs.GetInt(Keys.ExtendSlotPriceKey, 0); }
        private set { ObscuredPrefs.SetInt(Keys.ExtendSlotPriceKey, value); }
    }

    public int ExtendLimitFriendsNumberSize
    {
        get { return ObscuredPrefs.GetInt(Keys.ExtendLimitFriendsNumberSizeKey, 0); }
        private set { ObscuredPrefs.SetInt(Keys.ExtendLimitFriendsNumberSizeKey, value); }
    }

    public int ExtendLimitFriendsNumberPrice
    {
        get { return ObscuredPrefs.GetInt(Keys.ExtendLimitFriendsNumberPriceKey, 0); }
        private set { ObscuredPrefs.SetInt(Keys.ExtendLimitFriendsNumberPriceKey, value); }
    }

    public int ExtendSlotSize
    {
        get { return ObscuredPrefs.GetInt(Keys.ExtendSlotSizeKey, 0); }
        // Added to Player.MaxWeight by ExtendSlot after each successful purchase.
        private set { ObscuredPrefs.SetInt(Keys.ExtendSlotSizeKey, value); }
    }

    //============================================================================================================================
    // 資料初始化
    //============================================================================================================================
    public bool IsInitialized
    {
        // Becomes true only after HandleEvent receives Inventory_Initialized.
        get { return init; }
    }

    public Inventory Inventory
    {
        // Null until initialization completes.
        get { return inventory; }
    }

    public bool IsDone
    {
        // See the isDone field: this reflects the last of the requests that share it.
        get { return isDone; }
    }

    public string Error
    {
        get { return error; }
    }

    public FriendData[] Featurings
    {
        get
        {
            // Non-friend featurings come first, then friend featurings; the two sets are
            // concatenated without merging.
            List<FriendData> temp = new List<FriendData>(featurings);
            temp.AddRange(friendFeaturings);
            return temp.ToArray();
        }
    }

    public HashSet<FriendData> Friends
    {
        // The live set, replaced by the next sync that carries friends.
        get { return friends; }
    }

    //============================================================================================================================
    // FB 相關
    //============================================================================================================================
    public void FacebookConnect(string accessToken, Action<string, string, int> callback)
    {
        // Waits for initialization before linking the Facebook account on the server.
        DoWhenInitialized(delegate
        {
            gameService.FacebookConnect(accessToken, delegate(string error, JSONNode data)
            {
                if (error != null)
                {
                    callback(error, null, 0);
                }
                else
                {
                    // Defaults to the current user and is replaced when the reply names the
                    // account that owns the Facebook link.
                    string ownerUserId = Player.Instance.UserId;
                    if (data["ownerUserId"] != null)
                    {
                        ownerUserId = (string)data["ownerUserId"];
                    }
                    // The reward is added to local diamonds; a missing reward reads as 0 in
                    // SimpleJSON and adds nothing.
                    Player.Instance.Diamonds += data["reward"].AsInt;
                    callback(null, ownerUserId, data["reward"].AsInt);
                }
            });
        });
    }

    public void GetFacebookFriends(Action<string, List<FacebookFriend>> callback)
    {
        // No initialization wait: this touches neither the inventory nor Player.
        gameService.GetFacebookFriends(
            delegate(string error, JSONNode data)
            {
                if (error != null)
                {
                    callback(error, null);
                }
                else
                {
                    // Error is null on this branch, so the callback receives success with the
                    // parsed list.
                    callback(error, CreateFacebookFriendsFromJson(data["friends"]));
                }
            });
    }

    //============================================================================================================================
    // 禮物盒
    //============================================================================================================================
    public void OpenGiftBox(GiftBox giftBox, Action<string, OpenedGiftBox> callback)
    {
        // Wraps a single box in a list so both overloads share one path.
        List<GiftBox> giftBoxes = new List<GiftBox>(1);
        giftBoxes.Add(giftBox);
        OpenGiftBox(giftBoxes, callback);
    }

    public void OpenGiftBox(List<GiftBox> giftBoxes, Action<string, OpenedGiftBox> callback)
    {
        // Syncs first so the inventory check below sees the boxes the server still has.
        SyncUserData(delegate (string _error)
        {
            if (_error != null)
            {
                // SyncData stores the error in this.error before calling back, so this passes the
                // same value as _error.
                callback(this.error, null);
            }
            else
            {
                // Modifies the caller's list: boxes no longer in the inventory are dropped before
                // the request.
                giftBoxes.RemoveAll(delegate (GiftBox o)
                {
                    return inventory.FindGiftBoxById(o.Id) == null;
                });
                // When none of the requested boxes remain, the call fails locally and no request
                // is sent.
                if (giftBoxes.Count == 0)
                {
                    callback(Errors.FromErrorCode(ErrorCode.ITEM_OUT_OF_STOCK), null);
                    return;
                }

                gameService.OpenGiftBox(giftBoxes, delegate (string error, JSONNode data)
                {
                    if (error != null)
                    {
                        callback(error, null);
                    }
                    else
                    {
                        OpenedGiftBox opened = new OpenedGiftBox();
                        // Currency amounts are added to the local balances; missing keys leave
                        // them unchanged.
                        if (data["coins"] != null)
                        {
                            opened.Coins = data["coins"].AsInt;
                            Player.Instance.Coins += opened.Coins;
                        }
                        if (data["chips"] != null)
                        {
                            opened.Chips = data["chips"].AsInt;
                            Player.Instance.Chips += opened.Chips;
                        }
                        if (data["diamonds"] != null)
                        {
                            opened.Diamonds = data["diamonds"].AsInt;
                            Player.Instance.Diamonds += opened.Diamonds;
                        }
                        // A flag rather than an amount: stamina is set straight to the maximum.
                        if (data["fullStamina"].AsBool)
                        {
                            opened.IsFullStamina = true;
                            Player.Instance.Stamina = Player.Instance.MaxStamina;
                        }
                        if (data["fullLeaderboardStamina"].AsBool)
                        {
                            opened.IsFullLeaderboardStamina = true;
                            Player.Instance.LeaderboardStamina = Player.Instance.MaxLeaderboardStamina;
                        }

                        bool haveInventoryUpdates = false;
                        // A missing array has Count 0 in SimpleJSON, so each block runs only when
                        // that kind of reward was granted.
                        if (data["characters"].Count > 0)
                        {
                            opened.Characters = new List<Character>(data["characters"].Count);
                            foreach (JSONNode characterNode in data["characters"].AsArray)
                            {
                                Character character = CreateCharacterFromJSON(characterNode);
                                inventory.AddCharacter(character);
                                opened.Characters.Add(character);
                            }
                            haveInventoryUpdates = true;
                        }
                        if (data["phantomKeys"].Count > 0)
                        {
                            opened.PhantomKeys = new List<PhantomKey>(data["phantomKeys"].Count);
                            foreach (JSONNode phantomKeyNode in data["phantomKeys"].AsArray)
                            {
                                PhantomKey phantomKey = CreatePhantomKeyFromJson(phantomKeyNode);
                                inventory.AddPhantomKey(phantomKey);
                                opened.PhantomKeys.Add(phantomKey);
                            }
                            haveInventoryUpdates = true;
                        }
                        if (data["batons"].Count > 0)
                        {
                            opened.Batons = new List<Baton>(data["batons"].Count);
                            foreach (JSONNode batonNode in data["batons"].AsArray)
                            {
                                Baton baton = CreateBatonFromJson(batonNode);
                                inventory.AddBaton(baton);
                                opened.Batons.Add(baton);
                            }
                            haveInventoryUpdates = true;
                        }
                        if (data["items"].Count > 0)
                        {
                            // The reply's item slots carry the new totals and replace the stored
                            // slots.
                            List<ItemGroup> items = CreateItemGroups(data["items"]);
                            for (int i = 0; i < items.Count; i++)
                            {
                                inventory.SaveOrUpdateItemSlot(items[i]);
                            }
                            opened.Items = items;
                            haveInventoryUpdates = true;
                        }
                        if (data["alternativeBgms"].Count > 0)
                        {
                            opened.AlternativeBgms = new List<AlternativeBgm>(data["alternativeBgms"].Count);
                            foreach (JSONNode alternativeBgmNode in data["alternativeBgms"].AsArray)
                            {
                                AlternativeBgm alternativeBgm = CreateAlternativeBgm(alternativeBgmNode);
                                inventory.AddAlternativeBgm(alternativeBgm);
                                opened.AlternativeBgms.Add(alternativeBgm);
                            }
                            haveInventoryUpdates = true;
                        }
                        // The earlier check leaves at least one box here, so the opened boxes are
                        // always removed from the local inventory after a successful open.
                        if (giftBoxes.Count > 0)
                        {
                            haveInventoryUpdates = true;
                            for (int i = 0; i < giftBoxes.Count; i++)
                            {
                                inventory.RemoveGiftBox(giftBoxes[i]);
                            }
                        }

                        if (haveInventoryUpdates)
                        {
                            // A single flush writes all the additions and removals together.
                            inventory.Flush();
                        }

                        callback(null, opened);
                    }
                });
            }
        });
    }

    //============================================================================================================================
    // 賣物品
    //============================================================================================================================
    public void SellItems(Action<string, int> callback, bool syncUserData = true)
    {
        // Waits for initialization because the inventory is changed after the sale.
        DoWhenInitialized(
            delegate
            {
                // With nothing queued no request is sent and the callback gets the current coin
                // balance.
                if (sellItemsComand.Count > 0)
                {
                    Action<string, JSONNode> serviceCallback = delegate (string _error, JSONNode data)
                    {
                        if (_error != null)
                        {
                            callback(_error, -1);
                        }
                        else
                        {
                            int coins = data["coins"].AsInt;
                            // The reply gives the new coin total, so the balance is replaced
                            // rather than increased.
                            Player.Instance.Coins = coins;

                            // Characters, phantom keys and batons in the command are removed as
                            // whole entities.
                            for (int i = 0; i < sellItemsComand.characters.Count; i++)
                            {
                                inventory.RemoveCharacter(sellItemsComand.characters[i]);
                            }

                            for (int i = 0; i < sellItemsComand.phantomKeys.Count; i++)
                            {
                                inventory.RemovePhantomKey(sellItemsComand.phantomKeys[i]);
                            }

                            for (int i = 0; i < sellItemsComand.batons.Count; i++)
                            {
                                inventory.RemoveBaton(sellItemsComand.batons[i]);
                            }

                            for (int i = 0; i < sellItemsComand.items.Count; i++)
                            {
                                // Sold items reduce a stack instead; a slot of 10 with 4 sold is
                                // saved with 6.
                                sellItemsComand.items[i].item.number -= sellItemsComand.items[i].quantity;
                                inventory.SaveOrUpdateItemSlot(sellItemsComand.items[i].item);
                            }

                            // Cleared only after the server accepted the sale, so a failed sale
                            // keeps the command for another try.
                            sellItemsComand.Clear();
                            inventory.Flush();

                            callback(null, coins);
                        }
                    };

                    // Callers that have just synced can pass false to skip the extra round trip.
                    if (syncUserData)
                    {
                        SyncUserData(delegate (string _error)
                        {
                            if (_error != null)
                            {
                                callback(_error, 0);
                            }
                            else
                            {
                                // The command is sent after the sync, with the same success
                                // handler as the direct path.
                                gameService.SellItems(sellItemsComand, serviceCallback);
                            }
                        });
                    }
                    else
                    {
                        gameService.SellItems(sellItemsComand, serviceCallback);
                    }
                }
                else
                {
                    callback(null, Player.Instance.Coins);
                }
            });
    }

    public SellItemsCommand SellItemCommand
    {
        // Exposes the pending command so screens can add or remove items before SellItems sends
        // it.
        get { return sellItemsComand; }
    }
    //============================================================================================================================
    // 更換語系
    //============================================================================================================================
    public void UpdateLanguage(string language, Action<string> callback)
    {
        DoWhenInitialized(
            delegate
            {
                // Only passes the server's answer on; nothing local changes here.
                gameService.UpdateLanguage(language,
                    delegate(string error)
                    {
                        callback(error);
                    });
            });
    }

    //============================================================================================================================
    // 角色、指揮棒、幻鍵的解析
    //============================================================================================================================
    public static Character CreateCharacterFromJSON(JSONNode characterNode, bool isNew = true)
    {
        // The static catalogue entry is looked up by the reply's detailId and shared by every
        // character with that id.
        CharacterDetailsRepository characterDetailsRepository = CharacterDetailsRepositoryFactory.Get();
        CharacterDetails details = characterDetailsRepository.FindById(characterNode["detailId"].AsInt);
        List<DeckPosition> deckPositions = null;
        // Deck positions stay null when the key is missing, which is distinct from an empty list.
        if (characterNode["deckPositions"] != null)
        {
            deckPositions = new List<DeckPosition>(characterNode["deckPositions"].Count);
            foreach (JSONNode deckPositionNode in characterNode["deckPositions"].AsArray)
            {
                // Each position is parsed from its own JSON text by DeckPosition.
                DeckPosition deckPosition = DeckPosition.FromJson(deckPositionNode.ToString());
                deckPositions.Add(deckPosition);
            }
        }
        // isNew defaults to true; SyncInventory passes false so characters loaded on sync are not
        // flagged as new.
        Character character = new Character(characterNode["id"].AsInt, details, characterNode["level"].AsInt,
            characterNode["exp"].AsInt, characterNode["nextLevelExp"].AsInt, deckPositions,
            characterNode["createdDate"].AsLong, (Genre)characterNode["genre"].AsInt, false, isNew);
        return character;
    }

    private FriendData CreateFriendDataFromJSON(JSONNode friendNode, bool isFriend = false)
    {
        FriendData friend = new FriendData();
        friend.level = friendNode["level"].AsInt;
        friend.userId = (string)friendNode["userId"];
        friend.username = (string)friendNode["username"];
        friend.facebookId = (string)friendNode["facebookId"];
        // Starts from the caller's default and is overridden when the node carries its own
        // isFriend value.
        friend.isFriend = isFriend;
        if (friendNode["isFriend"] != null)
        {
            friend.isFriend = friendNode["isFriend"].AsBool;
        }
        if (friendNode["shared"] != null)
        {
            // A shared character is optional; DelayedRefreshDetails later refreshes it for
            // featurings.
            friend.shared = CreateCharacterFromJSON(friendNode["shared"]);
        }
        return friend;
    }

    public static BatonOptionConfig CreateBatonOptionConfigFromJSON(JSONNode optionNode)
    {
        // The option template is parsed from the skillTemplate string and its parameters come from
        // the same node.
        return new BatonOptionConfig
        {
            id = optionNode["id"].AsInt,
            detailsId = optionNode["detailId"].AsInt,
            template = EnumHelper.Parse<BatonOptionTemplate>((string)optionNode["skillTemplate"]),
            parameters = ParseConfigParameters(optionNode)
        };
    }

    private static BatonOption CreateBatonOption(JSONNode optionNode)
    {
        BatonOptionFactory batonOptionFactory = BatonOptionFactoryFactory.Get();
        // Turns the parsed config into a working option through the option factory.
        return batonOptionFactory.Get(CreateBatonOptionConfigFromJSON(optionNode));
    }

    private static HashSet<int> CreateDecks(JSONNode decksNode)
    {
        // A set, so a deck id listed twice is stored once.
        HashSet<int> decks = new HashSet<int>();
        foreach (JSONNode deckNode in decksNode.AsArray)
        {
            decks.Add(deckNode.AsInt);
        }
        return decks;
    }

    public static Baton CreateBatonFromJson(JSONNode batonNode, bool isNew = true)
    {
        // Decks stay null when the key is missing, as for characters.
        HashSet<int> decks = null;
        if (batonNode["decks"] != null)
        {
            decks = CreateDecks(batonNode["decks"]);
        }

        BatonOption fixedOption = null;
        if (batonNode["fixedOption"] != null)
        {
            fixedOption = CreateBatonOption(batonNode["fixedOption"]);
        }

        // A missing options array gives an empty array, never null, on the baton.
        List<BatonOption> options = new List<BatonOption>(batonNode["options"].Count);
        if (batonNode["options"].Count > 0)
        {
            foreach (JSONNode optionNode in batonNode["options"].AsArray)
            {
                options.Add(CreateBatonOption(optionNode));
            }
        }

        BatonDetailsRepository batonDetailsRepository = BatonDetailsRepositoryFactory.Get();
        // Details are looked up by detailId; the remaining numbers are copied from the reply as
        // given.
        return new Baton(batonNode["id"].AsInt, batonDetailsRepository.FindById(batonNode["detailId"].AsInt),
            batonNode["atk"].AsInt, batonNode["rec"].AsInt, batonNode["hp"].AsInt, batonNode["level"].AsInt,
            batonNode["sell"].AsInt, batonNode["critical"].AsFloat, fixedOption, options.ToArray(), decks,
            batonNode["createdDate"].AsLong, false, isNew);
    }

    public static PhantomKey CreatePhantomKeyFromJson(JSONNode cardNode, bool isNew = true)
    {
        EnemyDetailsRepository enemyDetailsRepository = EnemyDetailsRepositoryFactory.Get();
        HashSet<int> decks = null;
        if (cardNode["decks"] != null)
        {
            decks = CreateDecks(cardNode["decks"]);
        }
        int level = cardNode["level"].AsInt;
        int durability = cardNode["durability"].AsInt;
        // The phantomKey field of the node holds the enemy details id that the key is based on.
        EnemyDetails details = enemyDetailsRepository.FindById(cardNode["phantomKey"].AsInt);
        // Durability is assigned after construction through the object initializer.
        return new PhantomKey(cardNode["id"].AsInt, details, decks, cardNode["createdDate"].AsLong, level, false, isNew)
        {
            Durability = durability
        };
    }

    //============================================================================================================================
    // 幻鍵合成
    //============================================================================================================================
    public PhantomKey SimulateConsumePhantomKeys(PhantomKey consumer, PhantomKey consuming)
    {
        // Works on a clone so a preview never changes the key held in the inventory;
        // ConsumePhantomKeys does the real merge on the server.
        bool levelChanged = false;
        consumer = consumer.Clone();
        // Level only grows when both keys share the same details and the consumer is not already
        // at max level.
        if (!consumer.IsLevelMax && consumer.Details.Equals(consuming.Details))
        {
            // Levels add and are capped; a level 3 consumer eating a level 4 key with max level 5
            // ends at 5.
            consumer.Level += consuming.Level;
            if (consumer.Level > consumer.MaxLevel)
            {
                consumer.Level = consumer.MaxLevel;
            }
            levelChanged = true;
        }

        // Durability adds the full consumed amount whenever the consumer is not already at its
        // maximum.
        if (!consumer.IsDurabilityMax)
        {
            consumer.Durability += consuming.Durability;
        }

        // After a level change the negative buff is rebuilt from its config at the new level so
        // its strength matches.
        if (levelChanged && consumer.NegativeBuff != null)
        {
            BuffConfigRepository buffConfigRepository = BuffConfigRepositoryFactory.Get();
            BuffFactory buffFactory = BuffFactoryFactory.Get();
            BuffConfig buffConfig = buffConfigRepository.FindById(consumer.NegativeBuff.Id);
            consumer.NegativeBuff = buffFactory.Get(buffConfig, consumer.Level);
        }

        return consumer;
    }

    public void ConsumePhantomKeys(PhantomKey consumer, List<PhantomKey> consumings, Action<string, PhantomKey> callback)
    {
        // Syncs first so the ownership checks below run against the server's inventory.
        SyncUserData(delegate (string _error)
        {
            if (_error != null)
            {
                callback(_error, null);
            }
            else
            {
                // Replaces the caller's object with the inventory's current copy of the same key.
                consumer = inventory.FindPhantomKeyById(consumer.Id);
                if (consumer == null)
                {
                    callback(Errors.FromErrorCode(ErrorCode.ITEM_OUT_OF_STOCK), null);
                    return;
                }

                // Every key to be consumed must still be owned; one missing key fails the whole
                // call before any request is sent.
                List<int> consumingIds = new List<int>(consumings.Count);
                for (int i = 0; i < consumings.Count; i++)
                {
                    PhantomKey consuming = inventory.FindPhantomKeyById(consumings[i].Id);
                    if (consuming == null)
                    {
                        callback(Errors.FromErrorCode(ErrorCode.ITEM_OUT_OF_STOCK), null);
                        return;
                    }
                    consumingIds.Add(consuming.Id);
                }

                gameService.ConsumePhantomKeys(consumer.Id, consumingIds, delegate (string error, JSONNode data)
                {
                    if (error != null)
                    {
                        callback(error, null);
                    }
                    else
                    {
                        // The merged key comes back from the server and replaces the local one; it
                        // is not shown as new.
                        PhantomKey updated = CreatePhantomKeyFromJson(data["phantomKey"]);
                        updated.IsNew = false;
                        inventory.UpdatePhantomKey(updated);
                        // The consumed keys are removed by the caller's objects once the server
                        // has confirmed the merge.
                        for (int i = 0; i < consumings.Count; i++)
                        {
                            inventory.RemovePhantomKey(consumings[i]);
                        }
                        inventory.Flush();
                        callback(null, updated);
                    }
                });
            }
        });
    }

    public void ConsumePhantomKey(PhantomKey consumer, PhantomKey consuming, Action<string, PhantomKey> callback)
    {
        // Single-key form of ConsumePhantomKeys.
        List<PhantomKey> consumings = new List<PhantomKey>(1);
        consumings.Add(consuming);
        ConsumePhantomKeys(consumer, consumings, callback);
    }

    //============================================================================================================================
    // selected featuring
    //============================================================================================================================
    public FriendData SelectedFeaturing { get; set; }

    //============================================================================================================================
    // stage passed summary
    //============================================================================================================================
    public StagePassedSummary StagePassedSummary
    {
        // Set by PassStage; screens read it to show results.
        get { return stagePassedSummary; }
        set { stagePassedSummary = value; }
    }

    //============================================================================================================================
    // helper methods
    //============================================================================================================================
    private void SetInventory(PersistenceInventory inven)
    {
        inventory = inven;
    }

    // get deck
    public List<Character> Deck
    {
        get
        {
            // The last chosen deck is stored in ObscuredPrefs; before any choice the scene
            // loader's default deck is used.
            int selected = ObscuredPrefs.GetInt(Keys.LastSelectedDeck,
                    SceneLoader.Instance.defaultDeck);
            return inventory.FindByDeck(selected);
        }
    }

    protected override void OnAwake()
    {
        // Guards against starting initialization twice while an earlier start is still waiting for
        // the inventory.
        if (!init && !initializing)
        {
            initializing = true;
            // Both repositories are flat-file based and are rebuilt later on language change.
            gameService = GameServiceFactory.Get();
            stageRepository = new FlatFileStageRepository();
            sideStoryStageRepository = new FlatFileSideStoryStageRepository();
            // Keeps this object alive across scene loads so its state and running coroutines
            // survive.
            SceneLoader.DontDestroyOnLoad(gameObject);
            // Listeners are registered before PersistenceInventory.Init is called, so an
            // Inventory_Initialized event raised during that call still reaches HandleEvent.
            EventManager.instance.AddListener(this, Events.Inventory_Initialized);
            EventManager.instance.AddListener(this, Events.ChangeLanguage);
            PersistenceInventory.Init();
        }
    }

    public bool HandleEvent(IEvent evt)
    {
        // The event name string is parsed into the Events enum to choose the branch.
        Events eventName = EnumHelper.Parse<Events>(evt.GetName());
        switch (eventName)
        {
            case Events.Inventory_Initialized:
                // The event data is the loaded inventory; this is the point from which queued
                // tasks may run.
                inventory = evt.GetData() as Inventory;
                init = true;
                initializing = false;
                break;
            case Events.ChangeLanguage:
                // New repositories load stage data for the new language.
                stageRepository = new FlatFileStageRepository();
                sideStoryStageRepository = new FlatFileSideStoryStageRepository();
                // Other objects are refreshed after a delay, through a coroutine.
                StartCoroutine(DelayedRefreshDetails());
                break;
            default:
                Debug.LogWarning("unexpected event:" + eventName);
                break;
        }

        // Returns false for every event, handled or not.
        return false;
    }

    private System.Collections.IEnumerator DelayedRefreshDetails() {
        // Waits 2.5 seconds before refreshing.
        yield return new WaitForSeconds(2.5f);
        // Refreshes the shared character of each featuring and every loaded event so their details
        // follow the new language.
        foreach (FriendData friend in featurings) {
            friend.shared.Refresh();
        }
        if (dailyEvent != null) {
            dailyEvent.Refresh();
        }
        foreach (EventDetails eventDetails in seasonEvents) {
            eventDetails.Refresh();
        }
        foreach (EventDetails eventDetails in oneTimeEvents) {
            eventDetails.Refresh();
        }
        foreach (EventDetails eventDetails in unlockableEvents) {
            eventDetails.Refresh();
        }
    }

    private void DoWhenInitialized(Action task)
    {
        // Runs the task at once when ready; otherwise a coroutine runs it on the first frame after
        // init becomes true.
        if (init)
        {
            task();
        }
        else
        {
            StartCoroutine(_DoWhenInitialized(task));
        }
    }

    private System.Collections.IEnumerator _DoWhenInitialized(Action task)
    {
        // Checks once per frame; the task runs on the frame init becomes true.
        while (!init)
        {
            yield return null;
        }
        task();
    }

    //============================================================================================================================
    // 服用戶資料及禮物盒同步化
    // 確保跟服那邊的資料是一樣的
    //============================================================================================================================
    private static T CreateLeaderboardSeasonFromJson<T>(T leaderboardSeason, JSONNode node) where T : LeaderboardSeason
    {
        // Fills the object it is given and returns it, so a WorldBossLeague keeps its own type and
        // fields.
        leaderboardSeason.StartTime = node["startTime"].AsLong;
        leaderboardSeason.EndTime = node["endTime"].AsLong;
        // Rank rewards are set only when present; otherwise the object keeps its own value.
        if (node["rankRewards"].Count > 0)
        {
            leaderboardSeason.RankRewards = CreateRankRewardsFromJson(node["rankRewards"]);
        }

        return leaderboardSeason;
    }

    private HashSet<FriendData> CreateFriendsFromJson(JSONNode node, bool isFriend = false)
    {
        // Each node becomes a FriendData with the caller's default isFriend, which the node itself
        // can override.
        JSONArray friendNodes = node.AsArray;
        HashSet<FriendData> friends = new HashSet<FriendData>();
        for (int i = 0; i < friendNodes.Count; i++)
        {
            friends.Add(CreateFriendDataFromJSON(friendNodes[i], isFriend));
        }
        return friends;
    }

    private List<FacebookFriend> CreateFacebookFriendsFromJson(JSONNode node)
    {
        JSONArray friendNodes = node.AsArray;
        List<FacebookFriend> facebookFriends = new List<FacebookFriend>(friendNodes.Count);
        for (int i = 0; i < friendNodes.Count; i++)
        {
            JSONNode friendNode = friendNodes[i];
            // The friend flag tells whether the Facebook friend is already a friend in the game.
            FacebookFriend friend = new FacebookFriend
            {
                UserId = (string)friendNode["userId"],
                FacebookId = (string)friendNode["facebookId"],
                FacebookName = (string)friendNode["facebookName"],
                IsFriendInGame = friendNode["friend"].AsBool
            };
            facebookFriends.Add(friend);
        }
        return facebookFriends;
    }

    private static Announcement CreateAnnouncement(JSONNode data)
    {
        // Title, message and image address are taken as strings from the node.
        return new Announcement((string)data["title"], (string)data["message"], (string)data["imageUrl"]);
    }

    /// <summary>
    /// Synchronizes the user and inventory data with the server.
    /// </summary>
    public void SyncUserData(Action<string> callback)
    {
        // Passes the sync's error straight to the caller; the synced data itself is stored by
        // SyncData.
        SyncData(GameDataFlags.USER | GameDataFlags.INVENTORY, delegate (string _error)
        {
            callback(_error);
        });
    }

    //============================================================================================================================
    // 更新 Deck
    //============================================================================================================================
    public void UpdateDecks(DecksUpdate decksUpdate, Action<string> callback)
    {
        // Waits for initialization because deck links are stored in the inventory.
        DoWhenInitialized(delegate
        {
            gameService.UpdateDecks(decksUpdate, delegate (string error, JSONNode data)
            {
                // The server result decides: local deck links change only when it reported no
                // error.
                if (error == null)
                {
                    // Local deck links are applied when characters, phantom keys or batons
                    // changed.
                    if (decksUpdate.characters.Count > 0 || decksUpdate.phantomKeys.Count > 0 || decksUpdate.batons.Count > 0)
                    {
                        // Characters no longer in the inventory are skipped; each listed position
                        // is added with its type.
                        foreach (CharacterDecksUpdate characterDecksUpdate in decksUpdate.characters)
                        {
                            Character character = inventory.FindById(characterDecksUpdate.character);
                            if (character != null)
                            {
                                foreach (DeckPosition deckPosition in characterDecksUpdate.deckPositions)
                                {
                                    inventory.AddToDeck(deckPosition.DeckId, character, deckPosition.Type);
                                }
                            }
                        }

                        foreach (PhantomKeyDecksUpdate phantomKeyDecksUpdate in decksUpdate.phantomKeys)
                        {
                            // Phantom keys and batons are linked to each listed deck id.
                            PhantomKey phantomKey = inventory.FindPhantomKeyById(phantomKeyDecksUpdate.phantomKey);
                            if (phantomKey != null)
                            {
                                foreach (int deckId in phantomKeyDecksUpdate.decks)
                                {
                                    inventory.AddToDeck(deckId, phantomKey);
                                }
                            }
                        }

                        foreach (BatonDecksUpdate batonDecksUpdate in decksUpdate.batons)
                        {
                            Baton baton = inventory.FindBatonById(batonDecksUpdate.baton);
                            if (baton != null)
                            {
                                foreach (int deckId in batonDecksUpdate.decks)
                                {
                                    inventory.AddToDeck(deckId, baton);
                                }
                            }
                        }

                        // One flush after all deck links are applied.
                        inventory.Flush();
                    }
                }

                // Called whether or not the update succeeded, with the server's error or null.
                callback(error);
            });
        });
    }

    //============================================================================================================================
    // 玩關卡
    //============================================================================================================================
    private ExtraDrops BuildExtraDrops(int deck)
    {
        // Collects every drop bonus that applies to the chosen deck, to send with the play
        // request.
        ExtraDropsBuilder extraDropsBuilder = new ExtraDropsBuilder();

        // apply player
        inventory.Execute(extraDropsBuilder);

        // apply phantom key
        PhantomKey phantomKey = inventory.FindPhantomKeyByDeck(deck);
        // Only buffs that are extra-drop buffs contribute; the key's other buffs are ignored here.
        if (phantomKey != null)
        {
            if (phantomKey.PositiveBuff != null && phantomKey.PositiveBuff is ExtraDropBuff)
            {
                (phantomKey.PositiveBuff as ExtraDropBuff).Execute(extraDropsBuilder);
            }
            if (phantomKey.NegativeBuff != null && phantomKey.NegativeBuff is ExtraDropBuff)
            {
                (phantomKey.NegativeBuff as ExtraDropBuff).Execute(extraDropsBuilder);
            }
        }

        // apply baton
        Baton baton = inventory.FindBatonByDeck(deck);
        // The baton's fixed option and each of its random options are checked the same way.
        if (baton != null)
        {
            if (baton.FixedOption != null && baton.FixedOption is ExtraDropBuff)
            {
                (baton.FixedOption as ExtraDropBuff).Execute(extraDropsBuilder);
            }

            if (baton.Options != null && baton.Options.Length > 0)
            {
                for (int i = 0; i < baton.Options.Length; i++)
                {
                    if (baton.Options[i] is ExtraDropBuff)
                    {
                        (baton.Options[i] as ExtraDropBuff).Execute(extraDropsBuilder);
                    }
                }
            }
        }

        // Turns the collected bonuses into the value sent with the request.
        return extraDropsBuilder.Build();
    }

    private void PlayCallback(string error, JSONNode data, Action<string, JSONNode> callback)
    {
        // On error the caller gets null data even if the server sent a body.
        if (error == null)
        {
            callback(null, data);
        }
        else
        {
            callback(error, null);
        }
    }

    public void Play(Stage stage, int deck, Action<string, JSONNode> callback)
    {
        // The extra drops are built from the deck's current key and baton before the request is
        // sent.
        gameService.Play(stage.Id, deck, SelectedFeaturing,
            delegate(string _error, JSONNode data)
            {
                PlayCallback(_error, data, callback);
            }, BuildExtraDrops(deck));
    }

    public void PlaySideStory(SideStoryStage stage, int deck, Action<string, JSONNode> callback)
    {
        gameService.PlaySideStory(stage.Id, deck, SelectedFeaturing,
            delegate (string _error, JSONNode data)
            {
                PlayCallback(_error, data, callback);
            }, BuildExtraDrops(deck));
    }

    public void PlayDailyEvent(EventStage stage, int deck, Action<string, JSONNode> callback)
    {
        // Event stages are identified by both the event id and the stage id.
        gameService.PlayDailyEvent(stage.EventDetails.Id, stage.Id, deck, SelectedFeaturing,
            delegate (string _error, JSONNode data)
            {
                PlayCallback(_error, data, callback);
            }, BuildExtraDrops(deck));
    }

    public void PlaySeasonEvent(EventStage stage, int deck, Action<string, JSONNode> callback)
    {
        gameService.PlaySeasonEvent(stage.EventDetails.Id, stage.Id, deck, SelectedFeaturing,
            delegate(string _error, JSONNode data)
            {
                PlayCallback(_error, data, callback);
            }, BuildExtraDrops(deck));
    }

    public void PlayUnlockableEvent(EventStage stage, int deck, Action<string, JSONNode> callback)
    {
        gameService.PlayUnlockableEvent(stage.EventDetails.Id, stage.Id, deck, SelectedFeaturing,
            delegate (string _error, JSONNode data)
            {
                PlayCallback(_error, data, callback);
            }, BuildExtraDrops(deck));
    }

    public void PlayOneTimeEvent(EventDetails oneTimeEvent, int deck, Action<string, JSONNode> callback)
    {
        gameService.PlayOneTimeEvent(oneTimeEvent.Id, deck, SelectedFeaturing,
            delegate(string _error, JSONNode data)
            {
                PlayCallback(_error, data, callback);
            }, BuildExtraDrops(deck));
    }

    public void PlayWorldBoss(int deck, Action<string, JSONNode> callback)
    {
        // World boss play sends no extra drops.
        gameService.PlayWorldBoss(deck, SelectedFeaturing,
            delegate(string _error, JSONNode data)
            {
                PlayCallback(_error, data, callback);
            });
    }

    //============================================================================================================================
    // 角色進化
    //============================================================================================================================
    [System.Obsolete]
    public void Regress(Character character, Action<string, Character> callback)
    {
    }

    public void Evolve(Character character, Action<string, Character> callback)
    {
        // Syncs first so the owned character, coins and evolution items below are current.
        SyncUserData(delegate (string _error)
        {
            if (_error != null)
            {
                // SyncData stores the error in this.error before calling back, so this passes the
                // same value as _error.
                callback(this.error, null);
            }
            else
            {
                // Looks up the inventory's current copy; a character sold or consumed elsewhere
                // fails as out of stock.
                character = inventory.FindById(character.Id);
                if (character == null)
                {
                    callback(Errors.FromErrorCode(ErrorCode.ITEM_OUT_OF_STOCK), null);
                    return;
                }
                // A character that cannot evolve further is refused before any request is sent.
                if (!character.CanEvolve)
                {
                    callback(Errors.FromErrorCode(ErrorCode.ULTIMATE_FORM_ALREADY), null);
                    return;
                }
                // Coins must cover the evolve price from the character's details.
                if (Player.Instance.Coins < character.Details.evolvePrice)
                {
                    callback(Errors.FromErrorCode(ErrorCode.NOT_ENOGUH_COIN), null);
                    return;
                }

                EvolutionItemRepository evolutionItemRepository = EvolutionItemRepositoryFactory.Get();
                // Every required item must be owned in at least the required number; one shortage
                // fails the call locally.
                List<ItemGroup> requiredItems = evolutionItemRepository.FindByCharacterDetails(character.Details);
                for (int i = 0; i < requiredItems.Count; i++)
                {
                    ItemGroup ownedItem = inventory.GetByItemDetails(requiredItems[i].itemDetails);
                    if (ownedItem.number < requiredItems[i].number)
                    {
                        callback(Errors.FromErrorCode(ErrorCode.ITEM_OUT_OF_STOCK), null);
                        return;
                    }
                }

                gameService.Evolve(character.Id, delegate (string error, JSONNode data)
                {
                    if (error != null)
                    {
                        callback(error, null);
                    }
                    else
                    {
                        // The evolved character comes from the reply and is not shown as new.
                        Character evolved = CreateCharacterFromJSON(data["character"]);
                        evolved.IsNew = false;
                        // Each updated item slot from the reply replaces the stored one with its
                        // new total.
                        foreach (JSONNode itemNode in data["updatedItems"].AsArray)
                        {
                            ItemGroup itemSlot = CreateItemGroup(itemNode);
                            inventory.SaveOrUpdateItemSlot(itemSlot);
                        }
                        // The coin balance is replaced with the server's total after payment.
                        Player.Instance.Coins = data["coins"].AsInt;
                        // The evolved character takes the place of the local one in the inventory.
                        inventory.ReplaceCharacter(character, evolved);
                        inventory.Flush();
                        callback(null, evolved);
                    }
                });
            }
        });
    }

    //============================================================================================================================
    // 商店
    //============================================================================================================================
    public void GetRandomShopItem(Action<string, List<RandomShopItem>> callback)
    {
        // No sync or initialization wait: it only reads the shop list and static details.
        gameService.GetRandomShop(delegate (string _error, JSONNode data)
        {
            if (_error != null)
            {
                callback(_error, null);
            }
            else
            {
                JSONArray itemNodes = data["items"].AsArray;
                List<RandomShopItem> items = new List<RandomShopItem>(itemNodes.Count);
                RandomShopItem shopItem = null;
                foreach (JSONNode itemNode in itemNodes)
                {
                    int id = itemNode["id"].AsInt;
                    bool purchased = itemNode["purchased"].AsBool;
                    int price = itemNode["price"].AsInt;
                    // The item type string picks which catalogue resolves itemId and which shop
                    // item class is built.
                    ShopItemType type = EnumHelper.Parse<ShopItemType>((string)itemNode["type"]);
                    switch (type)
                    {
                        case ShopItemType.Character:
                            CharacterDetails characterDetails = CharacterDetailsRepositoryFactory.Get().FindById(itemNode["itemId"].AsInt);
                            shopItem = new RandomShopCharacter(characterDetails, id, purchased, price);
                            break;
                        case ShopItemType.PhantomKey:
                            EnemyDetails enemyDetails = EnemyDetailsRepositoryFactory.Get().FindById(itemNode["itemId"].AsInt);
                            shopItem = new RandomShopPhatomKey(enemyDetails, id, purchased, price);
                            break;
                        case ShopItemType.Item:
                            ItemDetails itemDetails = ItemDetailsRepositoryFactory.Get().FindById(itemNode["itemId"].AsInt);
                            shopItem = new RandomShopGeneralItem(itemDetails, id, purchased, price);
                            break;
                        case ShopItemType.Baton:
                            BatonDetails batonDetails = BatonDetailsRepositoryFactory.Get().FindById(itemNode["itemId"].AsInt);
                            shopItem = new RandomShopBaton(batonDetails, id, purchased, price);
                            break;
                        case ShopItemType.BatonBox:
                            BatonBoxDetails batonBoxDetails = BatonBoxDetailsRepositoryFactory.Get().FindById(itemNode["itemId"].AsInt);
                            shopItem = new RandomShopBatonBox(batonBoxDetails, id, purchased, price);
                            break;
                        default:
                            // A type without a case throws inside the reply handler, so the
                            // callback is not reached.
                            throw new ArgumentOutOfRangeException();
                    }
                    items.Add(shopItem);
                }
                callback(null, items);
            }
        });
    }

    public void BuyStoreItem(Action<string, Character> callback)
    {
        // Syncs first so the diamond check uses the server's balance.
        SyncUserData(delegate (string _error)
        {
            if (_error != null)
            {
                callback(_error, null);
            }
            else
            {
                // The price comes from ObscuredPrefs and reads 0 until a sync has stored it.
                if (Player.Instance.Diamonds < StoreItemDiamondsPrice)
                {
                    callback(Errors.FromErrorCode(ErrorCode.NOT_ENOUGH_MELODIAN_STONE), null);
                    return;
                }

                gameService.BuyStoreItem(delegate (string error, JSONNode data)
                {
                    if (error != null)
                    {
                        callback(error, null);
                    }
                    else
                    {
                        // The reply gives the new diamond total, which replaces the local balance.
                        Player.Instance.Diamonds = data["diamonds"].AsInt;
                        Character character = CreateCharacterFromJSON(data["character"]);
                        inventory.AddCharacter(character);
                        inventory.Flush();
                        callback(null, character);
                    }
                });
            }
        });
    }

    public void BuyRandomShopItem(RandomShopItem item, Action<string, StoreItem> callback)
    {
        // Syncs first so the coin check and the added item match the server.
        SyncUserData(delegate (string _error)
        {
            if (_error != null)
            {
                callback(_error, null);
            }
            else
            {
                // The price comes from the shop item itself.
                if (Player.Instance.Coins < item.Price)
                {
                    callback(Errors.FromErrorCode(ErrorCode.NOT_ENOGUH_COIN), null);
                    return;
                }

                gameService.BuyRandomShopItem(item.Id, delegate (string error, JSONNode data)
                {
                    if (error != null)
                    {
                        callback(error, null);
                    }
                    else
                    {
                        // The reply's coin total replaces the local balance.
                        Player.Instance.Coins = data["coins"].AsInt;
                        StoreItem storeItem = null;
                        // The item type chooses which key in the reply holds the purchase and
                        // which store item wraps it.
                        switch (item.Type)
                        {
                            case ShopItemType.Character:
                                Character character = CreateCharacterFromJSON(data["character"]);
                                inventory.AddCharacter(character);
                                storeItem = new CharacterStoreItem(character);
                                break;
                            case ShopItemType.PhantomKey:
                                PhantomKey phantomKey = CreatePhantomKeyFromJson(data["phantomKey"]);
                                inventory.AddPhantomKey(phantomKey);
                                storeItem = new PhantomKeyStoreItem(phantomKey);
                                break;
                            case ShopItemType.Item:
                                ItemGroup itemSlot = CreateItemGroup(data["item"]);
                                inventory.SaveOrUpdateItemSlot(itemSlot);
                                storeItem = new ItemGroupStoreItem(itemSlot);
                                break;
                            case ShopItemType.Baton:
                            // Both batons and baton boxes come back as a baton.
                            case ShopItemType.BatonBox:
                                Baton baton = CreateBatonFromJson(data["baton"]);
                                inventory.AddBaton(baton);
                                storeItem = new BatonStoreItem(baton);
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                        inventory.Flush();
                        callback(null, storeItem);
                    }
                });
            }
        });
    }

    public void BuyStoreBaton(Action<string, Baton, BatonBoxModel> callback)
    {
        SyncUserData(delegate (string _error)
        {
            if (_error != null)
            {
                // On any failure the baton is null and the box model is COPPER_BOX; callers read
                // the error first.
                callback(_error, null, BatonBoxModel.COPPER_BOX);
            }
            else
            {
                // The price comes from ObscuredPrefs, as for the store item.
                if (Player.Instance.Diamonds < StoreBatonDiamondsPrice)
                {
                    callback(Errors.FromErrorCode(ErrorCode.NOT_ENOUGH_MELODIAN_STONE), null, BatonBoxModel.COPPER_BOX);
                    return;
                }

                gameService.BuyStoreBaton(delegate (string error, JSONNode data)
                {
                    if (error != null)
                    {
                        callback(error, null, BatonBoxModel.COPPER_BOX);
                    }
                    else
                    {
                        Player.Instance.Diamonds = data["diamonds"].AsInt;
                        Baton baton = CreateBatonFromJson(data["baton"]);
                        // The box model is read from the baton node, as a string parsed into the
                        // enum.
                        BatonBoxModel boxModel = EnumHelper.Parse<BatonBoxModel>((string)data["baton"]["boxModel"]);
                        inventory.AddBaton(baton);
                        inventory.Flush();
                        callback(null, baton, boxModel);
                    }
                });
            }
        });
    }

    //============================================================================================================================
    // 分享角色
    //============================================================================================================================
    public void Share(Character character, Action<string> callback)
    {
        // Syncs first so the ownership check matches the server.
        SyncUserData(delegate (string _error)
        {
            if (_error != null)
            {
                callback(_error);
            }
            else
            {
                // A character no longer owned fails as out of stock before any request.
                if (inventory.FindById(character.Id) == null)
                {
                    callback(Errors.FromErrorCode(ErrorCode.ITEM_OUT_OF_STOCK));
                    return;
                }

                gameService.Share(character, delegate (string error, JSONNode data)
                {
                    if (error != null)
                    {
                        callback(error);
                    }
                    else
                    {
                        // The shared character is no longer new and is written back to the
                        // inventory.
                        character.IsNew = false;
                        inventory.UpdateCharacter(character);
                        // The shared character id is kept on Player so GetSharedCharacter can find
                        // it.
                        Player.Instance.SharedCharacterId = character.Id;
                        // Forces pending ObscuredPrefs writes to storage right away.
                        ObscuredPrefs.Save();
                        callback(null);
                    }
                });
            }
        });
    }

    public Character GetSharedCharacter()
    {
        int sharedCharacterId = Player.Instance.SharedCharacterId;
        // An id of 0 means nothing is shared, so null is returned without an inventory lookup.
        if (sharedCharacterId != 0)
        {
            return inventory.FindById(sharedCharacterId);
        }
        return null;
    }

    //============================================================================================================================
    // 指揮棒升級
    //============================================================================================================================
    [System.Obsolete]
    public void LevelUpBaton(Baton baton, Action<string, Baton> callback)
    {
    }

    public void LevelUpBaton(Baton baton, BatonLevelUpScroll scroll, Action<string, Baton> callback)
    {
        // Syncs first so scroll counts and coins are current.
        SyncUserData(delegate (string _error)
        {
            if (_error != null)
            {
                callback(_error, null);
            }
            else
            {
                // Swaps the caller's scroll for the inventory's copy with the same id, so the
                // count checked below is current; without a match the caller's object is kept.
                List<BatonLevelUpScroll> scrolls = inventory.FindAllBatonLevelUpScrolls();
                for (int i = 0; i < scrolls.Count; i++)
                {
                    if (scroll.id == scrolls[i].id)
                    {
                        scroll = scrolls[i];
                        break;
                    }
                }

                // A count of zero or less fails locally as out of stock.
                if (scroll.number <= 0)
                {
                    callback(Errors.FromErrorCode(ErrorCode.ITEM_OUT_OF_STOCK), null);
                    return;
                }
                // A baton at max level is refused before any request.
                if (baton.IsLevelMax)
                {
                    callback(Errors.FromErrorCode(ErrorCode.BATON_LEVEL_MAX_ALREADY), null);
                    return;
                }
                if (Player.Instance.Coins < baton.LevelUpPrice)
                {
                    callback(Errors.FromErrorCode(ErrorCode.NOT_ENOGUH_COIN), null);
                    return;
                }

                // The scroll's level is sent along with the baton.
                gameService.LevelUpBaton(baton, scroll.level, delegate (string error, JSONNode data)
                {
                    if (error != null)
                    {
                        callback(error, null);
                    }
                    else
                    {
                        Baton upgraded = null;
                        // The level-up can fail on the server; only a success raises the level
                        // locally, using the calculator capped at the server's max level.
                        if (data["success"].AsBool)
                        {
                            BatonLevelUpCalculator calculator = BatonLevelUpCalculatorFactory.Get();
                            upgraded = calculator.LevelUp(baton, Server.BatonMaxLevel);
                            inventory.UpdateBaton(upgraded);
                        }
                        // Coins, the success-rate bonus and the scroll slot are updated after
                        // every attempt, so a failed try still uses up its cost.
                        Player.Instance.Coins = data["coins"].AsInt;
                        Player.Instance.BatonLevelUpSuccessRateBonus = data["batonLevelUpSuccessRateBonus"].AsFloat;
                        ItemGroup updatedScroll = CreateItemGroup(data["updatedScroll"]);
                        inventory.SaveOrUpdateItemSlot(updatedScroll);
                        inventory.Flush();
                        // A null baton with a null error means the attempt was made but failed.
                        callback(null, upgraded);
                    }
                });
            }
        });
    }

    //============================================================================================================================
    // 體力及擴充
    //============================================================================================================================
    public void RaiseStamina(Action<string> callback)
    {
        // Syncs first so the diamond check uses the server's balance.
        SyncUserData(delegate (string _error)
        {
            if (_error != null)
            {
                callback(_error);
            }
            else
            {
                // The price reads 0 until a sync has stored it.
                if (Player.Instance.Diamonds < StaminaPrice)
                {
                    callback(Errors.FromErrorCode(ErrorCode.NOT_ENOUGH_MELODIAN_STONE));
                    return;
                }

                gameService.RaiseStamina(delegate (string error, int updatedDiamonds)
                {
                    if (error == null)
                    {
                        // The reply gives the new diamond total; stamina is filled to its maximum.
                        Player.Instance.Diamonds = updatedDiamonds;
                        Player.Instance.Stamina = Player.Instance.MaxStamina;
                    }
                    callback(error);
                });
            }
        });
    }

    public void RaiseLeaderboardStamina(Action<string> callback)
    {
        SyncUserData(delegate (string _error)
        {
            if (_error != null)
            {
                callback(_error);
            }
            else
            {
                // Same check and flow as RaiseStamina, for leaderboard stamina.
                if (Player.Instance.Diamonds < LeaderboardStaminaPrice)
                {
                    callback(Errors.FromErrorCode(ErrorCode.NOT_ENOUGH_MELODIAN_STONE));
                    return;
                }

                gameService.RaiseLeaderboardStamina(delegate (string error, int updatedDiamonds)
                {
                    if (error == null)
                    {
                        // Local diamonds become the server's total and leaderboard stamina is
                        // refilled.
                        Player.Instance.Diamonds = updatedDiamonds;
                        Player.Instance.LeaderboardStamina = Player.Instance.MaxLeaderboardStamina;
                    }
                    callback(error);
                });
            }
        });
    }

    public void ExtendSlot(Action<string> callback)
    {
        SyncUserData(delegate (string _error)
        {
            if (_error != null)
            {
                callback(_error);
            }
            else
            {
                // Diamonds must cover the slot price from ObscuredPrefs.
                if (Player.Instance.Diamonds < ExtendSlotPrice)
                {
                    callback(Errors.FromErrorCode(ErrorCode.NOT_ENOUGH_MELODIAN_STONE));
                    return;
                }

                gameService.ExtendSlot(delegate (string error)
                {
                    if (error == null)
                    {
                        // The server gives no totals here, so both changes are applied locally;
                        // with 200 diamonds, a price of 50, a size of 5 and 100 max weight the
                        // result is 150 and 105.
                        Player.Instance.Diamonds -= ExtendSlotPrice;
                        Player.Instance.MaxWeight += ExtendSlotSize;
                    }
                    callback(error);
                });
            }
        });
    }

    public void ExtendLimitFriendsNumber(Action<string> callback)
    {
        SyncUserData(delegate (string _error)
        {
            if (_error != null)
            {
                callback(_error);
            }
            else
            {
                // Same pattern as ExtendSlot, for the friend limit.
                if (Player.Instance.Diamonds < ExtendLimitFriendsNumberPrice)
                {
                    callback(Errors.FromErrorCode(ErrorCode.NOT_ENOUGH_MELODIAN_STONE));
                    return;
                }

                gameService.ExtendLimitFriendsNumber(delegate (string error)
                {
                    if (error == null)
                    {
                        // Both values change locally by the stored price and size.
                        Player.Instance.Diamonds -= ExtendLimitFriendsNumberPrice;
                        Player.Instance.FriendsLimit += ExtendLimitFriendsNumberSize;
                    }
                    callback(error);
                });
            }
        });
    }

    // 關卡結果
    public void PassWorldBossStage(int score, int totalDamage, FriendData featuring, Action<string> callback)
    {
        // Marks the shared request state busy until the reply is handled.
        isDone = false;
        // Remembers the helper used for this run.
        SelectedFeaturing = featuring;

        gameService.WorldBossStagePassed(score, totalDamage, delegate(string _error, JSONNode data)
        {
            // The error is stored before isDone becomes true, so pollers see both together.
            error = _error;

            if (_error == null)
            {
                // The summary combines the reply's scores with the damage sent by the client.
                worldBossStagePassedSummary = new WorldBossStagePassedSummary(
                    data["stageScore"].AsInt,
                    data["totalScore"].AsInt,
                    data["bonusScore"].AsInt,
                    totalDamage,
                    data["bonusPercent"].AsFloat);
            }

            // Set even on error so pollers stop waiting.
            isDone = true;

            if (callback != null)
            {
                callback(error);
            }
        });
    }

    // 關卡結果
    public void PassStage(IStage stage, List<Character> deckCharacters, FriendData featuring, Baton deckBaton, PhantomKey deckPhantomKey, int highestCombo, List<WillDropItem> willDropItems, System.Action<string> callback = null, float extraExp = 0, float extraCoins = 0)
    {
        // Clears the previous summary and marks the shared state busy before the request.
        this.stagePassedSummary = null;
        this.isDone = false;
        SelectedFeaturing = featuring;

        // Progress changes below are made on this object and then stored back on Player.
        UserProgress userProgress = Player.Instance.UserProgress;

        // Handles the reply for every stage type; the switch at the end of the method picks the
        // request.
        Action<string, JSONNode> processResult = delegate(string _error, JSONNode data)
        {
            error = _error;

            if (_error == null)
            {
                // update progress
                if (stage.IsCurrentStage(userProgress))
                {
                    // Progress changes only when this stage was the current one, so replaying an
                    // older stage changes nothing here.
                    switch (stage.StageType)
                    {
                        case StageType.Normal:
                            Stage normalStage = (Stage)stage;
                            // After this assignment FindCurrentStage gives the next stage, which
                            // the checks below compare against.
                            userProgress.LastPassedStage = normalStage;

                            // Post-stage story for this stage; HasStory becomes true when one is
                            // found.
                            stories = AfterStageStoryRepositoryFactory.Get().FindByStageId(stage.Id);


                            // Passing the first Glanzend stage while the current stage becomes the
                            // second unlocks phantom key cards once.
                            if(normalStage.Region == Region.Glanzend && normalStage.Sequence==1 && FindCurrentStage().Region == Region.Glanzend && FindCurrentStage().Sequence==2)
                            {
                                if(Player.Instance.IsUnlockPhantomKeyCard == false)
                                {
                                    Player.Instance.IsUnlockPhantomKeyCard = true;
                                    // The tutorial state is sent to the server and the result is
                                    // not used.
                                    GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus)
                                    {
                                    });
                                }
                            }
                            else if(normalStage.Region == Region.Glanzend && normalStage.Sequence==4 && FindCurrentStage().Region == Region.Maestos_Hall && FindCurrentStage().Sequence==1)
                            {
                                // Passing Glanzend stage 4 and moving to the first Maestos Hall
                                // stage unlocks purple cards and the world boss, if either was
                                // still locked.
                                if(Player.Instance.IsUnlockPurpleCard==false || Player.Instance.IsUnlockWorldBoss == false)
                                {
                                    Player.Instance.IsUnlockPurpleCard = true;
                                    Player.Instance.IsUnlockWorldBoss = true;
                                    GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus)
                                    {
                                    });
                                }
                            }

                            // Moving from chapter 1 to chapter 2 sets the chapter-2 flag and
                            // records chapter 1 as passed.
                            if(normalStage.Chapter.Sequence==1 && FindCurrentStage().Chapter.Sequence==2)
                            {
                                isStartChapter2 = true;
                                Player.Instance.IsPassChapter1=true;
                                GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus)
                                {
                                });
                            }
                            break;
                        case StageType.SideStory:
                            SideStoryStage sideStoryStage = (SideStoryStage)stage;
                            // Side-story progress is keyed by side story id and stores the passed
                            // stage id.
                            userProgress.sideStoryProgress[sideStoryStage.Chapter.SideStory.Id] = sideStoryStage.Id;
                            stories = AfterStageStoryRepositoryFactory.GetSideStory().FindByStageId(stage.Id);
                            break;
                        case StageType.DailyEvent:
                            EventStage dailyEventStage = (EventStage)stage;
                            // Event progress stores the passed sequence; after passing sequence 2,
                            // the filtering getters show stages 1 to 3.
                            userProgress.dailyEventProgress[dailyEventStage.EventDetails.Id] = dailyEventStage.Sequence;
                            break;
                        case StageType.SeasonEvent:
                            EventStage seasonEventStage = (EventStage)stage;
                            userProgress.seasonEventProgress[seasonEventStage.EventDetails.Id] = seasonEventStage.Sequence;
                            break;
                        case StageType.OneTimeEvent:
                            EventStage oneTimeEventStage = (EventStage)stage;
                            // One-time events are recorded as completed, which the OneTimeEvents
                            // getter turns into IsCompleted.
                            userProgress.oneTimeEventCompleted.Add(oneTimeEventStage.EventDetails.Id);
                            break;
                        case StageType.UnlockableEvent:
                            EventStage unlockableEventStage = (EventStage)stage;
                            userProgress.unlockableEventProgress[unlockableEventStage.EventDetails.Id] = unlockableEventStage.Sequence;
                            break;
                        case StageType.WorldBoss:
                            if (!Player.Instance.IsFinishInGameTutorial || Player.Instance.IsWaitingWorldBossTutorial)
                            {
                                Player.Instance.IsFinishInGameTutorial = true;
                                Player.Instance.IsWaitingWorldBossTutorial = false;
                                GameServiceFactory.Get().UpdateTutorialState(delegate(string errorStatus)
                                {
                                });
                            }
                            break;
                        case StageType.Debug:
                        case StageType.GameTutorial:
                            // These stage types only log.
                            Debug.LogWarning("This stage type: " + stage.StageType + " IsCurrentStage is not matter");
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }

                // 使用後端的進度hash
                // 因為此時的進度和關卡過關後的進度不同
                if (data["userProgressHash"] != null)
                {
                    userProgress.hash = (String)data["userProgressHash"];
                }
                // The updated progress object is stored back on Player.
                Player.Instance.UserProgress = userProgress;

                // prepare stage summary
                stagePassedSummary = new StagePassedSummary();
                // Exp and coins earned come straight from the reply.
                stagePassedSummary.exp = data["exp"].AsInt;
                stagePassedSummary.coins = data["coins"].AsInt;
                stagePassedSummary.characterLevelUpInfos = new Dictionary<int, List<CharacterLevelUpInfo>>(deckCharacters.Count);
                stagePassedSummary.userLevelUpInfos = new List<UserLevelUpInfo>(0);
                stagePassedSummary.willDropItems = willDropItems;
                stagePassedSummary.highestCombo = highestCombo;
                // A new best combo updates Player and flags the summary; 120 against a best of 100
                // sets both.
                if (highestCombo > Player.Instance.HighestCombo) {
                    Player.Instance.HighestCombo = highestCombo;
                    stagePassedSummary.isComboNewHigh = true;
                }

                // update character's attributes
                JSONNode characterLevelUpInfos = data["characterLevelUpInfos"];
                // Level-up data is keyed by the character id as a string, so character 15 is
                // looked up under "15".
                for (int i = 0; i < deckCharacters.Count; i++)
                {
                    int characterId = deckCharacters[i].Id;
                    string characterKey = characterId.ToString();
                    if (characterLevelUpInfos[characterKey] != null)
                    {
                        // A character can gain several levels in one pass; each step is applied in
                        // order.
                        var updatedInfos = new List<CharacterLevelUpInfo>(characterLevelUpInfos[characterKey].Count);
                        foreach (JSONNode updatedInfoNode in characterLevelUpInfos[characterKey].AsArray)
                        {
                            CharacterLevelUpInfo updatedInfo = new CharacterLevelUpInfo();
                            updatedInfo.exp = updatedInfoNode["exp"].AsInt;
                            updatedInfo.nextLevelExp = updatedInfoNode["nextLevelExp"].AsInt;
                            updatedInfo.level = updatedInfoNode["level"].AsInt;

                            // Stats are read after LevelUp so the summary shows the values for
                            // that step.
                            deckCharacters[i].LevelUp(updatedInfo);
                            updatedInfo.atk = deckCharacters[i].Atk;
                            updatedInfo.rec = deckCharacters[i].Rec;
                            updatedInfo.hp = deckCharacters[i].Hp;
                            updatedInfo.critical = deckCharacters[i].Critical;

                            // Each level-up step is saved to the inventory.
                            inventory.UpdateCharacter(deckCharacters[i]);

                            updatedInfos.Add(updatedInfo);
                        }
                        stagePassedSummary.characterLevelUpInfos[deckCharacters[i].Id] = updatedInfos;
                    }
                }

                // user level up info
                JSONNode userLevelUpInfoNodes = data["userLevelUpInfos"];
                // User level-ups are optional; without them the summary keeps the empty list made
                // above.
                int lenUserLevelUpInfoNodes = userLevelUpInfoNodes.Count;
                if (lenUserLevelUpInfoNodes > 0)
                {
                    stagePassedSummary.userLevelUpInfos = new List<UserLevelUpInfo>(lenUserLevelUpInfoNodes);
                    foreach (JSONNode node in userLevelUpInfoNodes.AsArray)
                    {
                        UserLevelUpInfo info = new UserLevelUpInfo();
                        info.exp = node["exp"].AsInt;
                        info.level = node["level"].AsInt;
                        info.nextLevelExp = node["nextLevelExp"].AsInt;
                        info.stamina = node["stamina"].AsInt;
                        info.reputation = node["reputation"].AsInt;
                        stagePassedSummary.userLevelUpInfos.Add(info);
                    }
                }

                // Dropped entities are added to the inventory and also listed in the summary.
                if (data["itemDrops"] != null)
                {
                    JSONNode itemDrops = data["itemDrops"];
                    stagePassedSummary.itemDrops = new ItemDrops();

                    if (itemDrops["phantomKeyCards"].Count > 0)
                    {
                        var droppedPhantomKeys = new List<PhantomKey>(itemDrops["phantomKeyCards"].Count);
                        foreach (JSONNode node in itemDrops["phantomKeyCards"].AsArray)
                        {
                            PhantomKey phantomKey = CreatePhantomKeyFromJson(node);

                            droppedPhantomKeys.Add(phantomKey);
                            inventory.AddPhantomKey(phantomKey);
                        }
                        stagePassedSummary.itemDrops.phantomKeys = droppedPhantomKeys;
                    }

                    ItemDetailsRepository itemDetailsRepository = ItemDetailsRepositoryFactory.Get();
                    // Dropped items are only ids: they become known items for the summary, while
                    // the inventory counts come from itemSlots.
                    if (itemDrops["items"].Count > 0)
                    {
                        var droppedItems = new List<ItemDetails>(itemDrops["items"].Count);
                        foreach (JSONNode node in itemDrops["items"].AsArray)
                        {
                            droppedItems.Add(itemDetailsRepository.FindById(node.AsInt));
                        }
                        stagePassedSummary.itemDrops.items = droppedItems;
                        Player.Instance.AddKnownItems(droppedItems);
                    }

                    if (itemDrops["itemSlots"].Count > 0)
                    {
                        // Each slot carries its new total and replaces the stored slot.
                        foreach (JSONNode node in itemDrops["itemSlots"].AsArray)
                        {
                            ItemGroup itemSlot = CreateItemGroup(node);
                            stagePassedSummary.itemDrops.itemSlots.Add(itemSlot);
                            inventory.SaveOrUpdateItemSlot(itemSlot);
                        }
                    }

                    if (itemDrops["batons"].Count > 0)
                    {
                        var droppedBatons = new List<Baton>(itemDrops["batons"].Count);
                        foreach (JSONNode node in itemDrops["batons"].AsArray)
                        {
                            Baton baton = CreateBatonFromJson(node);

                            droppedBatons.Add(baton);
                            inventory.AddBaton(baton);
                        }
                        stagePassedSummary.itemDrops.batons = droppedBatons;
                    }
                }

                // treasures ，投身券=>寶箱
                if (data["stageRewards"] != null)
                {
                    // Replaces the previous stage rewards, which HaveStageRewards then reports.
                    stageRewards=CreateRewardListFromJson(data["stageRewards"]);
                }

                // Rewards granted outright go straight into the inventory without summary entries.
                if (data["characterRewards"] != null) {
                    foreach (JSONNode node in data["characterRewards"].AsArray) {
                        Character character = CreateCharacterFromJSON(node);
                        inventory.AddCharacter(character);
                    }
                }

                if (data["phantomKeyRewards"] != null) {
                    foreach (JSONNode node in data["phantomKeyRewards"].AsArray) {
                        PhantomKey phantomKey = CreatePhantomKeyFromJson(node);
                        inventory.AddPhantomKey(phantomKey);
                    }
                }

                if (data["batonRewards"] != null) {
                    foreach (JSONNode node in data["batonRewards"].AsArray) {
                        Baton baton = CreateBatonFromJson(node);
                        inventory.AddBaton(baton);
                    }
                }

                if (data["itemRewards"] != null) {
                    foreach (JSONNode node in data["itemRewards"].AsArray) {
                        ItemGroup itemSlot = CreateItemGroup(node);
                        inventory.SaveOrUpdateItemSlot(itemSlot);
                    }
                }

                // One flush for all changes from this pass.
                inventory.Flush();
            }

            // Set even on error so pollers stop waiting.
            this.isDone = true;
            if (callback != null)
            {
                callback(error);
            }
        };

        // Each stage type has its own request; every type except the one-time event also tells the
        // server whether the stage was current.
        switch (stage.StageType)
        {
            case StageType.Normal:
                gameService.StagePassed(processResult, featuring, highestCombo, stage.IsCurrentStage(userProgress), extraExp, extraCoins);
                break;
            case StageType.SideStory:
                gameService.SideStoryStagePassed(processResult, featuring, highestCombo, stage.IsCurrentStage(userProgress), extraExp, extraCoins);
                break;
            case StageType.DailyEvent:
                gameService.DailyEventStagePassed(processResult, featuring, highestCombo, stage.IsCurrentStage(userProgress), extraExp, extraCoins);
                break;
            case StageType.SeasonEvent:
                gameService.SeasonEventStagePassed(processResult, featuring, highestCombo, stage.IsCurrentStage(userProgress), extraExp, extraCoins);
                break;
            case StageType.OneTimeEvent:
                gameService.OneTimeEventStagePassed(processResult, featuring, highestCombo, extraExp, extraCoins);
                break;
            case StageType.UnlockableEvent:
                gameService.UnlockableEventStagePassed(processResult, featuring, highestCombo, stage.IsCurrentStage(userProgress), extraExp, extraCoins);
                break;
            default:
                // Other stage types throw before any request is sent.
                throw new ArgumentOutOfRangeException();
        }
    }

    //============================================================================================================================
    // helper methods
    //============================================================================================================================

    // 以下為解析物件的靜態方法
    public static List<ConfigParameter> ParseConfigParameters(JSONNode skillNode)
    {
        // A missing parameters array gives an empty list.
        List<ConfigParameter> parameters = new List<ConfigParameter>(skillNode["parameters"].Count);
        if (skillNode["parameters"].Count > 0)
        {
            foreach (JSONNode paramNode in skillNode["parameters"].AsArray)
            {
                parameters.Add(ParseConfigParameter(paramNode));
            }
        }
        return parameters;
    }

    public static ConfigParameter ParseConfigParameter(JSONNode paramNode)
    {
        // The value is kept as a string; the type tells later code how to read it.
        return new ConfigParameter
        {
            name = (string)paramNode["name"],
            type = EnumHelper.Parse<ConfigParameterType>((string)paramNode["type"]),
            value = (string)paramNode["value"]
        };
    }

    private static ItemGroup CreateItemGroup(JSONNode itemSlotNode)
    {
        ItemDetailsRepository itemDetailsRepository = ItemDetailsRepositoryFactory.Get();
        // id is the slot id, item is the item details id, and number is the slot's total.
        return new ItemGroup
        {
            id = itemSlotNode["id"].AsInt,
            itemDetails = itemDetailsRepository.FindById(itemSlotNode["item"].AsInt),
            number = itemSlotNode["number"].AsInt
        };
    }

    private static List<ItemGroup> CreateItemGroups(JSONNode itemSlotNodes)
    {
        // Count of 0 for a missing node yields an empty list.
        int length = itemSlotNodes.Count;
        List<ItemGroup> itemSlots = new List<ItemGroup>(length);
        JSONArray nodes = itemSlotNodes.AsArray;
        for (int i = 0; i < length; i++)
        {
            itemSlots.Add(CreateItemGroup(nodes[i]));
        }
        return itemSlots;
    }

    private EventDetails CreateEvent(JSONNode data, StageType stageType)
    {
        // The factory builds the event from its id and end time; when it gives null the event is
        // dropped.
        EventDetails eventDetails = EventDetailsFactoryFactory.Get().Get(data["id"].AsInt, data["endTime"].AsLong);
        if (eventDetails == null)
        {
            return null;
        }
        List<EventStage> eventStages = new List<EventStage>(data["stages"].Count);
        EventStageFactory eventStageFactory = EventStageFactoryFactory.Get();
        foreach (JSONNode _data in data["stages"].AsArray)
        {
            // Each stage is built with a reference back to its event.
            eventStages.Add(eventStageFactory.Get(_data, stageType, eventDetails));
        }
        // An event with exactly one stage is marked as a leaf.
        eventDetails.IsLeaf = eventStages.Count == 1;
        // Stages are stored unfiltered here; the filtering getters later keep this list as the
        // full one.
        eventDetails.Stages = eventStages;
        return eventDetails;
    }

    private List<EventDetails> CreateEvents(JSONNode data, StageType stageType)
    {
        List<EventDetails> events = new List<EventDetails>(data.Count);
        foreach (JSONNode eventNode in data.AsArray)
        {
            EventDetails eventDetails = CreateEvent(eventNode, stageType);
            // Events the factory rejects are left out of the list.
            if (eventDetails != null)
            {
                events.Add(eventDetails);
            }
        }
        return events;
    }

    public static List<GiftBox> CreateGiftBoxes(JSONNode data)
    {
        // Null or empty input gives a new empty list, never null, so callers can always read
        // Count.
        if (data == null || data.Count == 0)
        {
            return new List<GiftBox>();
        }

        List<GiftBox> giftBoxes = new List<GiftBox>(data.Count);
        foreach (JSONNode giftBoxNode in data.AsArray)
        {
            giftBoxes.Add(CreateGiftBox(giftBoxNode));
        }
        return giftBoxes;
    }

    public static GiftBox CreateGiftBox(JSONNode node)
    {
        // The type string chooses the subclass; itemId and number mean different things for each
        // type.
        GiftBoxType type = EnumHelper.Parse<GiftBoxType>((string)node["type"]);
        int id = node["id"].AsInt;
        long createdDate = node["createdDate"].AsLong;
        RewardConfigDetails details = null;
        RewardDetails rewardDetails = null;
        // additional is never filled here and is passed as null to every constructor.
        InAppProductAdditional additional = null;

        // Reward config and reward details are both optional and stay null when the reply has no
        // id.
        if (node["rewardConfigId"] != null)
        {
            details = RewardConfigDetailsRepositoryFactory.Get().FindById(node["rewardConfigId"].AsInt);
        }
        if (node["rewardId"] != null)
        {
            rewardDetails = RewardDetailsRepositoryFactory.Get().FindById(node["rewardId"].AsInt);
        }

        // A missing product id reads as 0.
        int inAppProductId = node["inAppProductId"].AsInt;

        switch (type)
        {
            case GiftBoxType.STAMINA:
                return new StaminaGiftBox(id, createdDate, details, rewardDetails, inAppProductId, additional);
            case GiftBoxType.LEADERBOARD_STAMINA:
                return new LeaderboardStaminaGiftBox(id, createdDate, details, rewardDetails, inAppProductId, additional);
            case GiftBoxType.CHARACTER:
                CharacterDetails characterDetails = CharacterDetailsRepositoryFactory.Get().FindById(node["itemId"].AsInt);
                return new CharacterGiftBox(id, createdDate, details, rewardDetails, inAppProductId, additional, characterDetails);
            case GiftBoxType.CHARACTER_SET:
                return new CharacterSetGiftBox(id, createdDate, details, rewardDetails, inAppProductId, additional);
            case GiftBoxType.BATON:
                BatonDetails batonDetails = BatonDetailsRepositoryFactory.Get().FindById(node["itemId"].AsInt);
                return new BatonGiftBox(id, createdDate, details, rewardDetails, inAppProductId, additional, batonDetails);
            case GiftBoxType.BATON_BOX:
                BatonBoxDetails batonBoxDetails = BatonBoxDetailsRepositoryFactory.Get().FindById(node["itemId"].AsInt);
                return new BatonBoxGiftBox(id, createdDate, details, rewardDetails, inAppProductId, additional, batonBoxDetails);
            case GiftBoxType.BATON_SET:
                BatonBoxDetails batonSetDetails = BatonBoxDetailsRepositoryFactory.Get().FindById(node["itemId"].AsInt);
                return new BatonSetGiftBox(id, createdDate, details, rewardDetails, inAppProductId, additional, batonSetDetails);
            case GiftBoxType.PHANTOM_KEY:
                EnemyDetails enemyDetails = EnemyDetailsRepositoryFactory.Get().FindById(node["itemId"].AsInt);
                return new PhantomKeyGiftBox(id, createdDate, details, rewardDetails, inAppProductId, additional, enemyDetails);
            case GiftBoxType.PHANTOM_KEY_SET:
                return new PhantomKeySetGiftBox(id, createdDate, details, rewardDetails, inAppProductId, additional);
            case GiftBoxType.ITEM:
                ItemDetails itemDetails = ItemDetailsRepositoryFactory.Get().FindById(node["itemId"].AsInt);
                int itemNumber = node["number"].AsInt;
                return new ItemGiftBox(id, createdDate, details, rewardDetails, inAppProductId, additional, itemDetails, itemNumber);
            case GiftBoxType.COINS:
                int coinsNumber = node["number"].AsInt;
                return new CoinGiftBox(id, createdDate, details, rewardDetails, inAppProductId, additional, coinsNumber);
            case GiftBoxType.CHIPS:
                int chipsNumber = node["number"].AsInt;
                return new ChipGiftBox(id, createdDate, details, rewardDetails, inAppProductId, additional, chipsNumber);
            case GiftBoxType.DIAMONDS:
                int diamondsNumber = node["number"].AsInt;
                return new DiamondGiftBox(id, createdDate, details, rewardDetails, inAppProductId, additional, diamondsNumber);
            case GiftBoxType.ALTERNATIVE_BGM:
                AlternativeBgm alternativeBgm = AlternativeBgmRepositoryFactory.Get().FindById(node["itemId"].AsInt);
                return new AlternativeBgmGiftBox(id, createdDate, details, rewardDetails, inAppProductId, additional, alternativeBgm);
            default:
                // An unsupported type throws instead of returning a box.
                throw new ArgumentOutOfRangeException();
        }

    }

    // 產生AlternativeBgm
    private static AlternativeBgm CreateAlternativeBgm(JSONNode node)
    {
        // Uses the node's id, unlike the reward form, which reads itemId.
        return AlternativeBgmRepositoryFactory.Get().FindById(node["id"].AsInt);
    }

    private static IReward CreateAlternativeBgmRewardUnitFromJson(JSONNode node)
    {
        // Reward rows name the music by itemId.
        AlternativeBgm alternativeBgm = AlternativeBgmRepositoryFactory.Get().FindById(node["itemId"].AsInt);
        return new AlternativeBgmRewardUnit(FindRewardDetailsById(node["rewardId"].AsInt), alternativeBgm);
    }

    private static IReward CreateStaminaRewardFromJson(JSONNode node)
    {
        return new StaminaReward(FindRewardDetailsById(node["rewardId"].AsInt));
    }

    private static IReward CreateLeaderboardStaminaRewardFromJson(JSONNode node)
    {
        return new LeaderboardStaminaReward(FindRewardDetailsById(node["rewardId"].AsInt));
    }

    private static List<IReward> CreateCharacterRewardUnitsFromJson(JSONNode arrayNode)
    {
        // The plural reward builders below each turn an array into reward units through the
        // matching single-node builder.
        JSONArray arr = arrayNode.AsArray;
        int number = arr.Count;
        List<IReward> rewardUnits = new List<IReward>(number);
        for (int i = 0; i < number; i++)
        {
            JSONNode node = arr[i];
            rewardUnits.Add(CreateCharacterRewardUnitFromJson(node));
        }
        return rewardUnits;
    }

    //============================================================================================================================
    //------------------------創建角色------------------------
    //============================================================================================================================
    private static IReward CreateCharacterRewardUnitFromJson(JSONNode node)
    {
        // Reward details, a count, and the character details looked up by itemId.
        return new CharacterRewardUnit(FindRewardDetailsById(node["rewardId"].AsInt),
            node["number"].AsInt,
            CharacterDetailsRepositoryFactory.Get().FindById(node["itemId"].AsInt));
    }

    private static List<IReward> CreatePhantomKeyRewardUnitsFromJson(JSONNode arrayNode)
    {
        JSONArray arr = arrayNode.AsArray;
        int number = arr.Count;
        List<IReward> rewardUnits = new List<IReward>(number);
        for (int i = 0; i < number; i++)
        {
            JSONNode node = arr[i];
            rewardUnits.Add(CreatePhantomKeyRewardUnitFromJson(node));
        }
        return rewardUnits;
    }

    private static IReward CreatePhantomKeyRewardUnitFromJson(JSONNode node)
    {
        return new PhantomKeyRewardUnit(FindRewardDetailsById(node["rewardId"].AsInt),
            node["number"].AsInt,
            EnemyDetailsRepositoryFactory.Get().FindById(node["itemId"].AsInt));
    }

    private static List<IReward> CreateBatonRewardUnitsFromJson(JSONNode arrayNode)
    {
        JSONArray arr = arrayNode.AsArray;
        int number = arr.Count;
        List<IReward> rewardUnits = new List<IReward>(number);
        for (int i = 0; i < number; i++)
        {
            JSONNode node = arr[i];
            rewardUnits.Add(CreateBatonRewardUnitFromJson(node));
        }
        return rewardUnits;
    }

    private static IReward CreateBatonRewardUnitFromJson(JSONNode node)
    {
        return new BatonRewardUnit(FindRewardDetailsById(node["rewardId"].AsInt),
            node["number"].AsInt,
            BatonDetailsRepositoryFactory.Get().FindById(node["itemId"].AsInt));
    }

    private static List<IReward> CreateItemRewardUnitsFromJson(JSONNode arrayNode)
    {
        JSONArray arr = arrayNode.AsArray;
        int number = arr.Count;
        List<IReward> rewardUnits = new List<IReward>(number);
        for (int i = 0; i < number; i++)
        {
            JSONNode node = arr[i];
            rewardUnits.Add(CreateItemRewardUnitFromJson(node));
        }
        return rewardUnits;
    }

    private static IReward CreateItemRewardUnitFromJson(JSONNode node)
    {
        return new ItemRewardUnit(FindRewardDetailsById(node["rewardId"].AsInt),
            node["number"].AsInt,
            ItemDetailsRepositoryFactory.Get().FindById(node["itemId"].AsInt));
    }

    private static List<IReward> CreateBatonBoxRewardUnitsFromJson(JSONNode arrayNode)
    {
        JSONArray arr = arrayNode.AsArray;
        int number = arr.Count;
        List<IReward> rewardUnits = new List<IReward>(number);
        for (int i = 0; i < number; i++)
        {
            JSONNode node = arr[i];
            rewardUnits.Add(CreateBatonBoxRewardUnitFromJson(node));
        }
        return rewardUnits;
    }

    private static IReward CreateBatonBoxRewardUnitFromJson(JSONNode node)
    {
        return new BatonBoxRewardUnit(FindRewardDetailsById(node["rewardId"].AsInt),
            node["number"].AsInt,
            BatonBoxDetailsRepositoryFactory.Get().FindById(node["itemId"].AsInt));
    }

    private static RewardDetails FindRewardDetailsById(int rewardId)
    {
        // Ids of zero or less mean no reward details and skip the repository lookup.
        if (rewardId > 0)
        {
            return RewardDetailsRepositoryFactory.Get().FindById(rewardId);
        }
        return null;
    }

    private static List<IReward> CreateCharacterSetRewardsFromJson(JSONNode arrayNode)
    {
        JSONArray arr = arrayNode.AsArray;
        int number = arr.Count;
        List<IReward> rewards = new List<IReward>(number);
        for (int i = 0; i < number; i++)
        {
            JSONNode n = arr[i];
            // The image address node is passed as given to the set reward.
            rewards.Add(new CharacterSetReward(FindRewardDetailsById(n["rewardId"].AsInt), n["number"].AsInt, n["imageUrl"]));
        }
        return rewards;
    }

    private static IReward CreateCharacterSetRewardFromJson(JSONNode node)
    {
        return new CharacterSetReward(FindRewardDetailsById(node["rewardId"].AsInt), node["number"].AsInt, node["imageUrl"]);
    }

    private static List<IReward> CreatePhantomKeySetRewardsFromJson(JSONNode arrayNode)
    {
        JSONArray arr = arrayNode.AsArray;
        int number = arr.Count;
        List<IReward> rewards = new List<IReward>(number);
        for (int i = 0; i < number; i++)
        {
            JSONNode n = arr[i];
            rewards.Add(CreatePhantomKeySetRewardFromJson(n));
        }
        return rewards;
    }

    private static IReward CreatePhantomKeySetRewardFromJson(JSONNode node)
    {
        return new PhantomKeySetReward(FindRewardDetailsById(node["rewardId"].AsInt), node["number"].AsInt, node["imageUrl"]);
    }

    private static List<IReward> CreateBatonSetRewardsFromJson(JSONNode arrayNode)
    {
        JSONArray arr = arrayNode.AsArray;
        int number = arr.Count;
        List<IReward> rewards = new List<IReward>(number);
        for (int i = 0; i < number; i++)
        {
            JSONNode n = arr[i];
            rewards.Add(CreateBatonSetRewardFromJson(n));
        }
        return rewards;
    }

    private static IReward CreateBatonSetRewardFromJson(JSONNode node)
    {
        return new BatonSetReward(FindRewardDetailsById(node["rewardId"].AsInt), node["number"].AsInt, node["imageUrl"]);
    }

    private static LeaderboardRewarded CreateLeaderboardRewardedFromJson(JSONNode node)
    {
        // Fields missing from the node keep the defaults of a new LeaderboardRewarded.
        LeaderboardRewarded rewarded = new LeaderboardRewarded();
        if (node["rank"] != null)
        {
            rewarded.rank = node["rank"].AsInt;
        }
        if (node["rewardLevel"] != null)
        {
            rewarded.rewardLevel = EnumHelper.Parse<RewardLevel>((string)node["rewardLevel"]);
        }
        if (node["upperRank"] != null)
        {
            rewarded.upperRank = node["upperRank"].AsInt;
        }
        if (node["lowerRank"] != null)
        {
            rewarded.lowerRank = node["lowerRank"].AsInt;
        }
        if (node["damageGoal"] != null)
        {
            rewarded.damageGoal = node["damageGoal"].AsInt;
        }
        // Rewards are parsed only when the rows array is not empty.
        if (node["rewardedRows"].Count > 0)
        {
            rewarded.rewards = CreateRewardListFromJson(node["rewardedRows"]);
        }

        return rewarded;
    }

    /// <summary>
    /// 關於各項獎勵的解析
    /// </summary>
    /// <param name="data">
    /// 伺服器傳來的獎勵資訊
    /// </param>
    private static List<IReward> CreateRewardListFromJson(JSONNode data)
    {
        // Each row's giftBoxType picks the builder.
        List<IReward> rewards = new List<IReward>(data.Count);
        foreach (JSONNode itemRow in data.AsArray)
        {
            GiftBoxType type = EnumHelper.Parse<GiftBoxType>((string)itemRow["giftBoxType"]);
            switch (type)
            {
                case GiftBoxType.CHARACTER:
                    rewards.Add(CreateCharacterRewardUnitFromJson(itemRow));
                    break;
                case GiftBoxType.CHARACTER_SET:
                    rewards.Add(CreateCharacterSetRewardFromJson(itemRow));
                    break;
                case GiftBoxType.BATON:
                    rewards.Add(CreateBatonRewardUnitFromJson(itemRow));
                    break;
                case GiftBoxType.BATON_BOX:
                    rewards.Add(CreateBatonBoxRewardUnitFromJson(itemRow));
                    break;
                case GiftBoxType.BATON_SET:
                    rewards.Add(CreateBatonSetRewardFromJson(itemRow));
                    break;
                case GiftBoxType.PHANTOM_KEY:
                    rewards.Add(CreatePhantomKeyRewardUnitFromJson(itemRow));
                    break;
                case GiftBoxType.PHANTOM_KEY_SET:
                    rewards.Add(CreatePhantomKeySetRewardFromJson(itemRow));
                    break;
                case GiftBoxType.ITEM:
                    rewards.Add(CreateItemRewardUnitFromJson(itemRow));
                    break;
                case GiftBoxType.COINS:
                    rewards.Add(CreateCoinRewardFromJson(itemRow));
                    break;
                case GiftBoxType.CHIPS:
                    rewards.Add(CreateChipRewardFromJson(itemRow));
                    break;
                case GiftBoxType.DIAMONDS:
                    rewards.Add(CreateDiamondRewardFromJson(itemRow));
                    break;
                case GiftBoxType.ALTERNATIVE_BGM:
                    rewards.Add(CreateAlternativeBgmRewardUnitFromJson(itemRow));
                    break;
                case GiftBoxType.STAMINA:
                    rewards.Add(CreateStaminaRewardFromJson(itemRow));
                    break;
                case GiftBoxType.LEADERBOARD_STAMINA:
                    rewards.Add(CreateLeaderboardStaminaRewardFromJson(itemRow));
                    break;
                default:
                    // Unsupported types are logged and skipped, so the list can be shorter than
                    // the input.
                    Debug.LogWarning("unsupported reward type:" + type);
                    break;
            }
        }

        return rewards;
    }

    private static GlobalReward CreateGlobalRewardFromJson(JSONNode node)
    {
        // Builds a global reward from its config and fills its rewards and image through the
        // shared pack parser.
        return CreateRewardFromJson(node, new GlobalReward(RewardConfigDetailsRepositoryFactory.Get().FindById(node["rewardConfigId"].AsInt)));
    }

    public static T CreateItemPackFromJson<T>(JSONNode node, T itemPack) where T : ItemPack
    {
        // Rewards are added in a fixed order: single currencies, music and stamina first, then the
        // item, baton, box, character, key and set arrays.
        List<IReward> rewards = new List<IReward>();

        // treasure 寶箱
        if (node["diamonds"] != null)
        {
            // Each single-value key holds its own node with a reward id and a number.
            rewards.Add(CreateDiamondRewardFromJson(node["diamonds"]));
        }
        if (node["coins"] != null)
        {
            rewards.Add(CreateCoinRewardFromJson(node["coins"]));
        }
        if (node["chips"] != null)
        {
            rewards.Add(CreateChipRewardFromJson(node["chips"]));
        }
        if (node["alternativeBgm"] != null)
        {
            rewards.Add(CreateAlternativeBgmRewardUnitFromJson(node["alternativeBgm"]));
        }
        if (node["stamina"] != null)
        {
            rewards.Add(CreateStaminaRewardFromJson(node["stamina"]));
        }
        if (node["leaderboardStamina"] != null)
        {
            rewards.Add(CreateLeaderboardStaminaRewardFromJson(node["leaderboardStamina"]));
        }

        // trasure 投身券
        if (node["items"].Count > 0)
        {
            // Missing arrays count as 0 and add nothing.
            rewards.AddRange(CreateItemRewardUnitsFromJson(node["items"]));
        }
        if (node["batons"].Count > 0)
        {
            rewards.AddRange(CreateBatonRewardUnitsFromJson(node["batons"]));
        }
        if (node["batonBoxes"].Count > 0)
        {
            rewards.AddRange(CreateBatonBoxRewardUnitsFromJson(node["batonBoxes"]));
        }

        if (node["characters"].Count > 0)
        {
            rewards.AddRange(CreateCharacterRewardUnitsFromJson(node["characters"]));
        }
        if (node["phantomKeys"].Count > 0)
        {
            rewards.AddRange(CreatePhantomKeyRewardUnitsFromJson(node["phantomKeys"]));
        }
        if (node["characterSets"].Count > 0)
        {
            rewards.AddRange(CreateCharacterSetRewardsFromJson(node["characterSets"]));
        }
        if (node["phantomKeySets"].Count > 0)
        {
            rewards.AddRange(CreatePhantomKeySetRewardsFromJson(node["phantomKeySets"]));
        }
        if (node["batonSets"].Count > 0)
        {
            rewards.AddRange(CreateBatonSetRewardsFromJson(node["batonSets"]));
        }
        // Replaces any rewards already on the pack.
        itemPack.rewards = rewards;
        return itemPack;
    }

    //============================================================================================================================
    //------------------------創建獎勵(Global)------------------------
    //============================================================================================================================
    private static T CreateRewardFromJson<T>(JSONNode node, T reward) where T : GlobalReward
    {
        // Fills the rewards and then the image address on the same object.
        reward = CreateItemPackFromJson(node, reward);
        reward.ImageUrl = (string)node["imageUrl"];
        return reward;
    }

    private static CurrencyReward CreateCoinRewardFromJson(JSONNode rewardNode)
    {
        // Coins, diamonds and chips share one shape: reward details and a number.
        CurrencyReward reward = new CoinReward(FindRewardDetailsById(rewardNode["rewardId"].AsInt), rewardNode["number"].AsInt);
        return reward;
    }

    private static CurrencyReward CreateDiamondRewardFromJson(JSONNode rewardNode)
    {
        CurrencyReward reward = new DiamondReward(FindRewardDetailsById(rewardNode["rewardId"].AsInt), rewardNode["number"].AsInt);
        return reward;
    }

    private static CurrencyReward CreateChipRewardFromJson(JSONNode rewardNode)
    {
        CurrencyReward reward = new ChipReward(FindRewardDetailsById(rewardNode["rewardId"].AsInt), rewardNode["number"].AsInt);
        return reward;
    }

    private static RankReward CreateRankRewardFromJson(JSONNode node)
    {
        // A rank reward applies to ranks from its upper to its lower bound.
        RankReward reward = CreateRewardFromJson(node, new RankReward(RewardConfigDetailsRepositoryFactory.Get().FindById(node["rewardConfigId"].AsInt)));
        reward.LowerRank = node["lowerRank"].AsInt;
        reward.UpperRank = node["upperRank"].AsInt;
        return reward;
    }

    private static List<RankReward> CreateRankRewardsFromJson(JSONNode arrayNode)
    {
        // Count of 0 for a missing node yields an empty list.
        int number = arrayNode.Count;
        JSONArray arr = arrayNode.AsArray;
        List<RankReward> rewards = new List<RankReward>(number);
        for (int i = 0; i < number; i++)
        {
            rewards.Add(CreateRankRewardFromJson(arr[i]));
        }
        return rewards;
    }

    public void BindNewUser(string userId, Action<string> callback = null)
    {
        DoWhenInitialized(delegate
        {
            // A new user needs user, inventory, featurings, events, the world boss league and
            // tutorial state all at once.
            const GameDataFlags gameDataFlags = GameDataFlags.USER | GameDataFlags.INVENTORY | GameDataFlags.FEATURINGS |
                                               GameDataFlags.DAILY_EVENT | GameDataFlags.SEASON_EVENTS | GameDataFlags.ONE_TIME_EVENTS | GameDataFlags.WORLD_BOSS_LEAGUE | GameDataFlags.TUTORIAL_STATE;
            // Runs before the sync request is made.
            Player.SyncNewUser(userId);
            SyncData(gameDataFlags, callback);
        });
    }

    public static bool SyncInventory(JSONNode node, Inventory inventory)
    {
        // Returns true only when the reply carried an inventory and it was rebuilt, so the caller
        // knows to flush.
        if (node["inventory"] != null)
        {
            Debug.Log("Sync Inventory");
            JSONNode inventoryNode = node["inventory"];
            List<Character> characters = new List<Character>(inventoryNode["characters"].Count);
            foreach (JSONNode characterNode in inventoryNode["characters"].AsArray)
            {
                // Synced entities are loaded with isNew false so they do not show as new.
                Character character = CreateCharacterFromJSON(characterNode, false);
                characters.Add(character);
            }

            // Counts the batons; a missing array gives 0 and an empty list.
            int breedNameNumber = inventoryNode["batons"].Count;
            List<Baton> batons = new List<Baton>(breedNameNumber);
            if (breedNameNumber > 0)
            {
                foreach (JSONNode batonNode in inventoryNode["batons"].AsArray)
                {
                    Baton baton = CreateBatonFromJson(batonNode, false);
                    batons.Add(baton);
                }
            }

            List<PhantomKey> phantomKeys = new List<PhantomKey>(inventoryNode["phantomKeyCards"].Count);
            if (inventoryNode["phantomKeyCards"].Count > 0)
            {
                foreach (JSONNode phantomKeyNode in inventoryNode["phantomKeyCards"].AsArray)
                {
                    PhantomKey pk = CreatePhantomKeyFromJson(phantomKeyNode, false);
                    phantomKeys.Add(pk);
                }
            }

            // Gift boxes from an inventory sync go through the same null-safe list builder.
            List<GiftBox> giftBoxes = CreateGiftBoxes(inventoryNode["giftBoxes"]);

            List<ItemGroup> itemSlots = new List<ItemGroup>(inventoryNode["itemSlots"].Count);
            if (inventoryNode["itemSlots"].Count > 0)
            {
                JSONArray itemSlotNodes = inventoryNode["itemSlots"].AsArray;
                for (int i = 0; i < itemSlotNodes.Count; i++)
                {
                    ItemGroup slot = CreateItemGroup(itemSlotNodes[i]);
                    itemSlots.Add(slot);
                }
            }

            // new added for v2.2 baton alternativeBgm
            List<AlternativeBgm> alternativeBgms = new List<AlternativeBgm>(inventoryNode["alternativeBgms"].Count);
            if (inventoryNode["alternativeBgms"].Count > 0)
            {
                JSONArray alternativeBgmNodes = inventoryNode["alternativeBgms"].AsArray;
                for (int i = 0; i < alternativeBgmNodes.Count; i++)
                {
                    alternativeBgms.Add(CreateAlternativeBgm(alternativeBgmNodes[i]));
                }
            }
            // new added for v2.3 集卡功能 (idList)
            List<int> characterGallery = new List<int>(inventoryNode["characterGallery"].Count);
            if (inventoryNode["characterGallery"].Count > 0)
            {
                JSONArray itemNode = inventoryNode["characterGallery"].AsArray;
                for (int i = 0; i < itemNode.Count; i++)
                {
                    // Gallery entries are plain ids.
                    characterGallery.Add(itemNode[i].AsInt);
                }
            }
            List<int> phantomKeyGallery = new List<int>(inventoryNode["phantomKeyGallery"].Count);
            if (inventoryNode["phantomKeyGallery"].Count > 0)
            {
                JSONArray itemNode = inventoryNode["phantomKeyGallery"].AsArray;
                for (int i = 0; i < itemNode.Count; i++)
                {
                    phantomKeyGallery.Add(itemNode[i].AsInt);
                }
            }

            

            // The old inventory is cleared and then rebuilt from the reply, so anything the server
            // omits is gone.
            inventory.Clear();
            inventory.Init(characters, phantomKeys, batons, itemSlots, giftBoxes,alternativeBgms,characterGallery,phantomKeyGallery);
            return true;

        }
        // Without an inventory key the local inventory is left untouched.
        return false;
    }

    public void SyncData(GameDataFlags gameDataFlags, Action<string> callback = null)
    {
        // Waits for initialization because the inventory is rebuilt from the reply.
        DoWhenInitialized(delegate
        {
            // request store prices if they have never been stored
            if (!ObscuredPrefs.HasKey(Keys.StorePricesKey))
            {
                // Store prices are added to the request until a sync has succeeded once.
                gameDataFlags |= GameDataFlags.STORE_PRICE;
            }

            // Marks the shared request state busy.
            isDone = false;
            gameService.SyncData(gameDataFlags, delegate(string error, JSONNode node)
            {
                // The error is stored before the callback, so code reading this.error inside a
                // callback sees the same value.
                this.error = error;
                if (error == null)
                {
                    // Rebuilds the inventory first; later steps add gift boxes to the rebuilt
                    // inventory.
                    bool shouldFlush = SyncInventory(node, inventory);

                    if (node["serverTime"] != null)
                    {
                        // Server time is recorded whenever the reply carries it.
                        Server.SetLastServerTime(node["serverTime"].AsLong);
                    }

                    // stamina price
                    if (node["staminaPrice"] != null)
                    {
                        // Each price is written to ObscuredPrefs only when present; missing keys
                        // keep the stored value.
                        StaminaPrice = node["staminaPrice"].AsInt;
                    }

                    // leaderboard stamina price
                    if (node["leaderboardStaminaPrice"] != null)
                    {
                        LeaderboardStaminaPrice = node["leaderboardStaminaPrice"].AsInt;
                    }

                    // store item price
                    if (node["storeItemDiamondsPrice"] != null)
                    {
                        StoreItemDiamondsPrice = node["storeItemDiamondsPrice"].AsInt;
                    }

                    // store baton price
                    if (node["storeBatonDiamondsPrice"] != null)
                    {
                        StoreBatonDiamondsPrice = node["storeBatonDiamondsPrice"].AsInt;
                    }

                    // spin chips price
                    if (node["spinChipsPrice"] != null)
                    {
                        SpinChipsPrice = node["spinChipsPrice"].AsInt;
                    }

                    if (node["exchangeRate"] != null)
                    {
                        ExchangeRate = node["exchangeRate"].AsInt;
                    }

                    if (node["extendSlotPrice"] != null)
                    {
                        ExtendSlotPrice = node["extendSlotPrice"].AsInt;
                    }

                    if (node["extendSlotSize"] != null)
                    {
                        ExtendSlotSize = node["extendSlotSize"].AsInt;
                    }

                    if (node["extendLimitFriendsNumberPrice"] != null)
                    {
                        ExtendLimitFriendsNumberPrice = node["extendLimitFriendsNumberPrice"].AsInt;
                    }

                    if (node["extendLimitFriendsNumberSize"] != null)
                    {
                        ExtendLimitFriendsNumberSize = node["extendLimitFriendsNumberSize"].AsInt;
                    }

                    if (node["buyBackPrice"] != null)
                    {
                        // The buyback price is kept on Player rather than in the prices above.
                        Player.Instance.BuyBackPrice = node["buyBackPrice"].AsInt;
                    }

                    // Set after every successful sync, so later syncs no longer ask for store
                    // prices.
                    ObscuredPrefs.SetBool(Keys.StorePricesKey, true);

                    // new gift boxes
                    newGiftBoxes = CreateGiftBoxes(node["newGiftBoxes"]);
                    // New boxes are added to the inventory so they show in the gift box list.
                    if (newGiftBoxes.Count > 0)
                    {
                        foreach (GiftBox giftBox in newGiftBoxes)
                        {
                            inventory.SaveOrUpdateGiftBox(giftBox);
                        }

                        shouldFlush = true;
                    }

                    // special rewards
                    if (node["specialRewards"] != null)
                    {
                        // Special reward boxes come from a nested node that also holds currency
                        // totals.
                        specialRewards = CreateGiftBoxes(node["specialRewards"]["giftBoxes"]);
                        if (specialRewards.Count > 0)
                        {
                            // add all rewards to inventory to display
                            foreach (GiftBox specialReward in specialRewards)
                            {
                                // Currency boxes are not stored, because their amounts are added
                                // from the separate fields below.
                                switch (specialReward.Type)
                                {
                                    case GiftBoxType.COINS:
                                    case GiftBoxType.CHIPS:
                                    case GiftBoxType.DIAMONDS:
                                        break;
                                    default:
                                        inventory.SaveOrUpdateGiftBox(specialReward);
                                        shouldFlush = true;
                                        break;
                                }
                            }
                        }

                        if (node["specialRewards"]["coins"] != null)
                        {
                            // Special currency amounts are added to the balances.
                            Player.Instance.Coins += node["specialRewards"]["coins"].AsInt;
                        }
                        if (node["specialRewards"]["chips"] != null)
                        {
                            Player.Instance.Chips += node["specialRewards"]["chips"].AsInt;
                        }
                        if (node["specialRewards"]["diamonds"] != null)
                        {
                            Player.Instance.Diamonds += node["specialRewards"]["diamonds"].AsInt;
                        }
                    }

                    // world boss
                    if (node["league"] != null)
                    {
                        // League and leaderboard data are replaced only when present.
                        JSONNode leagueNode = node["league"];
                        league = CreateWorldBossLeague(leagueNode);
                    }
                    if (node["worldBossLeaderboard"] != null)
                    {
                        worldBossLeaderboard = CreateWorldBossLeaderboard(node["worldBossLeaderboard"]);
                    }
                    if (node["worldBossGlobalRewarded"] != null)
                    {
                        worldBossGlobalRewarded = CreateLeaderboardRewardedFromJson(node["worldBossGlobalRewarded"]);
                    }
                    if (node["worldBossRankRewarded"] != null)
                    {
                        worldBossRankRewarded = CreateLeaderboardRewardedFromJson(node["worldBossRankRewarded"]);
                    }
                    if (node["comboLeaderboardRewarded"] != null)
                    {
                        comboLeaderboardRewarded = CreateLeaderboardRewardedFromJson(node["comboLeaderboardRewarded"]);
                    }
                    if (node["spentLeaderboardRewarded"] != null)
                    {
                        spentLeaderboardRewarded = CreateLeaderboardRewardedFromJson(node["spentLeaderboardRewarded"]);
                    }

                    // tutorial state
                    if (node["tutorialState"] != null)
                    {
                        // Tutorial flags from the server replace the local ones.
                        JSONNode tutorialNode = node["tutorialState"];
                        Player.Instance.TutorialState = EnumHelper.Parse<InGameTutorialController.State>(tutorialNode["tutorialState"]);
                        Player.Instance.IsPassTutorial = tutorialNode["passTutorial"].AsBool;
                        Player.Instance.IsUnlockPhantomKeyCard = tutorialNode["unlockPhantomKeyCard"].AsBool;
                        Player.Instance.IsUnlockPurpleCard = tutorialNode["unlockPurpleCard"].AsBool;
                        Player.Instance.IsWaitingWorldBossTutorial = tutorialNode["waitingWorldBossTutorial"].AsBool;
                        Player.Instance.IsFinishInGameTutorial = tutorialNode["finishInGameTutorial"].AsBool;
                        Player.Instance.IsUnlockWorldBoss = tutorialNode["unlockWorldBoss"].AsBool;
                        Player.Instance.IsPassChapter1 = tutorialNode["passChapter1"].AsBool;
                    }

                    // user
                    if (node["user"] != null)
                    {
                        JSONNode userNode = node["user"];

                        // The raw user node is logged only in the editor.
                        if (Application.isEditor)
                        {
                            Debug.LogWarning("user:" + userNode.ToString());
                        }

                        // User fields are replaced with the server's values, currencies included.
                        Player.Instance.Username = (string)userNode["username"];
                        Player.Instance.Level = userNode["level"].AsInt;
                        Player.Instance.Exp = userNode["exp"].AsInt;
                        Player.Instance.NextLevelExp = userNode["nextLevelExp"].AsInt;
                        Player.Instance.MaxStamina = userNode["maxStamina"].AsInt;
                        Player.Instance.MaxLeaderboardStamina = userNode["maxLeaderboardStamina"].AsInt;
                        Player.Instance.MaxWeight = userNode["maxWeight"].AsInt;
                        Player.Instance.MaxReputation = userNode["maxReputation"].AsInt;
                        Player.Instance.ExtraReputation = userNode["extraReputation"].AsInt;
                        Player.Instance.FriendsLimit = userNode["friendsLimit"].AsInt;
                        Player.Instance.DecksLimit = userNode["decksLimit"].AsInt;
                        Player.Instance.Coins = userNode["coins"].AsInt;
                        Player.Instance.Chips = userNode["chips"].AsInt;
                        Player.Instance.Diamonds = userNode["diamonds"].AsInt;
                        Player.Instance.SecondsPerStamina = userNode["secondsPerStamina"].AsInt;
                        Player.Instance.SecondsPerLeaderboardStamina = userNode["secondsPerLeaderboardStamina"].AsInt;
                        Player.Instance.BatonLevelUpSuccessRateBonus = userNode["batonLevelUpSuccessRateBonus"].AsFloat;
                        Player.Instance.HighestCombo = userNode["highestCombo"].AsInt;
                        Player.Instance.SharedCharacterId = userNode["sharedCharacterId"].AsInt;

                        // Decks are reset to empty and refilled only when the reply lists any.
                        Player.Instance.Decks = new HashSet<int>();
                        if (userNode["decks"].Count > 0)
                        {
                            HashSet<int> decks = new HashSet<int>();
                            foreach (JSONNode deck in userNode["decks"].AsArray)
                            {
                                decks.Add(deck.AsInt);
                            }
                            Player.Instance.Decks = decks;
                        }

                        if (userNode["sex"] != null)
                        {
                            Player.Instance.PlayerSex = EnumHelper.Parse<Sex>((string)userNode["sex"]);
                        }

                        if (userNode["rateUsRewarded"] != null)
                        {
                            Player.Instance.IsRateUsRewarded = userNode["rateUsRewarded"].AsBool;
                        }

                        Player.Instance.IsPassMaintenanceMode = userNode["passMaintenanceMode"].AsBool;

                    }

                    // Friend and request counts are refreshed from the top-level node.
                    UpdateFriendsAndRequestsCount(node);

                    // user progress
                    if (node["userProgress"] != null)
                    {
                        Debug.Log("user progress:" + node["userProgress"].ToString());
                        // A positive current stage id is resolved through the stage repository.
                        UserProgress userProgress = UserProgress.FromJSON(node["userProgress"]);
                        int currentStageId = node["userProgress"]["currentStageId"].AsInt;
                        if (currentStageId > 0)
                        {
                            userProgress.LastPassedStage = FindById(currentStageId);
                        }

                        Player.Instance.UserProgress = userProgress;
                    }

                    if (node["userStamina"] != null)
                    {
                        JSONNode userStaminaNode = node["userStamina"];
                        // Stamina and recovery times come from their own node.
                        Player.Instance.Stamina = userStaminaNode["stamina"].AsInt;
                        Player.Instance.RemainingSeconds = userStaminaNode["remainingSeconds"].AsFloat;
                        Player.Instance.LeaderboardStamina = userStaminaNode["leaderboardStamina"].AsInt;
                        Player.Instance.RemainingLeaderboardSeconds = userStaminaNode["remainingLeaderboardSeconds"].AsFloat;
                    }

                    // Login bonuses are added after the user balances were replaced above; 10
                    // chips from the user node plus 5 reward chips gives 15.
                    if (node["rewardChips"] != null)
                    {
                        rewardChips = node["rewardChips"].AsInt;
                        Player.Instance.Chips += rewardChips;
                    }

                    if (node["dailyDiamonds"] != null)
                    {
                        dailyDiamonds = node["dailyDiamonds"].AsInt;
                        Player.Instance.Diamonds += dailyDiamonds;
                    }

                    if (node["featuringPoint"] != null)
                    {
                        featuringPoint = node["featuringPoint"].AsInt;
                        // Featuring points are paid out as chips.
                        Player.Instance.Chips += featuringPoint;
                    }

                    if (node["featuringCount"] != null)
                    {
                        featuringCount = node["featuringCount"].AsInt;
                    }

                    if (node["loginDaysCount"] != null)
                    {
                        loginDaysCount = node["loginDaysCount"].AsInt;
                    }

                    if (node["featurings"] != null)
                    {
                        // Featuring and friend sets are replaced only when present.
                        featurings = CreateFriendsFromJson(node["featurings"], false);
                    }

                    if (node["friendFeaturings"] != null)
                    {
                        friendFeaturings = CreateFriendsFromJson(node["friendFeaturings"], true);
                    }

                    if (node["friends"] != null)
                    {
                        friends = CreateFriendsFromJson(node["friends"], true);
                    }

                    // events
                    if (node["dailyEvent"] != null)
                    {
                        // The daily event can become null when the factory rejects it.
                        dailyEvent = CreateEvent(node["dailyEvent"], StageType.DailyEvent);
                    }
                    // An empty array leaves the current season events in place.
                    if (node["seasonEvents"].Count > 0)
                    {
                        seasonEvents = new List<EventDetails>(node["seasonEvents"].Count);
                        foreach (JSONNode eventNode in node["seasonEvents"].AsArray)
                        {
                            EventDetails eventDetails = CreateEvent(eventNode, StageType.SeasonEvent);
                            if (eventDetails != null)
                            {
                                seasonEvents.Add(eventDetails);
                            }
                        }
                    }
                    // Same rule for one-time events.
                    if (node["oneTimeEvents"].Count > 0)
                    {
                        oneTimeEvents = new List<EventDetails>(node["oneTimeEvents"].Count);
                        foreach (JSONNode eventNode in node["oneTimeEvents"].AsArray)
                        {
                            EventDetails eventDetails = CreateEvent(eventNode, StageType.OneTimeEvent);
                            if (eventDetails != null)
                            {
                                oneTimeEvents.Add(eventDetails);
                            }
                        }
                    }

                    // Unlocked events are recomputed on every sync from the repository, which is
                    // given this object to read progress and stages.
                    unlockableEvents = UnlockableEventRepositoryFactory.Get().FindAllUnlocked(this);

                    // announcements
                    if (node["announcements"] != null)
                    {
                        // Announcements are replaced only when present.
                        announcements = CreateAnnouncements(node["announcements"]);
                    }

                    if (shouldFlush)
                    {
                        // One flush covers the rebuilt inventory and the added gift boxes.
                        inventory.Flush();
                    }
                }
                // Set even on error so pollers stop waiting.
                isDone = true;
                if (callback != null)
                {
                    callback(error);
                }
            });
        });
    }

    private WorldBossLeague CreateWorldBossLeague(JSONNode leagueNode)
    {
        // Fills the season fields first, then the league's own fields.
        WorldBossLeague league = CreateLeaderboardSeasonFromJson(new WorldBossLeague(), leagueNode);
        league.SeasonId = leagueNode["seasonId"].AsInt;
        league.ConfigResource = (string)leagueNode["configResource"];
        league.Name = (string)leagueNode["name"];
        league.CoverImageUrl = (string)leagueNode["coverImageUrl"];
        league.LowerLevel = leagueNode["lowerLevel"].AsInt;
        league.UpperLevel = leagueNode["upperLevel"].AsInt;
        league.NextLowerLevel = leagueNode["nextLowerLevel"].AsInt;
        league.NextUpperLevel = leagueNode["nextUpperLevel"].AsInt;
        if (leagueNode["globalReward"] != null)
        {
            league.GlobalReward = CreateGlobalRewardFromJson(leagueNode["globalReward"]);
        }
        return league;
    }

    public void LoadDailyEvent(Action<string> callback = null)
    {
        // Resets the shared state for this request.
        isDone = false;
        error = null;
        gameService.GetDailyEvent(delegate(string error, JSONNode data)
        {
            if (error == null)
            {
                // The daily event is replaced only on success.
                dailyEvent = CreateEvent(data, StageType.DailyEvent);
            }
            this.error = error;
            isDone = true;
            if (callback != null)
            {
                callback(error);
            }
        });
    }

    public void LoadSeasonEvents(Action<string> callback = null)
    {
        isDone = false;
        error = null;
        gameService.GetSeasonEvents(delegate(string error, JSONNode data)
        {
            if (error == null)
            {
                // Season events are replaced on success, even with an empty list.
                seasonEvents = CreateEvents(data, StageType.SeasonEvent);
            }
            this.error = error;
            isDone = true;
            if (callback != null)
            {
                callback(error);
            }
        });
    }

    public void LoadOneTimeEvents(Action<string> callback = null)
    {
        isDone = false;
        error = null;
        gameService.GetOneTimeEvents(delegate(string error, JSONNode data)
        {
            if (error == null)
            {
                // Same pattern as LoadSeasonEvents for one-time events.
                oneTimeEvents = CreateEvents(data, StageType.OneTimeEvent);
            }
            isDone = true;
            this.error = error;
            if (callback != null)
            {
                callback(error);
            }
        });
    }

    public void LoadAnnouncements(Action<string> callback = null)
    {
        isDone = false;
        error = null;
        gameService.GetAnnouncements(delegate(string error, JSONNode data)
        {
            if (error == null)
            {
                // Announcements are replaced on success.
                announcements = CreateAnnouncements(data);
            }
            isDone = true;
            this.error = error;
            if (callback != null)
            {
                callback(error);
            }
        });
    }

    private List<Announcement> CreateAnnouncements(JSONNode data)
    {
        // Each node becomes an announcement.
        List<Announcement> announcements = new List<Announcement>(data.Count);
        foreach (JSONNode announcementNode in data.AsArray)
        {
            announcements.Add(CreateAnnouncement(announcementNode));
        }
        return announcements;
    }

    //============================================================================================================================
    // 世界首領相關
    //============================================================================================================================
    public void LoadWorldBossLeague(Action<string> callback = null)
    {
        isDone = false;
        error = null;
        gameService.GetWorldBossLeague(delegate (string error, JSONNode data)
        {
            if (error == null)
            {
                // The league is replaced on success and read by GetWorldBossLeaderboard.
                league = CreateWorldBossLeague(data);
            }
            isDone = true;
            this.error = error;
            if (callback != null)
            {
                callback(error);
            }
        });
    }

    public void GetWorldBossLeaderboard(Action<string, WorldBossLeaderboard> callback)
    {
        // With a league known, the leaderboard is fetched directly; otherwise the league is loaded
        // first.
        if (league != null)
        {
            gameService.GetWorldBossLeaderboard(
                delegate (string _error, JSONNode data)
                {
                    if (_error != null)
                    {
                        callback(_error, null);
                    }
                    else
                    {
                        // A null reply keeps the previous leaderboard, which is still returned.
                        if (data != null)
                        {
                            worldBossLeaderboard = CreateWorldBossLeaderboard(data);
                        }
                        callback(null, worldBossLeaderboard);
                    }
                });
        }
        else
        {
            // After the league loads, this method runs again; CreateWorldBossLeague never returns
            // null, so that second call takes the direct branch.
            GetWorldBossLeagueAndLeaderboard(callback);
        }
    }

    //============================================================================================================================
    // 排行榜相關
    //============================================================================================================================
    private void GetComboLeaderboardSeason(Action<string> callback, Action nextTask)
    {
        // The season is fetched only once; a null reply leaves it null, so the next call asks
        // again.
        if (comboLeaderboardSeason == null)
        {
            gameService.GetComboLeaderboardSeason(
                delegate(string error, JSONNode data)
                {
                    if (error != null)
                    {
                        callback(error);
                    }
                    else
                    {
                        if (data != null)
                        {
                            comboLeaderboardSeason = CreateLeaderboardSeasonFromJson(new LeaderboardSeason(), data);
                        }
                        // The next step runs only after the season is known or the server sent
                        // none.
                        nextTask();
                    }
                });
        }
        else
        {
            nextTask();
        }
    }

    //取得連擊的排行榜
    public void GetComboLeaderboard(Action<string, Leaderboard> callback)
    {
        // Errors from the season fetch reach the caller through the first delegate; the second
        // runs the leaderboard request.
        GetComboLeaderboardSeason(delegate(string error)
        {
            if (error != null)
            {
                callback(error, null);
            }
        }, delegate
        {
            gameService.GetComboLeaderboard(delegate (string _error, JSONNode data)
            {
                if (_error != null)
                {
                    callback(_error, null);
                }
                else
                {
                    Leaderboard leaderboard = null;
                    // A null reply gives a null leaderboard with no error.
                    if (data != null)
                    {
                        leaderboard = CreateLeaderboard(data);
                    }
                    callback(null, leaderboard);
                }
            });
        });
    }

    private void GetSpentLeaderboardSeason(Action<string> callback, Action nextTask)
    {
        // Same caching as the combo season, for the spent leaderboard.
        if (spentLeaderboardSeason == null)
        {
            gameService.GetSpentLeaderboardSeason(
                delegate(string error, JSONNode data)
                {
                    if (error != null)
                    {
                        callback(error);
                    }
                    else
                    {
                        if (data != null)
                        {
                            spentLeaderboardSeason = CreateLeaderboardSeasonFromJson(new LeaderboardSeason(), data);
                        }
                        nextTask();
                    }
                });
        }
        else
        {
            nextTask();
        }
    }

    //取得截貼紙王
    public void GetSpentLeaderboard(Action<string, Leaderboard> callback)
    {
        // Same two-step flow as GetComboLeaderboard.
        GetSpentLeaderboardSeason(delegate(string error)
        {
            if (error != null)
            {
                callback(error, null);
            }
        }, delegate
        {
            gameService.GetSpentLeaderboard(delegate (string _error, JSONNode data)
            {
                if (_error != null)
                {
                    callback(_error, null);
                }
                else
                {
                    Leaderboard leaderboard = null;
                    if (data != null)
                    {
                        leaderboard = CreateLeaderboard(data);
                    }
                    callback(null, leaderboard);
                }
            });
        });
    }

    //============================================================================================================================
    // 寶石兌換分數
    //============================================================================================================================
    public void Exchange(int diamonds, Action<string> callback)
    {
        // Coins and diamonds are replaced with the server's totals.
        gameService.Exchange(diamonds,
            delegate (string error, JSONNode data)
            {
                if (error == null)
                {
                    Player.Instance.Coins = data["coins"].AsInt;
                    Player.Instance.Diamonds = data["diamonds"].AsInt;
                }

                callback(error);
            });
    }

    //============================================================================================================================
    // 取得圖片
    //============================================================================================================================
    public void GetImage(string url, System.Action<string, Texture2D> callback)
    {
        // Passes the request through without changing state.
        gameService.GetImage(url, callback);
    }

    //============================================================================================================================
    // 免費寶石
    //============================================================================================================================
    /// <summary>
    /// 取得Session Id-宣告要看廣告
    /// </summary>
    /// <param name="callback">回傳值 錯誤代碼,SessionId</param>
    public void NewAdsRewardSession(Action<string, string> callback)
    {
        gameService.NewAdsRewardSession(
            delegate (string error, JSONNode data)
            {
                if (error != null)
                {
                    callback(error, null);
                }
                else
                {
                    // The session id node is converted to a string for the caller.
                    callback(null, data["sessionId"]);
                }
            });
    }

    /// <summary>
    /// 取得寶石獎勵
    /// </summary>
    /// <param name="sessionId">宣告要看廣告時取得的Session Id</param>
    /// <param name="callback">回傳值 錯誤代碼</param>
    public void GetAdsReward(string sessionId, Action<string> callback)
    {
        // The token is built from the user id and the session id.
        var token = AdsRewardTokenGenerator.Generate(Player.Instance.UserId, sessionId);
        gameService.GetAdsReward(sessionId, token,
            delegate (string error, JSONNode data)
            {
                // Diamonds are taken from the reply whenever it has them, even alongside an error.
                if (data != null && data["diamonds"] != null)
                {
                    Player.Instance.Diamonds = data["diamonds"].AsInt;
                }
                callback(error);
            });
    }

    /// <summary>
    /// 取得籌碼獎勵
    /// </summary>
    /// <param name="sessionId">宣告要看廣告時取得的Session Id</param>
    /// <param name="callback">回傳值 錯誤代碼</param>
    public void GetAdsChipsReward(string sessionId, Action<string> callback)
    {
        var token = AdsRewardTokenGenerator.Generate(Player.Instance.UserId, sessionId);
        gameService.GetAdsChipsReward(sessionId, token,
            delegate(string error, JSONNode data)
            {
                if (data != null && data["chips"] != null)
                {
                    // Chips are replaced with the server's total.
                    Player.Instance.Chips = data["chips"].AsInt;
                }
                callback(error);
            });
    }

    /// <summary>
    /// 回傳Rate us 獎勵訊息
    /// </summary>
    /// <param name="callback">回傳值 錯誤訊息,獎勵數</param>
    public void GetsRateUsReward(Action<string, int> callback)
    {
        gameService.GetRateUsReward(delegate (string error, JSONNode data)
        {
            if (error != null)
            {
                callback(error, 0);
            }
            else
            {
                int diamonds = data["diamonds"].AsInt;
                // The granted diamonds are added to the local balance.
                Player.Instance.Diamonds += diamonds;
                callback(null, diamonds);
            }
        });
    }

    //============================================================================================================================
    // 世界首領
    //============================================================================================================================
    private void GetWorldBossLeagueAndLeaderboard(Action<string, WorldBossLeaderboard> callback)
    {
        // Loads the league first and then asks for the leaderboard again.
        LoadWorldBossLeague(delegate(string error)
        {
            if (error != null)
            {
                callback(error, null);
            }
            else
            {
                GetWorldBossLeaderboard(delegate(string leaderboardError, WorldBossLeaderboard leaderboard)
                {
                    if (leaderboardError != null)
                    {
                        callback(leaderboardError, null);
                    }
                    else
                    {
                        callback(null, leaderboard);
                    }
                });
            }
        });
    }

    private WorldBossLeaderboard CreateWorldBossLeaderboard(JSONNode data)
    {
        // Bonus values come straight from the reply.
        return new WorldBossLeaderboard
        {
            DamageGoal = data["damageGoal"].AsInt,
            Ranks = CreateLeaderboardRanksFromJson(data),
            Bonus = data["bonus"].AsFloat,
            BonusRemainingSeconds = data["bonusRemainingSeconds"].AsFloat
        };
    }

    private Leaderboard CreateLeaderboard(JSONNode data)
    {
        return new Leaderboard
        {
            Ranks = CreateLeaderboardRanksFromJson(data)
        };
    }

    //取得排行榜
    private List<LeaderboardRank> CreateLeaderboardRanksFromJson(JSONNode data)
    {
        List<LeaderboardRank> ranks = new List<LeaderboardRank>(data["ranks"].Count);
        JSONArray nodes = (data["ranks"].AsArray);
        foreach (JSONNode node in nodes)
        {
            // Each rank's user is parsed like any other friend entry.
            FriendData friend = CreateFriendDataFromJSON(node["user"]);
            LeaderboardRank leaboardRank = new LeaderboardRank
            {
                User = friend,
                Rank = node["rank"].AsInt,
                Score = node["score"].AsInt
            };

            ranks.Add(leaboardRank);
        }

        return ranks;
    }

    //============================================================================================================================
    // stage repository
    //============================================================================================================================
    public List<Stage> FindStagesByRegionAndChapter(Region region, Chapter chapter)
    {
        // The stage methods below forward to the current repositories, which change with the
        // language.
        return stageRepository.FindStagesByRegionAndChapter(region, chapter);
    }

    public List<Chapter> FindChaptersByRegion(Region region)
    {
        return stageRepository.FindChaptersByRegion(region);
    }

    public bool HasRegion(Region region)
    {
        return stageRepository.HasRegion(region);
    }

    public bool IsNew(Region region)
    {
        return stageRepository.IsNew(region);
    }

    public bool IsPassed(Stage stage)
    {
        return stageRepository.IsPassed(stage);
    }

    /// <summary>
    /// PassStage reads this after updating progress to see which stage comes next.
    /// </summary>
    public Stage FindCurrentStage()
    {
        return stageRepository.FindCurrentStage();
    }

    public Stage FindById(int id)
    {
        return stageRepository.FindById(id);
    }

    [System.Obsolete]
    public void GetStoreItems(Action<string, List<ItemPack>> callback)
    {
    }

    public SideStoryStage FindSideStoryStageById(int id)
    {
        return sideStoryStageRepository.FindSideStoryStageById(id);
    }

    public List<SideStory> FindAllSideStories()
    {
        return sideStoryStageRepository.FindAllSideStories();
    }

    public List<Chapter> FindChaptersBySideStory(SideStory sideStory)
    {
        return sideStoryStageRepository.FindChaptersBySideStory(sideStory);
    }

    public List<SideStoryStage> FindSideStoryStagesByChapter(Chapter chapter)
    {
        return sideStoryStageRepository.FindSideStoryStagesByChapter(chapter);
    }

    public SideStoryStage FindCurrentStage(SideStory sideStory)
    {
        // The side-story overload of FindCurrentStage.
        return sideStoryStageRepository.FindCurrentStage(sideStory);
    }
}
