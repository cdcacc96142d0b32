/*
 * Holds the player's profile and settings as a singleton that is created on first access. Most
 * properties read and write ObscuredPrefs keys directly, so each get returns what is stored and
 * each set writes to it. A few values, namely the user id, Android register code, Facebook id and
 * user progress, are cached in fields after the first read and updated together with their key on
 * set. Stamina and leaderboard stamina live only in memory, are clamped to stored maxima, and
 * raise change events after they are stored. File helpers decrypt patch data with a salt derived
 * from UserId, so SyncNewUser must re-encrypt those files before it switches UserId.
 */
using System.Collections.Generic;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using System.IO;
using System;
using Common.Cryptography;
using UnityEngine;

[Serializable]
public class Player
{
    public const string USERNAME = "username";
    /// <summary>
    /// Only the presence of this key matters: outside the editor and debug builds, IsTester is true
    /// when the key exists, whatever its value.
    /// </summary>
    public const string TESTER_ID = "testerId";
    /// <summary>
    /// Created lazily by Instance. The constructor loads nothing, so every property reads prefs on
    /// demand.
    /// </summary>
    private static Player instance;
    /// <summary>
    /// Null means the id has not been loaded yet. UserId fills it on first read and overwrites it
    /// on set.
    /// </summary>
    private string cachedUserId;
    private string androidRegisterCode;
    private string facebookId;
    /// <summary>
    /// Kept only in memory and never written to prefs here. The Stamina setter keeps it within
    /// 0..MaxStamina.
    /// </summary>
    private ObscuredInt stamina;
    private ObscuredInt leaderboardStamina;
    /// <summary>
    /// Display mirrors used by IsStaminaFull, IsLeaderboardStaminaFull and StaminaPercent. A max
    /// mirror of 0 means it has not been loaded yet, and those getters then read it from prefs.
    /// </summary>
    private int staminaDisplay;
    private int maxStaminaDisplay;
    private int leaderboardStaminaDisplay;
    private int maxLeaderboardStaminaDisplay;
    private float remainingSeconds;
    private float remainingLeaderboardSeconds;
    private Sex playerSex;
    private InGameTutorialController.State tutorialState;
    /// <summary>
    /// Null until the UserProgress getter first runs, and reset to null when UserProgress is set to
    /// null.
    /// </summary>
    private UserProgress cachedUserProgress;
    /// <summary>
    /// Static and shared by every Player. It stays null until it is loaded from prefs or the first
    /// SetSelectedAlternativeBgm call creates it.
    /// </summary>
    private static Dictionary<Region, string> selectedAlternativeBgms;

    /// <summary>
    /// The setters raise these only when the stored value actually changes and at least one handler
    /// is subscribed.
    /// </summary>
    public event Action<Player> onStaminaChangedListeners;
    public event Action<Player> onLeaderboardStaminaChangedListeners;
    public event Action<Player> onDiamondChangedListeners;

    public Player()
    {
    }

