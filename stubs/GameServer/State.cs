// Plain stand-in for the game's server (not the real service): the in-memory state of each user (currencies,
// stamina, inventory, friends, gift boxes, progress, decks, tutorial state, name, sex, language) and the JSON
// shapes the client's DataManager parses from it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

public sealed class OwnedCharacter
{
    public int Id;
    public int DetailId;
    public int Level = 1;
    public int Exp;
    public int NextLevelExp;
    public int Genre;
    public long CreatedDate;
    /// <summary>Deck id and instrument (MusicalInstrument value) of each deck the character sits in.</summary>
    public List<int[]> DeckPositions = new List<int[]>();

    public JsonObject ToJson()
    {
        JsonArray positions = new JsonArray();
        foreach (int[] p in DeckPositions)
        {
            positions.Add(new JsonObject { ["deckId"] = p[0], ["type"] = p[1] });
        }
        return new JsonObject
        {
            ["id"] = Id, ["detailId"] = DetailId, ["level"] = Level, ["exp"] = Exp, ["nextLevelExp"] = NextLevelExp,
            ["deckPositions"] = positions, ["createdDate"] = CreatedDate, ["genre"] = Genre
        };
    }
}

public sealed class OwnedBaton
{
    public int Id;
    public int DetailId;
    public int Atk;
    public int Rec;
    public int Hp;
    public float Critical;
    public int Level = 1;
    public int Sell;
    public string BoxModel;
    public long CreatedDate;
    public HashSet<int> Decks = new HashSet<int>();

    public JsonObject ToJson()
    {
        return new JsonObject
        {
            ["id"] = Id, ["detailId"] = DetailId, ["atk"] = Atk, ["rec"] = Rec, ["hp"] = Hp, ["critical"] = Critical,
            ["level"] = Level, ["sell"] = Sell, ["boxModel"] = BoxModel, ["createdDate"] = CreatedDate,
            ["options"] = new JsonArray(), ["decks"] = new JsonArray(Decks.Select(d => (JsonNode)d).ToArray())
        };
    }
}

public sealed class OwnedPhantomKey
{
    public int Id;
    public int DetailId;
    public int Level = 1;
    public int Durability;
    public long CreatedDate;
    public HashSet<int> Decks = new HashSet<int>();

    public JsonObject ToJson()
    {
        return new JsonObject
        {
            ["id"] = Id, ["phantomKey"] = DetailId, ["level"] = Level, ["durability"] = Durability, ["createdDate"] = CreatedDate,
            ["decks"] = new JsonArray(Decks.Select(d => (JsonNode)d).ToArray())
        };
    }
}

public sealed class ItemSlot
{
    public int Id;
    public int ItemId;
    public int Number;

    public JsonObject ToJson()
    {
        return new JsonObject { ["id"] = Id, ["item"] = ItemId, ["number"] = Number };
    }
}

/// <summary>A gift box; Type is a GiftBoxType name, ItemId the details id of what it holds.</summary>
public sealed class GiftBoxEntry
{
    public int Id;
    public string Type;
    public int ItemId;
    public int Number;
    public long CreatedDate;

    public JsonObject ToJson()
    {
        return new JsonObject { ["id"] = Id, ["type"] = Type, ["itemId"] = ItemId, ["number"] = Number, ["createdDate"] = CreatedDate };
    }
}

/// <summary>A battle between Play and StagePassed.</summary>
public sealed class Session
{
    public string Kind;
    public StageRow Stage;
    public int EventId;
    public string Secret;
    public long Expires;
    public string FeaturingId;
    public int Deck;
    /// <summary>The enemy details id of each round.</summary>
    public List<int> EnemyDetails = new List<int>();
    /// <summary>Round and DropItemType value of what the battle drops.</summary>
    public List<int[]> Drops = new List<int[]>();
}

