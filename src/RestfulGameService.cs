/*
 * Wraps the game server's REST endpoints behind one callback-based client. Most calls build a
 * WWWForm, resolve an inspector-set URL through Server.GetRelativeUrl, and go through the private
 * Execute. Execute sends a Basic authentication header, retries through RequestExecutor, maps
 * transport and server error codes to error strings, decrypts named response fields in place and
 * stores any inventory hash. Play stores a server secret from its response, and StagePassed and
 * the world boss result later read that secret for their tokens, so a stage start must come before
 * its result. Daily-changing lists are cached in CacheManager until local midnight.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using SimpleJSON;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

public class RestfulGameService : BaseMonoBehaviour, GameService
{
	private const string SESSION_ID_FIELD = "sessionId";

	private const string FRIENDS_FIELD = "friends";

	private const string FRIEND_FEATURINGS_FIELD = "friendFeaturings";

	private const string FRIEND_REQUESTS_FIELD = "friendRequests";

	/// <summary>
	/// The event and shop getters pass these same keys as string literals, so renaming a constant
	/// does not change the cache key they use.
	/// </summary>
	private const string DAILY_EVENT_CACHED_KEY = "dailyEventCached";

	private const string SEASON_EVENTS_CACHED_KEY = "seasonEventsCached";

	private const string ONE_TIME_EVENTS_CACHED_KEY = "oneTimeEventsCached";

	private const string LEAGUE_CACHED_KEY = "leagueCached";

	private const string RANDOM_SHOP_CACHE_KEY = "randomShopCached";

	/// <summary>
	/// Salt mixed into the user hash that ComputeUserHash sends with USER syncs.
	/// </summary>
	public ObscuredString salt;

	public ObscuredString secret;

	/// <summary>
	/// The URL fields hold paths relative to the server. Stage start calls append "/" and a stage
	/// or event id to the details URLs.
	/// </summary>
	public string registerUrl;

	public string facebookConnectUrl;

	public string getFacebookFriendsUrl;

	public string getStartCharactersUrl;

	public string getStartDiamondsUrl;

	public string updateLanguageUrl;

	public string requestRegisterKeyUrl;

	public string updateDecksUrl;

	public string updateTutorialStateUrl;

	public string syncDataUrl;

	public string getDailyEventUrl;

	public string getSeasonEventsUrl;

	public string getOneTimeEventsUrl;

	public string getAnnouncementsUrl;

	public string getWorldBossLeagueUrl;

	public string stageDetailsUrl;

	public string sideStoryStageDetailsUrl;

	public string dailyEventStageDetailsUrl;

	public string oneTimeEventStageDetailsUrl;

	public string seasonEventStageDetailsUrl;

	public string unlockableEventStageDetailsUrl;

	public string stagePassedUrl;

	public string sideStoryStagePassedUrl;

	public string dailyEventStagePassedUrl;

	public string oneTimeEventStagePassedUrl;

	public string seasonEventStagePassedUrl;

	public string unlockableEventStagePassedUrl;

	public string evolveUrl;

	public string decksUpdateUrl;

	public string sellUrl;

	public string getRandomShopUrl;

	public string buyRandomShopItemUrl;

	public string buyItemUrl;

	public string buyStoreItemUrl;

	public string buyStoreBatonUrl;

	public string shareUrl;

	public string levelUpBatonUrl;

	public string reviveUrl;

	public string raiseStaminaUrl;

	public string raiseLeaderboardStaminaUrl;

	public string extendSlotUrl;

	public string extendLimitFriendsNumberUrl;

	public string updateUsernameUrl;

	public string updateSexUrl;

	public string findUserUrl;

	public string sendFriendRequestUrl;

	public string acceptFriendRequestUrl;

	public string rejectFriendRequestUrl;

	public string rejectAllFriendRequestsUrl;

	public string getFriendRequestsUrl;

	public string removeFriendUrl;

	public string consumePhantomKeysUrl;

	public string spinUrl;

	public string worldBossUrl;

	public string worldBossStagePassedUrl;

	public string worldBossLeaderboardUrl;

	public string openGiftBoxUrl;

	public string newPurchaseTransactionUrl;

	public string completeAppleStoreTransactionUrl;

	public string completeGooglePlayTransactionUrl;

	public string exchangeUrl;

	public string comboLeaderboardUrl;

	public string comboLeaderboardSeasonUrl;

	public string spentLeaderboardUrl;

	public string spentLeaderboardSeasonUrl;

	public string newAdsRewardSessionUrl;

	public string getAdsRewardUrl;

	public string getAdsChipsRewardUrl;

	public string getrateusrewardUrl;

	/// <summary>
	/// Every request in this class uses this timeout in seconds and the retry count below.
	/// </summary>
	public float requestTimeout = 30f;

	public int maxRetrys = 5;

	/// <summary>
	/// Runs before any user id exists, so the auth header is built from the device's unique
	/// identifier. The body goes through Server.Decrypt and is returned as text, with no JSON
	/// parsing or error code check.
	/// </summary>
	public void RequestRegistrationKey(Action<string, string> callback)
	{
		RequestExecutor.Callback onResponse = delegate(string error, string text, byte[] bytes)
		{
			if (error != null)
			{
				callback(error, null);
			}
			else
			{
				callback(null, Server.Decrypt(text));
			}
		};
		RequestExecutor.Execute(Server.GetRelativeUrl(requestRegisterKeyUrl), onResponse, requestTimeout, maxRetrys, CreateAuthenticationHeader(SystemInfo.deviceUniqueIdentifier));
	}

	/// <summary>
	/// Calls RequestExecutor directly rather than Execute, so only transport errors reach the
	/// callback and the response body is ignored.
	/// </summary>
	public void UpdateLanguage(string language, Action<string> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("language", language);
		string relativeUrl = Server.GetRelativeUrl(updateLanguageUrl);
		RequestExecutor.Callback onResponse = delegate(string error, string text, byte[] bytes)
		{
			callback(error);
		};
		RequestExecutor.Execute(relativeUrl, onResponse, requestTimeout, form, CreateAuthenticationHeader(), maxRetrys);
	}

	public void Register(string key, string hash, string lang, string zone, int utcOffset, Sex sex, Action<string, string> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("key", key);
		form.AddField("hash", hash);
		form.AddField("zone", zone);
		form.AddField("lang", lang);
		form.AddField("sex", sex.ToString());
		form.AddField("utcOffset", utcOffset);
		string relativeUrl = Server.GetRelativeUrl(registerUrl);
		// The userId field of the response is converted to a string. An absent field gives
		// whatever SimpleJSON's string conversion yields for a missing node.
		Execute(relativeUrl, form, delegate(string error, JSONNode data)
		{
			if (error != null)
			{
				callback(error, null);
			}
			else
			{
				callback(null, data["userId"]);
			}
		});
	}

	/// <summary>
	/// Execute calls this after every successful response, so any endpoint that returns an
	/// inventory hash refreshes Player.InventoryHash. Null data or an empty hash leaves the stored
	/// hash unchanged.
	/// </summary>
	public static void SaveInventoryHashIfExist(JSONNode data)
	{
		if (data != null && !string.IsNullOrEmpty((string)data[Keys.InventoryHashField]))
		{
			Debug.Log("server inventory hash:" + (string)data[Keys.InventoryHashField]);
			Player.Instance.InventoryHash = (string)data[Keys.InventoryHashField];
		}
	}

	/// <summary>
	/// Sums the player's numeric stats and every deck id into one int, appends it to the stored
	/// username (the literal "null" if none), and hashes that with the salt. The int sum wraps
	/// silently if it overflows, because C# arithmetic is unchecked by default. Example: with a
	/// username of "abc" and a sum of 1234, the token input is "abc1234".
	/// </summary>
	private string ComputeUserHash()
	{
		Player instance = Player.Instance;
		// Booleans add 0 or 1 and the baton bonus is scaled by 100 and rounded, so a bonus of
		// 0.125 adds 13.
		int checksum = instance.Chips + instance.Coins + instance.DecksLimit + instance.Diamonds + instance.Exp + instance.FriendsLimit + instance.Level + instance.MaxStamina + instance.MaxLeaderboardStamina + instance.MaxWeight + instance.SecondsPerLeaderboardStamina + instance.SecondsPerStamina + instance.NextLevelExp + instance.HighestCombo + instance.SharedCharacterId + instance.TotalReputation + (instance.IsRateUsRewarded ? 0 : 1) + (instance.IsPassMaintenanceMode ? 1 : 0) + Mathf.RoundToInt(instance.BatonLevelUpSuccessRateBonus * 100f);
		foreach (int deckId in instance.Decks)
		{
			checksum += deckId;
		}
		string token = ObscuredPrefs.GetString("username", "null") + checksum;
		return TokenGenerator.Generate(token, salt);
	}

	/// <summary>
	/// Each flag that is set adds its own fields, and the whole flag set is sent as an int so the
	/// server knows which parts to compare.
	/// </summary>
	public void SyncData(GameDataFlags gameDataFlags, Action<string, JSONNode> callback)
	{
		// With no flags the method returns without calling the callback, so callers waiting on it
		// never resume.
		if (gameDataFlags == GameDataFlags.NONE)
		{
			Debug.LogWarning("no data flags found");
			return;
		}
		WWWForm form = new WWWForm();
		if (Player.IsTester)
		{
			form.AddField("tester", 1);
		}
		if ((gameDataFlags & GameDataFlags.USER) == GameDataFlags.USER)
		{
			form.AddField(Keys.UserHashField, ComputeUserHash());
			UserProgress userProgress = Player.Instance.UserProgress;
			if (!string.IsNullOrEmpty(userProgress.hash))
			{
				form.AddField(Keys.UserProgressHashField, userProgress.hash);
			}
		}
		// The inventory hash is sent only if an inventory file is stored locally. Without one, the
		// server gets no hash to compare.
		if ((gameDataFlags & GameDataFlags.INVENTORY) == GameDataFlags.INVENTORY && File.Exists(Keys.PersistenceInventoryFilepath))
		{
			form.AddField(Keys.InventoryHashField, Player.Instance.InventoryHash);
		}
		form.AddField("flags", (int)gameDataFlags);
		string relativeUrl = Server.GetRelativeUrl(syncDataUrl);
		// These response fields arrive encrypted. Execute replaces each of them with its decrypted
		// JSON before the callback runs.
		Execute(relativeUrl, form, callback, new string[4]
		{
			"inventory",
			"featurings",
			"friendFeaturings",
			"friends"
		});
	}

	/// <summary>
	/// Serves a cached copy while CacheManager still considers it valid. Otherwise it fetches with
	/// no form and caches the result until the next local midnight. Cached data is stored as
	/// SimpleJSON base64 and loaded back the same way.
	/// </summary>
	private void GetDataAndCachedAllDay(string path, string cacheKey, Action<string, JSONNode> callback)
	{
		if (CacheManager.IsCacheValid(cacheKey))
		{
			if (Application.isEditor)
			{
				Debug.Log("load " + path + " from valid cached");
			}
			JSONNode data = JSONNode.LoadFromBase64(CacheManager.GetString(cacheKey));
			callback(null, data);
		}
		else
		{
			string relativeUrl = Server.GetRelativeUrl(path);
			Execute(relativeUrl, null, delegate(string error, JSONNode data)
			{
				if (error == null)
				{
					TimeSpan timeSpanToTomorrow = GetTimeSpanToTomorrow();
					// Caching is skipped when the Hours component of the time to midnight is 0 or
					// 23. Example: at 22:30 the span is 1h30m, so Hours is 1 and the data is
					// cached for 5400 s. At 23:30 (0h30m) or 00:30 (23h30m) nothing is stored, and
					// the next call fetches again.
					if (timeSpanToTomorrow.Hours >= 1 && timeSpanToTomorrow.Hours < 23)
					{
						int cacheTimeInSeconds = (int)timeSpanToTomorrow.TotalSeconds;
						CacheManager.Set(cacheKey, data.SaveToBase64(), cacheTimeInSeconds);
					}
					callback(null, data);
				}
				else
				{
					// Errors are never cached, so a failed fetch is retried on the next call.
					callback(error, null);
				}
			});
		}
	}

	public void GetDailyEvent(Action<string, JSONNode> callback)
	{
		GetDataAndCachedAllDay(getDailyEventUrl, "dailyEventCached", callback);
	}

	public void GetSeasonEvents(Action<string, JSONNode> callback)
	{
		GetDataAndCachedAllDay(getSeasonEventsUrl, "seasonEventsCached", callback);
	}

	public void GetOneTimeEvents(Action<string, JSONNode> callback)
	{
		GetDataAndCachedAllDay(getOneTimeEventsUrl, "oneTimeEventsCached", callback);
	}

	public void GetWorldBossLeague(Action<string, JSONNode> callback)
	{
		string url = getWorldBossLeagueUrl;
		// For testers the query is appended before the URL is resolved. GetWorldBossLeaderboard
		// appends it after resolving.
		if (Player.IsTester)
		{
			url += "?tester=1";
		}
		string relativeUrl = Server.GetRelativeUrl(url);
		Execute(relativeUrl, null, delegate(string error, JSONNode data)
		{
			callback(error, data);
		});
	}

	public void GetAnnouncements(Action<string, JSONNode> callback)
	{
		string relativeUrl = Server.GetRelativeUrl(getAnnouncementsUrl);
		Execute(relativeUrl, null, delegate(string error, JSONNode data)
		{
			callback(error, data);
		});
	}

	private static string CreateStageCacheKey(StageType stageType, int stageId, int eventId = 0)
	{
		return stageType + stageId + "_" + eventId;
	}

	/// <summary>
	/// Walks the named keys and skips any that the response lacks. Each present value is decrypted
	/// with Player.Decrypt, parsed as JSON and added back under the same key, so callers read
	/// structured nodes, not ciphertext. A null key list does nothing.
	/// </summary>
	public static void Decrypt(string[] encryptedFields, JSONNode data)
	{
		if (encryptedFields == null)
		{
			return;
		}
		for (int i = 0; i < encryptedFields.Length; i++)
		{
			string aKey = encryptedFields[i];
			if (!(data[aKey] == null))
			{
				string aJSON = Player.Decrypt(data[aKey]);
				data.Add(aKey, JSON.Parse(aJSON));
			}
		}
	}

	/// <summary>
	/// Central request path. A transport error is logged and reported only as NETWORK_ERROR,
	/// without the original message. An empty body leaves json null, and GetErrorCode treats that
	/// as ERROR_OK, so the callback can get a null node with no error. Decrypting and storing the
	/// inventory hash happen only on success.
	/// </summary>
	private void Execute(string url, WWWForm form, Action<string, JSONNode> callback, string[] encryptedFields = null)
	{
		RequestExecutor.Callback onResponse = delegate(string error, string text, byte[] bytes)
		{
			if (error != null)
			{
				Debug.LogError(error);
				callback(Errors.FromErrorCode(ErrorCode.NETWORK_ERROR), null);
			}
			else
			{
				JSONNode json = null;
				if (!string.IsNullOrEmpty(text))
				{
					json = JSON.Parse(text);
				}
				ErrorCode errorCode = GetErrorCode(json);
				if (!errorCode.Equals(ErrorCode.ERROR_OK))
				{
					callback(Errors.FromErrorCode(errorCode), null);
				}
				else
				{
					if (json != null)
					{
						Decrypt(encryptedFields, json);
						SaveInventoryHashIfExist(json);
					}
					callback(null, json);
				}
			}
		};
		// The header is built when the request is made, so it uses the current Player.UserId.
		Hashtable hashtable = CreateAuthenticationHeader();
		RequestExecutor.Execute(url, onResponse, requestTimeout, form, hashtable, maxRetrys);
	}

	/// <summary>
	/// A fresh GUID per call. Mutating requests send it as sessionId.
	/// </summary>
	private string GenerateSessionId()
	{
		return Guid.NewGuid().ToString();
	}

	public void PlayWorldBoss(int deck, FriendData featuring, Action<string, JSONNode> callback)
	{
		Action<string, JSONNode> action = delegate(string error, JSONNode data)
		{
			callback(error, data);
		};
		// World boss runs use the URL without an id suffix and pass stage id 0 and default extra
		// drops, so no extraDrops fields are added.
		Play(worldBossUrl, StageType.WorldBoss, deck, featuring, new WWWForm(), action, default(ExtraDrops), 0);
	}

	public void UpdateDecks(DecksUpdate decksUpdate, Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		// Deck changes are flattened into indexed form fields by AddDecksUpdateToWWWForm.
		AddDecksUpdateToWWWForm(form, decksUpdate);
		string relativeUrl = Server.GetRelativeUrl(updateDecksUrl);
		Execute(relativeUrl, form, callback);
	}

	public void UpdateTutorialState(Action<string> callback)
	{
		WWWForm form = new WWWForm();
		// Each tutorial flag is sent as 0 or 1, and the state enum is sent by name.
		form.AddField("passTutorial", Player.Instance.IsPassTutorial ? 1 : 0);
		form.AddField("unlockPhantomKeyCard", Player.Instance.IsUnlockPhantomKeyCard ? 1 : 0);
		form.AddField("unlockPurpleCard", Player.Instance.IsUnlockPurpleCard ? 1 : 0);
		form.AddField("waitingWorldBossTutorial", Player.Instance.IsWaitingWorldBossTutorial ? 1 : 0);
		form.AddField("finishInGameTutorial", Player.Instance.IsFinishInGameTutorial ? 1 : 0);
		form.AddField("unlockWorldBoss", Player.Instance.IsUnlockWorldBoss ? 1 : 0);
		form.AddField("passChapter1", Player.Instance.IsPassChapter1 ? 1 : 0);
		form.AddField("tutorialState", Player.Instance.TutorialState.ToString());
		string relativeUrl = Server.GetRelativeUrl(updateTutorialStateUrl);
		Execute(relativeUrl, form, delegate(string error, JSONNode data)
		{
			callback(error);
		});
	}

	public void Play(int stageId, int deck, FriendData featuring, Action<string, JSONNode> callback, ExtraDrops extraDrops)
	{
		string url = stageDetailsUrl + "/" + stageId;
		Play(url, StageType.Normal, deck, featuring, new WWWForm(), callback, extraDrops, stageId);
	}

	public void PlaySideStory(int stageId, int deck, FriendData featuring, Action<string, JSONNode> callback, ExtraDrops extraDrops)
	{
		string url = sideStoryStageDetailsUrl + "/" + stageId;
		Play(url, StageType.SideStory, deck, featuring, new WWWForm(), callback, extraDrops, stageId);
	}

	public void PlayDailyEvent(int eventId, int stageId, int deck, FriendData featuring, Action<string, JSONNode> callback, ExtraDrops extraDrops)
	{
		// Event stages put the event id in the URL and the stage id in the form. Normal and side
		// story stages put the stage id in the URL.
		string url = dailyEventStageDetailsUrl + "/" + eventId;
		WWWForm form = new WWWForm();
		form.AddField("stage", stageId);
		Play(url, StageType.DailyEvent, deck, featuring, form, callback, extraDrops, stageId, eventId);
	}

	public void PlaySeasonEvent(int eventId, int stageId, int deck, FriendData featuring, Action<string, JSONNode> callback, ExtraDrops extraDrops)
	{
		string url = seasonEventStageDetailsUrl + "/" + eventId;
		WWWForm form = new WWWForm();
		form.AddField("stage", stageId);
		Play(url, StageType.SeasonEvent, deck, featuring, form, callback, extraDrops, stageId, eventId);
	}

	public void PlayUnlockableEvent(int eventId, int stageId, int deck, FriendData featuring, Action<string, JSONNode> callback, ExtraDrops extraDrops)
	{
		string url = unlockableEventStageDetailsUrl + "/" + eventId;
		WWWForm form = new WWWForm();
		form.AddField("stage", stageId);
		Play(url, StageType.UnlockableEvent, deck, featuring, form, callback, extraDrops, stageId, eventId);
	}

	public void PlayOneTimeEvent(int eventId, int deck, FriendData featuring, Action<string, JSONNode> callback, ExtraDrops extraDrops)
	{
		string url = oneTimeEventStageDetailsUrl + "/" + eventId;
		WWWForm form = new WWWForm();
		// One-time events pass stage id 0 and send no stage field.
		Play(url, StageType.OneTimeEvent, deck, featuring, form, callback, extraDrops, 0, eventId);
	}

	/// <summary>
	/// Shared stage start. It fills the caller's form with deck, session, featuring friend and
	/// extra drop rates, then adds a token that expires two hours (7,200,000 ms) after the current
	/// server time. On success it stores any returned secret, and StagePassed and the world boss
	/// result read that secret later.
	/// </summary>
	private void Play(string url, StageType stageType, int deck, FriendData featuring, WWWForm form, Action<string, JSONNode> callback, ExtraDrops extraDrops, int stageId, int eventId = 0)
	{
		form.AddField("deck", deck);
		form.AddField("sessionId", GenerateSessionId());
		if (featuring != null)
		{
			form.AddField("featuringId", featuring.userId);
		}
		// A drop bonus is sent only if it is above float.Epsilon, so a zero bonus leaves the field
		// out rather than sending 0.
		if (extraDrops.PhantomKeyCard > float.Epsilon)
		{
			form.AddField("extraDrops.phantomKeyCard", Player.RoundPercent(extraDrops.PhantomKeyCard).ToString());
		}
		if (extraDrops.Baton > float.Epsilon)
		{
			form.AddField("extraDrops.baton", Player.RoundPercent(extraDrops.Baton).ToString());
		}
		if (extraDrops.Item > float.Epsilon)
		{
			form.AddField("extraDrops.item", Player.RoundPercent(extraDrops.Item).ToString());
		}
		long num = Server.CurrentTimeMillis + 7200000;
		string userSalt = UserSaltGenerator.Generate(Player.Instance.UserId);
		// The token covers the user id, a salt derived from it, the extra drops, the featuring
		// friend and the expiry time. Change any of these in the form without changing the token
		// inputs, and they no longer match.
		form.AddField("token", StageSelectedTokenGenerator.Generate(Player.Instance.UserId, userSalt, extraDrops, featuring, num));
		form.AddField("expires", num.ToString());
		string relativeUrl = Server.GetRelativeUrl(url);
		Execute(relativeUrl, form, delegate(string error, JSONNode data)
		{
			if (error == null && data["secret"] != null)
			{
				// Overwrites the secret from any earlier stage, so a result call always uses the
				// secret of the most recent successful start.
				ObscuredPrefs.SetString(Keys.ServerSecret, data["secret"]);
			}
			callback(error, data);
		}, new string[2]
		{
			"phantomKeys",
			"dropItems"
		});
	}

	public void Evolve(int characterId, Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("character", characterId);
		form.AddField("sessionId", GenerateSessionId());
		string relativeUrl = Server.GetRelativeUrl(evolveUrl);
		Execute(relativeUrl, form, callback, new string[1]
		{
			"character"
		});
	}

	/// <summary>
	/// Writes indexed field names for each list. Example: the second deck position of the first
	/// character becomes characters[0].deckPositions[1].deckId and
	/// characters[0].deckPositions[1].type. Baton and phantom key deck lists become
	/// batons[i].decks[j] and phantomKeys[i].decks[j]. Each list's index restarts at 0.
	/// </summary>
	private void AddDecksUpdateToWWWForm(WWWForm data, DecksUpdate decksUpdate)
	{
		int listIndex = 0;
		foreach (CharacterDecksUpdate character in decksUpdate.characters)
		{
			string characterField = $"characters[{listIndex++}]";
			data.AddField($"{characterField}.character", character.character);
			int positionIndex = 0;
			foreach (DeckPosition deckPosition in character.deckPositions)
			{
				data.AddField($"{characterField}.deckPositions[{positionIndex}].deckId", deckPosition.DeckId);
				data.AddField($"{characterField}.deckPositions[{positionIndex}].type", (int)deckPosition.Type);
				positionIndex++;
			}
		}
		listIndex = 0;
		foreach (BatonDecksUpdate baton in decksUpdate.batons)
		{
			string batonField = $"batons[{listIndex++}]";
			data.AddField($"{batonField}.baton", baton.baton);
			int deckIndex = 0;
			foreach (int deckId in baton.decks)
			{
				data.AddField($"{batonField}.decks[{deckIndex++}]", deckId);
			}
		}
		listIndex = 0;
		foreach (PhantomKeyDecksUpdate phantomKey in decksUpdate.phantomKeys)
		{
			string phantomKeyField = $"phantomKeys[{listIndex++}]";
			data.AddField($"{phantomKeyField}.phantomKey", phantomKey.phantomKey);
			int deckIndex = 0;
			foreach (int deckId in phantomKey.decks)
			{
				data.AddField($"{phantomKeyField}.decks[{deckIndex++}]", deckId);
			}
		}
	}

	public void StagePassed(Action<string, JSONNode> callback, FriendData featuring, int combo, bool isCurrentStage, float extraExp = 0f, float extraCoins = 0f, int[] fugitives = null)
	{
		StagePassed(stagePassedUrl, featuring, combo, isCurrentStage, callback, extraExp, extraCoins, fugitives);
	}

	public void SideStoryStagePassed(Action<string, JSONNode> callback, FriendData featuring, int combo, bool isCurrentStage, float extraExp = 0f, float extraCoins = 0f, int[] fugitives = null)
	{
		StagePassed(sideStoryStagePassedUrl, featuring, combo, isCurrentStage, callback, extraExp, extraCoins, fugitives);
	}

	public void DailyEventStagePassed(Action<string, JSONNode> callback, FriendData featuring, int combo, bool isCurrentStage, float extraExp = 0f, float extraCoins = 0f, int[] fugitives = null)
	{
		StagePassed(dailyEventStagePassedUrl, featuring, combo, isCurrentStage, callback, extraExp, extraCoins, fugitives);
	}

	public void SeasonEventStagePassed(Action<string, JSONNode> callback, FriendData featuring, int combo, bool isCurrentStage, float extraExp = 0f, float extraCoins = 0f, int[] fugitives = null)
	{
		StagePassed(seasonEventStagePassedUrl, featuring, combo, isCurrentStage, callback, extraExp, extraCoins, fugitives);
	}

	public void OneTimeEventStagePassed(Action<string, JSONNode> callback, FriendData featuring, int combo, float extraExp = 0f, float extraCoins = 0f, int[] fugitives = null)
	{
		// One-time events always report the result as the current stage.
		StagePassed(oneTimeEventStagePassedUrl, featuring, combo, true, callback, extraExp, extraCoins, fugitives);
	}

	public void UnlockableEventStagePassed(Action<string, JSONNode> callback, FriendData featuring, int combo, bool isCurrentStage, float extraExp = 0f, float extraCoins = 0f, int[] fugitives = null)
	{
		StagePassed(unlockableEventStagePassedUrl, featuring, combo, isCurrentStage, callback, extraExp, extraCoins, fugitives);
	}

	/// <summary>
	/// Builds the result token from the user id, featuring friend, the secret stored by the last
	/// Play, the player salt, the combo, the current-stage flag, the rounded extra rates and the
	/// fugitives. It then sends the optional fields only when they are meaningful. If no Play has
	/// stored a secret, ObscuredPrefs returns its default for the key.
	/// </summary>
	private void StagePassed(string url, FriendData featuring, int combo, bool isCurrentStage, Action<string, JSONNode> callback, float extraExp, float extraCoins, int[] fugitives = null)
	{
		string secret = ObscuredPrefs.GetString(Keys.ServerSecret);
		string featuringUserId = (featuring != null) ? featuring.userId : null;
		double roundedExtraExp = Player.RoundPercent(extraExp);
		double roundedExtraCoins = Player.RoundPercent(extraCoins);
		string token = StagePassedTokenGenerator.Generate(Player.Instance.UserId, featuringUserId, secret, Player.Instance.Salt, combo, isCurrentStage, roundedExtraExp, roundedExtraCoins, fugitives);
		WWWForm form = new WWWForm();
		form.AddField("token", token);
		if (extraExp > 0f)
		{
			form.AddField("extraExp", extraExp.ToString());
		}
		if (extraCoins > 0f)
		{
			form.AddField("extraCoins", extraCoins.ToString());
		}
		if (fugitives != null && fugitives.Length > 0)
		{
			// Each fugitive id is added under the same field name, so the form carries repeated
			// fugitives values, not an indexed list.
			for (int i = 0; i < fugitives.Length; i++)
			{
				form.AddField("fugitives", fugitives[i]);
			}
		}
		if (isCurrentStage)
		{
			Debug.Log("isCurrent: true");
			form.AddField("current", 1);
		}
		// A combo of 0 or less is left out of the form, and the value is still part of the token.
		if (combo > 0)
		{
			form.AddField("combo", combo);
		}
		string relativeUrl = Server.GetRelativeUrl(url);
		// The wrapper makes the data null whenever there is an error, so callers need not check
		// both.
		Execute(relativeUrl, form, delegate(string error, JSONNode data)
		{
			if (error == null)
			{
				callback(null, data);
			}
			else
			{
				callback(error, null);
			}
		}, new string[6]
		{
			"characterLevelUpInfos",
			"userLevelUpInfos",
			"itemDrops",
			"characterRewards",
			"phantomKeyRewards",
			"batonRewards"
		});
	}

	public void WorldBossStagePassed(int score, int damage, Action<string, JSONNode> callback)
	{
		string token = GenerateWorldBossStagePassedToken(score, damage);
		WWWForm form = new WWWForm();
		form.AddField("token", token);
		form.AddField("score", score);
		form.AddField("damage", damage);
		string relativeUrl = Server.GetRelativeUrl(worldBossStagePassedUrl);
		Execute(relativeUrl, form, callback);
	}

	/// <summary>
	/// The token covers the sum of score and damage, not each value. Example: score 900 with damage
	/// 100 feeds 1000 into the generator. The secret comes from the last successful Play.
	/// </summary>
	private string GenerateWorldBossStagePassedToken(int score, int damage)
	{
		string @string = ObscuredPrefs.GetString(Keys.ServerSecret);
		return WorldBossScoreTokenGenerator.Generate(Player.Instance.UserId, @string, Server.Salt, score + damage);
	}

	public void SellItems(SellItemsCommand command, Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("sessionId", GenerateSessionId());
		// Characters, batons and phantom keys are sent as indexed id lists. Items send an id and a
		// quantity per index, e.g. items[0].item and items[0].quantity.
		for (int i = 0; i < command.characters.Count; i++)
		{
			form.AddField($"characters[{i}]", command.characters[i].Id);
		}
		for (int j = 0; j < command.batons.Count; j++)
		{
			form.AddField($"batons[{j}]", command.batons[j].Id);
		}
		for (int k = 0; k < command.phantomKeys.Count; k++)
		{
			form.AddField($"phantomKeys[{k}]", command.phantomKeys[k].Id);
		}
		for (int l = 0; l < command.items.Count; l++)
		{
			form.AddField($"items[{l}].item", command.items[l].item.id.ToString());
			form.AddField($"items[{l}].quantity", command.items[l].quantity);
		}
		string relativeUrl = Server.GetRelativeUrl(sellUrl);
		Execute(relativeUrl, form, callback, new string[1]
		{
			"inventory"
		});
	}

	public void GetRandomShop(Action<string, JSONNode> callback)
	{
		GetDataAndCachedAllDay(getRandomShopUrl, "randomShopCached", callback);
	}

	/// <summary>
	/// Uses local time. Example: at 21:15 the next day's date at midnight minus now gives 2h45m.
	/// DateTime.Now is read twice, so the two reads can differ slightly.
	/// </summary>
	private TimeSpan GetTimeSpanToTomorrow()
	{
		DateTime dateTime = DateTime.Now.AddDays(1.0);
		TimeSpan time = dateTime.Date - DateTime.Now;
		return time;
	}

	public void BuyRandomShopItem(int itemId, Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("itemId", itemId);
		form.AddField("sessionId", GenerateSessionId());
		string relativeUrl = Server.GetRelativeUrl(buyRandomShopItemUrl);
		Execute(relativeUrl, form, delegate(string error, JSONNode data)
		{
			if (error == null)
			{
				// A purchase changes the shop, so the cached list is removed and the next
				// GetRandomShop goes to the server.
				CacheManager.Remove("randomShopCached");
				callback(null, data);
			}
			else
			{
				callback(error, null);
			}
		}, new string[3]
		{
			"baton",
			"character",
			"phantomKey"
		});
	}

	public void BuyStoreItem(Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("sessionId", GenerateSessionId());
		Execute(Server.GetRelativeUrl(buyStoreItemUrl), form, callback, new string[3]
		{
			"baton",
			"character",
			"phantomKey"
		});
	}

	public void BuyStoreBaton(Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("sessionId", GenerateSessionId());
		string relativeUrl = Server.GetRelativeUrl(buyStoreBatonUrl);
		Execute(relativeUrl, form, callback, new string[1]
		{
			"baton"
		});
	}

	public void Share(Character character, Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("character", character.Id);
		string relativeUrl = Server.GetRelativeUrl(shareUrl);
		Execute(relativeUrl, form, callback);
	}

	public void LevelUpBaton(Baton baton, int scrollLevel, Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("baton", baton.Id);
		form.AddField("scrollLevel", scrollLevel);
		form.AddField("sessionId", GenerateSessionId());
		string relativeUrl = Server.GetRelativeUrl(levelUpBatonUrl);
		Execute(relativeUrl, form, callback);
	}

	/// <summary>
	/// Returns the diamond count from the response, or -1 with the error. A missing diamonds field
	/// becomes 0 through SimpleJSON's AsInt.
	/// </summary>
	public void Revive(Action<string, int> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("flag", 1);
		string relativeUrl = Server.GetRelativeUrl(reviveUrl);
		Execute(relativeUrl, form, delegate(string error, JSONNode data)
		{
			if (error == null)
			{
				callback(null, data["diamonds"].AsInt);
			}
			else
			{
				callback(error, -1);
			}
		});
	}

	public void RaiseStamina(Action<string, int> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("flag", 1);
		string relativeUrl = Server.GetRelativeUrl(raiseStaminaUrl);
		Execute(relativeUrl, form, delegate(string error, JSONNode data)
		{
			if (error == null)
			{
				callback(null, data["diamonds"].AsInt);
			}
			else
			{
				callback(error, -1);
			}
		});
	}

	public void ExtendSlot(Action<string> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("sessionId", GenerateSessionId());
		string relativeUrl = Server.GetRelativeUrl(extendSlotUrl);
		Execute(relativeUrl, form, delegate(string error, JSONNode data)
		{
			callback(error);
		});
	}

	public void ExtendLimitFriendsNumber(Action<string> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("sessionId", GenerateSessionId());
		string relativeUrl = Server.GetRelativeUrl(extendLimitFriendsNumberUrl);
		Execute(relativeUrl, form, delegate(string error, JSONNode data)
		{
			callback(error);
		});
	}

	public void RaiseLeaderboardStamina(Action<string, int> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("flag", 1);
		string relativeUrl = Server.GetRelativeUrl(raiseLeaderboardStaminaUrl);
		Execute(relativeUrl, form, delegate(string error, JSONNode data)
		{
			if (error == null)
			{
				callback(null, data["diamonds"].AsInt);
			}
			else
			{
				callback(error, -1);
			}
		});
	}

	public void UpdateUsername(string username, Action<string> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("username", username);
		string relativeUrl = Server.GetRelativeUrl(updateUsernameUrl);
		Execute(relativeUrl, form, delegate(string error, JSONNode data)
		{
			if (error == null)
			{
				// The local username changes only after the server accepts it, so a failed update
				// leaves the client unchanged.
				Player.Instance.Username = username;
			}
			callback(error);
		});
	}

	public void UpdateSex(Sex sex, Action<string> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("sex", sex.ToString());
		string relativeUrl = Server.GetRelativeUrl(updateSexUrl);
		Execute(relativeUrl, form, delegate(string error, JSONNode data)
		{
			// Here an empty error string also counts as success, while the other callbacks in this
			// class check only for null.
			if (string.IsNullOrEmpty(error))
			{
				Player.Instance.PlayerSex = sex;
				callback(null);
			}
			else
			{
				callback(error);
			}
		});
	}

	public void GetStartCharacters(Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("sessionId", GenerateSessionId());
		string relativeUrl = Server.GetRelativeUrl(getStartCharactersUrl);
		Execute(relativeUrl, form, callback);
	}

	public void GetStartDiamonds(Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("sessionId", GenerateSessionId());
		string relativeUrl = Server.GetRelativeUrl(getStartDiamondsUrl);
		Execute(relativeUrl, form, callback);
	}

	public void FindUser(string userid, Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("userid", userid);
		string relativeUrl = Server.GetRelativeUrl(findUserUrl);
		Execute(relativeUrl, form, callback);
	}

	public void SendFriendRequest(string friendId, Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("friendId", friendId);
		string relativeUrl = Server.GetRelativeUrl(sendFriendRequestUrl);
		Execute(relativeUrl, form, delegate(string error, JSONNode data)
		{
			callback(error, data);
		});
	}

	public void AcceptFriendRequest(string senderId, Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("senderId", senderId);
		string relativeUrl = Server.GetRelativeUrl(acceptFriendRequestUrl);
		Execute(relativeUrl, form, delegate(string error, JSONNode data)
		{
			callback(error, data);
		});
	}

	public void RejectFriendRequest(string senderId, Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("senderId", senderId);
		string relativeUrl = Server.GetRelativeUrl(rejectFriendRequestUrl);
		Execute(relativeUrl, form, delegate(string error, JSONNode data)
		{
			callback(error, data);
		});
	}

	public void RejectAllFriendRequests(Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("flag", 1);
		string relativeUrl = Server.GetRelativeUrl(rejectAllFriendRequestsUrl);
		Execute(relativeUrl, form, delegate(string error, JSONNode data)
		{
			callback(error, data);
		});
	}

	public void GetFriendRequests(Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("flag", 1);
		string relativeUrl = Server.GetRelativeUrl(getFriendRequestsUrl);
		Execute(relativeUrl, form, delegate(string error, JSONNode data)
		{
			// Only the friendRequests sub-node is passed on. On error the callback gets null.
			callback(error, error == null ? data["friendRequests"] : null);
		});
	}

	public void RemoveFriend(string friendId, Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("friendId", friendId);
		string relativeUrl = Server.GetRelativeUrl(removeFriendUrl);
		Execute(relativeUrl, form, delegate(string error, JSONNode data)
		{
			callback(error, data);
		});
	}

	public void ConsumePhantomKeys(int phantomKeyConsumerId, List<int> consumingIds, Action<string, JSONNode> callback)
	{
		if (Application.isEditor)
		{
			Debug.Log(string.Concat("Comsume PhantomKey consumer:", phantomKeyConsumerId, " consumings:", consumingIds.ToArray()));
		}
		WWWForm form = new WWWForm();
		form.AddField("consumer", phantomKeyConsumerId);
		for (int i = 0; i < consumingIds.Count; i++)
		{
			// Each consumed key id repeats the consumings field, the same way fugitives are sent.
			form.AddField("consumings", consumingIds[i]);
		}
		string relativeUrl = Server.GetRelativeUrl(consumePhantomKeysUrl);
		Execute(relativeUrl, form, callback, new string[1]
		{
			"phantomKey"
		});
	}

	public void Spin(Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("sessionId", GenerateSessionId());
		string relativeUrl = Server.GetRelativeUrl(spinUrl);
		Execute(relativeUrl, form, callback, new string[3]
		{
			"phantomKey",
			"baton",
			"character"
		});
	}

	public void GetWorldBossLeaderboard(Action<string, JSONNode> callback)
	{
		string url = Server.GetRelativeUrl(worldBossLeaderboardUrl);
		if (Player.IsTester)
		{
			url += "?tester=1";
		}
		Execute(url, null, callback);
	}

	public void OpenGiftBox(List<GiftBox> giftBoxes, Action<string, JSONNode> callback)
	{
		string sessionId = GenerateSessionId();
		WWWForm form = new WWWForm();
		form.AddField("sessionId", sessionId);
		// Gift box ids repeat the giftBoxIds field, one value per box, in list order.
		for (int i = 0; i < giftBoxes.Count; i++)
		{
			form.AddField("giftBoxIds", giftBoxes[i].Id);
		}
		string relativeUrl = Server.GetRelativeUrl(openGiftBoxUrl);
		Execute(relativeUrl, form, callback, new string[3]
		{
			"batons",
			"characters",
			"phantomKeys"
		});
	}

	public void Exchange(int diamonds, Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("sessionId", GenerateSessionId());
		form.AddField("diamonds", diamonds);
		string relativeUrl = Server.GetRelativeUrl(exchangeUrl);
		Execute(relativeUrl, form, callback);
	}

	/// <summary>
	/// Downloads raw bytes directly, with no JSON or error code handling. The 1x1 texture is a
	/// placeholder, because Unity's LoadImage resizes it to the decoded image, and it returns false
	/// on unsupported data.
	/// </summary>
	public void GetImage(string url, Action<string, Texture2D> callback)
	{
		RequestExecutor.Execute(url, delegate(string error, string text, byte[] bytes)
		{
			if (error != null)
			{
				callback(error, null);
			}
			else
			{
				Texture2D texture2D = new Texture2D(1, 1, TextureFormat.ARGB32, false);
				if (texture2D.LoadImage(bytes))
				{
					callback(null, texture2D);
				}
				else
				{
					callback("cannot load image", null);
				}
			}
		}, requestTimeout, maxRetrys, CreateAuthenticationHeader());
	}

	public void GetComboLeaderboard(Action<string, JSONNode> callback)
	{
		string relativeUrl = Server.GetRelativeUrl(comboLeaderboardUrl);
		Execute(relativeUrl, null, callback);
	}

	public void GetComboLeaderboardSeason(Action<string, JSONNode> callback)
	{
		string relativeUrl = Server.GetRelativeUrl(comboLeaderboardSeasonUrl);
		Execute(relativeUrl, null, callback);
	}

	public void GetSpentLeaderboard(Action<string, JSONNode> callback)
	{
		string relativeUrl = Server.GetRelativeUrl(spentLeaderboardUrl);
		Execute(relativeUrl, null, callback);
	}

	public void GetSpentLeaderboardSeason(Action<string, JSONNode> callback)
	{
		string relativeUrl = Server.GetRelativeUrl(spentLeaderboardSeasonUrl);
		Execute(relativeUrl, null, callback);
	}

	public void FacebookConnect(string accessToken, Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("accessToken", accessToken);
		string relativeUrl = Server.GetRelativeUrl(facebookConnectUrl);
		Execute(relativeUrl, form, callback);
	}

	public void GetFacebookFriends(Action<string, JSONNode> callback)
	{
		string relativeUrl = Server.GetRelativeUrl(getFacebookFriendsUrl);
		Execute(relativeUrl, null, callback);
	}

	public void NewAdsRewardSession(Action<string, JSONNode> callback)
	{
		string relativeUrl = Server.GetRelativeUrl(newAdsRewardSessionUrl);
		Execute(relativeUrl, null, callback);
	}

	public void GetAdsReward(string sessionId, string token, Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("sessionId", sessionId);
		form.AddField("token", token);
		string relativeUrl = Server.GetRelativeUrl(getAdsRewardUrl);
		Execute(relativeUrl, form, callback);
	}

	public void GetAdsChipsReward(string sessionId, string token, Action<string, JSONNode> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("sessionId", sessionId);
		form.AddField("token", token);
		string relativeUrl = Server.GetRelativeUrl(getAdsChipsRewardUrl);
		Execute(relativeUrl, form, callback);
	}

	public void GetRateUsReward(Action<string, JSONNode> callback)
	{
		string relativeUrl = Server.GetRelativeUrl(getrateusrewardUrl);
		Execute(relativeUrl, null, callback);
	}

	/// <summary>
	/// A missing response or errorCode field counts as success. Otherwise the string is parsed into
	/// the ErrorCode enum by EnumHelper, and its behaviour on an unknown name is not shown here.
	/// </summary>
	public static ErrorCode GetErrorCode(JSONNode response)
	{
		if (response != null && response["errorCode"] != null)
		{
			return EnumHelper.Parse<ErrorCode>((string)response["errorCode"]);
		}
		return ErrorCode.ERROR_OK;
	}

	/// <summary>
	/// Builds an HTTP Basic header: base64 of the UTF-8 text "userid:token", where the token is
	/// generated from the user id. With no argument it uses the current player's id. Registration
	/// passes the device identifier instead.
	/// </summary>
	public static Hashtable CreateAuthenticationHeader(string userid = null)
	{
		if (userid == null)
		{
			userid = Player.Instance.UserId;
		}
		Hashtable hashtable = new Hashtable();
		hashtable.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{userid}:{AuthenticationTokenGenerator.Generate(userid)}")));
		return hashtable;
	}
}
