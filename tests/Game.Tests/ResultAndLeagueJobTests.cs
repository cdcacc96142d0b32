using System;
using System.Collections.Generic;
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
        /// <summary>A registered player with the start band, synced.</summary>
        private static DataManager NewPlayer(TestWorld world)
        {
            DataManager data = world.Data();
            Assert.Null(TestWorld.Await(done => data.GetStartCharacters((e, band) => { band?.ForEach(c => data.Inventory.AddToDeck(1, c, c.MusicianType)); done(e); })));
            // The player seats them, as the guided tutorial's band step does.
            Assert.Null(TestWorld.Await(done => data.UpdateDecks(DecksUpdate.GetFromInventory(data.Inventory), done)));
            Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER | GameDataFlags.INVENTORY, done)));
            return data;
        }

        private static bool InBattle()
        {
            return GameStateManager.GameState == GameState.InBattle && GameContextImpl.SaveFileExists(Keys.GameContextFilename);
        }

        [Fact]
        public void SummaryScenePassesTheWonStageAndADropSoldOnTheResultIsSentAtTheMapLoad()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = NewPlayer(world);
                SceneLoader loader = DynamicSingleton<SceneLoader>.Instance;
                Stage stage = data.FindCurrentStage();
                loader.SelectedStage = stage;
                loader.LoadGameScene();
                Assert.True(EngineHost.RunUntil(InBattle, 1800), "battle did not load");

                // The battle is won: GameController hands over to the summary scene.
                loader.LoadSummaryScene();
                Assert.True(EngineHost.RunUntil(() => !GameContextImpl.SaveFileExists(Keys.GameContextFilename), 1800), "stage not passed");
                data = DynamicSingleton<DataManager>.Instance;
                StagePassedSummary summary = data.StagePassedSummary;
                Assert.True(summary.coins > 0);
                Assert.Equal(stage.Id, Player.Instance.UserProgress.LastPassedStageId);
                // The player panel counts up to the last level entry.
                UserLevelUpInfo last = summary.userLevelUpInfos[summary.userLevelUpInfos.Count - 1];
                PhantomKey key = Assert.Single(summary.itemDrops.phantomKeys);
                Assert.NotNull(data.Inventory.FindPhantomKeyById(key.Id));

                // The player panel sells the dropped key through the result scene's manager (only its sale is used here).
                GameObject result = new GameObject("Result");
                result.SetActive(false);
                int sold = 0;
                result.AddComponent<GUIResultBackgroundManager>().SellItems(key, coins => sold = coins);
                Assert.Equal(key.Sell, sold);

                int coinsBefore = Player.Instance.Coins;
                loader.LoadMainMapScene();
                Assert.True(EngineHost.RunUntil(() => data.SellItemCommand.Count == 0, 1800), "sale not sent");
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER | GameDataFlags.INVENTORY, done)));
                Assert.Null(data.Inventory.FindPhantomKeyById(key.Id));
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
                DataManager data = NewPlayer(world);
                WorldBossLeaderboard board = null;
                Assert.Null(TestWorld.Await(done => data.GetWorldBossLeaderboard((e, b) => { board = b; done(e); })));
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
                Assert.Equal(25500, LeaderboardScoreManager.GetTotalDamage());
                Assert.Equal(25, LeaderboardScoreManager.GetWorldBossScore());

                loader.LoadWorldBossSummaryScene();
                Assert.True(EngineHost.RunUntil(() => !GameContextImpl.SaveFileExists(Keys.GameContextFilename), 1800), "score not sent");
                data = DynamicSingleton<DataManager>.Instance;
                WorldBossStagePassedSummary summary = data.WorldBossStagePassedSummary;
                Assert.Equal(25, summary.StageScore);
                Assert.Equal(25 + summary.BonusScore, summary.TotalScore);
                Assert.Equal(0, LeaderboardScoreManager.GetTotalDamage());

                // Back on the map the league's leaderboard is loaded for the summary panel.
                loader.LoadMainMapScene();
                Assert.True(EngineHost.RunUntil(() => data.WorldBossLeaderboard != null, 1800), "leaderboard not loaded");
                LeaderboardRank rank = Assert.Single(data.WorldBossLeaderboard.Ranks);
                Assert.Equal(Player.Instance.UserId, rank.User.userId);
                Assert.Equal(summary.TotalScore, rank.Score);
                Assert.NotNull(data.League);
                Assert.Equal(leaderboardStamina - 1, Player.Instance.LeaderboardStamina);
            }
        }

        [Fact]
        public void RateUsRewardIsPaidOnceAndLaterAsksGetNothing()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = NewPlayer(world);
                int diamonds = Player.Instance.Diamonds;
                int first = -1, again = -1;
                Assert.Null(TestWorld.Await(done => data.GetsRateUsReward((e, amount) => { first = amount; done(e); })));
                Assert.Null(TestWorld.Await(done => data.GetsRateUsReward((e, amount) => { again = amount; done(e); })));
                Assert.True(first > 0);
                Assert.Equal(0, again);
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
                DataManager data = NewPlayer(world);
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
                DataManager data = NewPlayer(world);
                Stage stage = data.FindCurrentStage();
                List<Character> deck = data.Inventory.FindByDeck(1);
                Assert.Null(TestWorld.Await(done => data.Play(stage, 1, (e, d) => done(e))));
                Assert.Null(TestWorld.Await(done => data.PassStage(stage, deck, null, null, null, 12, null, done)));
                Assert.Null(TestWorld.Await(done => data.RaiseStamina(done)));

                Leaderboard combo = null;
                Assert.Null(TestWorld.Await(done => data.GetComboLeaderboard((e, b) => { combo = b; done(e); })));
                LeaderboardRank best = Assert.Single(combo.Ranks);
                Assert.Equal(Player.Instance.UserId, best.User.userId);
                Assert.Equal(1, best.Rank);
                Assert.Equal(12, best.Score);
                Assert.True(data.ComboLeaderboardSeason.EndTime > Server.CurrentTimeMillis);

                Leaderboard spent = null;
                Assert.Null(TestWorld.Await(done => data.GetSpentLeaderboard((e, b) => { spent = b; done(e); })));
                Assert.Equal(data.StaminaPrice, Assert.Single(spent.Ranks).Score);
            }
        }

        [Fact]
        public void StaminaRegeneratesOverTimeAndTheGaugeShowsIt()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = NewPlayer(world);
                Stage stage = data.FindCurrentStage();
                Assert.Null(TestWorld.Await(done => data.Play(stage, 1, (e, d) => done(e))));
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER, done)));
                Player player = Player.Instance;
                int stamina = player.Stamina;
                Assert.Equal(player.MaxStamina - stage.Stamina, stamina);

                // The map's gauge, as its prefab is: the rotation tween reports its end to the gauge.
                GameObject gaugeRoot = new GameObject("Gauge");
                gaugeRoot.SetActive(false);
                GUIStamGuage gauge = gaugeRoot.AddComponent<GUIStamGuage>();
                gauge.cropRotate = TestWorld.Child<TweenRotation>(gaugeRoot, "Crop");
                gauge.cropRotate.onFinished.Add(new EventDelegate(gauge.OnPlayFinished));
                gauge.rotateValue = new GUIStamGuage.InnerRotate { duration = 0.1f };
                gauge.staminaLabel = TestWorld.Child<UILabel>(gaugeRoot, "Label");
                gauge.redLightSprite = TestWorld.Child<UISprite>(gaugeRoot, "Red");
                gauge.greenLightSprite = TestWorld.Child<UISprite>(gaugeRoot, "Green");
                gauge.digitsDisplay = new GUIDigitTimeAnimation[0];
                gaugeRoot.SetActive(true);
                EngineHost.Step();
                gauge.Begin();
                EngineHost.RunFrames(10);
                Assert.Equal(stamina + " / " + player.MaxStamina, gauge.staminaLabel.text);

                // The map starts the controller when its start-up chain ends.
                DynamicSingleton<StaminaController>.Instance.CancelAllNotifications();
                float frame = EngineHost.FrameDelta;
                try
                {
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
                long away = TimeSpan.FromSeconds(2 * player.SecondsPerStamina + 10).Ticks;
                ObscuredPrefs.SetLong(Keys.LastApplicationPauseTimeKey, ObscuredPrefs.GetLong(Keys.LastApplicationPauseTimeKey) - away);
                EngineHost.SetApplicationPause(false);
                Assert.Equal(stamina + 3, player.Stamina);
                Assert.InRange(player.RemainingSeconds, remaining - 11, remaining - 10);
            }
        }

        [Fact]
        public void StaminaRefillsArePaidInDiamondsAndRefusedWithoutThem()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = NewPlayer(world);
                Stage stage = data.FindCurrentStage();
                Assert.Null(TestWorld.Await(done => data.Play(stage, 1, (e, d) => done(e))));
                Player player = Player.Instance;
                int diamonds = player.Diamonds;
                Assert.Null(TestWorld.Await(done => data.RaiseStamina(done)));
                Assert.Equal(player.MaxStamina, player.Stamina);
                Assert.Equal(diamonds - data.StaminaPrice, player.Diamonds);

                while (player.Diamonds >= data.StaminaPrice)
                {
                    Assert.Null(TestWorld.Await(done => data.RaiseStamina(done)));
                }
                int left = player.Diamonds;
                Assert.Equal((string)Errors.FromErrorCode(ErrorCode.NOT_ENOUGH_MELODIAN_STONE), TestWorld.Await(done => data.RaiseStamina(done)));
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER, done)));
                Assert.Equal(left, player.Diamonds);
            }
        }
    }
}