public sealed class UserState
{
    public string UserId;
    public string Username = "GUEST";
    public string Language;
    public string Zone;
    public string Sex = "Male";
    public int Level = 1;
    public int Exp;
    public int NextLevelExp = 100;
    public int Coins;
    public int Diamonds;
    public int Chips;
    public int Stamina;
    public DateTime StaminaTime;
    public int MaxStamina;
    public int LeaderboardStamina;
    public DateTime LeaderboardStaminaTime;
    public int MaxLeaderboardStamina;
    public int MaxWeight;
    public int FriendsLimit;
    public int DecksLimit;
    public int MaxReputation;
    public int ExtraReputation;
    public int SecondsPerStamina;
    public int SecondsPerLeaderboardStamina;
    public int HighestCombo;
    public int SharedCharacterId;
    public int DiamondsSpent;
    public int WorldBossScore;
    public int WorldBossDamage;
    public int ComboPerMinute;
    public float BatonLevelUpSuccessRateBonus;
    public bool RateUsRewarded;
    public bool StartCharactersReceived;
    public bool StartDiamondsReceived;
    public bool SpecialRewardsPaid;
    public bool Tester;
    public HashSet<int> Decks = new HashSet<int>();

    public readonly Dictionary<int, OwnedCharacter> Characters = new Dictionary<int, OwnedCharacter>();
    public readonly Dictionary<int, OwnedBaton> Batons = new Dictionary<int, OwnedBaton>();
    public readonly Dictionary<int, OwnedPhantomKey> PhantomKeys = new Dictionary<int, OwnedPhantomKey>();
    /// <summary>Item details id to its slot.</summary>
    public readonly Dictionary<int, ItemSlot> Items = new Dictionary<int, ItemSlot>();
    public readonly Dictionary<int, GiftBoxEntry> GiftBoxes = new Dictionary<int, GiftBoxEntry>();
    public readonly HashSet<int> AlternativeBgms = new HashSet<int>();
    public readonly HashSet<int> CharacterGallery = new HashSet<int>();
    public readonly HashSet<int> PhantomKeyGallery = new HashSet<int>();
    /// <summary>Gift boxes not yet announced by a sync with NEW_GIFT_BOXES.</summary>
    public readonly List<int> NewGiftBoxes = new List<int>();
    /// <summary>The *Rewarded answers of the seasons that ended since the user's last sync.</summary>
    public readonly JsonObject Rewarded = new JsonObject();

    public readonly HashSet<string> Friends = new HashSet<string>();
    /// <summary>Ids of the users whose friend requests wait for this user.</summary>
    public readonly List<string> FriendRequests = new List<string>();
    public int PendingFeaturingPoint;

    public int LastPassedStageId;
    public int LastPassedStageGlobalSequence;
    public readonly Dictionary<int, int> SideStoryProgress = new Dictionary<int, int>();
    public readonly Dictionary<int, int> DailyEventProgress = new Dictionary<int, int>();
    public readonly Dictionary<int, int> SeasonEventProgress = new Dictionary<int, int>();
    public readonly Dictionary<int, int> UnlockableEventProgress = new Dictionary<int, int>();
    public readonly HashSet<int> OneTimeEventCompleted = new HashSet<int>();

    public string TutorialState = "Initial";
    public readonly Dictionary<string, bool> TutorialFlags = new Dictionary<string, bool>();

    public Session Session;
    public DateTime LastDailyReward;
    public int LoginDaysCount;
    public readonly HashSet<string> AdsSessions = new HashSet<string>();
    public JsonArray RandomShop;
    public DateTime RandomShopDay;
    public string PendingTransaction;
    public int PendingProduct;