    //Singleton
    public static Player Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new Player();
            }

            return instance;
        }
    }

    /// <summary>
    /// Setters in this class only hand values to ObscuredPrefs. Call this to write pending prefs to
    /// storage.
    /// </summary>
    public static void Save()
    {
        ObscuredPrefs.Save();
    }

    /// <summary>
    /// Returns the stored resource for a region, or null when nothing is stored or the region has
    /// no entry. For example, with a stored map {Forest: "a"}, asking for Forest gives "a" and
    /// asking for any other region gives null.
    /// </summary>
    public static string GetSelectedAlternativeBgm(Region region)
    {
        // The stored string is parsed only while the map is still null. After that, lookups use
        // memory, so later edits to this key made elsewhere are not seen.
        if (selectedAlternativeBgms == null && ObscuredPrefs.HasKey("__SelectedAlternativeBgm"))
        {
            selectedAlternativeBgms = Storage.Deserialize<Dictionary<Region, string>>(
                ObscuredPrefs.GetString("__SelectedAlternativeBgm")
            );
        }

        string lastSelectedAlternative;
        if (selectedAlternativeBgms != null && selectedAlternativeBgms.TryGetValue(region, out lastSelectedAlternative))
        {
            return lastSelectedAlternative;
        }

        return null;
    }

    /// <summary>
    /// A null or empty resource returns at once, so this method cannot clear or blank out a
    /// region's entry.
    /// </summary>
    public static void SetSelectedAlternativeBgm(Region region, string alternativeBgmResource)
    {
        if (string.IsNullOrEmpty(alternativeBgmResource))
        {
            return;
        }

        // Called only for its side effect of loading the stored map. Without it, the new entry
        // would go into a fresh one-entry map and overwrite every saved region.
        GetSelectedAlternativeBgm(region);

        if (selectedAlternativeBgms == null)
        {
            selectedAlternativeBgms = new Dictionary<Region, string>();
        }

        selectedAlternativeBgms[region] = alternativeBgmResource;

        // The whole map is serialized and stored on every call, not just the changed region.
        ObscuredPrefs.SetString(
            "__SelectedAlternativeBgm",
            Storage.SerializeToString(selectedAlternativeBgms)
        );
    }

    /// <summary>
    /// Editor and debug builds always count as testers, whatever is stored.
    /// </summary>
    public static bool IsTester
    {
        get
        {
            if (Application.isEditor || Debug.isDebugBuild)
            {
                return true;
            }

            return ObscuredPrefs.HasKey(TESTER_ID);
        }
    }

    /// <summary>
    /// Although this is an instance property, the flag lives in global prefs, so every Player
    /// shares it.
    /// </summary>
    public bool IsPassMaintenanceMode
    {
        get { return ObscuredPrefs.GetBool("__PassMaintenanceMode"); }
        set { ObscuredPrefs.SetBool("__PassMaintenanceMode", value); }
    }

    public int FriendsCount
    {
        get { return ObscuredPrefs.GetInt("__FriendsCount", 0); }
        set { ObscuredPrefs.SetInt("__FriendsCount", value); }
    }

    public int FriendRequestsCount
    {
        get { return ObscuredPrefs.GetInt("__FriendRequestsCount", 0); }
        set { ObscuredPrefs.SetInt("__FriendRequestsCount", value); }
    }

    public int TempFriendRequestsCount
    {
        get { return ObscuredPrefs.GetInt("__TempFriendRequestsCount", 0); }
        set { ObscuredPrefs.SetInt("__TempFriendRequestsCount", value); }
    }

    public bool IsRateUsRewarded
    {
        get { return ObscuredPrefs.GetBool("__rateUsReward", false); }
        set { ObscuredPrefs.SetBool("__rateUsReward", value); }
    }

    public string InventoryHash
    {
        get { return ObscuredPrefs.GetString(Keys.InventoryHashField); }
        set { ObscuredPrefs.SetString(Keys.InventoryHashField, value); }
    }

    /// <summary>
    /// Both sides come from prefs. If FriendsLimit was never set it reads as 0, so any count counts
    /// as full.
    /// </summary>
    public bool IsFriendsFull
    {
        get { return (FriendsCount >= FriendsLimit); }
    }

    public static PaymentPlatform PaymentPlatform
    {
        get
        {
            // The editor check comes before the platform switch, so running in the editor on any
            // host gives the editor test platform.
            if (Application.isEditor)
            {
                return PaymentPlatform.EDTIOR_TEST;
            }

            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return PaymentPlatform.GOOGLE_PLAY_STORE;
                case RuntimePlatform.IPhonePlayer:
                    return PaymentPlatform.APPLE_APP_STORE;
                // Any platform other than Android or iPhone throws InvalidOperationException
                // instead of returning a value.
                default:
                    throw new InvalidOperationException("unknown playment platform for " + Application.platform);
            }
        }
    }

    /// <summary>
    /// The order matters. Re-encryption decrypts with the current user's salt and encrypts with the
    /// new one, so UserId may change only afterwards. Swapping these steps would decrypt with the
    /// wrong salt.
    /// </summary>
    public static void SyncNewUser(string newUserId)
    {
        ReEncryptInDirectory(newUserId, Keys.PatchPath);
        
        Player.Instance.UserId = newUserId;
        CacheManager.ClearAll();
    }

    /// <summary>
    /// Walks the tree depth first, handling a directory's files before descending into its
    /// subdirectories. Directory.GetFiles throws if the path does not exist.
    /// </summary>
    private static void ReEncryptInDirectory(string newUserId, string path)
    {
        string[] files = Directory.GetFiles(path);
        for (int i = 0; i < files.Length; i++)
        {
            ReEncryptFile(newUserId, files[i]);
        }

        string[] subdirectories = Directory.GetDirectories(path);
        for (int i = 0; i < subdirectories.Length; i++)
        {
            ReEncryptInDirectory(newUserId, subdirectories[i]);
        }
    }

    private static void ReEncryptFile(string newUserId, string path)
    {
        // Only files without an extension are treated as encrypted data. For example, "items" is
        // re-encrypted while "items.png" is left untouched.
        if (string.IsNullOrEmpty(Path.GetExtension(path)))
        {
            Debug.Log("descripting, file:" + path);

            // Still decrypts under the old user's salt, because UserId has not been changed yet at
            // this point.
            string data = DecryptFile(path);

            // Rewrites the file in place with the same secret and IV but with the salt generated
            // for the new user id.
            AES.EncryptToFile(
                path,
                data,
                Server.Secret,
                UserSaltGenerator.Generate(newUserId),
                Server.IV
            );
        }
    }

    /// <summary>
    /// Uses the same secret, IV and UserId-derived salt as DecryptFile and DecryptFileToBytes.
    /// Files written here are read back with matching parameters only while UserId is unchanged,
    /// unless SyncNewUser re-encrypts them.
    /// </summary>
    public static void EncryptToFile(string filepath, byte[] data)
    {
        AES.EncryptToFile(filepath, data, Server.Secret, Player.Instance.Salt, Server.IV);
    }

    public static string DecryptFile(string filepath)
    {
        if (Application.isEditor)
        {
            Debug.Log("decrypting:" + filepath);
        }

        return AES.DecryptFile(filepath, Server.Secret, Player.Instance.Salt, Server.IV);
    }

    public static byte[] DecryptFileToBytes(string filepath)
    {
        return AES.DecryptFileToBytes(filepath, Server.Secret, Player.Instance.Salt, Server.IV);
    }

    public static string Decrypt(string cipherText)
    {
        return AES.Decrypt(cipherText, Server.Secret, Player.Instance.Salt, Server.IV);
    }

    /// <summary>
    /// Decrypts the whole file to text, then splits it into records of fieldsCount fields using the
    /// delimiter, which defaults to '|'.
    /// </summary>
    public static FieldSet[] ParseEncryptedFile(string filepath, int fieldsCount, char delimiter = '|')
    {
        string textData = DecryptFile(filepath);
        return SeparateValueFileReader.Split(textData, fieldsCount, delimiter);
    }

    /// <summary>
    /// The language folder comes from LanguageCode. A missing file yields an empty dictionary
    /// instead of an exception, so callers must handle absent text.
    /// </summary>
    public static Dictionary<int, string> ParseLocalizeFile(string filename, char delimiter = '|')
    {
        string filepath = Keys.GetPatchI18nFilePath(filename, LanguageCode);

        if (!File.Exists(filepath))
        {
            return new Dictionary<int, string>(0);
        }

        FieldSet[] fieldSets = ParseEncryptedFile(filepath, 2, delimiter);
        var result = new Dictionary<int, string>(fieldSets.Length);

        for (int i = 0; i < fieldSets.Length; i++)
        {
            int itemId = fieldSets[i].GetInt(0);
            string itemName = fieldSets[i].GetString(1);

            // Assigning through the indexer means a repeated id keeps its last row. For example,
            // rows "5|Sword" then "5|Blade" give {5: "Blade"}.
            result[itemId] = itemName;
        }

        return result;
    }

    /// <summary>
    /// Widens the float to double and rounds to three decimals, with midpoints rounded away from
    /// zero. For example, 0.0625f gives 0.063, where banker's rounding would give 0.062.
    /// </summary>
    public static double RoundPercent(float percent)
    {
        return Math.Round(percent, 3, MidpointRounding.AwayFromZero);
    }

    /// <summary>
    /// Re-parses the stored list on every call, so calling this inside a loop parses it once per
    /// item.
    /// </summary>
    public bool IsKnownItem(ItemDetails itemDetails)
    {
        return KnownItems.Contains(itemDetails.id);
    }

    /// <summary>
    /// Builds a new set from the comma-separated prefs value on each access. Changes to the
    /// returned set are not saved unless written back, as AddKnownItems does. A missing or empty
    /// value gives an empty set, and a non-numeric entry makes int.Parse throw FormatException.
    /// </summary>
    private HashSet<int> KnownItems
    {
        get
        {
            var knownItems = new HashSet<int>();
            if (ObscuredPrefs.HasKey("__knownItems"))
            {
                string knownItemIdsValue = ObscuredPrefs.GetString("__knownItems");
                if (!string.IsNullOrEmpty(knownItemIdsValue))
                {
                    string[] itemIds = knownItemIdsValue.Split(',');
                    for (int i = 0; i < itemIds.Length; i++)
                    {
                        knownItems.Add(int.Parse(itemIds[i]));
                    }
                }
            }

            return knownItems;
        }
    }

    public static string LanguageCode
    {
        get
        {
            // Any language not listed here falls back to "en", which also selects the English
            // localization files.
            switch (Localization.language)
            {
                case "Thai":
                    return "th";
                case "Chinese":
                    return "zh";
                case "Japanese":
                    return "ja";
                default:
                    return "en";
            }
        }
    }


    /// <summary>
    /// Merges the item ids into the stored list. For example, stored "3,7" plus items 7 and 9 grows
    /// the count from 2 to 3 and writes all three ids.
    /// </summary>
    public void AddKnownItems(List<ItemDetails> items)
    {
        var knownItems = KnownItems;
        int oldKnownItemCount = knownItems.Count;

        for (int i = 0; i < items.Count; i++)
        {
            ItemDetails item = items[i];
            knownItems.Add(item.id);
        }

        // Writes only when the set grew, so an empty list or only already-known ids causes no
        // prefs write. The written order follows HashSet enumeration.
        if (knownItems.Count > oldKnownItemCount)
        {
            string[] knownItemsIds = new string[knownItems.Count];
            int index = 0;
            foreach (int itemId in knownItems)
            {
                knownItemsIds[index] = itemId.ToString();
                index++;
            }

            ObscuredPrefs.SetString("__knownItems", String.Join(",", knownItemsIds));
        }
    }

    public int BuyBackPrice
    {
        get { return ObscuredPrefs.GetInt("__buyBackPrice"); }
        set { ObscuredPrefs.SetInt("__buyBackPrice", value); }
    }

    /// <summary>
    /// Reads false when the key is absent. The unlock, tutorial and chapter flags below use the
    /// same HasKey guard.
    /// </summary>
    public bool IsNeverShowRatePopUp
    {
        get
        {
            if (ObscuredPrefs.HasKey("__IsNeverShowRatePopUp"))
            {
                return ObscuredPrefs.GetBool("__IsNeverShowRatePopUp");
            }
            return false;
        }
        set { ObscuredPrefs.SetBool("__IsNeverShowRatePopUp", value); }
    }

    public bool IsUnlockWorldBoss
    {
        get
        {
            if (ObscuredPrefs.HasKey("__IsUnlockWorldBoss"))
            {
                return ObscuredPrefs.GetBool("__IsUnlockWorldBoss");
            }
            return false;
        }
        set { ObscuredPrefs.SetBool("__IsUnlockWorldBoss", value); }
    }
    public bool IsUnlockPhantomKeyCard
    {
        get
        {
            if (ObscuredPrefs.HasKey("__isUnlockPhantomKeyCard"))
            {
                return ObscuredPrefs.GetBool("__isUnlockPhantomKeyCard");
            }
            return false;
        }
        set { ObscuredPrefs.SetBool("__isUnlockPhantomKeyCard", value); }
    }
    public bool IsUnlockPurpleCard
    {
        get
        {
            if (ObscuredPrefs.HasKey("__isUnlockPurpleCard"))
            {
                return ObscuredPrefs.GetBool("__isUnlockPurpleCard");
            }
            return false;
        }
        set { ObscuredPrefs.SetBool("__isUnlockPurpleCard", value); }
    }
    public bool IsWaitingWorldBossTutorial
    {
        get
        {
            if (ObscuredPrefs.HasKey("__isWaitingWorldBossTutorial"))
            {
                return ObscuredPrefs.GetBool("__isWaitingWorldBossTutorial");
            }
            return false;
        }
        set { ObscuredPrefs.SetBool("__isWaitingWorldBossTutorial", value); }
    }
    public bool IsFinishInGameTutorial
    {
        get
        {
            if (ObscuredPrefs.HasKey("__isFinishInGameTutorial"))
            {
                return ObscuredPrefs.GetBool("__isFinishInGameTutorial");
            }
            return false;
        }
        set { ObscuredPrefs.SetBool("__isFinishInGameTutorial", value); }
    }


    public bool IsPassChapter1
    {
        get
        {
            if (ObscuredPrefs.HasKey("__isPassChapter1"))
            {
                return ObscuredPrefs.GetBool("__isPassChapter1");
            }
            return false;
        }
        set { ObscuredPrefs.SetBool("__isPassChapter1", value); }
    }
    public bool IsPassTutorial
    {
        get
        {
            if (ObscuredPrefs.HasKey("__isPassTutorial"))
            {
                return ObscuredPrefs.GetBool("__isPassTutorial");
            }
            return false;
        }
        set { ObscuredPrefs.SetBool("__isPassTutorial", value); }
    }

    /// <summary>
    /// Stored as the enum name string. When the key is absent, this returns Initial.
    /// </summary>
    public InGameTutorialController.State TutorialState
    {
        get
        {
            if (ObscuredPrefs.HasKey("__tutorialState"))
            {
                return EnumHelper.Parse<InGameTutorialController.State>(ObscuredPrefs.GetString("__tutorialState"));
            }
            return InGameTutorialController.State.Initial;
        }
        set { ObscuredPrefs.SetString("__tutorialState", value.ToString()); }
    }

    /// <summary>
    /// Stored as the enum name string. When the key is absent, this returns Male.
    /// </summary>
    public Sex PlayerSex
    {
        get
        {
            if (ObscuredPrefs.HasKey("__sex"))
            {
                return EnumHelper.Parse<Sex>(ObscuredPrefs.GetString("__sex"));
            }
            return Sex.Male;
        }
        set { ObscuredPrefs.SetString("__sex", value.ToString()); }
    }

    /// <summary>
    /// Stored as a comma-separated list under "decks", a key without the "__" prefix. Each get
    /// returns a new set, so changes must be assigned back through the setter to persist.
    /// </summary>
    public HashSet<int> Decks
    {
        get
        {
            string deckValue = ObscuredPrefs.GetString("decks", null);
            if (!string.IsNullOrEmpty(deckValue))
            {
                string[] deckIds = deckValue.Split(',');
                HashSet<int> decks = new HashSet<int>();
                
                for (int i = 0; i < deckIds.Length; i++)
                {
                    decks.Add(int.Parse(deckIds[i]));
                }
                return decks;
            }
             
            return new HashSet<int>();
        }
        // An empty set stores an empty string, which the getter reads back as an empty set. A null
        // value throws on value.Count.
        set
        {
            string[] deckIds = new string[value.Count];
            int index = 0;
            foreach (var deckItemId in value)
            {
                deckIds[index] = deckItemId.ToString();
                index++;
            }
            ObscuredPrefs.SetString("decks", string.Join(",", deckIds));
        }
    }

    public int HighestCombo
    {
        get { return ObscuredPrefs.GetInt("__highestCombo"); }
        set { ObscuredPrefs.SetInt("__highestCombo", value); }
    }

    /// <summary>
    /// Parsed once and then cached. Mutating the returned object changes the cache but not prefs
    /// until it is assigned back.
    /// </summary>
    public UserProgress UserProgress
    {
        get
        {
            if (cachedUserProgress == null)
            {
                if (ObscuredPrefs.HasKey("__userProgress"))
                {
                    string userProgressValue = ObscuredPrefs.GetString("__userProgress");
                    cachedUserProgress = UserProgress.FromJSON(userProgressValue);
                }
                else
                {
                    cachedUserProgress = new UserProgress();
                }
            }

            return cachedUserProgress;
        }

        set
        {
            if (value != null)
            {
                ObscuredPrefs.SetString("__userProgress", value.ToJSON());
                cachedUserProgress = value;
            }
            else
            {
                // Clearing also drops the cache, so the next get returns a fresh UserProgress.
                ObscuredPrefs.DeleteKey("__userProgress");
                cachedUserProgress = null;
            }
        }
    }

    /// <summary>
    /// The getter is private, so this value is read only through TotalReputation.
    /// </summary>
    public int MaxReputation
    {
        private get { return ObscuredPrefs.GetInt("__maxReputation"); }
        set { ObscuredPrefs.SetInt("__maxReputation", value); }
    }

    public int ExtraReputation
    {
        get { return ObscuredPrefs.GetInt("__extraReputation", 0); }
        set { ObscuredPrefs.SetInt("__extraReputation", value); }
    }

    /// <summary>
    /// Sums the two stored values. For example, 120 max plus 30 extra gives 150.
    /// </summary>
    public int TotalReputation
    {
        get { return (MaxReputation + ExtraReputation); }
    }

    /// <summary>
    /// Recomputed from UserId on every access, so the salt changes as soon as UserId is set.
    /// </summary>
    public string Salt
    {
        get { return UserSaltGenerator.Generate(UserId); }
    }

    public int Diamonds
    {
        get { return ObscuredPrefs.GetInt("__diamonds", 0); }
        // Reads the old value before writing, so listeners fire only on a real change. They run
        // after the store, so reading Diamonds inside a handler gives the new value.
        set
        {
            int oldValue = ObscuredPrefs.GetInt("__diamonds", 0);
            ObscuredPrefs.SetInt("__diamonds", value);

            if (value != oldValue && onDiamondChangedListeners != null)
            {
                onDiamondChangedListeners(this);
            }
        }
    }

    public int Coins
    {
        get { return ObscuredPrefs.GetInt("__coins"); }
        set { ObscuredPrefs.SetInt("__coins", value); }
    }

    public int Chips
    {
        get { return ObscuredPrefs.GetInt("__chips"); }
        set { ObscuredPrefs.SetInt("__chips", value); }
    }

    /// <summary>
    /// Once loaded, the cached field is reused, so changes to this key made elsewhere are not seen.
    /// The setter updates the key and the cache together.
    /// </summary>
    public string AndroidRegisterCode
    {
        get
        {
            if (androidRegisterCode == null)
            {
                androidRegisterCode = ObscuredPrefs.GetString("androidRegisterCode");
            }
            return androidRegisterCode;
        }

        set
        {
            ObscuredPrefs.SetString("androidRegisterCode", value);
            androidRegisterCode = value;
        }
    }

    public string FacebookId
    {
        get
        {
            if (facebookId == null)
            {
                facebookId = ObscuredPrefs.GetString("facebookId");
            }
            return facebookId;
        }

        set
        {
            ObscuredPrefs.SetString("facebookId", value);
            facebookId = value;
        }
    }

    public int SharedCharacterId
    {
        get { return ObscuredPrefs.GetInt(Keys.SharedCharacterKey, 0); }
        set { ObscuredPrefs.SetInt(Keys.SharedCharacterKey, value); }
    }

    /// <summary>
    /// Cached the same way as the fields above. Setting it changes Salt immediately, which affects
    /// every encrypt and decrypt helper.
    /// </summary>
    public string UserId
    {
        get
        {
            if (cachedUserId == null)
            {
                cachedUserId = ObscuredPrefs.GetString("userId");
            }
            return cachedUserId;
        }

        set
        {
            ObscuredPrefs.SetString("userId", value);
            cachedUserId = value;
        }
    }

    public string Username
    {
        // Returns "GUEST" when no username is stored.
        get { return ObscuredPrefs.GetString(USERNAME, "GUEST"); }
        set { ObscuredPrefs.SetString(USERNAME, value); }
    }

    public int SecondsPerStamina
    {
        get { return ObscuredPrefs.GetInt("__secondsPerStamina"); }
        set { ObscuredPrefs.SetInt("__secondsPerStamina", value); }
    }

    public int SecondsPerLeaderboardStamina
    {
        get { return ObscuredPrefs.GetInt("__secondsPerLeaderboardStamina"); }
        set { ObscuredPrefs.SetInt("__secondsPerLeaderboardStamina", value); }
    }

    public int DecksLimit
    {
        get { return ObscuredPrefs.GetInt("__decksLimit"); }
        set { ObscuredPrefs.SetInt("__decksLimit", value); }
    }

    public int FriendsLimit
    {
        get { return ObscuredPrefs.GetInt("__friendsLimit"); }
        set { ObscuredPrefs.SetInt("__friendsLimit", value); }
    }

    public int MaxWeight
    {
        get { return ObscuredPrefs.GetInt("__maxWeight"); }
        set { ObscuredPrefs.SetInt("__maxWeight", value); }
    }

    public int NextLevelExp
    {
        get { return ObscuredPrefs.GetInt("__nextLevelExp"); }
        set { ObscuredPrefs.SetInt("__nextLevelExp", value); }
    }

    public int Exp
    {
        get { return ObscuredPrefs.GetInt("__exp"); }
        set { ObscuredPrefs.SetInt("__exp", value); }
    }


    public int Level
    {
        get { return ObscuredPrefs.GetInt("__level"); }
        set { ObscuredPrefs.SetInt("__level", value); }
    }

    public float BatonLevelUpSuccessRateBonus
    {
        get { return ObscuredPrefs.GetFloat("__batonLevelUpSuccessRateBonus"); }
        set { ObscuredPrefs.SetFloat("__batonLevelUpSuccessRateBonus", value); }
    }

    /// <summary>
    /// Memory only: no persistence and no validation.
    /// </summary>
    public float RemainingSeconds
    {
        get { return remainingSeconds; }
        set { remainingSeconds = value; }
    }

    public float RemainingLeaderboardSeconds
    {
        get { return remainingLeaderboardSeconds; }
        set { remainingLeaderboardSeconds = value; }
    }

    public int Stamina
    {
        get { return stamina; }
        // Clamps the value to 0..MaxStamina. For example, with MaxStamina 50, 63 becomes 50 and -4
        // becomes 0. If MaxStamina is unset it reads 0, so every value clamps to 0.
        set
        {
            int maxStam = MaxStamina;
            int newStamina = value > maxStam ? maxStam : value < 0 ? 0 : value;
            bool stateChanged = false;
            // Compared before the assignment and fired only after both fields are updated, so
            // handlers see the new stamina and display together.
            if (stamina != newStamina && onStaminaChangedListeners != null)
            {
                stateChanged = true;
            }

            stamina = newStamina;
            staminaDisplay = stamina;

            if (stateChanged)
            {
                onStaminaChangedListeners(this);
            }
        }
    }

    public int LeaderboardStamina
    {
        get { return leaderboardStamina; }
        set
        {
            // Unlike the Stamina setter, this refreshes the display max from prefs on every set.
            maxLeaderboardStaminaDisplay = MaxLeaderboardStamina;
            int newStamina = value > maxLeaderboardStaminaDisplay ? maxLeaderboardStaminaDisplay : value < 0 ? 0 : value;
            bool stateChanged = false;
            if (leaderboardStamina != newStamina && onLeaderboardStaminaChangedListeners != null)
            {
                stateChanged = true;
            }

            leaderboardStamina = newStamina;
            leaderboardStaminaDisplay = newStamina;

            if (stateChanged)
            {
                onLeaderboardStaminaChangedListeners(this);
            }
        }
    }

    /// <summary>
    /// Compares the display mirrors. The max mirror is loaded lazily only while it is 0 and
    /// otherwise changes only through the MaxStamina setter. For example, display 50 against max 50
    /// gives true.
    /// </summary>
    public bool IsStaminaFull
    {
        get
        {
            if (maxStaminaDisplay == 0)
            {
                maxStaminaDisplay = MaxStamina;
            }
            return staminaDisplay == maxStaminaDisplay;
        }
    }

    public bool IsLeaderboardStaminaFull
    {
        get
        {
            if (maxLeaderboardStaminaDisplay == 0)
            {
                maxLeaderboardStaminaDisplay = MaxLeaderboardStamina;
            }
            return leaderboardStaminaDisplay == maxLeaderboardStaminaDisplay;
        }
    }

    public int MaxStamina
    {
        get { return ObscuredPrefs.GetInt("__maxStamina"); }
        // Also updates the display max, so the full and percent checks follow the new limit. The
        // current Stamina is not re-clamped: lowering the max from 50 to 40 leaves stamina at 50
        // until it is next set.
        set
        {
            maxStaminaDisplay = value;
            ObscuredPrefs.SetInt("__maxStamina", value);
        }
    }

    public int MaxLeaderboardStamina
    {
        get { return ObscuredPrefs.GetInt("__maxLeaderboardStamina"); }
        set
        {
            maxLeaderboardStaminaDisplay = value;
            ObscuredPrefs.SetInt("__maxLeaderboardStamina", value);
        }
    }

    /// <summary>
    /// Divides the display values as floats. For example, 30 of 50 gives 0.6. When both are 0,
    /// float division returns NaN rather than throwing.
    /// </summary>
    public float StaminaPercent
    {
        get
        {
            if (maxStaminaDisplay == 0)
            {
                maxStaminaDisplay = MaxStamina;
            }
            return (float) staminaDisplay/maxStaminaDisplay;
        }
    }
}
