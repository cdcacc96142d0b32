using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The battle result, the world boss league, the leaderboards and stamina, from their entries in
    /// SceneLoader, DataManager and StaminaController, against the game server stand-in.
    /// </summary>
    public class ResultAndLeagueJobTests
    {
        /// <summary>
        /// A battle counts as loaded only when the state is InBattle and the saved game context
        /// already exists; either one alone is not enough to go on.
        /// </summary>
        private static bool InBattle()
        {
            return GameStateManager.GameState == GameState.InBattle && GameContextImpl.SaveFileExists(Keys.GameContextFilename);
        }

        /// <summary>
        /// The summary scene's prefab: the result manager with its music, stamina gauge and head bar, the UI sounds
        /// and camera; the result panel it opens (the band panel and its slot, the player panel, its drop slot and
        /// the level-up box with a one-shot effect) and the menu of localisation keys.
        /// </summary>
        private static void RegisterSummaryScene()
        {
            // The scene config names one prefab by path, so that path must match the prefab
            // registered just below.
            EngineHost.RegisterResource("SceneConfigs/SummaryScene", new TextAsset("<Scene xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'"
                + " xmlns:xsd='http://www.w3.org/2001/XMLSchema'><Prefabs><Prefab xsi:type='xsd:string'>Result/Scene</Prefab></Prefabs></Scene>"));
            EngineHost.NewPrefab("GUI/Localize Runtime Menu").AddComponent<LocalizeRuntimeMenu>();
            GameObject scene = EngineHost.NewPrefab("Result/Scene");
            GUIResultBackgroundManager manager = TestWorld.Parts(scene.AddComponent<GUIResultBackgroundManager>(), scene);
            manager.introBgSound.clip = new AudioClip();
            manager.guageStamina = TestWorld.Parts(TestWorld.Child<GUIStamGuage>(scene, "Gauge"), scene);
            // This wires the gauge the way its prefab does: the rotation tween reports its end to
            // the gauge.
            manager.guageStamina.cropRotate.onFinished.Add(new EventDelegate(manager.guageStamina.OnPlayFinished));
            // The digit animations are an empty array, not null, so the gauge has no countdown
            // digits to drive in this scene.
            manager.guageStamina.digitsDisplay = new GUIDigitTimeAnimation[0];
            TestWorld.Parts(TestWorld.Child<GUIHeadBarResult>(scene, "HeadBar"), scene);
            TestWorld.Child<GUIMainSound>(scene, "Sounds");
            TestWorld.Child<Camera>(scene, "Camera").gameObject.AddComponent<UICamera>();

            // The panel is registered under the path the manager's own prefPath names, so the
            // manager finds this prefab when it opens the result panel.
            GameObject panel = EngineHost.NewPrefab(manager.prefPath.resultPanelPath);
            GUIResultMainPanel main = panel.AddComponent<GUIResultMainPanel>();
            main.btnUnder = TestWorld.Parts(TestWorld.Child<GUIResultUnderButton>(panel, "Next"), panel);
            // Both tweens are added disabled, so they stay still until the button starts them.
            main.btnUnder.mySprite.gameObject.AddComponent<TweenScale>().enabled = false;
            main.btnUnder.mySprite.gameObject.AddComponent<TweenAlpha>().enabled = false;
            main.btnSkip = TestWorld.Child<GUIResultSkipButton>(panel, "Skip");
            main.eventResultPanel = TestWorld.Child<GUIResultEvent>(panel, "Event");
            main.bandPanel = TestWorld.Parts(TestWorld.Child<GUIResultBandPanel>(panel, "Band"), panel);
            main.bandPanel.slotPrefab = EngineHost.NewPrefab("Result/BandSlot");
            main.bandPanel.slotPrefab.AddComponent<TweenPosition>().enabled = false;
            GUIResultMusicianBandNoteSlot slot = main.bandPanel.slotPrefab.AddComponent<GUIResultMusicianBandNoteSlot>();
            slot.levelupTextPlus = LevelupText(main.bandPanel.slotPrefab);
            TestWorld.Parts(slot, main.bandPanel.slotPrefab);
            GUIResultPlayerPanel player = main.playerPanel = TestWorld.Parts(TestWorld.Child<GUIResultPlayerPanel>(panel, "Player"), panel);
            // One movement entry is tied to the stage exp label, and the scale animations are left
            // empty.
            player.itemsPosVal = new[] { new GUIResultPlayerPanel.InnerItemMovementValue { mover = player.stageExpLabel.gameObject.AddComponent<TweenPosition>() } };
            player.resultAnimations = new GUIResultPlayerPanel.InnerItemScaleValue[0];
            player.levelupTextPlus = LevelupText(panel);
            player.itemSlotPrefab = EngineHost.NewPrefab("Result/DropSlot");
            TestWorld.Parts(player.itemSlotPrefab.AddComponent<GUIResultItemDroppedSlot>(), player.itemSlotPrefab);
            GUIResultMsgLevelup box = player.msgLevelupPanel = TestWorld.Parts(TestWorld.Child<GUIResultMsgLevelup>(panel, "Levelup"), panel);
            box.btnOk = TestWorld.Parts(TestWorld.Child<GUIButtonMsgResultLevelup>(panel, "Ok"), panel);
            box.effectPrefab = EngineHost.NewPrefab("Result/LevelupEffect");
            ParticleSystem effect = box.effectPrefab.AddComponent<ParticleSystem>();
            // This makes the effect one-shot and one second long, so it ends and the level-up box
            // can go on to wire its OK button.
            effect.loop = false;
            effect.duration = 1f;
            // The main panel's parts are gathered last, once every child it refers to is in place.
            TestWorld.Parts(main, panel);
        }

        /// <summary>The rising "level up" text: its widget with a fade and a move.</summary>
        private static GUILevelupTextPlus LevelupText(GameObject parent)
        {
            GameObject text = TestWorld.Child<UIWidget>(parent, "LevelupText").gameObject;
            text.AddComponent<TweenAlpha>().enabled = false;
            text.AddComponent<TweenPosition>().enabled = false;
            return TestWorld.Parts(text.AddComponent<GUILevelupTextPlus>(), text);
        }

        [Fact]
        public void SummaryScenePassesTheWonStageAndADropSoldOnTheResultIsSentAtTheMapLoad()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.NewPlayer();
                RegisterSummaryScene();
                SceneLoader loader = DynamicSingleton<SceneLoader>.Instance;
                Stage stage = data.FindCurrentStage();
                StagePassedSummary summary;
                int passes = 0;
                // The loop makes at most six passes. The level-up box below reads the second level
                // entry, so the loop stops as soon as there are two.
                do
                {
                    // The stage is played until the player levels up; each win: GameController hands over to the summary scene.
                    loader.SelectedStage = stage;
                    loader.LoadGameScene();
                    // The limits passed to RunUntil count frames.
                    Assert.True(EngineHost.RunUntil(InBattle, 1800), "battle did not load");
                    loader.LoadSummaryScene();
                    Assert.True(EngineHost.RunUntil(() => loader.LoadedScene == loader.summaryScene && !SceneLoader.IsLoading, 1800), "stage not passed");
                    summary = DynamicSingleton<DataManager>.Instance.StagePassedSummary;
                }
                while (summary.userLevelUpInfos.Count < 2 && ++passes < 6);
                // The singleton is read again after the scene changes, rather than kept from
                // before.
                data = DynamicSingleton<DataManager>.Instance;
                Assert.True(summary.coins > 0);
                Assert.Equal(stage.Id, Player.Instance.UserProgress.LastPassedStageId);
                // The player panel counts up to the last level entry.
                UserLevelUpInfo last = summary.userLevelUpInfos[summary.userLevelUpInfos.Count - 1];
                // Exactly one key is dropped, and it is already in the inventory before it is
                // sold.
                PhantomKey key = Assert.Single(summary.itemDrops.phantomKeys);
                Assert.NotNull(data.Inventory.FindPhantomKeyById(key.Id));

                // The band's count-up, then the next button: the player's count-up opens the level-up box, whose OK
                // button is wired once its effect has played past its share.
                GUIResultMainPanel main = null;
                Assert.True(EngineHost.RunUntil(() => (main = UnityEngine.Object.FindObjectOfType<GUIResultMainPanel>()) != null && main.btnUnder.onClicked != null, 900), "the band did not count up");
                EngineHost.RunFrames(30);
                TestWorld.Tap();
                GUIResultMsgLevelup box = main.playerPanel.msgLevelupPanel;
                Assert.True(EngineHost.RunUntil(() => box.btnOk.onClick != null, 900), "the level-up box did not open");
                // "#,0" groups thousands and drops decimals, so 12345 shows as "12,345" under a
                // culture that uses commas.
                Assert.Equal(summary.userLevelUpInfos[1].reputation.ToString("#,0"), box.newRepLabel.text);

                // The player panel sells the dropped key through the result scene's manager.
                int sold = 0;
                Singleton<GUIResultBackgroundManager>.Instance.SellItems(key, coins => sold = coins);
                // The sale's callback reports the coins the key sells for.
                Assert.Equal(key.Sell, sold);

                int coinsBefore = Player.Instance.Coins;
                loader.LoadMainMapScene();
                // The sale goes out with the map load, and the command is empty once it has been
                // sent.
                Assert.True(EngineHost.RunUntil(() => data.SellItemCommand.Count == 0, 1800), "sale not sent");
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER | GameDataFlags.INVENTORY, done)));
                Assert.Null(data.Inventory.FindPhantomKeyById(key.Id));
                // The sync brings in both the last win's coins and the sale. For example, 500
                // before, 120 won and 30 from the sale make 650.
                Assert.Equal(coinsBefore + summary.coins + sold, Player.Instance.Coins);
                Assert.Equal(last.level, Player.Instance.Level);
                Assert.Equal(last.exp, Player.Instance.Exp);
            }
        }

        [Fact]
        public void WorldBossBattleScoresTheDamageAndTheSummarySendsItToTheLeaderboard()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.NewPlayer();
                WorldBossLeaderboard board = null;
                Assert.Null(TestWorld.Await(done => data.GetWorldBossLeaderboard((e, b) => { board = b; done(e); })));
                // A new player starts with an empty league leaderboard.
                Assert.Empty(board.Ranks);
                int leaderboardStamina = Player.Instance.LeaderboardStamina;

                SceneLoader loader = DynamicSingleton<SceneLoader>.Instance;
                loader.LoadWorldBossScene();
                Assert.True(EngineHost.RunUntil(InBattle, 1800), "world boss did not load");
                Assert.Equal(StageType.WorldBoss, loader.SelectedStage.StageType);

                // The battle scene's DataInitializer announces the saved context; each hit on the boss scores.
                DataInitializer initializer = new GameObject("DataInitializer").AddComponent<DataInitializer>();
                Assert.True(EngineHost.RunUntil(() => initializer.IsInit, 60));
                EnemyData boss = initializer.GameContext.EnemyData;
                Assert.True(boss.IsWorldBoss);
                boss.Next();
                boss.TakeDamage(20000);
                boss.TakeDamage(5500);
                EngineHost.RunFrames(2);
                // Here 20,000 + 5,500 = 25,500 damage gives a world boss score of 25.
                Assert.Equal(25500, LeaderboardScoreManager.GetTotalDamage());
                Assert.Equal(25, LeaderboardScoreManager.GetWorldBossScore());

                loader.LoadWorldBossSummaryScene();
                // The saved context is deleted once the score has been sent, so its absence marks
                // the send.
                Assert.True(EngineHost.RunUntil(() => !GameContextImpl.SaveFileExists(Keys.GameContextFilename), 1800), "score not sent");
                data = DynamicSingleton<DataManager>.Instance;
                WorldBossStagePassedSummary summary = data.WorldBossStagePassedSummary;
                Assert.Equal(25, summary.StageScore);
                // The total is the stage score plus the summary's bonus.
                Assert.Equal(25 + summary.BonusScore, summary.TotalScore);
                // The damage count starts over from zero after it is sent.
                Assert.Equal(0, LeaderboardScoreManager.GetTotalDamage());

                // Back on the map the league's leaderboard is loaded for the summary panel.
                loader.LoadMainMapScene();
                Assert.True(EngineHost.RunUntil(() => data.WorldBossLeaderboard != null, 1800), "leaderboard not loaded");
                LeaderboardRank rank = Assert.Single(data.WorldBossLeaderboard.Ranks);
                Assert.Equal(Player.Instance.UserId, rank.User.userId);
                Assert.Equal(summary.TotalScore, rank.Score);
                Assert.NotNull(data.League);
                // One world boss play costs exactly one league stamina point.
                Assert.Equal(leaderboardStamina - 1, Player.Instance.LeaderboardStamina);

                // The player's best combo and diamonds spent rank in their leaderboards' seasons too.
                Stage stage = data.FindCurrentStage();
                Assert.Null(TestWorld.Await(done => data.Play(stage, 1, (e, d) => done(e))));
                Assert.Null(TestWorld.Await(done => data.PassStage(stage, data.Inventory.FindByDeck(1), null, null, null, 12, null, done)));
                Assert.Null(TestWorld.Await(done => data.RaiseStamina(done)));
                Leaderboard combo = null, spent = null;
                Assert.Null(TestWorld.Await(done => data.GetComboLeaderboard((e, b) => { combo = b; done(e); })));
                Assert.Null(TestWorld.Await(done => data.GetSpentLeaderboard((e, b) => { spent = b; done(e); })));
                int damageGoal = data.WorldBossLeaderboard.DamageGoal;

                // The seasons end: the next map load brings their results, the scores start again, the prizes are gift boxes.
                world.ServerSettings.SeasonLength = TimeSpan.Zero;
                loader.LoadMainMapScene();
                Assert.True(EngineHost.RunUntil(() => data.ComboLeaderboardRewarded != null, 1800), "no season results");
                // The league's leaderboard starts over empty.
                Assert.Empty(data.WorldBossLeaderboard.Ranks);
                LeaderboardRewarded[] results = { data.WorldBossRankRewarded, data.WorldBossGlobalRewarded, data.SpentLeaderboardRewarded, data.ComboLeaderboardRewarded };
                // Only results whose reward was actually given count. Each gift box type must have
                // at least as many boxes in the inventory as it has prizes; for example, two
                // prizes of one type need two boxes of that type.
                List<IReward> prizes = results.Where(r => r.IsGotReward).SelectMany(r => r.rewards).ToList();
                Assert.NotEmpty(prizes);
                Assert.All(prizes.GroupBy(p => p.GiftBoxType), kind => Assert.True(data.Inventory.FindAllGiftBoxes().Count(b => b.Type == kind.Key) >= kind.Count()));

                // The announcement, as the map opens it: a prize panel for each result, closed with OK.
                new GameObject("Sounds").AddComponent<GUIMainSound>();
                EngineHost.NewPrefab("GUI/Localize Runtime Menu").AddComponent<LocalizeRuntimeMenu>();
                // Each reward heading and description key is set to its own field name, so every
                // prize panel has a value to show.
                foreach (FieldInfo key in typeof(LocalizeRuntimeMenu).GetFields().Where(f => f.Name.EndsWith("reward_head") || f.Name.EndsWith("reward_desc")))
                {
                    key.SetValue(LocalizeRuntimeMenu.Instance, key.Name);
                }
                GameObject announcedPrefab = EngineHost.NewPrefab("Announced");
                GUILeaderboardAnnouncedMainPanel announced = announcedPrefab.AddComponent<GUILeaderboardAnnouncedMainPanel>();
                announced.widgetPanels = announcedPrefab.transform;
                announced.worldbossPrizePanelPrefab = TestWorld.PanelPrefab<GUIWorldBossPrizePanel>("RankPrize");
                announced.worldbossDamagePrizePanelPrefab = TestWorld.PanelPrefab<GUIWorldbossDamagePrizePanel>("DamagePrize");
                // The panel is made from the prefab under a new UI root, and the prefab set up
                // above is only the template.
                announced = FunctionBeta.CreatePrefab<GUILeaderboardAnnouncedMainPanel>(announcedPrefab, new GameObject("UI Root").transform);
                bool toMainmap = false;
                announced.onCloseFinished = back => toMainmap = back;
                announced.FadeIn();
                Component shown = null;
                // This waits for a panel of type T that differs from the last one found, so a
                // panel already closed is never taken for the next result. Thirty more frames then
                // pass before the panel is used.
                T Shown<T>() where T : Component
                {
                    T found = null;
                    Assert.True(EngineHost.RunUntil(() => (found = UnityEngine.Object.FindObjectOfType<T>()) != null && found != shown, 300), "no " + typeof(T).Name);
                    shown = found;
                    EngineHost.RunFrames(30);
                    return found;
                }
                GUIWorldBossPrizePanel prize = Shown<GUIWorldBossPrizePanel>();
                // The rank panel's label reads "RANK " followed by the player's rank on the league
                // board.
                Assert.Equal("RANK " + rank.Rank, prize.rankNumberLabel.text);
                prize.btnOk.onMouseUpInArea();
                GUIWorldbossDamagePrizePanel damage = Shown<GUIWorldbossDamagePrizePanel>();
                // The damage prize panel shows the leaderboard's damage goal, grouped by
                // thousands.
                Assert.Equal(damageGoal.ToString("#,0"), damage.damageLabel.text);
                damage.btnOk.onMouseUpInArea();
                // The panels come in a fixed order: league rank, damage, spending, then combo.
                // Shown waits for each in turn.
                foreach (Leaderboard season in new[] { spent, combo })
                {
                    prize = Shown<GUIWorldBossPrizePanel>();
                    Assert.Equal("RANK " + Assert.Single(season.Ranks).Rank, prize.rankNumberLabel.text);
                    Assert.True(prize.rewardContentPanels.gameObject.activeSelf);
                    prize.btnOk.onMouseUpInArea();
                }
                Assert.True(EngineHost.RunUntil(() => toMainmap, 300), "the announcement did not close");
            }
        }

        [Fact]
        public void TheRateUsRewardIsPaidInDiamonds()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.NewPlayer();
                int diamonds = Player.Instance.Diamonds;
                int first = -1;
                Assert.Null(TestWorld.Await(done => data.GetsRateUsReward((e, amount) => { first = amount; done(e); })));
                Assert.True(first > 0);
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER, done)));
                Assert.Equal(diamonds + first, Player.Instance.Diamonds);
                Assert.True(Player.Instance.IsRateUsRewarded);
            }
        }

        [Fact]
        public void WorldBossIsNotPlayedOutsideTheLeaguesTime()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.NewPlayer();
                Assert.Null(TestWorld.Await(done => data.LoadWorldBossLeague(done)));
                data.League.EndTime = Server.CurrentTimeMillis - 1;
                int leaderboardStamina = Player.Instance.LeaderboardStamina;

                DynamicSingleton<SceneLoader>.Instance.LoadWorldBossScene();
                EngineHost.RunFrames(30);
                Assert.False(GameContextImpl.SaveFileExists(Keys.GameContextFilename));
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER, done)));
                Assert.Equal(leaderboardStamina, Player.Instance.LeaderboardStamina);
            }
        }

        [Fact]
        public void ComboAndSpentLeaderboardsRankThePlayersBestComboAndDiamondsSpent()
        {
            using (TestWorld world = new TestWorld())
            {
                // Another player spent diamonds on stamina too.
                DataManager other = world.Data();
                Assert.Null(TestWorld.Await(done => other.RaiseStamina(done)));
                // The second player boots on a separate data path, so the two players keep
                // separate local data but share one server and one set of leaderboards.
                world.Boot(world.DataPath + "-new");
                DataManager data = world.NewPlayer();
                Stage stage = data.FindCurrentStage();
                List<Character> deck = data.Inventory.FindByDeck(1);
                Assert.Null(TestWorld.Await(done => data.Play(stage, 1, (e, d) => done(e))));
                // The combo of 12 passed with the win becomes the player's best combo.
                Assert.Null(TestWorld.Await(done => data.PassStage(stage, deck, null, null, null, 12, null, done)));
                Assert.Null(TestWorld.Await(done => data.RaiseStamina(done)));

                Leaderboard combo = null;
                Assert.Null(TestWorld.Await(done => data.GetComboLeaderboard((e, b) => { combo = b; done(e); })));
                LeaderboardRank best = Assert.Single(combo.Ranks);
                Assert.Equal(Player.Instance.UserId, best.User.userId);
                Assert.Equal(1, best.Rank);
                // This player alone has a combo, so they rank first with 12.
                Assert.Equal(12, best.Score);
                Assert.True(data.ComboLeaderboardSeason.EndTime > Server.CurrentTimeMillis);

                Leaderboard spent = null;
                Assert.Null(TestWorld.Await(done => data.GetSpentLeaderboard((e, b) => { spent = b; done(e); })));
                // Each player bought one refill, so both spending ranks score one stamina price.
                Assert.Equal(new[] { data.StaminaPrice, data.StaminaPrice }, spent.Ranks.Select(r => r.Score));

                // The leaderboard screen, as its prefab is: its tabs switch to the spending board (two ranks), the
                // combo board (one) and back, each tap with one request of its board and the tabs answering after it.
                GUIServiceBackgroundManager hub = TestWorld.Hub();
                TestWorld.Prefab<GUILeaderboardStaminaMainPanel>(EngineHost.NewPrefab(hub.pref.leaderboardStaminaPath));
                GameObject go = new GameObject("Leaderboard Display Panel");
                // The object stays inactive while its parts are set, so the screen only starts
                // once everything is in place.
                go.SetActive(false);
                go.transform.parent = hub.guiMainRoot;
                GUILeaderboardMainDisplayPanel screen = TestWorld.Prefab<GUILeaderboardMainDisplayPanel>(go);
                screen.rankItemSlotPrefab = TestWorld.Prefab<GUILeaderboardDisplayUserRankInfoSlot>(EngineHost.NewPrefab("Rank Slot").AddComponent<TweenPosition>().gameObject).gameObject;
                // The buttons are indexed by their PanelType value, so the array length must match
                // the enum's count.
                screen.leaderboardButtons = new GUILeaderboardDisplayButton[3];
                foreach (GUILeaderboardMainDisplayPanel.PanelType type in Enum.GetValues(typeof(GUILeaderboardMainDisplayPanel.PanelType)))
                {
                    GUILeaderboardDisplayButton tab = TestWorld.Prefab<GUILeaderboardDisplayTabButton>(TestWorld.Child<TweenScale>(go, type + " Tab").gameObject);
                    tab.buttonType = type;
                    screen.leaderboardButtons[(int)type] = tab;
                }
                bool shown = false;
                screen.onStartFinished = () => shown = true;
                screen.FadeIn(data.WorldBossLeaderboard, data.League);
                Assert.True(EngineHost.RunUntil(() => shown, 600), "leaderboard not shown");
                // These arrays follow the PanelType order: spending, world boss, combo. The scores
                // are each board's top score.
                int[] scores = { data.StaminaPrice, 0, 12 };
                string[] routes = { "spentLeaderboard", "worldBossLeaderboard", "comboLeaderboard" };
                // This is the request count per route before any tap. Routes never called count as
                // zero.
                int[] requests = routes.Select(r => world.Server.Requests.GetValueOrDefault(r)).ToArray();
                foreach (GUILeaderboardDisplayButton tab in new[] { 0, 2, 0, 2 }.Select(i => screen.leaderboardButtons[i]))
                {
                    tab.gameObject.SendMessage("OnClick");
                    // Each tap should cause exactly one request, and only for its own board.
                    requests[(int)tab.buttonType]++;
                    Assert.True(EngineHost.RunUntil(() => tab.IsOnSelecting, 600), tab.buttonType + " board not shown");
                    // Only the tapped tab is selected.
                    Assert.Equal(new[] { tab }, screen.leaderboardButtons.Where(b => b.IsOnSelecting));
                    // The first slot shows the board's top score, grouped by thousands.
                    Assert.Equal(scores[(int)tab.buttonType].ToString("#,0"), screen.mGrid.GetComponentsInChildren<GUILeaderboardDisplayUserRankInfoSlot>()[0].scoreLabel.text);
                    EngineHost.RunFrames(60);
                    // Sixty frames later, no board has been requested again.
                    Assert.Equal(requests, routes.Select(r => world.Server.Requests.GetValueOrDefault(r)));
                }
            }
        }

        [Fact]
        public void StaminaRegeneratesOverTimeAndTheGaugeShowsIt()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.NewPlayer();
                Stage stage = data.FindCurrentStage();
                Assert.Null(TestWorld.Await(done => data.Play(stage, 1, (e, d) => done(e))));
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER, done)));
                Player player = Player.Instance;
                int stamina = player.Stamina;
                // Playing a stage takes its stamina cost off a full gauge.
                Assert.Equal(player.MaxStamina - stage.Stamina, stamina);

                // The map's gauge, as its prefab is: the rotation tween reports its end to the gauge.
                GameObject gaugeRoot = new GameObject("Gauge");
                gaugeRoot.SetActive(false);
                GUIStamGuage gauge = gaugeRoot.AddComponent<GUIStamGuage>();
                gauge.cropRotate = TestWorld.Child<TweenRotation>(gaugeRoot, "Crop");
                gauge.cropRotate.onFinished.Add(new EventDelegate(gauge.OnPlayFinished));
                // The short rotation lets the gauge's turn finish within the few frames run below.
                gauge.rotateValue = new GUIStamGuage.InnerRotate { duration = 0.1f };
                gauge.staminaLabel = TestWorld.Child<UILabel>(gaugeRoot, "Label");
                gauge.redLightSprite = TestWorld.Child<UISprite>(gaugeRoot, "Red");
                gauge.greenLightSprite = TestWorld.Child<UISprite>(gaugeRoot, "Green");
                gauge.digitsDisplay = new GUIDigitTimeAnimation[0];
                // The gauge is activated only after its parts are assigned, so it starts with
                // every reference set.
                gaugeRoot.SetActive(true);
                EngineHost.Step();
                gauge.Begin();
                EngineHost.RunFrames(10);
                Assert.Equal(stamina + " / " + player.MaxStamina, gauge.staminaLabel.text);

                // The map starts the controller when its start-up chain ends.
                DynamicSingleton<StaminaController>.Instance.CancelAllNotifications();
                // The app resumes before it was ever paused, so no time was away.
                EngineHost.SetApplicationPause(false);
                Assert.Equal(stamina, player.Stamina);
                float frame = EngineHost.FrameDelta;
                try
                {
                    // With each frame lasting a second, the limit covers one full regeneration
                    // period plus two seconds. The delta is restored in the finally block even if
                    // the wait fails.
                    EngineHost.FrameDelta = 1f;
                    Assert.True(EngineHost.RunUntil(() => player.Stamina == stamina + 1, player.SecondsPerStamina + 2), "no stamina regenerated");
                }
                finally
                {
                    EngineHost.FrameDelta = frame;
                }
                EngineHost.RunFrames(10);
                Assert.Equal(stamina + 1 + " / " + player.MaxStamina, gauge.staminaLabel.text);

                // Two periods and ten seconds in the background add two points and take ten seconds off the countdown.
                float remaining = player.RemainingSeconds;
                EngineHost.SetApplicationPause(true);
                // The pause time is stored in ticks. Moving it back by the away time makes the
                // resume count that much time as spent in the background; with 300 seconds per
                // point, that is 610 seconds.
                long away = TimeSpan.FromSeconds(2 * player.SecondsPerStamina + 10).Ticks;
                ObscuredPrefs.SetLong(Keys.LastApplicationPauseTimeKey, ObscuredPrefs.GetLong(Keys.LastApplicationPauseTimeKey) - away);
                EngineHost.SetApplicationPause(false);
                // The total is three points: the one regenerated above plus two from the time
                // away.
                Assert.Equal(stamina + 3, player.Stamina);
                // The range allows up to one more second of frame time besides the ten taken off.
                Assert.InRange(player.RemainingSeconds, remaining - 11, remaining - 10);
            }
        }

        [Fact]
        public void StaminaRefillsArePaidInDiamondsAndRefusedWithoutThem()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.NewPlayer();
                Stage stage = data.FindCurrentStage();
                Assert.Null(TestWorld.Await(done => data.Play(stage, 1, (e, d) => done(e))));
                Player player = Player.Instance;
                int diamonds = player.Diamonds;
                Assert.Null(TestWorld.Await(done => data.RaiseStamina(done)));
                // A refill fills stamina to the maximum and costs one stamina price in diamonds.
                Assert.Equal(player.MaxStamina, player.Stamina);
                Assert.Equal(diamonds - data.StaminaPrice, player.Diamonds);

                // Refills are bought until what is left is below the price.
                while (player.Diamonds >= data.StaminaPrice)
                {
                    Assert.Null(TestWorld.Await(done => data.RaiseStamina(done)));
                }
                int left = player.Diamonds;
                Assert.Equal((string)Errors.FromErrorCode(ErrorCode.NOT_ENOUGH_MELODIAN_STONE), TestWorld.Await(done => data.RaiseStamina(done)));
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER, done)));
                // The refused refill leaves the diamonds untouched on the server.
                Assert.Equal(left, player.Diamonds);
            }
        }

        [Fact]
        public void TheLeaderboardStaminaCountdownRestartsAfterAPointWhileStaminaIsNotFull()
        {
            using (TestWorld world = new TestWorld())
            {
                // Two world boss plays leave the league's stamina two below its maximum.
                DataManager data = world.NewPlayer();
                Assert.Null(TestWorld.Await(done => data.LoadWorldBossLeague(done)));
                Assert.Null(TestWorld.Await(done => data.PlayWorldBoss(1, (e, d) => done(e))));
                Assert.Null(TestWorld.Await(done => data.PlayWorldBoss(1, (e, d) => done(e))));
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER, done)));
                Player player = Player.Instance;
                int stamina = player.LeaderboardStamina;
                // Each world boss play took one league stamina point.
                Assert.Equal(player.MaxLeaderboardStamina - 2, stamina);

                // The map's league stamina panel, as its prefab is; the controller regenerates the points.
                GUIServiceBackgroundManager hub = TestWorld.Hub();
                TestWorld.Prefab<GUILeaderboardStaminaMainPanel>(EngineHost.NewPrefab(hub.pref.leaderboardStaminaPath));
                GUILeaderboardStaminaMainPanel panel = hub.CreateLeaderboardStaminaMainPanel(hub.guiMainRoot);
                bool shown = false;
                panel.onStartFinished = () => shown = true;
                panel.FadeIn();
                Assert.True(EngineHost.RunUntil(() => shown, 600), "stamina panel not shown");
                DynamicSingleton<StaminaController>.Instance.CancelAllNotifications();
                float frame = EngineHost.FrameDelta;
                try
                {
                    EngineHost.FrameDelta = 1f;
                    // With each frame lasting a second, the limit covers one full period plus two
                    // seconds.
                    Assert.True(EngineHost.RunUntil(() => player.LeaderboardStamina == stamina + 1, player.SecondsPerLeaderboardStamina + 2), "no stamina regenerated");
                    // Five more seconds pass, so the countdown has moved past the moment the point
                    // was added.
                    EngineHost.RunFrames(5);
                }
                finally
                {
                    EngineHost.FrameDelta = frame;
                }
                // One point short of full, the panel counts down to the next point rather than showing FULL.
                Assert.False(player.IsLeaderboardStaminaFull);
                // After the point, the countdown starts over near the top of a new period instead
                // of reaching zero or FULL.
                Assert.StartsWith("00:29:", panel.remainTimeLabel.text);
            }
        }
    }
}
