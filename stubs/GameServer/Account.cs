// Plain stand-in for the game's server (not the real service): registration (key and register), sync data,
// language, username, sex, tutorial state, start characters and diamonds, ads and rate-us rewards, and the
// user records every other area works on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    private readonly Dictionary<string, UserState> users = new Dictionary<string, UserState>(StringComparer.Ordinal);
    /// <summary>Registration key to the device that asked for it.</summary>
    private readonly Dictionary<string, string> registrationKeys = new Dictionary<string, string>(StringComparer.Ordinal);
    private readonly HashSet<string> testers = new HashSet<string>(StringComparer.Ordinal);
    /// <summary>User ids have nine digits, as the friend search takes them.</summary>
    private int nextUserId = 100000000;
    private int nextId = 1;

    private void AddAccountRoutes()
    {
        Route("requestRegisterKey", RequestRegisterKey);
        Route("register", Register);
        Route("syncData", SyncData);
        Route("updateLanguage", r => WithUser(r, u => { u.Language = r.Field("language"); return Reply.Empty(); }));
        Route("updateUsername", UpdateUsername);
        Route("updateSex", UpdateSex);
        Route("updateTutorialState", UpdateTutorialState);
        Route("getStartCharacters", GetStartCharacters);
        Route("getStartDiamonds", GetStartDiamonds);
        Route("facebookConnect", r => WithUser(r, u => Reply.Json(new JsonObject { ["reward"] = 0 })));
        Route("getFacebookFriends", r => WithUser(r, u => Reply.Json(new JsonObject { ["friends"] = new JsonArray() })));
        Route("newAdsRewardSession", NewAdsRewardSession);
        Route("getAdsReward", r => AdsReward(r, false));
        Route("getAdsChipsReward", r => AdsReward(r, true));
        Route("getrateusreward", GetRateUsReward);
    }

    private static long Now()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    private int NextId()
    {
        return nextId++;
    }

    /// <summary>Runs the action for the user named by the Authorization header; USER_DOES_NOT_EXISTS otherwise.</summary>
    private Reply WithUser(Request request, Func<UserState, Reply> action)
    {
        UserState user;
        if (request.UserId == null || !users.TryGetValue(request.UserId, out user))
        {
            return Reply.Error("USER_DOES_NOT_EXISTS");
        }
        RegenerateStamina(user);
        EndSeasonIfDue();
        return action(user);
    }

    /// <summary>As WithUser, for an action that changes the inventory as the client changes its own copy from
    /// the answer: the answer carries the new inventoryHash, which the client keeps, so that its next sync
    /// doesn't replace the inventory (and any deck edit not yet sent).</summary>
    private Reply WithInventory(Request request, Func<UserState, Reply> action)
    {
        return WithUser(request, user => action(user).With("inventoryHash", InventoryHash(user)));
    }

    private Reply RequestRegisterKey(Request request)
    {
        string key = Guid.NewGuid().ToString("N");
        registrationKeys[key] = request.UserId;
        return Reply.Text(Convert.ToBase64String(EncryptWithServerKey(Encoding.UTF8.GetBytes(key))));
    }

    /// <summary>The key must be one this server handed out, and hash the client's RegistrationTokenGenerator
    /// value for it (the key hashed with server salt + zone + utcOffset).</summary>
    private Reply Register(Request request)
    {
        if (request.Has("testerId"))
        {
            return RegisterTester(request);
        }
        string key = request.Field("key");
        if (key == null || !registrationKeys.Remove(key))
        {
            return Reply.Error("UNKNOWN_ERROR");
        }
        if (request.Field("hash") != TokenGenerator.Generate(key, settings.Salt + request.Field("zone") + request.Field("utcOffset")))
        {
            return Reply.Error("INVALID_HASH");
        }
        JsonNode start = tables.Server["user"];
        UserState user = new UserState
        {
            UserId = (nextUserId++).ToString(), Language = request.Field("lang"), Zone = request.Field("zone"),
            Sex = request.Field("sex") ?? "Male", Coins = (int)start["coins"], Diamonds = (int)start["diamonds"], Chips = (int)start["chips"],
            MaxStamina = (int)start["maxStamina"], MaxLeaderboardStamina = (int)start["maxLeaderboardStamina"],
            MaxWeight = (int)start["maxWeight"], FriendsLimit = (int)start["friendsLimit"], DecksLimit = (int)start["decksLimit"],
            MaxReputation = (int)start["maxReputation"], SecondsPerStamina = (int)start["secondsPerStamina"],
            SecondsPerLeaderboardStamina = (int)start["secondsPerLeaderboardStamina"]
        };
        user.Stamina = user.MaxStamina;
        user.LeaderboardStamina = user.MaxLeaderboardStamina;
        user.StaminaTime = user.LeaderboardStaminaTime = DateTime.UtcNow;
        for (int deck = 1; deck <= user.DecksLimit; deck++)
        {
            user.Decks.Add(deck);
        }
        foreach (JsonNode box in start["giftBoxes"].AsArray())
        {
            AddGiftBox(user, (string)box["type"], (int)box["itemId"], (int)box["number"]);
        }
        users[user.UserId] = user;
        return Reply.Json(new JsonObject { ["userId"] = user.UserId });
    }

    /// <summary>One point of stamina per SecondsPerStamina since the last change, up to the maximum.</summary>
    private static void RegenerateStamina(UserState user)
    {
        DateTime now = DateTime.UtcNow;
        user.Stamina = Regenerate(user.Stamina, user.MaxStamina, user.SecondsPerStamina, ref user.StaminaTime, now);
        user.LeaderboardStamina = Regenerate(user.LeaderboardStamina, user.MaxLeaderboardStamina, user.SecondsPerLeaderboardStamina, ref user.LeaderboardStaminaTime, now);
    }

    private static int Regenerate(int value, int max, int seconds, ref DateTime since, DateTime now)
    {
        if (value >= max || seconds <= 0)
        {
            since = now;
            return value;
        }
        int points = (int)((now - since).TotalSeconds / seconds);
        since = since.AddSeconds(points * seconds);
        return Math.Min(max, value + points);
    }

    private static float RemainingSeconds(int value, int max, int seconds, DateTime since)
    {
        return value >= max ? 0f : (float)Math.Max(0, seconds - (DateTime.UtcNow - since).TotalSeconds);
    }

    private string InventoryHash(UserState user)
    {
        return TokenGenerator.CreateHash(user.InventoryJson().ToJsonString());
    }

    /// <summary>
    /// Answers the parts the flags ask for (GameDataFlags). The inventory is left out when the client's
    /// inventoryHash is the current one. Rewards the client adds on top of the user's balances (rewardChips,
    /// featuringPoint) are credited after the user block is written; the special rewards, which the client adds
    /// before it reads the user block, before it (they come with the new gift boxes: paid once, then sent empty).
    /// Every sync carries the season rewards waiting for the user, once.
    /// </summary>
    private Reply SyncData(Request request)
    {
        return WithUser(request, user =>
        {
            int flags = request.Int("flags");
            user.Tester = testers.Contains(user.UserId);
            JsonObject data = new JsonObject { ["serverTime"] = Now() };
            if ((flags & 0x1000) != 0)
            {
                data["specialRewards"] = user.SpecialRewardsPaid ? new JsonObject { ["giftBoxes"] = new JsonArray() } : SpecialRewards(user);
            }
            foreach (KeyValuePair<string, JsonNode> rewarded in user.Rewarded)
            {
                data[rewarded.Key] = rewarded.Value.DeepClone();
            }
            user.Rewarded.Clear();
            if ((flags & 0x0001) != 0)
            {
                data["user"] = user.UserJson();
                data["userProgress"] = user.ProgressJson();
                data["userStamina"] = new JsonObject
                {
                    ["stamina"] = user.Stamina,
                    ["remainingSeconds"] = RemainingSeconds(user.Stamina, user.MaxStamina, user.SecondsPerStamina, user.StaminaTime),
                    ["leaderboardStamina"] = user.LeaderboardStamina,
                    ["remainingLeaderboardSeconds"] = RemainingSeconds(user.LeaderboardStamina, user.MaxLeaderboardStamina, user.SecondsPerLeaderboardStamina, user.LeaderboardStaminaTime)
                };
            }
            if ((flags & 0x0002) != 0)
            {
                string hash = InventoryHash(user);
                if (request.Field("inventoryHash") != hash)
                {
                    PutEncrypted(data, "inventory", user.UserId, user.InventoryJson());
                    data["inventoryHash"] = hash;
                }
            }
            if ((flags & (0x0001 | 0x0004 | 0x0008)) != 0)
            {
                data["friendsCount"] = user.Friends.Count;
                data["friendRequestsCount"] = user.FriendRequests.Count;
            }
            if ((flags & 0x0004) != 0)
            {
                PutEncrypted(data, "friends", user.UserId, new JsonArray(user.Friends.Select(id => (JsonNode)users[id].FriendJson(true)).ToArray()));
            }
            if ((flags & 0x0010) != 0)
            {
                AddFeaturings(data, user);
            }
            if ((flags & 0x0020) != 0)
            {
                AddDailyReward(data, user);
            }
            AddEvents(data, user, flags);
            if ((flags & 0x0200) != 0)
            {
                foreach (KeyValuePair<string, JsonNode> price in tables.Server["prices"].AsObject())
                {
                    data[price.Key] = price.Value.DeepClone();
                }
            }
            if ((flags & 0x1000) != 0)
            {
                data["newGiftBoxes"] = new JsonArray(user.NewGiftBoxes.Where(user.GiftBoxes.ContainsKey).Select(id => (JsonNode)user.GiftBoxes[id].ToJson()).ToArray());
                user.NewGiftBoxes.Clear();
            }
            if ((flags & 0x4000) != 0)
            {
                JsonObject tutorial = new JsonObject { ["tutorialState"] = user.TutorialState };
                foreach (KeyValuePair<string, bool> flag in user.TutorialFlags)
                {
                    tutorial[flag.Key] = flag.Value;
                }
                data["tutorialState"] = tutorial;
            }
            return Reply.Json(data);
        });
    }

    /// <summary>Once a day: the login chips; and the chips earned as others' featuring since the last claim.
    /// Both are sent on every sync, 0 when there is nothing, since the client keeps the last value sent.</summary>
    private void AddDailyReward(JsonObject data, UserState user)
    {
        int chips = 0;
        if (user.LastDailyReward.Date < DateTime.UtcNow.Date)
        {
            chips = tables.ServerInt("rewards", "dailyChips");
            user.LastDailyReward = DateTime.UtcNow;
            user.LoginDaysCount++;
            user.Chips += chips;
            data["loginDaysCount"] = user.LoginDaysCount;
        }
        data["rewardChips"] = chips;
        data["featuringPoint"] = user.PendingFeaturingPoint;
        user.Chips += user.PendingFeaturingPoint;
        user.PendingFeaturingPoint = 0;
    }

    /// <summary>The special rewards, paid once: currencies to the balances, which the client raises by the
    /// same amounts, other boxes to the gift boxes; each is listed as a gift box for the client's popups.</summary>
    private JsonObject SpecialRewards(UserState user)
    {
        user.SpecialRewardsPaid = true;
        JsonObject rewards = new JsonObject();
        JsonArray boxes = new JsonArray();
        foreach (JsonNode reward in tables.Server["specialRewards"].AsArray())
        {
            string type = (string)reward["type"];
            int number = (int)reward["number"];
            if (!user.AddCurrency(type, number))
            {
                boxes.Add(AddGiftBox(user, type, (int)reward["itemId"], number).ToJson());
                continue;
            }
            string currency = type.ToLowerInvariant();
            rewards[currency] = number + ((int?)rewards[currency] ?? 0);
            boxes.Add(new GiftBoxEntry { Id = NextId(), Type = type, Number = number, CreatedDate = Now() }.ToJson());
        }
        rewards["giftBoxes"] = boxes;
        return rewards;
    }

    private Reply UpdateUsername(Request request)
    {
        return WithUser(request, user =>
        {
            string name = request.Field("username");
            if (string.IsNullOrEmpty(name) || users.Values.Any(o => o != user && o.Username == name))
            {
                return Reply.Error("USERNAME_ALREADY_EXISTS");
            }
            user.Username = name;
            return Reply.Empty();
        });
    }

    private Reply UpdateSex(Request request)
    {
        return WithUser(request, user =>
        {
            string sex = request.Field("sex");
            if (sex != "Male" && sex != "Female" && sex != "None")
            {
                return Reply.Error("UNKNOWN_ERROR");
            }
            user.Sex = sex;
            return Reply.Empty();
        });
    }

    private Reply UpdateTutorialState(Request request)
    {
        return WithUser(request, user =>
        {
            foreach (string flag in new[] { "passTutorial", "unlockPhantomKeyCard", "unlockPurpleCard", "waitingWorldBossTutorial", "finishInGameTutorial", "unlockWorldBoss", "passChapter1" })
            {
                if (request.Has(flag))
                {
                    user.TutorialFlags[flag] = request.Int(flag) == 1;
                }
            }
            if (request.Has("tutorialState"))
            {
                user.TutorialState = request.Field("tutorialState");
            }
            return Reply.Empty();
        });
    }

    /// <summary>Once per user: the first card-drop base form of each instrument the tutorial's band takes
    /// (String, Percussion, Wind), seated in no deck: the player seats them.</summary>
    private Reply GetStartCharacters(Request request)
    {
        return WithInventory(request, user =>
        {
            if (user.StartCharactersReceived)
            {
                return Reply.Error("ITEM_OUT_OF_STOCK");
            }
            user.StartCharactersReceived = true;
            JsonArray given = new JsonArray();
            foreach (string instrument in new[] { "String", "Percussion", "Wind" })
            {
                CharacterRow row = tables.Characters.Values.Where(c => c.ParentId == 0 && c.CardDrop && c.Instrument == instrument).OrderBy(c => c.Id).First();
                given.Add(AddCharacter(user, row.Id).ToJson());
            }
            return Reply.Json(new JsonObject { ["characters"] = given, ["diamonds"] = 0 });
        });
    }

    private Reply GetStartDiamonds(Request request)
    {
        return WithUser(request, user =>
        {
            int diamonds = user.StartDiamondsReceived ? 0 : tables.ServerInt("rewards", "startDiamonds");
            user.StartDiamondsReceived = true;
            user.Diamonds += diamonds;
            return Reply.Json(new JsonObject { ["diamonds"] = diamonds });
        });
    }

    private Reply NewAdsRewardSession(Request request)
    {
        return WithUser(request, user =>
        {
            string session = Guid.NewGuid().ToString("N");
            user.AdsSessions.Add(session);
            return Reply.Json(new JsonObject { ["sessionId"] = session });
        });
    }

    /// <summary>A session counts once, with the client's AdsRewardTokenGenerator token (user id + session
    /// hashed with the user's salt).</summary>
    private Reply AdsReward(Request request, bool chips)
    {
        return WithUser(request, user =>
        {
            string session = request.Field("sessionId");
            if (session == null || !user.AdsSessions.Contains(session))
            {
                return Reply.Error("GAME_SESSION_DOES_NOT_EXISTS");
            }
            if (request.Field("token") != TokenGenerator.Generate(user.UserId + session, UserSalt(user.UserId)))
            {
                return Reply.Error("INVALID_HASH");
            }
            user.AdsSessions.Remove(session);
            if (chips)
            {
                user.Chips += tables.ServerInt("rewards", "adsChips");
                return Reply.Json(new JsonObject { ["chips"] = user.Chips });
            }
            user.Diamonds += tables.ServerInt("rewards", "adsDiamonds");
            return Reply.Json(new JsonObject { ["diamonds"] = user.Diamonds });
        });
    }

    private Reply GetRateUsReward(Request request)
    {
        return WithUser(request, user =>
        {
            // Paid once; later asks get 0, which the result screen takes as already rewarded.
            int diamonds = user.RateUsRewarded ? 0 : tables.ServerInt("rewards", "rateUsDiamonds");
            user.RateUsRewarded = true;
            user.Diamonds += diamonds;
            return Reply.Json(new JsonObject { ["diamonds"] = diamonds });
        });
    }

    private OwnedCharacter AddCharacter(UserState user, int detailId)
    {
        OwnedCharacter character = new OwnedCharacter
        {
            Id = NextId(), DetailId = detailId, NextLevelExp = CharacterNextLevelExp(1), Genre = 1 << ((detailId - 1) % 4), CreatedDate = Now()
        };
        user.Characters[character.Id] = character;
        user.CharacterGallery.Add(detailId);
        return character;
    }

    private OwnedPhantomKey AddPhantomKey(UserState user, int detailId)
    {
        OwnedPhantomKey key = new OwnedPhantomKey { Id = NextId(), DetailId = detailId, Durability = tables.Enemies[detailId].Durability, CreatedDate = Now() };
        user.PhantomKeys[key.Id] = key;
        user.PhantomKeyGallery.Add(detailId);
        return key;
    }

    /// <summary>Start stats grow with the baton's stars; the box model follows the stars too.</summary>
    private OwnedBaton AddBaton(UserState user, int detailId)
    {
        int stars = tables.Batons[detailId].Stars;
        string[] models = { "COPPER_BOX", "SILVER_BOX", "GOLD_BOX", "EPIC_BOX" };
        OwnedBaton baton = new OwnedBaton
        {
            Id = NextId(), DetailId = detailId, Atk = 50 * stars, Rec = 20 * stars, Hp = 100 * stars, Critical = 0.01f * stars,
            Sell = 100 * stars, BoxModel = models[Math.Min(stars, models.Length) - 1], CreatedDate = Now()
        };
        user.Batons[baton.Id] = baton;
        return baton;
    }

    private ItemSlot AddItem(UserState user, int itemId, int number)
    {
        ItemSlot slot;
        if (!user.Items.TryGetValue(itemId, out slot))
        {
            slot = new ItemSlot { Id = NextId(), ItemId = itemId };
            user.Items[itemId] = slot;
        }
        slot.Number += number;
        return slot;
    }

    private GiftBoxEntry AddGiftBox(UserState user, string type, int itemId, int number)
    {
        GiftBoxEntry box = new GiftBoxEntry { Id = NextId(), Type = type, ItemId = itemId, Number = number, CreatedDate = Now() };
        user.GiftBoxes[box.Id] = box;
        user.NewGiftBoxes.Add(box.Id);
        return box;
    }

    private static int CharacterNextLevelExp(int level)
    {
        return 50 * level;
    }
}
