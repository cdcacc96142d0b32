using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The stone-board battle through the game's own model: the context is built by
    /// SceneLoader.InitializeGame on a scripted board, DataInitializer announces it, a swipe on
    /// GameData combines stones and DefaultCharacterActionFactory's actions hit the enemy.
    /// </summary>
    public class BattleTests
    {
        // Rows 0 (bottom) to 5 of each column, then the stones that refill column 5. Row 3 moved
        // one cell right puts a String between the Strings at (2,5) and (4,5); nothing else lines up.
        private const string Columns = "KPKPKP WRWRWR PKPKPK RWRWRW KPKSKP WRSRSRPK";

        // One String musician of attack 100; with the inspector bonuses below (+0.25 for a
        // first-level group, +0.25 for three stones) a group of three hits for 150.
        private const int EnemyHp = 1000;

        /// <summary>
        /// Skill parameters of one type, given as name, value, name, value ...
        /// </summary>
        private static SkillContext Parameters(ConfigParameterType type, params string[] namesAndValues)
        {
            var parameters = new List<ConfigParameter>();
            for (int i = 0; i < namesAndValues.Length; i += 2)
            {
                parameters.Add(new ConfigParameter { name = namesAndValues[i], type = type, value = namesAndValues[i + 1] });
            }
            return SkillContext.Create(parameters);
        }

        /// <summary>
        /// The scene's board builder, scripted column by column from Columns (then Wind).
        /// </summary>
        internal static TutorialGameDataBuilder ScriptedBoard()
        {
            var board = new GameObject("Board").AddComponent<TutorialGameDataBuilder>();
            board.rows = 6;
            board.columns = 6;
            board.defaultCombinationNumber = 3;
            board.stoneChanges = new[] { new StoneTypeChange { type = StoneType.Wind, change = 1f } };
            var fixedStones = new List<ColumnFixedStoneMapping>();
            foreach (string column in Columns.Split(' '))
            {
                var types = new List<StoneType>();
                foreach (char letter in column)
                {
                    types.Add(letter == 'K' ? StoneType.Keyboard : letter == 'W' ? StoneType.Wind : letter == 'P' ? StoneType.Percussion : letter == 'R' ? StoneType.Recover : StoneType.String);
                }
                fixedStones.Add(new ColumnFixedStoneMapping { stones = types.ToArray() });
            }
            board.fixedStones = fixedStones.ToArray();
            return board;
        }

        /// <summary>
        /// The battle scene's objects, with the context in place before DataInitializer starts.
        /// </summary>
        private static GameContext StartBattle(PlayerDataBuilder players, EnemySkill skill = null)
        {
            EngineHost.Reset();
            var enemies = new EnemyDataBuilderImpl { Enemies = new List<Enemy> { TestWorld.Enemy(1, EnemyHp, skill) } };
            GameContext context = SceneLoader.InitializeGame(GameContextImpl.Create("GameContext"), players, ScriptedBoard(), enemies, null, null);

            new GameObject("DataInitializer").AddComponent<DataInitializer>();
            new GameObject("ComboController").AddComponent<ComboController>().feverStepsBonus = new[] { 0f };
            var factory = new GameObject("CharacterActionFactory").AddComponent<DefaultCharacterActionFactory>();
            factory.stonesCountSteps = new[] { 3 };
            factory.stonesCountStepsBouns = new[] { 0.25f };
            factory.stoneLevelBonusMappings = new[] { new StoneLevelBonusMapping { type = StoneLevel.First, bonus = 0.25f } };
            var animation = new GameObject("NormalAttackAnimation").AddComponent<NormalAttackAnimation>();
            animation.stringParticle = new GameObject("String").AddComponent<ParticleSystem>();
            new GameObject("EnemyController").AddComponent<EnemyController>();
            EngineHost.RunFrames(3);
            Assert.Same(context, DataInitializer.Instance.GameContext);
            context.EnemyData.Next();
            return context;
        }

        /// <summary>
        /// Swipes row 3 one cell right, checks the one String group it lines up, and runs the band's
        /// actions for it as GameController does, with no critical hits.
        /// </summary>
        private static List<CombinationInfo> SwipeAndHit(GameContext context)
        {
            context.GameData.MoveRow(3, 1);
            List<CombinationInfo> combines;
            List<StoneGroup> destroys;
            List<StonePosition> transformed;
            Assert.True(context.GameData.TryCombineAndDestroy(out combines, out destroys, out transformed));
            CombinationInfo combine = Assert.Single(combines);
            Assert.Equal(StoneType.String, combine.stoneGroup.Type);
            Assert.Equal(3, combine.stoneGroup.Count);

            var controller = new GameObject("GameController").AddComponent<GameController>();
            controller.criticals = new List<bool[]> { new bool[context.PlayerData.GetHitAmount(StoneType.String)] };
            foreach (CharacterAction action in DefaultCharacterActionFactory.Instance.Get(combines.ToArray()))
            {
                action.Execute(Vector3.zero);
            }
            return combines;
        }

        [Fact]
        public void SwipeCombinesThreeStonesDamagesTheEnemyAndRefillsTheBoard()
        {
            GameContext context = StartBattle(TestWorld.Band(TestWorld.Musician()));
            CombinationInfo combine = SwipeAndHit(context)[0];

            Assert.Equal(new StonePosition(3, 5), combine.combinePosition);
            Assert.Equal(StoneLevel.Second, context.GameData.GetStoneAt(combine.combinePosition).Level);
            Assert.Equal(EnemyHp - 150, context.EnemyData.Hp);

            context.GameData.Fit();
            Assert.Equal(new List<StonePosition> { new StonePosition(4, 5), new StonePosition(5, 5) }, context.GameData.Fill());
            Stone stone;
            for (int row = 0; row < 6; row++)
            {
                for (int column = 0; column < 6; column++)
                {
                    Assert.True(context.GameData.TryGetStoneAt(row, column, out stone));
                }
            }
            Assert.Equal(StoneLevel.Second, context.GameData.GetStoneAt(new StonePosition(2, 5)).Level);
            Assert.Equal(StoneType.Percussion, context.GameData.GetStoneAt(new StonePosition(4, 5)).Type);
        }

        [Fact]
        public void ActivatedCharacterSkillHitsTheEnemyBeforeTheBand()
        {
            var skill = new DamageInPercentToPhantomAndCharacter(11, "skill", "", Parameters(ConfigParameterType.Float, "percentToPhantom", "0.2", "percentToCharacter", "0"));
            PlayerDataBuilderImpl band = TestWorld.Band(TestWorld.Musician(skill: skill));
            // Three stones instead of six activate a first-level skill.
            band.ExtraStonesForSkill = -3;
            GameContext context = StartBattle(band);

            SwipeAndHit(context);

            // 20 % of 1000 first, then the usual 150.
            Assert.Equal(EnemyHp - 200 - 150, context.EnemyData.Hp);
        }

        [Fact]
        public void EnemyShieldHalvesTheBandsHits()
        {
            var shield = new Shield(12, "shield", "", Parameters(ConfigParameterType.Float, "percent", "0.5"));
            GameContext context = StartBattle(TestWorld.Band(TestWorld.Musician()), shield);

            SwipeAndHit(context);

            Assert.Equal(EnemyHp - 75, context.EnemyData.Hp);
        }

        [Fact]
        public void BatonAttackOptionRaisesTheFirstHit()
        {
            var option = new IncreaseAttackOption(13, 1, "", null, Parameters(ConfigParameterType.Integer, "atk", "20"));
            PlayerDataBuilderImpl band = TestWorld.Band(TestWorld.Musician());
            band.Baton = new Baton(5, new BatonDetails { id = 2 }, 0, 0, 0, 1, 0, 0f, null, new BatonOption[] { option }, null, 0);
            GameContext context = StartBattle(band);

            SwipeAndHit(context);

            // (100 + 20) + floor(120 * 0.5)
            Assert.Equal(EnemyHp - 180, context.EnemyData.Hp);
        }
    }
}
