using System;
using System.Collections.Generic;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The way into a battle and the battle itself, as SceneLoader, DataInitializer and GameController
    /// join them against the game server stand-in: the map's stages, the band, the guest, the board,
    /// revive, pause and leave, save and resume. The map and deck panels need the main map's manager,
    /// title bar, sounds and button prefabs, so those jobs start one level lower, at the DataManager,
    /// Inventory and SceneLoader calls the panels make.
    /// </summary>
    public class BattleFlowJobTests
    {
        private const string BattleScene = "SceneConfigs/Destra";

        // ---- the scenes and prefabs the game loads by name (no scene files are written) ----

        internal static void SceneConfig(string resource, params string[] prefabs)
        {
            EngineHost.RegisterResource(resource, new TextAsset(
                "<Scene xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance' xmlns:xsd='http://www.w3.org/2001/XMLSchema'><Prefabs>"
                + string.Concat(prefabs.Select(p => "<Prefab xsi:type='xsd:string'>" + p + "</Prefab>")) + "</Prefabs></Scene>"));
        }

        /// <summary>
        /// The battle scene's prefab: the data initializer, the controller with the board's corners,
        /// the cameras and UI root, and the HUD singletons the controller reads; blank stones from the
        /// pool, and the enemy card and dialogs it opens. Also an empty main map and patch scene.
        /// </summary>
        internal static void RegisterScenes()
        {
            SceneConfig(BattleScene, "Battle/Scene");
            SceneConfig("Event_Daily", "Battle/Scene");
            SceneConfig("SceneConfigs/MainMapScene");
            SceneConfig("SceneConfigs/PatchScene");

            TestWorld.PopupPrefab();

            GameObject loading = EngineHost.NewPrefab("GUI/Loading/Prefab/_Evolution Loading Panel");
            loading.AddComponent<GUIEvolutionLoading>().mainAlpha = TestWorld.Tween<TweenAlpha>(loading);

            // The shop's closed notice stands for the whole store: closing it buys nothing.
            GameObject shop = EngineHost.NewPrefab("GUI/Store/Prefab/Melodian Stone Shop Panel");
            shop.AddComponent<UIWidget>();
            MelodianStoneShop store = shop.AddComponent<MelodianStoneShop>();
            store.mainAlpher = TestWorld.Tween<TweenAlpha>(shop);
            store.isShopClose = true;

            GameObject stone = EngineHost.NewPrefab("Battle/Stone");
            stone.AddComponent<SpriteRenderer>();
            stone.AddComponent<StoneBehaviour>();
            RegisterEnemyCard();

            GameObject scene = EngineHost.NewPrefab("Battle/Scene");
            TestWorld.Child(scene, "DataInitializer").AddComponent<DataInitializer>().persistance = true;
            TestWorld.Child(scene, "GameCamera").AddComponent<Camera>().gameObject.tag = "Game_Camera";
            TestWorld.Child(scene, "MainCamera").AddComponent<Camera>().gameObject.tag = "MainCamera";
            GameObject uiRoot = TestWorld.Child(scene, "TopUIRoot");
            uiRoot.tag = "Top_UIRoot";
            TestWorld.Child(uiRoot, "Camera").AddComponent<Camera>().gameObject.AddComponent<UICamera>();
            TestWorld.Child(scene, "ComponentCache").AddComponent<ComponentCache>();
            TestWorld.Child(scene, "TimeManager").AddComponent<TimeManager>();
            GameObject effect = EngineHost.NewPrefab("Battle/Effect");
            TestWorld.Child(scene, "ObjectPool").AddComponent<ObjectPool>().objectPrefabs = new[] { stone, effect };
            StoneBehaviourFactory stones = TestWorld.Child(scene, "StoneBehaviourFactory").AddComponent<StoneBehaviourFactory>();
            stones.stonePrefab = stone;
            stones.keyboards = stones.strings = stones.percussions = stones.winds = stones.recovers = new Sprite[3];
            TestWorld.Child(scene, "Settings").AddComponent<Settings>();
            GameObject menu = TestWorld.Child(uiRoot, "GameMenu");
            menu.AddComponent<AudioSource>();
            GameMenu gameMenu = menu.AddComponent<GameMenu>();
            gameMenu.root = TestWorld.Child(menu, "Root");
            gameMenu.enemyInfoPrefabPath = "Battle/EnemyInfo";
            gameMenu.uiRoot = uiRoot;
            gameMenu.screenBackdropPrefab = ScreenBackdrop(EngineHost.NewPrefab("Battle/Backdrop")).gameObject;
            gameMenu.chapterLabel = TestWorld.Child(menu, "Chapter").AddComponent<UILabel>();
            gameMenu.stageLabel = TestWorld.Child(menu, "Stage").AddComponent<UILabel>();
            gameMenu.roundLabel = TestWorld.Child(menu, "Round").AddComponent<UILabel>();
            GameObject bgm = TestWorld.Child(scene, "Bgm");
            bgm.AddComponent<AudioSource>();
            bgm.AddComponent<BgmController>().themeResource = "Battle/Theme";
            EngineHost.NewPrefab("Battle/Theme").AddComponent<ThemeSource>().bgms = new[] { new AudioClip() };
            GameObject enemy = TestWorld.Child(scene, "EnemyGraphic");
            enemy.AddComponent<SpriteRenderer>();
            EnemyGraphic graphic = enemy.AddComponent<EnemyGraphic>();
            graphic.appearAnimationTime = 0.1f;
            graphic.fxJelly = enemy.AddComponent<_2dxFX_Jelly>();
            graphic.defaultMaterial = new Material(Shader.Find("Sprites/Default"));
            TestWorld.Child(scene, "ComboController").AddComponent<ComboController>().feverStepsBonus = new[] { 0f };
            DefaultCharacterActionFactory actions = TestWorld.Child(scene, "CharacterActionFactory").AddComponent<DefaultCharacterActionFactory>();
            actions.stonesCountSteps = new[] { 3 };
            actions.stonesCountStepsBouns = new[] { 0f };
            actions.stoneLevelBonusMappings = Enum.GetValues(typeof(StoneLevel)).Cast<StoneLevel>()
                .Select(level => new StoneLevelBonusMapping { type = level }).ToArray();
            NormalAttackAnimation attack = TestWorld.Child(scene, "NormalAttackAnimation").AddComponent<NormalAttackAnimation>();
            attack.stringParticle = attack.windParticle = attack.percussionParticle = attack.keyboardParticle = attack.gameObject.AddComponent<ParticleSystem>();
            TestWorld.Child(scene, "CriticalAnimation").AddComponent<ParticleSystem>().gameObject.AddComponent<CriticalAnimation>();
            TestWorld.Child(uiRoot, "AnimationLabelPool").AddComponent<AnimationLabelPool>();
            GameObject cutscene = TestWorld.Child(uiRoot, "SkillActivatedAnimation");
            cutscene.AddComponent<AudioSource>();
            SkillActivatedAnimation skillCutscene = cutscene.AddComponent<SkillActivatedAnimation>();
            skillCutscene.character = TestWorld.Child(cutscene, "Character").AddComponent<UITexture>();
            skillCutscene.skillBackdrop = TestWorld.Child(cutscene, "Backdrop").AddComponent<UITexture>();
            skillCutscene.skillName = TestWorld.Child(cutscene, "Name").AddComponent<UILabel>();
            skillCutscene.skillFlash = cutscene.AddComponent<ParticleSystem>();
            cutscene.AddComponent<Renderer>();
            skillCutscene.backdropTweenPos = TestWorld.Tween<TweenPosition>(skillCutscene.skillBackdrop.gameObject);
            skillCutscene.characterTweenPos = TestWorld.Tween<TweenPosition>(skillCutscene.character.gameObject);
            skillCutscene.skillNameTweenPos = TestWorld.Tween<TweenPosition>(skillCutscene.skillName.gameObject);
            TestWorld.Child(scene, "EnemyController").AddComponent<EnemyController>();
            TestWorld.Child(scene, "FeaturePointController").AddComponent<FeaturePointController>();

            GameObject board = TestWorld.Child(scene, "GameController");
            board.AddComponent<AudioSource>();
            GameController controller = board.AddComponent<GameController>();
            controller.enemyInfoPrefabResource = "Battle/EnemyInfo";
            controller.victoryUIPrefab = EngineHost.NewPrefab("Battle/Victory");
            controller.defeatedUIPrefab = EngineHost.NewPrefab("Battle/Defeated");
            controller.delayBeforeNextAfterGameEnd = 1f;
            controller.canControl = true;
            controller.stringConnectFxs = controller.windConnectFxs = controller.percussionConnectFxs = controller.keyboardConnectFxs = controller.heartConnectFxs = new[] { effect };
            controller.bottomLeft = new Vector2(-3f, -3f);
            controller.bottomRight = new Vector2(3f, -3f);
            controller.topLeft = new Vector2(-3f, 3f);
            controller.topRight = new Vector2(3f, 3f);
            controller.stoneMaxSize = 1.2f;
            controller.stoneMinSize = 0.8f;
            controller.expandStoneSize = Vector3.one;
            controller.animationCurveExpandStones = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
            controller.fittingSpeed = 1f;
            controller.movePercentToSelect = 0.1f;
            controller.combineAnimationDuration = controller.fitAnimationDuration = controller.timeToExpandStoneSize = 0.1f;
        }

        private static ScreenBackdrop ScreenBackdrop(GameObject backdrop)
        {
            backdrop.AddComponent<UIWidget>();
            TestWorld.Tween<TweenAlpha>(backdrop);
            return backdrop.AddComponent<ScreenBackdrop>();
        }

        /// <summary>The enemy's intro card: round and warning labels, the stats roll, the name and the slide bar.</summary>
        private static void RegisterEnemyCard()
        {
            GameObject card = EngineHost.NewPrefab("Battle/EnemyInfo");
            card.AddComponent<AudioSource>();
            EnemyInfo info = card.AddComponent<EnemyInfo>();
            info.roll = TestWorld.Child(card, "Roll");
            info.roll.AddComponent<AudioSource>();
            info.round = TestWorld.Child(card, "Round");
            info.roundNumber = TestWorld.Child(card, "RoundNumber").AddComponent<UILabel>();
            info.finalRound = TestWorld.Child(card, "FinalRound").AddComponent<UILabel>();
            info.title = TestWorld.Child(card, "Title").AddComponent<UILabel>();
            info.titleTween = TestWorld.Tween<TweenAlpha>(info.title.gameObject);
            info.redWarningPanel = TestWorld.Child(card, "Red");
            info.greenWarningPanel = TestWorld.Child(card, "Green");
            info.firstStepInfo = TestWorld.Child(card, "FirstStep");
            info.firstStepInfoHpRow = TestWorld.Child(card, "HpRow");
            info.firstStepInfoMultiplyAtkRow = TestWorld.Child(card, "AtkRow");
            info.firstStepInfoHp = TestWorld.Child(card, "Hp").AddComponent<UILabel>();
            info.firstStepInfoAtk = TestWorld.Child(card, "Atk").AddComponent<UILabel>();
            info.firstStepInfoCd = TestWorld.Child(card, "Cd").AddComponent<UILabel>();
            info.firstStepInfoGenre = TestWorld.Child(card, "Genre").AddComponent<UISprite>();
            info.firstStepInfoSingleRow = TestWorld.Child(card, "SingleRow");
            info.firstStepInfoSingleHpRow = TestWorld.Child(card, "SingleHpRow");
            info.firstStepInfoSingleMultiplyAtkRow = TestWorld.Child(card, "SingleAtkRow");
            info.firstStepInfoSingleRowHp = TestWorld.Child(card, "SingleHp").AddComponent<UILabel>();
            info.firstStepInfoSingleRowGenre = TestWorld.Child(card, "SingleGenre").AddComponent<UISprite>();
            info.nameLabel = TestWorld.Child(card, "Name").AddComponent<UILabel>();
            info.behaviourInfos = new BehaviourInfo[0];
            info.openEffectPrefab = EngineHost.NewPrefab("Battle/OpenEffect");
            info.warningLightPrefab = "Battle/OpenEffect";
            info.rollSpeed = 1000f;
            info.animationDuration = info.firstStepOpenMoveDuration = 0.1f;

            GameObject bar = TestWorld.Child(card, "SlideBar");
            bar.SetActive(false);
            bar.AddComponent<UISprite>();
            bar.AddComponent<AudioSource>();
            info.slideBar = bar.AddComponent<EnemyInfoSlideBar>();
            info.slideBar.container = card.AddComponent<UIPanel>();
            info.slideBar.tweenAlpha = TestWorld.Tween<TweenAlpha>(bar);
            info.slideBar.buttonTweenScale = TestWorld.Tween<TweenScale>(bar);
            info.slideBar.labelSprite = TestWorld.Child(bar, "Label").AddComponent<UISprite>();
            info.slideBar.arrowsLeft = TestWorld.Tween<TweenPosition>(TestWorld.Child(bar, "Left"));
            info.slideBar.arrowsRight = TestWorld.Tween<TweenPosition>(TestWorld.Child(bar, "Right"));
            info.slideBar.arrowSprites = new UISprite[0];
        }

        // ---- the player's steps ----

        /// <summary>
        /// A registered player with the start characters in deck 1, synced, the scenes registered and
        /// the first scene's statistics service running.
        /// </summary>
        private static DataManager NewPlayer(TestWorld world)
        {
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("StatisticsService"));
            DataManager data = world.NewPlayer();
            RegisterScenes();
            return data;
        }

        /// <summary>The app started again on a data folder: the engine reset, the prefabs registered, Player read afresh.</summary>
        private static void Restart(TestWorld world, string dataPath)
        {
            world.Boot(dataPath);
            UnityEngine.Object.Instantiate(Resources.Load<GameObject>("StatisticsService"));
            RegisterScenes();
        }

        private static SceneLoader Loader
        {
            get { return DynamicSingleton<SceneLoader>.Instance; }
        }

        private static bool InState(GameController.State state)
        {
            return GameController.Instance != null && state.Equals(GameController.Instance.currentState);
        }

        /// <summary>
        /// The enemy's intro card until the player slides it away: the name label's animation ends
        /// (its animation event), the stats roll runs, then the slide bar is pressed.
        /// </summary>
        private static void MeetTheEnemy()
        {
            EnemyInfo info = null;
            Assert.True(EngineHost.RunUntil(() => (info = UnityEngine.Object.FindObjectOfType<EnemyInfo>()) != null && info.nameLabel.gameObject.activeSelf, 900), "no enemy card");
            info.gameObject.SendMessage("OnNameAnimationFinished");
            Assert.True(EngineHost.RunUntil(() => info.slideBar.IsAllowClick, 600), "the card did not open");
            info.slideBar.gameObject.SendMessage("OnClick");
        }

        /// <summary>LoadGameScene for the stage, played until the band faces the first enemy.</summary>
        private static GameContext StartBattle(IStage stage)
        {
            Loader.SelectedStage = stage;
            Loader.LoadGameScene();
            MeetTheEnemy();
            Assert.True(EngineHost.RunUntil(() => InState(GameController.State.Idle), 600), "the battle did not start");
            return DataInitializer.Instance.GameContext;
        }

        private static void LoadMainMap()
        {
            Loader.LoadMainMapScene();
            Assert.True(EngineHost.RunUntil(() => Loader.LoadedScene == "SceneConfigs/MainMapScene", 1800), "the map did not load");
        }

        // ---- J7: browse the map, pick a stage ----

        [Fact]
        public void TheMapOffersTheStagesUpToTheCurrentOneAndTodaysEvent()
        {
            using (TestWorld world = new TestWorld())
            {
                NewPlayer(world);
                LoadMainMap();
                DataManager data = DynamicSingleton<DataManager>.Instance;

                Stage current = data.FindCurrentStage();
                Chapter chapter = Assert.Single(data.FindChaptersByRegion(current.Region));
                Assert.True(chapter.IsNew);
                Assert.Equal(new[] { current }, data.FindStagesByRegionAndChapter(current.Region, chapter));
                Assert.True(current.IsCurrentStage(Player.Instance.UserProgress));
                Assert.False(data.HasRegion(Region.Festa));
                SideStory sideStory = Assert.Single(data.FindAllSideStories());
                Assert.True(sideStory.IsNew);
                Assert.Single(data.FindSideStoryStagesByChapter(Assert.Single(data.FindChaptersBySideStory(sideStory))));

                EventDetails daily = data.DailyEvent;
                EventStage eventStage = Assert.Single(daily.Stages);
                Assert.Equal(StageType.DailyEvent, eventStage.StageType);
                Assert.Equal(daily.ConfigResource, eventStage.ConfigResource);

                // Past the region's fourth stage, the first is passed and the next region opens.
                Player.Instance.UserProgress = UserProgress.FromJSON(SimpleJSON.JSON.Parse("{\"lastPassedStageId\":6,\"lastPassedStageGlobalSequence\":4}"));
                Assert.True(data.IsPassed(current));
                Assert.Equal(4, data.FindStagesByRegionAndChapter(current.Region, chapter).Count);
                Stage next = data.FindCurrentStage();
                Assert.NotEqual(current.Region, next.Region);
                Assert.True(data.HasRegion(next.Region));
                Assert.True(data.IsNew(next.Region));

                // Today's event stage is played on the event's own battle scene.
                GameContext battle = StartBattle(eventStage);
                Assert.Equal("Event_Daily", Loader.LoadedScene);
                Assert.Equal(eventStage.Rounds, battle.EnemyData.EnemiesCount);
            }
        }

        // ---- J8: build the band ----

        [Fact]
        public void ADeckEditedOnTheMapIsUploadedBeforeTheBattleAndMatchesItsPreview()
        {
            using (TestWorld world = new TestWorld())
            {
                NewPlayer(world);
                LoadMainMap();
                DataManager data = DynamicSingleton<DataManager>.Instance;

                // As the musician panel does: the start band goes into deck 2, which is then chosen.
                foreach (KeyValuePair<MusicalInstrument, Character> member in data.Inventory.FindCharactersByDeck(1))
                {
                    data.Inventory.AddToDeck(2, member.Value, member.Key);
                }
                data.Inventory.Flush();
                // A baton bought from the store while the deck panel is open doesn't undo the unsent edit.
                Assert.Null(TestWorld.Await(done => data.BuyStoreBaton((e, baton, box) => done(e))));
                Loader.SelectedDeck = 2;
                PlayerStatusCalculator preview = new PlayerStatusCalculator();
                preview.SetDeck(data.Inventory.FindCharactersByDeck(2));
                preview.Inventory = data.Inventory;
                int previewHp = preview.FinalHp;
                EngineHost.RunFrames(2);
                Assert.True(ObscuredPrefs.GetBool("decksUpdate"));

                GameContext battle = StartBattle(data.FindCurrentStage());

                Assert.False(ObscuredPrefs.GetBool("decksUpdate"));
                Assert.Equal(3, battle.PlayerData.Characters.Count);
                Assert.Equal(previewHp, battle.PlayerData.MaxHp);
                data = DynamicSingleton<DataManager>.Instance;
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.INVENTORY, done)));
                Assert.Equal(3, data.Inventory.FindByDeck(2).Count);
            }
        }

        // ---- J9: pick a guest, start the battle ----

        [Fact]
        public void TheChosenGuestJoinsTheBattleAndTheStaminaIsSpent()
        {
            using (TestWorld world = new TestWorld())
            {
                // Another player shares a musician.
                DataManager other = NewPlayer(world);
                Character lent = other.Inventory.FindByDeck(1)[0];
                Assert.Null(TestWorld.Await(done => other.Share(lent, done)));
                string otherId = Player.Instance.UserId;

                Restart(world, world.DataPath + "-guest");
                DataManager data = NewPlayer(world);
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.FEATURINGS, done)));
                FriendData guest = Assert.Single(data.Featurings);
                Assert.Equal(otherId, guest.userId);

                // As the guest panel does on "let's go".
                Stage stage = data.FindCurrentStage();
                data.SelectedFeaturing = guest;
                int stamina = Player.Instance.Stamina;
                Player.Instance.Stamina -= stage.Stamina;
                GameContext battle = StartBattle(stage);

                Assert.Equal(otherId, battle.PlayerData.Featuring.userId);
                Assert.Equal(lent.Details.id, battle.PlayerData.Featuring.shared.Details.id);
                data = DynamicSingleton<DataManager>.Instance;
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER, done)));
                Assert.Equal(stamina - stage.Stamina, Player.Instance.Stamina);
            }
        }

        [Fact]
        public void AStageThePlayerHasNoStaminaForIsRefusedAndNoBattleLoads()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = NewPlayer(world);
                Stage stage = data.FindCurrentStage();
                while (Player.Instance.Stamina >= stage.Stamina)
                {
                    Assert.Null(TestWorld.Await(done => data.Play(stage, 1, (e, d) => done(e))));
                    Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER, done)));
                }

                Loader.SelectedStage = stage;
                Loader.LoadGameScene();
                PopupWindow error = TestWorld.Popup();

                Assert.Equal(Localization.Get("error_header").ToUpper(), error.HeaderLabel);
                Assert.Null(GameController.Instance);
                Assert.NotEqual(GameState.InBattle, GameStateManager.GameState);
            }
        }

        // ---- J10: play a battle stage ----

        private static string Row(GameData board, int row)
        {
            return string.Concat(Enumerable.Range(0, 6).Select(column => board.GetStoneAt(new StonePosition(row, column)).Type.ToString()[0]));
        }

        /// <summary>A finger dragging the stone at the cell the given number of cells to the right, then lifted.</summary>
        private static void Swipe(int row, int column, int cells)
        {
            Vector3 start = Keys.FindGameCamera().WorldToScreenPoint(GameController.Instance.GetPosition(row, column));
            Vector3 position = start;
            for (int step = 0; step <= 10; step++)
            {
                position = start + new Vector3(GameController.Instance.ScreenHorizontalMoveUnitSize * cells * step / 10f, 0f, 0f);
                EngineHost.SetMousePosition(position);
                EngineHost.SetTouches(new Touch { position = position, phase = step == 0 ? TouchPhase.Began : TouchPhase.Moved });
                EngineHost.Step();
            }
            EngineHost.SetTouches(new Touch { position = position, phase = TouchPhase.Ended });
            EngineHost.Step();
            EngineHost.SetTouches();
        }

        [Fact]
        public void PlayingAStageFacesTheServersEnemiesOnAFullBoard()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = NewPlayer(world);
                Stage stage = data.FindCurrentStage();
                SimpleJSON.JSONNode sent = null;
                Assert.Null(TestWorld.Await(done => data.Play(stage, 1, (e, d) => { sent = d; done(e); })));
                GameContext battle = StartBattle(stage);

                Assert.Equal(GameState.InBattle, GameStateManager.GameState);
                Assert.True(GameContextImpl.SaveFileExists(Keys.GameContextFilename));
                Assert.Equal(stage.Rounds, battle.EnemyData.EnemiesCount);
                Assert.Equal(0, battle.EnemyData.CurrentIndex);
                Assert.Equal(sent["phantomKeys"][0]["hp"].AsInt, battle.EnemyData.Hp);
                StoneBehaviour stone;
                for (int row = 0; row < 6; row++)
                {
                    for (int column = 0; column < 6; column++)
                    {
                        Assert.True(GameController.Instance.TryGetStone(row, column, out stone));
                        Assert.Equal(battle.GameData.GetStoneAt(new StonePosition(row, column)).Type, stone.Type);
                    }
                }

                // A stone held and let go: its row and column grow and shrink back, each stone to its own row's size.
                Swipe(2, 1, 0);
                EngineHost.RunFrames(5);
                for (int row = 0; row < 6; row++)
                {
                    for (int column = 0; column < 6; column++)
                    {
                        Assert.True(GameController.Instance.TryGetStone(row, column, out stone));
                        Assert.Equal(Mathf.Lerp(1.2f, 0.8f, row / 5f), stone.cachedTransfrom.localScale.x);
                    }
                }

                // A row dragged one cell moves on the board, and the stones shown follow the board.
                string before = Row(battle.GameData, 2);
                Swipe(2, 1, 1);
                Assert.True(EngineHost.RunUntil(() => InState(GameController.State.Idle), 600), "the move did not settle");
                Assert.NotEqual(before, Row(battle.GameData, 2));
                for (int row = 0; row < 6; row++)
                {
                    for (int column = 0; column < 6; column++)
                    {
                        Assert.True(GameController.Instance.TryGetStone(row, column, out stone));
                        Assert.Equal(battle.GameData.GetStoneAt(new StonePosition(row, column)).Type, stone.Type);
                    }
                }

                // The first enemy beaten, the second comes on.
                battle.EnemyData.TakeDamage(new Damage(battle.EnemyData.Hp, Genre.None, false, 1, true));
                MeetTheEnemy();
                Assert.True(EngineHost.RunUntil(() => InState(GameController.State.Idle), 600), "the next enemy did not come");
                Assert.Equal(1, battle.EnemyData.CurrentIndex);
                Assert.Equal("ROUND 2/2", Singleton<GameMenu>.Instance.roundLabel.text);

                // The enemy attacks the band when its cooldown has run.
                int hp = battle.PlayerData.Hp;
                EngineHost.RunFrames((int)(battle.EnemyData.Cooldown * 30) + 30);
                Assert.Equal(hp - battle.EnemyData.Atk, battle.PlayerData.Hp);
            }
        }

        // ---- J11: revive ----

        private static void Defeat(GameContext battle)
        {
            battle.PlayerData.TakeDamage(new Damage(battle.PlayerData.MaxHp * 10, Genre.None, false, 1, true));
        }

        [Fact]
        public void ADefeatedBandIsRevivedForDiamonds()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = NewPlayer(world);
                GameContext battle = StartBattle(data.FindCurrentStage());
                int diamonds = Player.Instance.Diamonds;

                Defeat(battle);
                TestWorld.Popup().OnOk();
                Assert.True(EngineHost.RunUntil(() => InState(GameController.State.Idle), 600), "not revived");

                Assert.Equal(battle.PlayerData.MaxHp, battle.PlayerData.Hp);
                Assert.Equal(diamonds - Player.Instance.BuyBackPrice, Player.Instance.Diamonds);
                data = DynamicSingleton<DataManager>.Instance;
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER, done)));
                Assert.Equal(diamonds - Player.Instance.BuyBackPrice, Player.Instance.Diamonds);
            }
        }

        [Fact]
        public void WithTooFewDiamondsTheShopOpensAndLeavingItLosesTheBattle()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = NewPlayer(world);
                while (Player.Instance.Diamonds >= Player.Instance.BuyBackPrice)
                {
                    Assert.Null(TestWorld.Await(done => data.RaiseStamina(done)));
                }
                GameContext battle = StartBattle(data.FindCurrentStage());

                Defeat(battle);
                TestWorld.Popup().OnOk();
                Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectOfType<MelodianStoneShop>() != null, 300), "no shop");
                TestWorld.Popup("melodian stone shop!!").OnOk();

                Assert.True(EngineHost.RunUntil(() => InState(GameController.State.GameOver), 300), "the battle did not end");
                Assert.Equal(0, battle.PlayerData.Hp);
                Assert.True(EngineHost.RunUntil(() => Loader.LoadedScene == "SceneConfigs/MainMapScene", 1800), "not back on the map");
                Assert.False(GameContextImpl.SaveFileExists(Keys.GameContextFilename));
            }
        }

        // ---- J12: pause, info, leave ----

        [Fact]
        public void ThePauseMenuShowsTheEnemyAndLeavingAbandonsTheBattle()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = NewPlayer(world);
                GameContext battle = StartBattle(data.FindCurrentStage());
                GameMenu menu = Singleton<GameMenu>.Instance;
                Assert.Equal("ROUND 1/2", menu.roundLabel.text);

                Singleton<Settings>.Instance.OnClicked();
                Assert.True(TimeManager.Pause);
                Assert.True(GameMenu.IsVisible);

                // The phantom key button shows the enemy's card; sliding it away resumes the battle.
                menu.ShowPhantomKey();
                EnemyInfo card = null;
                Assert.True(EngineHost.RunUntil(() => (card = UnityEngine.Object.FindObjectOfType<EnemyInfo>()) != null && card.slideBar.IsAllowClick, 600), "no enemy card");
                Assert.Equal(battle.EnemyData.Enemy.Name, card.nameLabel.text);
                Assert.Equal(battle.EnemyData.Enemy.Hp.ToString("#,###"), card.firstStepInfoHp.text);
                card.slideBar.gameObject.SendMessage("OnClick");
                Assert.True(EngineHost.RunUntil(() => !TimeManager.Pause, 600), "the battle did not resume");

                Singleton<Settings>.Instance.OnClicked();
                menu.Leave();
                TestWorld.Popup().OnOk();

                Assert.True(EngineHost.RunUntil(() => Loader.LoadedScene == "SceneConfigs/MainMapScene", 1800), "not back on the map");
                Assert.False(GameContextImpl.SaveFileExists(Keys.GameContextFilename));
                Assert.Equal(GameState.WorldMap, GameStateManager.GameState);
            }
        }

        // ---- J14: save and resume ----

        /// <summary>A battle under way with the enemy hurt, saved as the app goes to the background.</summary>
        private static int HurtEnemyAndLeaveTheApp(TestWorld world)
        {
            DataManager data = NewPlayer(world);
            // The tutorials are behind the player.
            Player.Instance.IsPassTutorial = true;
            Player.Instance.IsFinishInGameTutorial = true;
            GameContext battle = StartBattle(data.FindCurrentStage());
            battle.EnemyData.TakeDamage(new Damage(40, Genre.None, false, 1, true));
            EngineHost.SetApplicationPause(true);
            return battle.EnemyData.Hp;
        }

        private static void StartTheApp()
        {
            new GameObject("UIRoot").tag = "UIRoot";
            new GameObject("CheckGameState").AddComponent<CheckGameState>();
        }

        [Fact]
        public void AnUnfinishedBattleIsOfferedAtStartAndResumed()
        {
            using (TestWorld world = new TestWorld())
            {
                int enemyHp = HurtEnemyAndLeaveTheApp(world);

                Restart(world, world.DataPath);
                StartTheApp();
                PopupWindow offer = TestWorld.Popup();
                Assert.Equal(Localization.Get("battle_not_over").ToUpper(), offer.HeaderLabel);
                offer.OnOk();

                Assert.True(EngineHost.RunUntil(() => InState(GameController.State.Idle), 900), "the battle did not resume");
                EngineHost.RunFrames(60);
                Assert.Equal(GameController.State.Idle, GameController.Instance.currentState);
                GameContext battle = DataInitializer.Instance.GameContext;
                Assert.Equal(enemyHp, battle.EnemyData.Hp);
                Assert.Equal(0, battle.EnemyData.CurrentIndex);
                Assert.True(GameMenu.IsVisible);
            }
        }

        [Fact]
        public void TheCardOfAnEnemyWithThreeSkillsStillOpensItsSlideBar()
        {
            using (TestWorld world = new TestWorld())
            {
                NewPlayer(world);
                var behaviours = new List<EnemyBehaviour>();
                for (int id = 1; id <= 3; id++)
                {
                    behaviours.Add(new EnemyBehaviour { Atk = 50, Cd = 3f, Skill = new GravityReverse(id, "skill", "") });
                }
                var enemies = new EnemyDataBuilderImpl { Enemies = new List<Enemy> { new Enemy(1, new EnemyDetails { id = 3 }, 1000, false, behaviours, Genre.None) } };
                GameContext context = SceneLoader.InitializeGame(GameContextImpl.Create("GameContext"), TestWorld.Band(TestWorld.Musician()), BattleTests.ScriptedBoard(), enemies, null, null);
                context.EnemyData.Next();

                // As GameController shows the card of the enemy that walks in.
                NGUITools.AddChild(new GameObject("UIRoot"), Resources.Load<GameObject>("Battle/EnemyInfo")).GetComponent<EnemyInfo>().Show(context.EnemyData);
                MeetTheEnemy();
            }
        }
    }
}
