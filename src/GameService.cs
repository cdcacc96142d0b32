/*
 * Declares every request the client makes to the game server: registration, data sync, event
 * lists, starting and finishing battles, shop, friends, leaderboards, gift boxes and ad rewards.
 * No method returns a value. Each reports back through a callback whose first argument is a
 * string, most often paired with a parsed JSONNode. Battle calls come in pairs: a Play variant
 * that starts a stage and a matching StagePassed variant that reports its result. Most of these
 * pairs carry the featuring FriendData.
 */
using System;
using SimpleJSON;

/// <summary>
/// [WIKI] Http request to game server.
/// </summary>
public interface GameService
{
	void RequestRegistrationKey(Action<string, string> callback);
	/// <summary>
	/// Register takes the key and hash together with language, zone, an int UTC offset and Sex.
	/// Like RequestRegistrationKey, its callback receives two strings.
	/// </summary>
	void Register(string key, string hash, string lang, string zone, int utcOffset, Sex sex, Action<string, string> callback);
	/// <summary>
	/// What gets synced depends on the GameDataFlags value passed in, and the reply arrives as a
	/// JSONNode.
	/// </summary>
	void SyncData(GameDataFlags gameDataFlags, Action<string, JSONNode> callback);
	/// Game event
	void GetDailyEvent(Action<string, JSONNode> callback);
	void GetSeasonEvents(Action<string, JSONNode> callback);
	void GetOneTimeEvents(Action<string, JSONNode> callback);
	void GetAnnouncements(Action<string, JSONNode> callback);
	void GetWorldBossLeague(Action<string, JSONNode> callback);
	/// Start Battle
	void Play(int stageId, int deck, FriendData featuring, Action<string, JSONNode> callback, ExtraDrops extraDrops);
	void PlaySideStory(int stageId, int deck, FriendData featuring, Action<string, JSONNode> callback, ExtraDrops extraDrops);
	void PlayDailyEvent(int eventId, int stageId, int deck, FriendData featuring, Action<string, JSONNode> callback, ExtraDrops extraDrops);
	void PlaySeasonEvent(int eventId, int stageId, int deck, FriendData featuring, Action<string, JSONNode> callback, ExtraDrops extraDrops);
	void PlayUnlockableEvent(int eventId, int stageId, int deck, FriendData featuring, Action<string, JSONNode> callback, ExtraDrops extraDrops);
	void PlayOneTimeEvent(int eventId, int deck, FriendData featuring, Action<string, JSONNode> callback, ExtraDrops extraDrops);
	void PlayWorldBoss(int deck, FriendData featuring, Action<string, JSONNode> callback);
	/// Battle Done
	void UpdateDecks(DecksUpdate decksUpdate, Action<string, JSONNode> callback);
	/// <summary>
	/// The bonus arguments default to zero extra exp, zero extra coins and a null fugitives array,
	/// so callers can omit them when nothing applies. The one-time event variant below has no
	/// isCurrentStage flag.
	/// </summary>
	void StagePassed(Action<string, JSONNode> callback, FriendData featuring, int combo, bool isCurrentStage,
		float extraExp = 0.0f, float extraCoins = 0.0f, int[] fugitives = null);
	void SideStoryStagePassed(Action<string, JSONNode> callback, FriendData featuring, int combo, bool isCurrentStage,
		float extraExp = 0.0f, float extraCoins = 0.0f, int[] fugitives = null);
	void DailyEventStagePassed(Action<string, JSONNode> callback, FriendData featuring, int combo, bool isCurrentStage,
		float extraExp = 0.0f, float extraCoins = 0.0f, int[] fugitives = null);
	void SeasonEventStagePassed(Action<string, JSONNode> callback, FriendData featuring, int combo, bool isCurrentStage,
		float extraExp = 0.0f, float extraCoins = 0.0f, int[] fugitives = null);
	void OneTimeEventStagePassed(Action<string, JSONNode> callback, FriendData featuring, int combo,
	                             float extraExp = 0.0f, float extraCoins = 0.0f, int[] fugitives = null);
	void UnlockableEventStagePassed(Action<string, JSONNode> callback, FriendData featuring, int combo, bool isCurrentStage,
		float extraExp = 0.0f, float extraCoins = 0.0f, int[] fugitives = null);
	/// <summary>
	/// World boss results carry score and damage instead of combo, friend and bonus values.
	/// </summary>
	void WorldBossStagePassed(int score, int damage, Action<string, JSONNode> callback);
	void Evolve(int characterId, Action<string, JSONNode> callback);
	void SellItems(SellItemsCommand command, Action<string, JSONNode> callback);
	void GetRandomShop(Action<string, JSONNode> callback);
	void BuyRandomShopItem(int itemId, Action<string, JSONNode> callback);
	void BuyStoreItem(Action<string, JSONNode> callback);
	void BuyStoreBaton(Action<string, JSONNode> callback);
	void Share(Character character, Action<string, JSONNode> callback);
	void LevelUpBaton(Baton baton, int scrollLevel, Action<string , JSONNode> callback);
	/// <summary>
	/// These three calls report an int alongside the string instead of a JSON payload.
	/// </summary>
	void Revive(Action<string, int> callback);
	void RaiseStamina(Action<string, int> callback);
	void RaiseLeaderboardStamina(Action<string, int> callback);
	/// <summary>
	/// Profile updates, slot and friend-limit extensions and UpdateTutorialState get a callback
	/// with only the string.
	/// </summary>
	void UpdateUsername(string username, Action<string> callback);
	void UpdateSex(Sex sex, Action<string> callback);
	void UpdateLanguage(string language, Action<string> callback);
	void GetStartCharacters(Action<string, JSONNode> callback);
	void GetStartDiamonds(Action<string, JSONNode> callback);
	void FindUser(string userid, Action<string, JSONNode> callback);
	void SendFriendRequest(string friendId, Action<string, JSONNode> callback);
	void AcceptFriendRequest(string senderId, Action<string, JSONNode> callback);
	void RejectFriendRequest(string senderId, Action<string, JSONNode> callback);
	void RejectAllFriendRequests(Action<string, JSONNode> callback);
	void GetFriendRequests(Action<string, JSONNode> callback);
	void GetFacebookFriends(Action<string, JSONNode> callback);
	void RemoveFriend(string friendId, Action<string, JSONNode> callback);
	/// <summary>
	/// Takes one consumer id plus the list of int ids being consumed.
	/// </summary>
	void ConsumePhantomKeys(int phantomKeyConsumerId, System.Collections.Generic.List<int> consumingIds, Action<string, JSONNode> callback);
	void Spin(Action<string, JSONNode> callback);
	void GetWorldBossLeaderboard(Action<string, JSONNode> callback);
	void OpenGiftBox(System.Collections.Generic.List<GiftBox> giftBoxes, Action<string, JSONNode> callback);
	void Exchange(int diamonds, Action<string, JSONNode> callback);
	void ExtendSlot(Action<string> callback);
	void ExtendLimitFriendsNumber(Action<string> callback);
	/// <summary>
	/// This is the only call whose callback yields a Texture2D, fetched from the given url.
	/// </summary>
	void GetImage(string url, Action<string, UnityEngine.Texture2D> callback);
	
	/// <summary>
	/// Combo and spent leaderboards each come in an overall form and a Season form.
	/// </summary>
	void GetComboLeaderboard(Action<string, JSONNode> callback);
	void GetComboLeaderboardSeason(Action<string, JSONNode> callback);
	void GetSpentLeaderboard(Action<string, JSONNode> callback);
	void GetSpentLeaderboardSeason(Action<string, JSONNode> callback);
	void UpdateTutorialState(Action<string> callback);
	void FacebookConnect(string accessToken, Action<string, JSONNode> callback);
	void NewAdsRewardSession(Action<string, JSONNode> callback);
	/// <summary>
	/// Both ad reward calls take a session id and a token string. NewAdsRewardSession takes neither
	/// and replies with JSON.
	/// </summary>
	void GetAdsReward(string sessionId, string token, Action<string, JSONNode> callback);
	void GetAdsChipsReward(string sessionId, string token, Action<string, JSONNode> callback);
	void GetRateUsReward(Action<string, JSONNode> callback);
}
