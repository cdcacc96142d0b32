/*
 * Drives scene transitions as a persistent singleton. Each public Load method sets the game-scene
 * flag, and most also set the game state. It then chains callbacks through StartLoadingScene,
 * which tears down unregistered root objects and frees assets, then optional server checks and
 * data syncs, and ends in FinishLoadingScene, which builds the scene from an XML config of prefab
 * paths. Network steps retry through ShowErrorDialog, whose cancel path returns to the main map.
 * Battle loads turn a server response into a GameContext via CreateGameStageData and
 * InitializeGame and save it to a file that the summary loads later read and delete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CodeStage.AntiCheat.ObscuredTypes;
using SimpleJSON;
using UnityEngine;
using DateTime = System.DateTime;

/// <summary>
/// Registers for deck-change events once the main map data has synced, and detaches before sending
/// decks for a battle, so deck edits made on the map are tracked until they reach the server.
/// </summary>
public class SceneLoader : DynamicSingleton<SceneLoader>, IEventListener {
    /// <summary>
    /// Obscured prefs key holding the JSON-serialized selected stage; only the SelectedStage
    /// property reads and writes it.
    /// </summary>
    private const string SELECTED_STAGE = "selectedStage";
    /// <summary>
    /// Obscured prefs flag set by HandleEvent when any deck changes. It is deleted only after
    /// UpdateDecks succeeds, so unsent deck edits stay pending in prefs until the server accepts
    /// them.
    /// </summary>
    private const string DECKS_UPDATE = "decksUpdate";
    /// <summary>
    /// Localization key for the chapter title given to world boss stages.
    /// </summary>
    private const string WORLD_BOSS_CHAPTER = "world_boss_chapter";

    /// <summary>
    /// Fallback for SelectedDeck when no deck has been stored yet.
    /// </summary>
    public int defaultDeck = 1;
    /// <summary>
    /// Seconds FinishLoadingScene waits after instantiating the scene prefabs and before fading out
    /// the overlay.
    /// </summary>
    public float afterLevelLoadDelay;
    /// <summary>
    /// Duration passed to LoadingUIRoot.FadeOut at the end of a load.
    /// </summary>
    public float loadingFadeoutTime;

    /// <summary>
    /// Resources paths of scene config text assets. StartLoadingScene stores one of them in
    /// loadingLevel, and FinishLoadingScene loads it as a SceneConfig.
    /// </summary>
    public string patchScene;
    public string mainMapScene;
    public string summaryScene;
    public string startScene;
    public string chooseCharacterScene;
    public string selectLanguageScene;
    public string gameTutorialScene;
    public bool enableTutorial;
    /// <summary>
    /// When set, OnAwake copies the inspector values below into Player.Instance, overriding its
    /// tutorial and unlock state at startup.
    /// </summary>
    public bool isSetValueManually;

    public InGameTutorialController.State SettedState;
    public bool isUnlockWorldBoss;
    public bool isUnlockPhantomKey;
    public bool isUnlockPurpleCard;
    public bool isFinishInGameTutorial;

    public bool isPassPatchTutorial;
    public bool isPassChapter1;

    /// <summary>
    /// Config resource of the scene being loaded. It is set at load start and copied to loadedScene
    /// when finished, and ShowErrorDialog compares it with mainMapScene to pick the button layout.
    /// </summary>
    private string loadingLevel;
    /// <summary>
    /// True from the start of StartLoadingScene until FinishLoadingScene completes.
    /// </summary>
    private bool isLoading;
    private bool isGameScene;
    /// <summary>
    /// Handshake between LoadMainMapData and the four load callbacks. The coroutine clears it
    /// before each request and polls until a callback sets it on success. A failure leaves it false
    /// while the retry dialog is up, so the coroutine keeps waiting.
    /// </summary>
    private bool loadMainMapDataDone;
    private string loadedScene;
    /// <summary>
    /// In-memory copy of SelectedStage. While it is null, the getter reads prefs again.
    /// </summary>
    private IStage cachedSelectedStage;

    /// <summary>
    /// Both events start with an empty handler, so they can be invoked without a null check even
    /// when nobody has subscribed.
    /// </summary>
    public event Action onSceneLoadedListeners = () => { };
    public event Action onSceneLoadStartedListeners = () => { };

    /// <summary>
    /// Root objects that StartLoadingScene must not destroy. It is static and shared across loads.
    /// Entries destroyed elsewhere compare equal to null under Unity's equality and are pruned at
    /// each load.
    /// </summary>
    private static List<GameObject> dontDestroyOnLoadList = new List<GameObject>();

    /// <summary>
    /// Static shortcuts that read the singleton instance's flags.
    /// </summary>
    public static bool IsLoading {
        get { return DynamicSingleton<SceneLoader>.Instance.isLoading; }
    }

    public static bool IsGameScene {
        get { return DynamicSingleton<SceneLoader>.Instance.isGameScene; }
    }

    public string LoadingLevel {
        get { return loadingLevel; }
    }

    public string LoadedScene {
        get { return loadedScene; }
    }

    /// <summary>
    /// Builds a world boss stage from the league currently held by DataManager, using the league
    /// name, the localized chapter title and the league's config resource. Returns null when no
    /// league is loaded.
    /// </summary>
    private WorldBossStage CreateWorldBossStage() {
        WorldBossLeague league = DynamicSingleton<DataManager>.Instance.League;
        if (league != null) {
            string configResource = league.ConfigResource;
            return new WorldBossStage(league.Name, Localization.Get(WORLD_BOSS_CHAPTER), configResource);
        }
        return null;
    }

    protected override void OnAwake() {
        // Resolves to the static SceneLoader.DontDestroyOnLoad below, which only adds this object
        // to the keep list. Since StartLoadingScene destroys every unlisted root, this is what
        // keeps the loader alive across loads.
        DontDestroyOnLoad(gameObject);

        if (isSetValueManually) {
            Player.Instance.TutorialState = SettedState;
            Player.Instance.IsUnlockWorldBoss = isUnlockWorldBoss;
            Player.Instance.IsUnlockPhantomKeyCard = isUnlockPhantomKey;
            Player.Instance.IsUnlockPurpleCard = isUnlockPurpleCard;
            Player.Instance.IsFinishInGameTutorial = isFinishInGameTutorial;
            Player.Instance.IsPassTutorial = isPassPatchTutorial;
            Player.Instance.IsPassChapter1 = isPassChapter1;
        }

        // Restores the saved language, using English when none has been stored.
        Localization.language = PlayerPrefs.GetString("Language", "English");
        // Installs the numeric version comparison used for TrackedBundleVersionInfo values.
        TrackedBundleVersionInfo.compareTo = ClientVersionCompareTo;
    }

    /// <summary>
    /// Marks a root object to survive StartLoadingScene's teardown. The same object can be added
    /// more than once; Contains still matches it.
    /// </summary>
    public static void DontDestroyOnLoad(GameObject go) {
        dontDestroyOnLoadList.Add(go);
    }

    /// <summary>
    /// Parses the event name into Events. Any of the three deck-update events sets the DECKS_UPDATE
    /// flag, so the change is sent before the next battle. Always returns false.
    /// </summary>
    public bool HandleEvent(IEvent evt) {
        Events @event = EnumHelper.Parse<Events>(evt.GetName());
        switch (@event) {
            case Events.UpdateCharacterDeck:
            case Events.UpdateBatonDeck:
            case Events.UpdatePhantomKeyDeck:
                ObscuredPrefs.SetBool(DECKS_UPDATE, true);
                break;
        }

        return false;
    }

    /// <summary>
    /// Deck index stored in obscured prefs under Keys.LastSelectedDeck, or defaultDeck when nothing
    /// is stored.
    /// </summary>
    public int SelectedDeck {
        get { return ObscuredPrefs.GetInt(Keys.LastSelectedDeck, defaultDeck); }
        set { ObscuredPrefs.SetInt(Keys.LastSelectedDeck, value); }
    }

    public IStage SelectedStage {
        // Returns the cached stage, or else deserializes the JSON stored under SELECTED_STAGE.
        // Stages that implement IDeserialized get Deserialized() called after loading, and event
        // stages also get their EventDetails restored. With no stored key the result is null and
        // nothing is cached, so prefs are checked again on the next call.
        get {
            if (cachedSelectedStage != null) return cachedSelectedStage;

            if (ObscuredPrefs.HasKey(SELECTED_STAGE)) {
                string json = ObscuredPrefs.GetString(SELECTED_STAGE);
                // The as-cast yields null when the stored JSON does not deserialize to an IStage.
                cachedSelectedStage = Serialization.UnitySerializer.JSONDeserialize(json) as IStage;

                if (cachedSelectedStage is IDeserialized) {
                    (cachedSelectedStage as IDeserialized).Deserialized();
                    if (cachedSelectedStage is EventStage) {
                        (cachedSelectedStage as EventStage).EventDetails.Deserialized();
                    }
                }
            }

            return cachedSelectedStage;
        }

        // Null deletes the stored key. Any other stage is serialized to prefs, which lets
        // LoadGameScene resume a saved battle using the stored stage.
        set {
            if (value != null) {
                String json = Serialization.UnitySerializer.JSONSerialize(value);
                ObscuredPrefs.SetString(SELECTED_STAGE, json);
            } else {
                ObscuredPrefs.DeleteKey(SELECTED_STAGE);
            }
            // The cache is replaced in both cases, so a null assignment makes the getter consult
            // prefs again.
            cachedSelectedStage = value;
        }
    }

    /// <summary>
    /// Picks a parent for popups: the loading overlay if one exists, otherwise the first registered
    /// UIRoot. Returns false with a null root when neither exists.
    /// </summary>
    private bool TryFindUIRoot(out GameObject uiRoot) {

        uiRoot = null;
        if (DynamicSingleton<LoadingUIRoot>.InstanceExists) {
            uiRoot = DynamicSingleton<LoadingUIRoot>.Instance.gameObject;
            return true;
        }

        if (UIRoot.list.Count > 0) {
            uiRoot = UIRoot.list[0].gameObject;
            return true; 
        }

        return false;
    }

    /// <summary>
    /// Asks the patch service for the server status, sending the stored patch version, then decides
    /// how to continue. With checkNewPatch set, a client version newer than the running bundle
    /// forces the patch scene; otherwise NEW_PATCH_AVAILABLE loads the patch scene, MAINTENANCE
    /// shows a popup that rechecks, and any other status runs nextTask. Without checkNewPatch, a
    /// successful reply always runs nextTask.
    /// </summary>
    private IEnumerator CheckServerStatus(Action nextTask, bool checkNewPatch, bool bypassServerMaintenance = false, bool showLoading = false) {
        PatchService patchService = PatchServiceFactory.Get();
        ServerStatus serverStatus = ServerStatus.READY;
        string serverMessage = null;
        TrackedBundleVersionInfo currentClientVersion = null;
        bool isDone = false;
        string error = null;
        patchService.GetServerStatus(ObscuredPrefs.GetString(Keys.PatchVersionKey), (_error, _serverStatus, message, version) => {
            error = _error;
            serverStatus = _serverStatus;
            serverMessage = message;
            currentClientVersion = new TrackedBundleVersionInfo(version);
            isDone = true;
        });
        
        // Yields one frame at a time until the service callback sets isDone. There is no timeout,
        // so the coroutine waits as long as the service takes.
        while (!isDone) {
            yield return null;
        }

        if (error != null) {
            // OK restarts the whole check with the same nextTask and checkNewPatch. Cancel goes
            // through ShowErrorDialog's return to the main map.
            ShowErrorDialog(error, () => StartCoroutine(CheckServerStatus(nextTask, checkNewPatch)));
            yield break;
        } else {
            // Check status when reconnect from maintenance
            if (checkNewPatch) {
                TrackedBundleVersionInfo currentRunningVersion = new TrackedBundleVersion().current;
                // A newer server-side client version drops DataManager and the tagged inventory
                // object before switching to the patch scene, so no inventory loaded by the old
                // bundle is carried into the patch flow.
                if (currentClientVersion > currentRunningVersion) {
                    // Clear all inventory
                    DeleteInventoryIfExists();
                    LoadPatchScene();
                } else {
                    switch (serverStatus) {
                        case ServerStatus.NEW_PATCH_AVAILABLE:
                            LoadPatchScene();
                            break;

                        case ServerStatus.MAINTENANCE:
                            // Maintenance blocks only when it is not bypassed, the player is not a
                            // tester and has not passed maintenance mode. Otherwise the flow
                            // continues as if the server were ready.
                            if (!bypassServerMaintenance && !Player.IsTester &&
                                !Player.Instance.IsPassMaintenanceMode) {
                                GameObject uiRoot;
                                // With no UI root, no popup appears and nextTask is not called, so
                                // the chain stops here.
                                if (TryFindUIRoot(out uiRoot)) {
                                    PopupWindow popupWindow = PopupWindow.Show(uiRoot,
                                        PopupWindow.Layout.OK_ONLY, true, true);
                                    popupWindow.HeaderLabel = Localization.Get("server_maintenance_title");
                                    popupWindow.DescriptionLabel = serverMessage;
                                    // Pressing the popup button rechecks the status from the
                                    // start, so the player stays on the popup until maintenance
                                    // ends.
                                    popupWindow.onSelected = _ => {
                                        StartCoroutine(CheckServerStatus(nextTask, checkNewPatch));
                                    };
                                }
                            } else {
                                nextTask();
                            }
                            break;

                        case ServerStatus.READY:
                        default:
                            nextTask();
                            break;
                    }
                }
            } else {
                nextTask();
            }
        }
    }

    /// <summary>
    /// First half of every load. It marks loading, records the target config, caps the frame rate
    /// at 45, destroys every unlisted root object, frees assets, optionally shows the overlay,
    /// notifies start listeners, prunes dead list entries and hands off to nextTask at the end of
    /// the frame. The chain started by nextTask must reach FinishLoadingScene, the only place that
    /// clears isLoading.
    /// </summary>
    private IEnumerator StartLoadingScene(string configResource, bool showLoading, Action nextTask) {
        isLoading = true;
        loadingLevel = configResource;
        Application.targetFrameRate = 45;

        // Destroy everything not set to don't destroy yet
        Transform[] trans = FindObjectsOfType<Transform>();
        for (int i = 0; i < trans.Length; ++i) {
            // Only root objects are checked, because destroying a root takes its children with it;
            // children of a kept root survive.
            if (!dontDestroyOnLoadList.Contains(trans[i].gameObject) && trans[i].parent == null) {
                Destroy(trans[i].gameObject);
            }
        }

        yield return StartCoroutine(ClearResource());

        if (showLoading) {
            // Shown after the teardown loop, so an overlay created here is not hit by that loop.
            LoadingUIRoot.Show();
        }
        onSceneLoadStartedListeners();

        // Prunes entries that were destroyed by other code, which Unity reports as null.
        dontDestroyOnLoadList.RemoveAll(item => item == null);

        yield return new WaitForEndOfFrame();
        nextTask();
    }

    /// <summary>
    /// Second half of every load. It reads loadingLevel as an XML SceneConfig text asset, loads and
    /// instantiates the listed prefabs, waits afterLevelLoadDelay, fades out the overlay if it
    /// exists and frees assets again. Only then does it clear isLoading, record loadedScene and
    /// notify the loaded listeners.
    /// </summary>
    private IEnumerator FinishLoadingScene() {
        XmlSerializer serializer = new XmlSerializer(typeof(SceneConfig));
        TextAsset textAsset = Resources.Load<TextAsset>(loadingLevel);
        MemoryStream stream = new MemoryStream(textAsset.bytes);
        SceneConfig sceneConfig = serializer.Deserialize(stream) as SceneConfig;
        stream.Close();



        // load all prefabs
        List<GameObject> prefabs = new List<GameObject>();
        // Yields one frame after every third prefab to spread loading over frames. With 7 prefabs
        // it yields after indexes 2 and 5, so loading spans three frames.
        int limit = 3;
        for (int i = 0; i < sceneConfig.prefabs.Count; ++i) {
            string prefabResource = sceneConfig.prefabs[i] as string;
            GameObject prefab = Resources.Load<GameObject>(prefabResource);
            prefabs.Add(prefab);

            if ((i + 1) % limit == 0) {
                yield return null;
            }
        }

        // instantate all prefabs
        for (int i = 0; i < prefabs.Count; ++i) {
            Instantiate(prefabs[i]);
        }

        yield return new WaitForSeconds(afterLevelLoadDelay);

        if (DynamicSingleton<LoadingUIRoot>.InstanceExists) {
            yield return StartCoroutine(LoadingUIRoot.FadeOut(loadingFadeoutTime));
        }

        yield return new WaitForEndOfFrame();

        // A second cleanup frees the loading-time assets that the instantiated scene no longer
        // references.
        yield return StartCoroutine(ClearResource());

        // The flags and listeners update only after cleanup, so listeners see a finished scene.
        isLoading = false;

        loadedScene = loadingLevel;

        onSceneLoadedListeners();
    }

    /// <summary>
    /// Sends queued sell-item commands before continuing; with none queued it continues at once. On
    /// an error the dialog's OK resends the same queue, and success runs nextTask.
    /// </summary>
    private void SendSellItemsCommand(Action nextTask) {
        DataManager dataManager = DynamicSingleton<DataManager>.Instance;
        if (dataManager.SellItemCommand.Count > 0) {
            dataManager.SellItems((_error, coins) => {
                if (_error != null) {
                    ShowErrorDialog(_error, () => SendSellItemsCommand(nextTask));
                } else {
                    nextTask();
                }
            }, false);
        } else {
            nextTask();
        }
    }

    /// <summary>
    /// Uploads the decks built from the current inventory only when DECKS_UPDATE is set. The flag
    /// is cleared only after the server accepts, so a failure keeps it for the retry or the next
    /// battle.
    /// </summary>
    private void SendDecksUpdateCommand(Action nextTask) {
        DataManager dataManager = DynamicSingleton<DataManager>.Instance;
        if (!ObscuredPrefs.GetBool(DECKS_UPDATE)) {
            nextTask();
        } else {
            DecksUpdate decksUpdate = DecksUpdate.GetFromInventory(dataManager.Inventory);
            dataManager.UpdateDecks(decksUpdate, delegate(string error) {
                if (error != null) {
                    ShowErrorDialog(error, () => SendDecksUpdateCommand(nextTask));
                } else {
                    ObscuredPrefs.DeleteKey(DECKS_UPDATE);
                    nextTask();
                }
            });
        }
    }

    /// <summary>
    /// Syncs user data with the server, repeating the request from the error dialog until it
    /// succeeds or the player cancels to the main map.
    /// </summary>
    private void SyncUserData(Action nextTask) {
        DataManager dataManager = DynamicSingleton<DataManager>.Instance;
        dataManager.SyncUserData(delegate(string error) {
            if (error != null) {
                ShowErrorDialog(error, () => SyncUserData(nextTask));
            } else {
                nextTask();
            }
        });
    }

    /// <summary>
    /// Turns a play response into a GameContext. It stores the session expiry, updates phantom key
    /// durability, drops the excluded stone chance, builds enemies with their behaviours and
    /// skills, and collects drop items; InitializeGame then applies the buffs and builds the data.
    /// It reads expires, damageGoal and phantomKeys, plus optional phantomKeyDurability and
    /// dropItems.
    /// </summary>
    private GameContext CreateGameStageData(JSONNode data, Dictionary<MusicalInstrument, Character> characters, Baton baton, PhantomKey phantomKey, FriendData featuring, Inventory inventory) {
        PlayerDataBuilder playerDataBuilder = new PlayerDataBuilderImpl();
        GameDataBuilder gameDataBuilder = new GameDataBuilderImpl();
        EnemyDataBuilder enemyDataBuilder = new EnemyDataBuilderImpl();

        playerDataBuilder.Characters = characters;
        playerDataBuilder.Baton = baton;
        playerDataBuilder.PhantomKey = phantomKey;
        playerDataBuilder.Featuring = featuring;

        // Save game session key
        ObscuredPrefs.SetLong(Keys.GameSessionExpiredKey, data["expires"].AsLong);

        // Get EnemyDetails repository
        EnemyDetailsRepository db = EnemyDetailsRepositoryFactory.Get();

        // update phantomkey state
        bool isPhantomKeyBuffActive = false;
        if (phantomKey != null) {
            // Buff activity is judged on durability before this battle uses the key. A key at 1
            // gives an active buff this battle even though the local decrement brings it to 0,
            // while a key at 0 stays inactive.
            isPhantomKeyBuffActive = phantomKey.Durability > 0;

            // server response with the phantomKey durability
            if (data["phantomKeyDurability"] != null) {
                phantomKey.Durability = data["phantomKeyDurability"].AsInt;
            } else {
                phantomKey.Durability--;
            }

            // update inventory
            DynamicSingleton<DataManager>.Instance.Inventory.UpdatePhantomKey(phantomKey);
            DynamicSingleton<DataManager>.Instance.Inventory.Flush();
        }

        // The stage's ExcludeType is parsed by name into a StoneType, so each exclude value must
        // share its name with a stone type. That stone's chance is then removed from the game
        // data.
        if (SelectedStage.ExcludeType != ExcludeType.None) {
            StoneType stoneType = EnumHelper.Parse<StoneType>(SelectedStage.ExcludeType.ToString());
            gameDataBuilder.Chances.Remove(stoneType);
        }

        enemyDataBuilder.DamageGoal = data["damageGoal"].AsInt;
        List<Enemy> enemies = new List<Enemy>(data["phantomKeys"].Count);
        EnemySkillFactory enemySkillFactory = new EnemySkillFactoryImpl();

        bool isWorldBoss = false;
        // Each phantomKeys entry becomes one enemy, and each of its behaviours becomes an
        // EnemyBehaviour with attack and cooldown.
        foreach (JSONNode phantomKeyNode in data["phantomKeys"].AsArray) {
            EnemySkill skill = null;
            List<EnemyBehaviour> behaviours = new List<EnemyBehaviour>(phantomKeyNode["behaviours"].Count);

            foreach (JSONNode behaviourNode in phantomKeyNode["behaviours"].AsArray) {
                EnemyBehaviour behaviour = new EnemyBehaviour();

                // Behaviours without a skill node keep no skill; only atk and cd are read for
                // them.
                if (behaviourNode["skill"] != null) {
                    JSONNode skillNode = behaviourNode["skill"];

                    // Create EnemySkillConfig > create skill
                    EnemySkillConfig skillConfig = new EnemySkillConfig();
                    skillConfig.skillTemplate = EnumHelper.Parse<EnemySkillTemplate>(skillNode["skillTemplate"]);
                    skillConfig.id = skillNode["id"].AsInt;

                    // Parameters are copied as name, parsed type and raw string value, and an
                    // empty array gives an empty list rather than null.
                    List<ConfigParameter> parameters = new List<ConfigParameter>(skillNode["parameters"].Count);
                    if (skillNode["parameters"].Count > 0) {
                        JSONArray array = skillNode["parameters"].AsArray;
                        foreach (JSONNode paramNode in array) {
                            ConfigParameter param = new ConfigParameter();
                            param.name = paramNode["name"];
                            param.type = EnumHelper.Parse<ConfigParameterType>(paramNode["type"]);
                            param.value = (string)paramNode["value"];
                            parameters.Add(param);
                        }
                    }
                    skillConfig.parameters = parameters;
                    // One factory builds the skills for all enemies and is closed only after the
                    // loop finishes.
                    skill = enemySkillFactory.Get(skillConfig);
                    behaviour.Skill = skill;
                }

                behaviour.Atk = behaviourNode["atk"].AsInt;
                behaviour.Cd = behaviourNode["cd"].AsFloat;
                behaviours.Add(behaviour);
            }

            Genre enemyGenre;
            // A missing genre means Genre.None; any other value is parsed by name.
            if (phantomKeyNode["genre"] == null) {
                enemyGenre = Genre.None;
            } else {
                enemyGenre = EnumHelper.Parse<Genre>(phantomKeyNode["genre"]);
            }

            Enemy enemy;
            // World boss entries ignore hp and boss and take attack-increase turns and rate
            // instead. Any such entry marks the battle as a world boss fight.
            if (phantomKeyNode["worldBoss"].AsBool) {
                enemy = new WorldBossPhantomKey(phantomKeyNode["id"].AsInt,
                    db.FindById(phantomKeyNode["detailId"].AsInt),
                    behaviours,
                    phantomKeyNode["atkIncreaseTurns"].AsInt,
                    phantomKeyNode["atkIncreaseRate"].AsFloat,
                    enemyGenre);
                isWorldBoss = true;
            } else {
                enemy = new Enemy(phantomKeyNode["id"].AsInt,
                    db.FindById(phantomKeyNode["detailId"].AsInt),
                    phantomKeyNode["hp"].AsInt,
                    phantomKeyNode["boss"].AsBool,
                    behaviours,
                    enemyGenre);
            }

            enemies.Add(enemy);
        }
        enemySkillFactory.Close();
        if (isWorldBoss) {
            // Resets the stored world boss score so the new fight starts counting from zero.
            LeaderboardScoreManager.ClearWorldBossScore();
        }

        enemyDataBuilder.Enemies = enemies;


        // Stays null, not empty, when the response lists no drop items.
        List<WillDropItem> dropItems = null;
        if (data["dropItems"].Count > 0) {
            dropItems = new List<WillDropItem>(data["dropItems"].Count);
            foreach (JSONNode itemNode in data["dropItems"].AsArray) {
                // Each drop keeps its sequence and an item type cast from the integer code sent by
                // the server.
                WillDropItem item = new WillDropItem(itemNode["sequence"].AsInt, (DropItemType)itemNode["itemType"].AsInt);
                dropItems.Add(item);
            }
        }

        // The details repository is closed only after every FindById lookup is done.
        db.Close();
        return InitializeGame(GameContextImpl.Create("GameContext"), playerDataBuilder, gameDataBuilder, enemyDataBuilder, inventory, dropItems, isPhantomKeyBuffActive);
    }

    /// <summary>
    /// Logs the error and shows a generic localized retry popup; the error text itself is only
    /// logged. OK runs onOk. Cancel runs onCancel if one was given and then loads the main map.
    /// With no UI root it retries each end of frame until a root exists.
    /// </summary>
    private void ShowErrorDialog(string error, Action onOk, Action onCancel = null) {
        GameObject uiRoot;
        if (TryFindUIRoot(out uiRoot)) {
            Debug.LogError(error);
            PopupWindow.Layout layout = PopupWindow.Layout.OK_CANCEL;
            // While the main map itself is loading only OK is offered, since cancelling would just
            // start the same main map load again.
            if (mainMapScene.Equals(loadingLevel)) {
                layout = PopupWindow.Layout.OK_ONLY;
            }
            PopupWindow popupWindow = PopupWindow.Show(uiRoot, layout, true, !DynamicSingleton<LoadingUIRoot>.InstanceExists);
            popupWindow.HeaderLabel = Localization.Get("error_header");
            popupWindow.DescriptionLabel = Localization.Get("try_again_message");
            popupWindow.onSelected = ok => {
                if (ok) {
                    onOk();
                } else {
                    if (onCancel != null) {
                        onCancel();
                    }
                    LoadMainMapScene();
                }
            };
        } else {
            Debug.LogWarning("No UIRoot found for display error dialog!!");
            StartCoroutine(TryShowErrorDialogNextFrame(error, onOk, onCancel));
        }
    }

    /// <summary>
    /// Waits to the end of the frame before trying the dialog again.
    /// </summary>
    private IEnumerator TryShowErrorDialogNextFrame(string error, Action onOk, Action onCancel) {
        yield return new WaitForEndOfFrame();
        ShowErrorDialog(error, onOk, onCancel);
    }

    /// <summary>
    /// Spreads cleanup over frames. Destroy takes effect only after the current frame, so the two
    /// waits let UnloadUnusedAssets find the destroyed objects' assets unreferenced. A managed GC
    /// follows once the unload has finished.
    /// </summary>
    private IEnumerator ClearResource() {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        yield return Resources.UnloadUnusedAssets();
        yield return new WaitForEndOfFrame();
        GC.Collect();
        yield return new WaitForEndOfFrame();
    }

    /// <summary>
    /// Applies effects to the builders in a fixed order: inventory, each character's passive skill,
    /// the featured friend's passive, the baton's fixed option at max level and then all its
    /// options, the active phantom key's buffs, and finally enemy passives with world boss
    /// registration. All effects act on the same builders, so changing the order can change
    /// results. The builders are then built into gameContext together with the drops.
    /// </summary>
    public static GameContext InitializeGame(GameContext gameContext, PlayerDataBuilder playerDataBuilder, GameDataBuilder gameDataBuilder, EnemyDataBuilder enemyDataBuilder, Inventory inventory, List<WillDropItem> dropItems, bool isPhantomKeyBuffActive = false) {
        // Execute inventory debuff
        if (inventory != null) {
            inventory.Execute(gameDataBuilder, playerDataBuilder, enemyDataBuilder, gameContext);
        }

        // Execute characters buff
        foreach (Character character in playerDataBuilder.Characters.Values) {
            if (character.HasSkill && character.Skill is CharacterPassiveSkill) {
                Debug.Log(character.Name);
                (character.Skill as CharacterPassiveSkill).Execute(gameDataBuilder, playerDataBuilder, enemyDataBuilder, gameContext);
            }
        }

        // Execute friend character buff
        FriendData friend = playerDataBuilder.Featuring;
        if (friend != null && friend.shared.HasSkill && friend.shared.Skill is CharacterPassiveSkill) {
            (friend.shared.Skill as CharacterPassiveSkill).Execute(gameDataBuilder, playerDataBuilder, enemyDataBuilder, gameContext);
        }

        // Execute baton effect
        if (playerDataBuilder.Baton != null) {
            // The fixed option applies only to a max-level baton; the regular options always
            // apply.
            if (playerDataBuilder.Baton.HasFixedOption && playerDataBuilder.Baton.IsLevelMax) {
                playerDataBuilder.Baton.FixedOption.Execute(gameDataBuilder, playerDataBuilder, enemyDataBuilder, gameContext);
            }

            foreach (BatonOption option in playerDataBuilder.Baton.Options) {
                option.Execute(gameDataBuilder, playerDataBuilder, enemyDataBuilder, gameContext);
            }
        }

        // Exceute phantomkey effect if durability above zero
        if (isPhantomKeyBuffActive && playerDataBuilder.PhantomKey != null) {
            // Only the negative buff can be suppressed by the builder flag; the positive buff
            // always applies while the key is active.
            if (!playerDataBuilder.DisablePhantomKeyNegativeBuff && playerDataBuilder.PhantomKey.NegativeBuff != null) {
                playerDataBuilder.PhantomKey.NegativeBuff.Execute(gameDataBuilder, playerDataBuilder, enemyDataBuilder, gameContext);
            }

            if (playerDataBuilder.PhantomKey.PositiveBuff != null) {
                playerDataBuilder.PhantomKey.PositiveBuff.Execute(gameDataBuilder, playerDataBuilder, enemyDataBuilder, gameContext);
            }
        }

        // execute phanomkeys buff
        foreach (Enemy enemy in enemyDataBuilder.Enemies) {
            for (int j = 0; j < enemy.Behaviours.Count; ++j) {
                if (enemy.Behaviours[j].HasSkill && enemy.Behaviours[j].Skill is EnemyPassiveSkill) {
                    (enemy.Behaviours[j].Skill as EnemyPassiveSkill).Execute(gameDataBuilder, playerDataBuilder, enemyDataBuilder, gameContext);
                }
            }

            // Each world boss registers a passive state in the context, keyed by its enemy id,
            // that carries its attack-increase turns and rate.
            if (enemy is WorldBossPhantomKey) {
                WorldBossPhantomKey worldBoss = (WorldBossPhantomKey) enemy;
                WorldBossPassiveState worldBossPassiveState = new WorldBossPassiveState(Keys.WorldBossPassiveStateKey, enemy.Id, worldBoss.AtkIncreaseTurns, worldBoss.AtkIncreaseRate);
                worldBossPassiveState.RegisterEvent(gameContext);
            }
        }

        // Built only after every effect has run, so the built data includes all of them.
        GameData gameData = gameDataBuilder.Build();
        PlayerData playerData = playerDataBuilder.Build();
        EnemyData enemyData = enemyDataBuilder.Build();

        // Copied onto the built player data so the battle can tell whether the phantom key buffs
        // applied.
        playerData.IsPhantomKeyBuffActive = isPhantomKeyBuffActive;

        gameContext.GameData = gameData;
        gameContext.PlayerData = playerData;
        gameContext.EnemyData = enemyData;
        gameContext.WillDropItems = dropItems;

        return gameContext;
    }
    /// <summary>
    /// Does nothing when no DataManager exists. Otherwise it destroys the DataManager singleton and
    /// the object tagged Inventory. Battle loads call this after the context is saved, and the
    /// closures they run keep their own inventory reference.
    /// </summary>
    private void DeleteInventoryIfExists()
    {
        if(DynamicSingleton<DataManager>.InstanceExists)
        {
            DynamicSingleton<DataManager>.DestroyInstance();

            GameObject inventory = GameObject.FindWithTag("Inventory");
            if(inventory!=null)
            {
                Debug.Log("Destroy Inventory");
                Destroy(inventory);
            }
        }
      
    }

    #region Event Listener

    /// <summary>
    /// Listens for the three deck-change events so HandleEvent can set the pending flag; the detach
    /// below removes the same three.
    /// </summary>
    private void RegisterDeckUpdateListeners() {
        EventManager.instance.AddListener(this, Events.UpdateCharacterDeck);
        EventManager.instance.AddListener(this, Events.UpdateBatonDeck);
        EventManager.instance.AddListener(this, Events.UpdatePhantomKeyDeck);
    }

    private void UnRegisterDeckUpdateListeners() {
        EventManager.instance.DetachListener(this, Events.UpdateCharacterDeck);
        EventManager.instance.DetachListener(this, Events.UpdateBatonDeck);
        EventManager.instance.DetachListener(this, Events.UpdatePhantomKeyDeck);
    }

    #endregion

    /// <summary>
    /// Sets the world map state and tears down the current scene with the overlay shown. It deletes
    /// any saved game session, then chains a server and patch check, pending sells, event data and
    /// a data sync. Only after all of that does it register deck listeners and finish the scene. A
    /// sync error restarts the whole main map load.
    /// </summary>
    public void LoadMainMapScene() {
        GameStateManager.GameState = GameState.WorldMap;
        isGameScene = false;

        StartCoroutine(StartLoadingScene(mainMapScene, true, delegate {
            // Destroy Game Session
            if (GameContextImpl.SaveFileExists(Keys.GameContextFilename)) {
                GameContextImpl.DeleteSaveFile(Keys.GameContextFilename);
            }

            StartCoroutine(CheckServerStatus(delegate {
                SendSellItemsCommand(delegate {
                    StartCoroutine(LoadMainMapData(delegate {
                        GameDataFlags gameDataFlags = GameDataFlags.USER | GameDataFlags.INVENTORY | GameDataFlags.FEATURINGS | GameDataFlags.DAILY_REWARD | GameDataFlags.NEW_GIFT_BOXES | GameDataFlags.ANNOUNCEMENTS;

                        DataManager dataManager = DynamicSingleton<DataManager>.Instance;
                        // After a world boss summary the sync also fetches the world boss
                        // leaderboard.
                        if (dataManager.IsWorldBossSummary) {
                            gameDataFlags = gameDataFlags | GameDataFlags.WORLD_BOSS_LEADERBOARD;
                        }

                        dataManager.SyncData(gameDataFlags, delegate(string error) {
                            if (error != null) {
                                ShowErrorDialog(error, LoadMainMapScene);
                            } else {
                                RegisterDeckUpdateListeners();
                                StartCoroutine(FinishLoadingScene());
                            }
                        });
                    }));
                });
            }, true));
        }));
    }

    /// <summary>
    /// Loads daily, season and one-time events in sequence, plus the world boss league after a
    /// world boss summary. It waits for each callback before the next request and then calls
    /// nextTask; a failed request retries only itself from its dialog.
    /// </summary>
    private IEnumerator LoadMainMapData(Action nextTask) {
        DataManager dataManager = DynamicSingleton<DataManager>.Instance;
        loadMainMapDataDone = false;
        dataManager.LoadDailyEvent(LoadDailyEventCallback);
        while (!loadMainMapDataDone) {
            yield return null;
        }

        loadMainMapDataDone = false;
        dataManager.LoadSeasonEvents(LoadSeasonEventsCallback);
        while (!loadMainMapDataDone) {
            yield return null;
        }

        loadMainMapDataDone = false;
        dataManager.LoadOneTimeEvents(LoadOneTimeEventsCallback);
        while (!loadMainMapDataDone) {
            yield return null;
        }

        if (dataManager.IsWorldBossSummary) {
            loadMainMapDataDone = false;
            dataManager.LoadWorldBossLeague(LoadWorldBossLeagueCallback);
            while (!loadMainMapDataDone) {
                yield return null;
            }
        }

        nextTask();
    }

    /// <summary>
    /// Same pattern as the next three callbacks: success releases LoadMainMapData's waiting loop,
    /// and failure shows a retry dialog that re-requests with this same callback.
    /// </summary>
    private void LoadDailyEventCallback(String error) {
        if (error != null) {
            ShowErrorDialog(error, () => {
                DataManager dataManager = DynamicSingleton<DataManager>.Instance;
                dataManager.LoadDailyEvent(LoadDailyEventCallback);
            });
        } else {
            loadMainMapDataDone = true;
        }
    }

    private void LoadSeasonEventsCallback(String error) {
        if (error != null) {
            ShowErrorDialog(error, () => {
                DataManager dataManager = DynamicSingleton<DataManager>.Instance;
                dataManager.LoadSeasonEvents(LoadSeasonEventsCallback);
            });
        } else {
            loadMainMapDataDone = true;
        }
    }

    private void LoadOneTimeEventsCallback(String error) {
        if (error != null) {
            ShowErrorDialog(error, () => {
                DataManager dataManager = DynamicSingleton<DataManager>.Instance;
                dataManager.LoadOneTimeEvents(LoadOneTimeEventsCallback);
            });
        } else {
            loadMainMapDataDone = true;
        }
    }

    private void LoadWorldBossLeagueCallback(String error) {
        if (error != null) {
            ShowErrorDialog(error, () => {
                DataManager dataManager = DynamicSingleton<DataManager>.Instance;
                dataManager.LoadWorldBossLeague(LoadWorldBossLeagueCallback);
            });
        } else {
            loadMainMapDataDone = true;
        }
    }

    /// <summary>
    /// Sets the battle state, then proceeds only while a league exists and is in its time window by
    /// server time, and only when no saved context exists. It saves a new world boss stage as
    /// selected, checks the server, syncs user data, stops deck tracking, uploads pending decks and
    /// asks the server to play with the selected deck.
    /// </summary>
    public void LoadWorldBossScene() {
        GameStateManager.GameState = GameState.LoadingBattleStage;
        WorldBossLeague league = DynamicSingleton<DataManager>.Instance.League;
        isGameScene = true;
        if (league != null && league.IsInTime(Server.CurrentTimeMillis)) {
            WorldBossStage stage = CreateWorldBossStage();
            SelectedStage = stage;
            if (!GameContextImpl.SaveFileExists(Keys.GameContextFilename)) {
                StartCoroutine(CheckServerStatus(delegate {
                    SyncUserData(delegate {
                        UnRegisterDeckUpdateListeners();
                        SendDecksUpdateCommand(delegate {
                            DataManager dataManager = DynamicSingleton<DataManager>.Instance;
                            int selectedDeck = SelectedDeck;
                            // Deck and inventory are captured before the request, so the scene
                            // callback can still read them after DeleteInventoryIfExists.
                            Inventory inventory = dataManager.Inventory;
                            dataManager.PlayWorldBoss(selectedDeck, delegate(string error, JSONNode data) {
                                if (error == null) {
                                    StartCoroutine(StartLoadingScene(stage.ConfigResource, true, delegate {
                                        GameStateManager.GameState = GameState.InBattle;
                                        GameContext gameContext = CreateGameStageData(data, inventory.FindCharactersByDeck(selectedDeck), inventory.FindBatonByDeck(selectedDeck), inventory.FindPhantomKeyByDeck(selectedDeck), dataManager.SelectedFeaturing, inventory);
                                        gameContext.SaveToFile(Keys.GameContextFilename);
                                        // Once the context is saved, the battle runs from it and
                                        // DataManager is dropped.
                                        DeleteInventoryIfExists();

                                        StartCoroutine(FinishLoadingScene());
                                    }));
                                } else {
                                    ShowErrorDialog(error, LoadWorldBossScene);
                                }
                            });
                        });
                    });
                }, true));
            }
        }
    }

    /// <summary>
    /// Starts a battle from data supplied by the caller instead of a play request. It checks the
    /// server with maintenance bypassed, builds the context from the given party and equipment plus
    /// an inventory from InventoryFactory, and saves it. No user sync or deck upload happens here.
    /// </summary>
    public void LoadCustomGameScene(IStage stage, JSONNode data, Dictionary<MusicalInstrument, Character> characters, Baton baton, PhantomKey phantomKey, FriendData featuring) {
        GameStateManager.GameState = GameState.LoadingBattleStage;
        SelectedStage = stage;
        isGameScene = true;

        StartCoroutine(CheckServerStatus(delegate {
            StartCoroutine(StartLoadingScene(stage.ConfigResource, true, delegate {
                GameStateManager.GameState = GameState.InBattle;
                Inventory inventory = InventoryFactory.Instance.Get();
                GameContext gameContext = CreateGameStageData(data, characters, baton, phantomKey, featuring, inventory);
                gameContext.SaveToFile(Keys.GameContextFilename);
                StartCoroutine(FinishLoadingScene());
            }));
        }, true, true));
    }

    /// <summary>
    /// Without a saved context, it syncs and uploads decks and then sends the play request that
    /// matches SelectedStage.StageType. A success loads the stage, builds and saves the context and
    /// drops DataManager. With a saved context it resumes the battle by loading the stored stage's
    /// scene without any server call.
    /// </summary>
    public void LoadGameScene() {
        GameStateManager.GameState = GameState.LoadingBattleStage;
        isGameScene = true;

        if (!GameContextImpl.SaveFileExists(Keys.GameContextFilename)) {
            LoadingUIRoot.Show();
            StartCoroutine(CheckServerStatus(delegate {
                SyncUserData(delegate {
                    UnRegisterDeckUpdateListeners();
                    SendDecksUpdateCommand(delegate {
                        DataManager dataManager = DynamicSingleton<DataManager>.Instance;
                        // The deck index is read once here for the character, baton and phantom
                        // key lookups in the response.
                        int selectedDeck = SelectedDeck;
                        Inventory inventory = dataManager.Inventory;

                        Action<string, JSONNode> responseAction = delegate(string error, JSONNode data) {
                            if (error == null) {
                                StartCoroutine(StartLoadingScene(SelectedStage.ConfigResource, false, delegate {
                                    GameStateManager.GameState = GameState.InBattle;
                                    GameContext gameContext = CreateGameStageData(data, inventory.FindCharactersByDeck(selectedDeck), inventory.FindBatonByDeck(selectedDeck), inventory.FindPhantomKeyByDeck(selectedDeck), dataManager.SelectedFeaturing, inventory);
                                    gameContext.SaveToFile(Keys.GameContextFilename);
                                    DeleteInventoryIfExists();

                                    StartCoroutine(FinishLoadingScene());
                                }));
                            } else {
                                ShowErrorDialog(error, LoadGameScene);
                            }
                        };


                        // World boss, debug and tutorial stages only log an error and send no
                        // request, so the chain stops there; an unlisted type throws.
                        switch (SelectedStage.StageType) {
                            case StageType.Normal:
                                dataManager.Play(SelectedStage as Stage, selectedDeck, responseAction);
                                break;
                            case StageType.SideStory:
                                dataManager.PlaySideStory(SelectedStage as SideStoryStage, SelectedDeck, responseAction);
                                break;
                            case StageType.DailyEvent:
                                dataManager.PlayDailyEvent(SelectedStage as EventStage, SelectedDeck, responseAction);
                                break;
                            case StageType.SeasonEvent:
                                dataManager.PlaySeasonEvent(SelectedStage as EventStage, SelectedDeck, responseAction);
                                break;
                            case StageType.UnlockableEvent:
                                dataManager.PlayUnlockableEvent(SelectedStage as EventStage, SelectedDeck, responseAction);
                                break;
                            case StageType.OneTimeEvent:
                                dataManager.PlayOneTimeEvent((SelectedStage as EventStage).EventDetails, SelectedDeck, responseAction);
                                break;
                            case StageType.WorldBoss:
                                Debug.LogError("call LoadWorldBossScene instead");
                                break;
                            case StageType.Debug:
                                Debug.LogError("call LoadCustomGameScene instead");
                                break;
                            case StageType.GameTutorial:
                                Debug.LogError("call LoadGameTutorialScene instead");
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    });
                });
            }, true));
        } else {
            // Resume path: the stage comes from the SelectedStage stored in prefs, and the game
            // context stays in its save file.
            StartCoroutine(StartLoadingScene(SelectedStage.ConfigResource, true, delegate {
                GameStateManager.GameState = GameState.InBattle;
                StartCoroutine(FinishLoadingScene());
            }));
        }
    }

    public void LoadSummaryScene() {
        isGameScene = false;
        // Debug stages skip the summary: the saved context is deleted and the map loads instead.
        if (SelectedStage.StageType == StageType.Debug) {
            GameContextImpl.DeleteSaveFile(Keys.GameContextFilename);
            LoadMainMapScene();
        } else {
            GameStateManager.GameState = GameState.LoadingResult;
            StartCoroutine(StartLoadingScene(summaryScene, true, delegate {
                // Reads the saved context. If the player survived, it syncs and reports the stage
                // pass with the party, equipment, highest combo, drops and extra exp and coin
                // percents. The context is deleted only after the server accepts; a dead player's
                // context is deleted at once and the map loads.
                if (GameContextImpl.SaveFileExists(Keys.GameContextFilename)) {
                    GameContextImpl.LoadFromFile(Keys.GameContextFilename, delegate(GameContext context) {
                        DataManager dataManager = DynamicSingleton<DataManager>.Instance;
                        if (!context.PlayerData.IsDeath) {
                            PlayerData playerData = context.PlayerData;
                            GameData gameData = context.GameData;

                            SyncUserData(delegate {
                                List<Character> characters = new List<Character>(playerData.GetAllCharacters().Values);
                                dataManager.PassStage(SelectedStage, characters, playerData.Featuring, playerData.Baton, playerData.PhantomKey, gameData.HighestCombo, context.WillDropItems, delegate(string error) {
                                    if (error == null) {
                                        GameContextImpl.DeleteSaveFile(Keys.GameContextFilename);
                                        StartCoroutine(FinishLoadingScene());
                                    } else {
                                        // OK retries the whole summary load and keeps the context.
                                        // Cancel deletes the context and the dialog then returns
                                        // to the main map, so the pass is not reported.
                                        ShowErrorDialog(error, LoadSummaryScene, delegate {
                                            GameContextImpl.DeleteSaveFile(Keys.GameContextFilename);
                                        });
                                    }
                                }, playerData.ExtraExpPercent, playerData.ExtraCoinsPercent);
                            });
                        } else {
                            GameContextImpl.DeleteSaveFile(Keys.GameContextFilename);
                            LoadMainMapScene();
                        }
                    });
                }
            }));
        }
    }

    /// <summary>
    /// Reports the stored world boss score, total damage and featured friend after a user sync.
    /// Score and context are cleared only on success, so OK retries with the same values; a missing
    /// context only logs an error.
    /// </summary>
    public void LoadWorldBossSummaryScene() {
        isGameScene = false;
        GameStateManager.GameState = GameState.LoadingResult;
        StartCoroutine(StartLoadingScene(summaryScene, true, delegate {
            if (GameContextImpl.SaveFileExists(Keys.GameContextFilename)) {
                DataManager dataManager = DynamicSingleton<DataManager>.Instance;
                GameContextImpl.LoadFromFile(Keys.GameContextFilename, delegate(GameContext gameContext) {
                    SyncUserData(delegate {
                        dataManager.PassWorldBossStage(LeaderboardScoreManager.GetWorldBossScore(), LeaderboardScoreManager.GetTotalDamage(), gameContext.PlayerData.Featuring, delegate(string error) {
                            if (error == null) {
                                LeaderboardScoreManager.ClearWorldBossScore();
                                GameContextImpl.DeleteSaveFile(Keys.GameContextFilename);

                                StartCoroutine(FinishLoadingScene());
                            } else {
                                ShowErrorDialog(error, LoadWorldBossSummaryScene);
                            }
                        });
                    });
                });
            } else {
                Debug.LogError("GameContext does not exists");
            }
        }));
    }

    public void LoadGameTutorialScene() {
        isGameScene = false;
        // Stores a tutorial stage as selected, so later readers of SelectedStage see the tutorial
        // rather than the previous battle.
        SelectedStage = new GameTutorialStage();

        StartCoroutine(StartLoadingScene(gameTutorialScene, true, delegate {
            StartCoroutine(FinishLoadingScene());
        }));
    }

    /// <summary>
    /// Plain loads with the overlay and no server step: teardown followed directly by finishing the
    /// new scene.
    /// </summary>
    public void LoadChooseCharacterScene() {
        isGameScene = false;

        StartCoroutine(StartLoadingScene(chooseCharacterScene, true, delegate {
            StartCoroutine(FinishLoadingScene());
        }));
    }

    public void LoadSelectLanguageScene() {
        isGameScene = false;
        StartCoroutine(StartLoadingScene(selectLanguageScene, true, delegate {
            StartCoroutine(FinishLoadingScene());
        }));
    }

    /// <summary>
    /// Loads without the overlay and without a server check, since CheckServerStatus itself calls
    /// this when a patch is needed.
    /// </summary>
    public void LoadPatchScene() {
        isGameScene = false;
        StartCoroutine(StartLoadingScene(patchScene, false, delegate {
            StartCoroutine(FinishLoadingScene());
        }));
    }

    /// <summary>
    /// Writes pending obscured prefs (selected stage, deck and pending-deck flag) to storage when
    /// the app goes to the background.
    /// </summary>
    void OnApplicationPause(bool pauseStatus) {
        if (pauseStatus) {
            ObscuredPrefs.Save();
        }
    }

    /// <summary>
    /// Compares version strings component by component with System.Version. For example, 1.10.0
    /// ranks above 1.9.3 although it sorts lower as plain text.
    /// </summary>
    public static int ClientVersionCompareTo(TrackedBundleVersionInfo info1, TrackedBundleVersionInfo info2) {
        return new Version(info1.version).CompareTo(new Version(info2.version));
    }
}
