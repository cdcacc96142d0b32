using System;
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The battle's effects as the game builds them: skills, options and buffs from their configs
    /// through the game's factories, enemy skills from the server's skill JSON, on a patched data
    /// folder. The battle runs below the controller as in BattleTests.
    /// </summary>
    public class BattleEffectTests
    {
        // The board is BattleTests.ScriptedBoard: row 3 moved one cell right lines up three String stones in column 5.

        private static List<ConfigParameter> Parameters(string json)
        {
            return DataManager.ParseConfigParameters(JSON.Parse("{\"parameters\":" + json + "}"));
        }

        /// <summary>
        /// An enemy skill from the server's behaviour JSON, built as SceneLoader builds it.
        /// </summary>
        private static EnemySkill EnemySkill(string template, string parameters = "[]")
        {
            JSONNode skill = JSON.Parse("{\"id\":1,\"skillTemplate\":\"" + template + "\",\"parameters\":" + parameters + "}");
            return new EnemySkillFactoryImpl().Get(new EnemySkillConfig {
                id = skill["id"].AsInt, skillTemplate = EnumHelper.Parse<EnemySkillTemplate>(skill["skillTemplate"]), parameters = DataManager.ParseConfigParameters(skill) });
        }

        /// <summary>
        /// The battle scene's effect parts: the server's keys, the HP bar, cameras and UI root the effects place
        /// themselves by, and the effect prefabs these tests use.
        /// </summary>
        private static void Scene(bool persistance)
        {
            Server server = new GameObject("Server").AddComponent<Server>();
            server.secret = TestWorld.Settings.ServerSecret;
            server.salt = TestWorld.Settings.ServerSalt;
            server.iv = TestWorld.Settings.ServerIv;
            new GameObject("DataInitializer").AddComponent<DataInitializer>().persistance = persistance;
            new GameObject("ComboController").AddComponent<ComboController>().feverStepsBonus = new[] { 0f };
            var factory = new GameObject("CharacterActionFactory").AddComponent<DefaultCharacterActionFactory>();
            factory.stonesCountSteps = new[] { 3 };
            factory.stonesCountStepsBouns = new[] { 0.25f };
            factory.stoneLevelBonusMappings = new[] { new StoneLevelBonusMapping { type = StoneLevel.First, bonus = 0.25f } };
            new GameObject("NormalAttackAnimation").AddComponent<NormalAttackAnimation>().stringParticle = new GameObject("String").AddComponent<ParticleSystem>();
            new GameObject("EnemyController").AddComponent<EnemyController>();
            new GameObject("DelayedActionController").AddComponent<DelayedActionController>();
            GameObject ui = new GameObject("TopUIRoot");
            ui.tag = "Top_UIRoot";
            TestWorld.Child<Camera>(ui, "UICamera").gameObject.AddComponent<UICamera>();
            new GameObject("MainCamera").AddComponent<Camera>().gameObject.tag = "MainCamera";
            new GameObject("EffectCamera").AddComponent<Camera>().gameObject.tag = "Top_Effect_Camera";
            TestWorld.Child<PlayerHpLabel>(ui, "HpLabel");
            TestWorld.Child<PlayerHealth>(ui, "Hp");
            EngineHost.NewPrefab("CharacterSkillEffects/We_are_undead");
            EngineHost.NewPrefab("PhantomKeyEffects/Fever_Down").AddComponent<ParticleSystem>();
            EngineHost.NewPrefab("PhantomKeyEffects/Lastword_balloon");
            EngineHost.NewPrefab("PhantomKeyEffects/Shockwave_Field_Fx");
        }

        private static GameContext StartBattle(PlayerDataBuilder band, params Enemy[] enemies)
        {
            EngineHost.Reset();
            var enemyData = new EnemyDataBuilderImpl { Enemies = new List<Enemy>(enemies) };
            GameContext context = SceneLoader.InitializeGame(GameContextImpl.Create("GameContext"), band, BattleTests.ScriptedBoard(), enemyData, null, null);
            Scene(false);
            EngineHost.RunFrames(3);
            Assert.Same(context, DataInitializer.Instance.GameContext);
            context.EnemyData.Next();
            EventManager.instance.TriggerEvent(new Ixrovel.SymphonicPuzzle.BaseEvent(Events.GameStart));
            return context;
        }

        /// <summary>
        /// Swipes row 3 one cell right and runs the band's actions for the String group it lines up,
        /// as GameController does, with no critical hits.
        /// </summary>
        private static void Swipe(GameContext context)
        {
            context.GameData.MoveRow(3, 1);
            List<CombinationInfo> combines;
            List<StoneGroup> destroys;
            List<StonePosition> transformed;
            Assert.True(context.GameData.TryCombineAndDestroy(out combines, out destroys, out transformed));
            new GameObject("GameController").AddComponent<GameController>().criticals = new List<bool[]> { new bool[1] };
            foreach (CharacterAction action in DefaultCharacterActionFactory.Instance.Get(combines.ToArray()))
            {
                action.Execute(Vector3.zero);
            }
            EngineHost.RunFrames(2);
        }

        [Fact]
        public void EveryTemplateTheDataAndTheServerCanSendBuildsItsEffect()
        {
            using (TestWorld world = new TestWorld())
            {
                world.Patch();
                var none = new List<ConfigParameter>();
                var unbuilt = new List<string>();
                foreach (CharacterSkillTemplate template in Enum.GetValues(typeof(CharacterSkillTemplate)))
                {
                    if (CharacterSkillFactoryFactory.Get().Get(new CharacterSkillConfig { id = 1, skillTemplate = template, parameters = none }) == null) unbuilt.Add(template.ToString());
                }
                foreach (EnemySkillTemplate template in Enum.GetValues(typeof(EnemySkillTemplate)))
                {
                    if (EnemySkill(template.ToString()) == null) unbuilt.Add(template.ToString());
                }
                foreach (BatonOptionTemplate template in Enum.GetValues(typeof(BatonOptionTemplate)))
                {
                    if (BatonOptionFactoryFactory.Get().Get(new BatonOptionConfig { id = 1, detailsId = 1, template = template, parameters = none }) == null) unbuilt.Add(template.ToString());
                }
                foreach (BuffTemplate template in Enum.GetValues(typeof(BuffTemplate)))
                {
                    if (BuffFactoryFactory.Get().Get(new BuffConfig { id = 1, template = template }, 1) == null) unbuilt.Add(template.ToString());
                }
                foreach (InventoryBuffTemplate template in Enum.GetValues(typeof(InventoryBuffTemplate)))
                {
                    if (InventoryBuffFactoryFactory.Get().Get(new InventoryBuffConfig { id = 1, skillTemplate = template, parameters = none }) == null) unbuilt.Add(template.ToString());
                }
                Assert.Empty(unbuilt);
            }
        }

        [Fact]
        public void BatonHpDrainHealsAShareOfTheBlowThatKillsTheEnemy()
        {
            using (TestWorld world = new TestWorld())
            {
                world.Patch();
                BatonOption drain = BatonOptionFactoryFactory.Get().Get(new BatonOptionConfig { id = 1, detailsId = 1, template = BatonOptionTemplate.HpDrain,
                    parameters = Parameters("[{\"name\":\"chance\",\"type\":\"Float\",\"value\":\"1\"},{\"name\":\"percent\",\"type\":\"Float\",\"value\":\"0.5\"}]") });
                PlayerDataBuilderImpl band = TestWorld.Band(TestWorld.Musician());
                band.Baton = new Baton(5, new BatonDetails { id = 2 }, 0, 0, 0, 1, 0, 0f, null, new[] { drain }, null, 0);
                GameContext context = StartBattle(band, TestWorld.Enemy(1, 100));
                context.PlayerData.TakeDamage(new Damage(200, Genre.None, false, 1, true));

                context.EnemyData.TakeDamage(new Damage(150, Genre.None, false, 1, true));
                EngineHost.RunFrames(2);

                // A blow of 150 kills the enemy; half of it comes back.
                Assert.Equal(context.PlayerData.MaxHp - 200 + 75, context.PlayerData.Hp);
            }
        }

        [Fact]
        public void CopyCatMusicianReplaysTheLastSkillTheBandActivated()
        {
            using (TestWorld world = new TestWorld())
            {
                world.Patch();
                CharacterSkill copyCat = CharacterSkillFactoryFactory.Get().Get(new CharacterSkillConfig { id = 1, skillTemplate = CharacterSkillTemplate.CopyCat, parameters = new List<ConfigParameter>() });
                CharacterSkill damage = CharacterSkillFactoryFactory.Get().Get(new CharacterSkillConfig { id = 2, skillTemplate = CharacterSkillTemplate.DamageInPercentToPhantomAndCharacter,
                    parameters = Parameters("[{\"name\":\"percentToPhantom\",\"type\":\"Float\",\"value\":\"0.2\"},{\"name\":\"percentToCharacter\",\"type\":\"Float\",\"value\":\"0\"}]") });
                PlayerDataBuilderImpl band = TestWorld.Band(TestWorld.Musician(7, MusicalInstrument.String, copyCat), TestWorld.Musician(8, MusicalInstrument.Percussion, damage));
                // Three stones instead of six activate a first-level skill.
                band.ExtraStonesForSkill = -3;
                GameContext context = StartBattle(band, TestWorld.Enemy(1, 1000));
                // The cut-scene announces the percussionist's skill when it has run.
                EventManager.instance.TriggerEvent(new Ixrovel.SymphonicPuzzle.BaseEvent(Events.Skill_Activated_Animation_Finished, damage));

                Swipe(context);

                // The copied 20 % of 1000 first, then the String hit of 150.
                Assert.Equal(1000 - 200 - 150, context.EnemyData.Hp);
            }
        }

        [Fact]
        public void FeverDropOfTheNextEnemyShowsItsOwnEffect()
        {
            using (TestWorld world = new TestWorld())
            {
                world.Patch();
                GameContext context = StartBattle(TestWorld.Band(TestWorld.Musician()), TestWorld.Enemy(1, 100, EnemySkill("FeverDrop")), TestWorld.Enemy(2, 100, EnemySkill("FeverDrop")));
                EnemyController.Instance.Attack(true);
                GameObject effect = GameObject.Find("Fever_Down(Clone)");
                Assert.True(effect.activeSelf);

                context.EnemyData.TakeDamage(new Damage(100, Genre.None, false, 1, true));
                EngineHost.RunFrames(2);
                Assert.False(effect.activeSelf);
                context.EnemyData.Next();
                EnemyController.Instance.Attack(true);

                Assert.True(effect.activeSelf);
            }
        }

        [Fact]
        public void ALastWordSilenceResumedFromASaveShowsItsBalloon()
        {
            using (TestWorld world = new TestWorld())
            {
                world.Patch();
                GameContext context = StartBattle(TestWorld.Band(TestWorld.Musician()), TestWorld.Enemy(1, 100, EnemySkill("Silent", "[{\"name\":\"duration\",\"type\":\"Float\",\"value\":\"5\"}]")));
                EnemyController.Instance.Attack(true);
                Assert.True(context.PlayerData.IsSilence);
                context.SaveToFile(Keys.GameContextFilename);

                EngineHost.Reset();
                Scene(true);
                EngineHost.RunFrames(3);

                Assert.True(DataInitializer.Instance.GameContext.PlayerData.IsSilence);
                Assert.NotNull(GameObject.Find("Lastword_balloon(Clone)"));
                Assert.Null(GameObject.Find("Shockwave_Field_Fx(Clone)"));

                // The silence ends with its balloon; the next battle's start shows none.
                EventManager.instance.TriggerEvent(new Ixrovel.SymphonicPuzzle.BaseEvent(Events.GameStart));
                Assert.True(EngineHost.RunUntil(() => !DataInitializer.Instance.GameContext.PlayerData.IsSilence, 300));
                Assert.Null(GameObject.Find("Lastword_balloon(Clone)"));
                UnityEngine.Object.Destroy(DataInitializer.Instance.gameObject);
                EngineHost.Step();
                new GameObject("DataInitializer").AddComponent<DataInitializer>();
                EngineHost.RunFrames(3);
                Assert.Null(GameObject.Find("Lastword_balloon(Clone)"));
            }
        }

        [Fact]
        public void AnEnemyWhoseAttackGrowsEachHitGrowsItsOwnAttackNotTheRaisedHit()
        {
            using (TestWorld world = new TestWorld())
            {
                world.Patch();
                GameContext context = StartBattle(TestWorld.Band(TestWorld.Musician()),
                    TestWorld.Enemy(1, 100, EnemySkill("DamageIncreaseEachAttack", "[{\"name\":\"attackIncreaseRate\",\"type\":\"Float\",\"value\":\"1\"}]")));
                // A stage buff raises the enemy's hits by half.
                context.EnemyData.ExtraAtkPercent = 0.5f;
                int hp = context.PlayerData.Hp;

                EnemyController.Instance.Attack(false);
                EngineHost.RunFrames(2);
                EnemyController.Instance.Attack(false);
                EngineHost.RunFrames(2);

                // 50 raised by half, then the attack doubled to 100 and raised by half.
                Assert.Equal(hp - 75 - 150, context.PlayerData.Hp);
            }
        }

        [Fact]
        public void ALifeStealingMusicianHealsOnceForTheBlowThatKillsTheEnemy()
        {
            using (TestWorld world = new TestWorld())
            {
                world.Patch();
                CharacterSkill steal = CharacterSkillFactoryFactory.Get().Get(new CharacterSkillConfig { id = 2, skillTemplate = CharacterSkillTemplate.LifeSteal,
                    parameters = Parameters("[{\"name\":\"percent\",\"type\":\"Float\",\"value\":\"0.5\"},{\"name\":\"duration\",\"type\":\"Float\",\"value\":\"10\"}]") });
                PlayerDataBuilderImpl band = TestWorld.Band(TestWorld.Musician(skill: steal));
                // Three stones instead of six activate a first-level skill.
                band.ExtraStonesForSkill = -3;
                GameContext context = StartBattle(band, TestWorld.Enemy(1, 300));
                EngineHost.NewPrefab("CharacterSkillEffects/Life_steal");
                context.PlayerData.TakeDamage(new Damage(400, Genre.None, false, 1, true));

                Swipe(context);
                int hp = context.PlayerData.Hp;
                context.EnemyData.TakeDamage(new Damage(150, Genre.None, false, 1, true));
                EngineHost.RunFrames(2);

                // The blow of 150 kills the enemy; half of it comes back, once.
                Assert.True(context.EnemyData.IsDeath);
                Assert.Equal(hp + 75, context.PlayerData.Hp);
            }
        }

        [Fact]
        public void EffectStatesResumedFromASaveEndWithTheirEnemy()
        {
            using (TestWorld world = new TestWorld())
            {
                world.Patch();
                var behaviours = new List<EnemyBehaviour> {
                    new EnemyBehaviour { Atk = 50, Cd = 60f, Skill = EnemySkill("FeverDrop") },
                    new EnemyBehaviour { Atk = 50, Cd = 60f, Skill = EnemySkill("RandomAttackCoolDownTime", "[{\"name\":\"range\",\"type\":\"Integer\",\"value\":\"2\"}]") }
                };
                GameContext context = StartBattle(TestWorld.Band(TestWorld.Musician()), new Enemy(1, new EnemyDetails { id = 3 }, 100, false, behaviours, Genre.None));
                EnemyController.Instance.Attack(true);
                context.SaveToFile(Keys.GameContextFilename);

                // Resumed before the enemy's entrance ends, so its effects are not built again.
                EngineHost.Reset();
                Scene(true);
                EngineHost.RunFrames(3);
                context = DataInitializer.Instance.GameContext;
                Assert.True(context.ContainsKey(FeverDrop.STATE_KEY) && context.ContainsKey(RandomTime.STATE_KEY + 1));
                context.EnemyData.TakeDamage(new Damage(100, Genre.None, false, 1, true));
                EngineHost.RunFrames(2);

                Assert.False(context.ContainsKey(FeverDrop.STATE_KEY));
                Assert.False(context.ContainsKey(RandomTime.STATE_KEY + 1));
            }
        }
    }
}