    public JsonObject InventoryJson()
    {
        return new JsonObject
        {
            ["characters"] = new JsonArray(Characters.Values.Select(c => (JsonNode)c.ToJson()).ToArray()),
            ["batons"] = new JsonArray(Batons.Values.Select(b => (JsonNode)b.ToJson()).ToArray()),
            ["phantomKeyCards"] = new JsonArray(PhantomKeys.Values.Select(k => (JsonNode)k.ToJson()).ToArray()),
            ["giftBoxes"] = new JsonArray(GiftBoxes.Values.Select(g => (JsonNode)g.ToJson()).ToArray()),
            ["itemSlots"] = new JsonArray(Items.Values.Where(s => s.Number > 0).Select(s => (JsonNode)s.ToJson()).ToArray()),
            ["alternativeBgms"] = new JsonArray(AlternativeBgms.Select(id => (JsonNode)new JsonObject { ["id"] = id }).ToArray()),
            ["characterGallery"] = new JsonArray(CharacterGallery.Select(id => (JsonNode)id).ToArray()),
            ["phantomKeyGallery"] = new JsonArray(PhantomKeyGallery.Select(id => (JsonNode)id).ToArray())
        };
    }

    public JsonObject ProgressJson()
    {
        JsonObject json = new JsonObject
        {
            ["lastPassedStageId"] = LastPassedStageId,
            ["lastPassedStageGlobalSequence"] = LastPassedStageGlobalSequence,
            ["currentStageId"] = LastPassedStageId,
            ["sideStoryProgress"] = Map(SideStoryProgress),
            ["dailyEventProgress"] = Map(DailyEventProgress),
            ["unlockableEventProgress"] = Map(UnlockableEventProgress),
            ["seasonEventProgress"] = Map(SeasonEventProgress),
            ["oneTimeEventCompleted"] = new JsonArray(OneTimeEventCompleted.Select(id => (JsonNode)id).ToArray())
        };
        json["hash"] = TokenGenerator.CreateHash(json.ToJsonString());
        return json;
    }

    public JsonObject UserJson()
    {
        return new JsonObject
        {
            ["username"] = Username, ["level"] = Level, ["exp"] = Exp, ["nextLevelExp"] = NextLevelExp,
            ["maxStamina"] = MaxStamina, ["maxLeaderboardStamina"] = MaxLeaderboardStamina, ["maxWeight"] = MaxWeight,
            ["maxReputation"] = MaxReputation, ["extraReputation"] = ExtraReputation, ["friendsLimit"] = FriendsLimit,
            ["decksLimit"] = DecksLimit, ["coins"] = Coins, ["chips"] = Chips, ["diamonds"] = Diamonds,
            ["secondsPerStamina"] = SecondsPerStamina, ["secondsPerLeaderboardStamina"] = SecondsPerLeaderboardStamina,
            ["batonLevelUpSuccessRateBonus"] = BatonLevelUpSuccessRateBonus, ["highestCombo"] = HighestCombo,
            ["sharedCharacterId"] = SharedCharacterId, ["decks"] = new JsonArray(Decks.Select(d => (JsonNode)d).ToArray()),
            ["sex"] = Sex, ["rateUsRewarded"] = RateUsRewarded, ["passMaintenanceMode"] = Tester
        };
    }

    /// <summary>The user as others see them (friend lists, featurings, leaderboards).</summary>
    public JsonObject FriendJson(bool isFriend)
    {
        JsonObject json = new JsonObject { ["userId"] = UserId, ["username"] = Username, ["level"] = Level, ["isFriend"] = isFriend };
        OwnedCharacter shared = SharedCharacter();
        if (shared != null)
        {
            json["shared"] = shared.ToJson();
        }
        return json;
    }

    /// <summary>Credits coins, chips or diamonds by their gift box type; false for any other type.</summary>
    public bool AddCurrency(string type, int number)
    {
        switch (type)
        {
            case "COINS":
                Coins += number;
                return true;
            case "CHIPS":
                Chips += number;
                return true;
            case "DIAMONDS":
                Diamonds += number;
                return true;
        }
        return false;
    }

    /// <summary>The character the user shared; null when none is.</summary>
    public OwnedCharacter SharedCharacter()
    {
        OwnedCharacter shared;
        Characters.TryGetValue(SharedCharacterId, out shared);
        return shared;
    }

    private static JsonObject Map(Dictionary<int, int> map)
    {
        JsonObject json = new JsonObject();
        foreach (KeyValuePair<int, int> pair in map)
        {
            json[pair.Key.ToString()] = pair.Value;
        }
        return json;
    }
}
