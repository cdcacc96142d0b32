using System.Collections.Generic;
using System.IO;
using System.Text;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Server payloads read by the project's parsers, and the battle save (GameContextImpl through
    /// LevelSerializer, Player's file encryption and the ObscuredPrefs checksum).
    /// </summary>
    public class DataAndSaveTests
    {
        /// <summary>A 6x6 board, a band with 1000 HP that took 150, and an enemy with 500 HP that took 120.</summary>
        private static GameContext CreateBattle()
        {
            // The enemy table that Enemy.Deserialized looks the details up in.
            Player.EncryptToFile(Keys.GetPathFilePath(FlatFileEnemyDetailsRepository.filename),
                Encoding.UTF8.GetBytes("7|1007|Foe|0|0|0|0||0|||0|1"));
            var behaviours = new List<EnemyBehaviour> { new EnemyBehaviour { Atk = 40, Cd = 3f } };
            var enemy = new Enemy(1, new EnemyDetails { id = 7 }, 500, true, behaviours, Genre.Jazz);
            EnemyData enemyData = new EnemyData(new List<Enemy> { enemy }, 1f);
            // Next is called before TakeDamage, so the damage has a current enemy to land on.
            enemyData.Next();
            enemyData.TakeDamage(new Damage(120, Genre.Rock, false, 1, true));

            PlayerData playerData = new PlayerDataBuilderImpl
            {
                Characters = new Dictionary<MusicalInstrument, Character>(),
                ExtraHp = 1000,
                FeaturingPoint = 30
            }.Build();
            playerData.TakeDamage(new Damage(150, Genre.Classic, false, 1, true));

            GameContext context = GameContextImpl.Create();
            context.GameData = new GameDataBuilderImpl().Build();
            context.PlayerData = playerData;
            context.EnemyData = enemyData;
            // The turn number goes into the context's values and is saved with it.
            context.SetValue("turn", 3);
            return context;
        }

        [Fact]
        public void UserProgressIsReadFromTheServersPayloadAndWrittenBackTheSameWay()
        {
            // Numbers come as strings ("12", "1") as well as numbers, 5 is listed twice, and
            // dailyEventProgress is absent.
            JSONNode response = JSON.Parse("{\"userProgress\":{\"lastPassedStageId\":\"12\",\"lastPassedStageGlobalSequence\":30,"
                + "\"sideStoryProgress\":{\"4\":2,\"9\":\"1\"},\"oneTimeEventCompleted\":[5,5,8],\"hash\":\"h1\"}}");

            UserProgress progress = UserProgress.FromJSON(response["userProgress"]);
            Assert.Equal(12, progress.LastPassedStageId);
            Assert.Equal(30, progress.LastPassedStageGlobalSequence);
            Assert.Equal(1, progress.sideStoryProgress[9]);
            // The duplicate 5 collapses into the set.
            Assert.Equal(new HashSet<int> { 5, 8 }, progress.oneTimeEventCompleted);
            // An absent dailyEventProgress reads as empty, not null.
            Assert.Empty(progress.dailyEventProgress);
            Assert.Equal("h1", progress.hash);

            // ToJSON must write what FromJSON reads, so a second parse gives the same values.
            UserProgress again = UserProgress.FromJSON(progress.ToJSON());
            Assert.Equal(progress.LastPassedStageGlobalSequence, again.LastPassedStageGlobalSequence);
            Assert.Equal(progress.sideStoryProgress, again.sideStoryProgress);
            Assert.Equal(progress.oneTimeEventCompleted, again.oneTimeEventCompleted);
        }

        [Fact]
        public void AnEditedSaveFileIsNotLoaded()
        {
            TestWorld.Reset();
            CreateBattle().SaveToFile(Keys.GameContextFilename);
            // One character appended to the saved file must be enough to refuse it.
            File.AppendAllText(Path.Combine(Application.persistentDataPath, Keys.GameContextFilename), "x");

            bool loaded = false;
            // The callback never runs for a refused file, so loaded stays false.
            GameContextImpl.LoadFromFile(Keys.GameContextFilename, context => loaded = true);

            Assert.False(loaded);
        }
    }
}
