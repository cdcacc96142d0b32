using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    /// <summary>
    /// First run (language, then sex), the scripted tutorial battle, story conversations and the guided
    /// chapter-1 tutorial, driven from their entries as the scenes would build them.
    /// </summary>
    public class TutorialAndStoryJobTests
    {
        [Fact]
        public void FirstRunChoosesLanguageThenSexAndRegistersWithThem()
        {
            using (TestWorld world = new TestWorld())
            {
                try
                {
                    SceneLoader loader = DynamicSingleton<SceneLoader>.Instance;
                    new GameObject("CheckGameState").AddComponent<CheckGameState>();
                    EngineHost.RunFrames(3);
                    Assert.Equal(loader.selectLanguageScene, loader.LoadingLevel);

                    SelectLanguage language = NewSelectLanguage();
                    language.SelectThai();
                    language.buttonScript.gameObject.SendMessage("OnClick");
                    Assert.True(EngineHost.RunUntil(() => loader.LoadingLevel == loader.chooseCharacterScene, 300));
                    Assert.Equal("Thai", Localization.language);

                    ChooseCharacter choose = NewChooseCharacter();
                    choose.SubmitButtonScript.gameObject.SendMessage("OnClick");
                    EngineHost.RunFrames(60);
                    Assert.Equal(loader.chooseCharacterScene, loader.LoadingLevel);
                    choose.ChooseFemaleCharacter();
                    choose.SubmitButtonScript.gameObject.SendMessage("OnClick");
                    Assert.True(EngineHost.RunUntil(() => loader.LoadingLevel == loader.gameTutorialScene, 300));
                    Assert.Equal(Sex.Female, Player.Instance.PlayerSex);
                    Assert.IsType<GameTutorialStage>(loader.SelectedStage);
                    EngineHost.RunFrames(10);

                    // Registration, after the tutorial, takes the chosen sex to the server.
                    world.Patch();
                    Player.Instance.PlayerSex = Sex.Male;
                    DataManager data = world.Data();
                    Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER, done)));
                    Assert.Equal(Sex.Female, Player.Instance.PlayerSex);
                }
                finally
                {
                    Localization.language = "English";
                }
            }
        }

        [Fact]
        public void AConversationTakesItsLinesInThePlayersLanguageOnce()
        {
            StoryConversation conversation = StoryConversation.FromJSON(
                "{\"speaker\":\"Jack\",\"emotion\":\"Angry\",\"side\":\"Right\",\"messages\":[{\"message\":\"Stop!\"},{\"message\":\"Now!\"}],"
                + "\"localizations\":{\"Thai\":[\"th-1\"],\"English\":[\"en-1\",\"en-2\"]}}");
            conversation.LocalizeMessages("Thai");
            Assert.Equal(new[] { "th-1", "Now!" }, conversation.Messages.Select(m => m.message));
            conversation.LocalizeMessages("English");
            Assert.Equal("th-1", conversation.Messages[0].message);
        }

        /// <summary>As the tutorial's boss scene moves its left portrait: in, out with no listener, then in again,
        /// which slides from off screen rather than jumping to its spot.</summary>
        [Fact]
        public void APortraitSentOutWithNoListenerSlidesInAgain()
        {
            using (TestWorld world = new TestWorld())
            {
                GameObject portrait = new GameObject("Graven_Think");
                TweenPosition tween = TestWorld.Tween<TweenPosition>(portrait);
                SpeakerManager speaker = portrait.AddComponent<SpeakerManager>();
                speaker.LeftSideMoveIn();
                speaker.onStartFinished = () => { };
                Assert.True(EngineHost.RunUntil(() => !tween.enabled, 60));
                speaker.MoveOutLeftSide();
                Assert.True(EngineHost.RunUntil(() => !tween.enabled, 60));
                Assert.Equal(-250f, portrait.transform.localPosition.x);

                speaker.LeftSideMoveIn();
                EngineHost.Step();
                Assert.True(tween.enabled);
                Assert.InRange(portrait.transform.localPosition.x, -249f, 194f);
            }
        }

        /// <summary>With the boss theme, and without one: the boss appears either way.</summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheTutorialBattleIsBuiltFromTheScenesScriptedBuilders(bool bossTheme)
        {
            using (TestWorld world = new TestWorld())
            {
                SceneLoader loader = DynamicSingleton<SceneLoader>.Instance;
                StoneType[] scripted = { StoneType.Keyboard, StoneType.Keyboard, StoneType.Percussion };
                RegisterTutorialScene(scripted, bossTheme);
                loader.LoadGameTutorialScene();
                Assert.True(EngineHost.RunUntil(() => Singleton<DataInitializer>.InstanceExists && DataInitializer.Instance.IsInit, 600), "the tutorial scene did not load");
                Assert.Equal(StageType.GameTutorial, loader.SelectedStage.StageType);

                GameContext context = DataInitializer.Instance.GameContext;
                for (int row = 0; row < scripted.Length; row++)
                {
                    Assert.Equal(scripted[row], context.GameData.GetStoneAt(new StonePosition(row, 0)).Type);
                }
                // Past its script a column falls back to the weighted random.
                Assert.Contains(context.GameData.GetStoneAt(new StonePosition(scripted.Length, 0)).Type, new[] { StoneType.String, StoneType.Wind });
                Assert.Equal(3, context.PlayerData.Characters.Count);

                // The intro, then the four slides the tutorial asks for: row 3 two cells right, column 3 two up, one
                // down and one down again.
                foreach (int[] slide in new[] { new[] { 1, 3, 2 }, new[] { 0, 3, 2 }, new[] { 0, 3, -1 }, new[] { 0, 3, -1 } })
                {
                    Assert.True(Talk(() => TimeManager.timeScale == 0f), "no slide asked for");
                    Drag(slide[0] == 1, slide[1], slide[2]);
                    Assert.Equal(1f, TimeManager.timeScale);
                }

                // The first enemy falls, the boss comes, attacks, and the player combines stones when asked.
                GameController board = GameController.Instance;
                Assert.True(Talk(() => board.canControl), "no combining asked for");
                int[] move = CombiningMove(context.GameData);
                Drag(true, move[0], move[1]);
                Assert.True(EngineHost.RunUntil(() => !board.canControl, 600), "the stones did not combine");

                // Then the free fight: the boss is beaten down, but a tutorial phantom key never dies.
                Assert.True(Talk(() => board.canControl), "no fight");
                for (int i = 0; i < 20 && context.EnemyData.Hp > 0; i++)
                {
                    move = CombiningMove(context.GameData);
                    Drag(true, move[0], move[1]);
                    EngineHost.RunUntil(() => context.EnemyData.Hp <= 0 || board.currentState.Equals(GameController.State.Idle), 600);
                }
                Assert.Equal(0, context.EnemyData.Hp);
                Assert.False(context.EnemyData.IsDeath);

                // Its last words, then the tutorial is passed and the patch scene loads.
                Assert.True(Talk(() => loader.LoadingLevel == loader.patchScene), "the patch scene did not load");
                Assert.True(Player.Instance.IsPassTutorial);

                // It reported the tutorial passed before any user is registered: the call answers (the tutorial
                // ignores the answer) instead of throwing.
                TestWorld.Await(done => GameServiceFactory.Get().UpdateTutorialState(done));
            }
        }

        /// <summary>
        /// The tutorial scene's prefabs: the battle's (BattleFlowJobTests), whose board controller the tutorial creates
        /// itself from its own prefab, and the tutorial's: the scripted builders, the heroes, the text boxes with their
        /// tweens and anchors, the speakers' roots and portraits, the walk animation, the boss theme if asked, the hints and
        /// effects (the boss's are one-shot particle systems) and the boss's aura.
        /// </summary>
        private static void RegisterTutorialScene(StoneType[] scripted, bool bossTheme)
        {
            BattleFlowJobTests.RegisterScenes();
            GameObject battle = Resources.Load<GameObject>("Battle/Scene");
            battle.GetComponentInChildren<EnemyGraphic>().yeahPrefab = EngineHost.NewPrefab("Tutorial/Yeah");
            Transform controller = battle.transform.FindChild("GameController");
            controller.parent = EngineHost.NewPrefab("Tutorial/Assets").transform;
            EngineHost.RegisterResource("Tutorial/GameController", controller.gameObject);
            // The scripted stones reach the third level and the combos the fever steps: their effects.
            GameController fxs = controller.GetComponent<GameController>();
            fxs.stringConnectFxs = fxs.windConnectFxs = fxs.percussionConnectFxs = fxs.keyboardConnectFxs = fxs.heartConnectFxs
                = Enumerable.Repeat(fxs.stringConnectFxs[0], GameData.MAX_FEVER_STEP + 1).ToArray();
            ObjectPool pool = battle.GetComponentInChildren<ObjectPool>();
            pool.objectPrefabs = pool.objectPrefabs.Concat(new[] { "Blue", "Green", "Red", "Violet" }.SelectMany(color => new[] { "ToneLv3_Fx_" + color, color[0] + "3_Center" })
                .Select(name => EngineHost.NewPrefab("Tutorial/" + name).AddComponent<ToneLv3FollowStone>().gameObject)).ToArray();
            GameMenu menu = battle.GetComponentInChildren<GameMenu>();
            menu.leaveCollider = menu.bandCollider = menu.phantomKeyCollider = menu.gameObject.AddComponent<BoxCollider>();
            EngineHost.RegisterResource("SceneConfigs/GameTutorialScene", new TextAsset("<Scene xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'"
                + " xmlns:xsd='http://www.w3.org/2001/XMLSchema'><Prefabs><Prefab xsi:type='xsd:string'>Battle/Scene</Prefab>"
                + "<Prefab xsi:type='xsd:string'>Tutorial/Scene</Prefab></Prefabs></Scene>"));

            GameObject scene = EngineHost.NewPrefab("Tutorial/Scene");
            scene.AddComponent<AudioSource>();
            TutorialController tutorial = scene.AddComponent<TutorialController>();
            tutorial.GameControllerPath = "Tutorial/GameController";
            tutorial.messageSpeed = 100f;
            GameObject builders = TestWorld.Child(scene, "TutorialDataBuilder");
            TutorialGameDataBuilder board = builders.AddComponent<TutorialGameDataBuilder>();
            board.rows = 6;
            board.columns = 6;
            board.defaultCombinationNumber = 3;
            board.stoneChanges = new[] {
                new StoneTypeChange { type = StoneType.String, change = 0.5f }, new StoneTypeChange { type = StoneType.Wind, change = 0.5f }
            };
            board.fixedStones = new[] { new ColumnFixedStoneMapping { stones = scripted } };
            TutorialPlayerBuilder band = builders.AddComponent<TutorialPlayerBuilder>();
            band.characterDetails = new[] { MusicalInstrument.String, MusicalInstrument.Keyboard, MusicalInstrument.Wind }
                .Select(instrument => new TutorialCharacterDetail {
                    musicalInstrument = instrument, characterLevel = 1,
                    detail = new CharacterDetails { id = (int)instrument, musicianType = instrument, maxLevel = 10, minHp = 100, maxHp = 100, minAtk = 20, maxAtk = 20 }
                }).ToArray();
            TutorialEnemyBuilder enemies = builders.AddComponent<TutorialEnemyBuilder>();
            enemies.timeScale = 1f;
            enemies.phantomKeyDetails = new[] {
                new TutorialEnemyDetail { hp = 100, detail = new EnemyDetails(), phantomKeyBehavior = new[] { new TutorialEnemyBehavior { atk = 1, coolDown = 3 } } },
                new TutorialEnemyDetail { hp = 400, boss = true, detail = new EnemyDetails { auraEffectName = "Sordini" },
                    phantomKeyBehavior = new[] { new TutorialEnemyBehavior { atk = 1, coolDown = 3 } } }
            };
            GameObject heroes = TestWorld.Child(scene, "Heros");
            foreach (string hero in new[] { "Red", "Green", "Featuring", "Blue", "Violet" })
            {
                TestWorld.Child<UI2DSprite>(TestWorld.Child(heroes, hero), "Sprite");
            }
            tutorial.textBox = TestWorld.Child(scene, "TextBox");
            GameObject textBoxTweens = TestWorld.Child(tutorial.textBox, "TweenPos");
            TestWorld.Tween<TweenPosition>(textBoxTweens);
            TestWorld.Tween<TweenPosition>(textBoxTweens);
            tutorial.textBoxCenter = TestWorld.Child(scene, "TextBoxCenter");
            tutorial.textBoxCenter.AddComponent<UIAnchor>();
            GameObject centerTweens = TestWorld.Child(tutorial.textBoxCenter, "TextBoxCenterScale");
            centerTweens.AddComponent<UIWidget>();
            TestWorld.Tween<TweenScale>(centerTweens);
            TestWorld.Tween<TweenScale>(centerTweens);
            TestWorld.Tween<TweenAlpha>(centerTweens);
            TestWorld.Tween<TweenAlpha>(centerTweens);
            tutorial.textMessage = TestWorld.Child<UILabel>(tutorial.textBox, "Message");
            tutorial.characterName = TestWorld.Child<UILabel>(tutorial.textBox, "Name");
            tutorial.textMessageCenter = TestWorld.Child<UILabel>(tutorial.textBoxCenter, "Message");
            tutorial.characterNameCenter = TestWorld.Child<UILabel>(tutorial.textBoxCenter, "Name");
            tutorial.leftSpeakerRoot = TestWorld.Child(scene, "LeftSpeaker");
            tutorial.rightSpeakerRoot = TestWorld.Child(scene, "RightSpeaker");
            tutorial.leftCenterRoot = TestWorld.Child<UIAnchor>(scene, "LeftCenterSpeaker").gameObject;
            tutorial.rightCenterRoot = TestWorld.Child<UIAnchor>(scene, "RightCenterSpeaker").gameObject;
            tutorial.backDrop = TestWorld.Child(scene, "BackDrop");
            tutorial.backDropAlpha = TestWorld.Tween<TweenAlpha>(tutorial.backDrop);
            tutorial.tutorialCombineObj = TestWorld.Child(scene, "Combine");
            tutorial.fingerObj = TestWorld.Child(scene, "Finger");
            tutorial.combo_BackDrop = tutorial.comboLightleft = tutorial.comboLightRight = TestWorld.Child(scene, "Combo");
            tutorial.runningLightPrefab = tutorial.floorMarkPrefab = tutorial.slideRightPrefab = tutorial.slideDownPrefab = tutorial.slideUpPrefab
                = tutorial.herePrefab = tutorial.characterLightPrefab = tutorial.allCharacterLightPrefab = tutorial.arrowPrefab
                = tutorial.sordini_Aura = tutorial.letGO = EngineHost.NewPrefab("Tutorial/Hint");
            ParticleSystem effect = EngineHost.NewPrefab("Tutorial/BossEffect").AddComponent<ParticleSystem>();
            effect.loop = false;
            effect.duration = 2f;
            tutorial.bossAttackPrefab = tutorial.bossBornPrefab = tutorial.bossDiePrefab = effect.gameObject;
            EngineHost.NewPrefab(Keys.GetPhantomKeyEffectPrefabPath("Sordini"));
            TestWorld.Child(scene, "Walk").AddComponent<Animator>().gameObject.AddComponent<FieldWalkAnimation>().speed = new AnimationCurve(new Keyframe(0f, 1f));
            if (bossTheme)
            {
                TestWorld.Child(scene, "BossTheme").AddComponent<BossThemeProvider>().themeResource = "Battle/Theme";
            }

            foreach (Speaker speaker in Enum.GetValues(typeof(Speaker)))
            {
                foreach (Emotion emotion in Enum.GetValues(typeof(Emotion)))
                {
                    foreach (Sex sex in Enum.GetValues(typeof(Sex)))
                    {
                        GameObject portrait = EngineHost.NewPrefab("story/" + speaker + (speaker.ToString().StartsWith("Graven") ? "" : "_" + sex) + "_" + emotion);
                        TestWorld.Tween<TweenPosition>(portrait);
                        portrait.AddComponent<SpeakerManager>();
                    }
                }
            }
        }

        /// <summary>A finger pressing the cell in row 2 (a column's move) or column 2 (a row's move) and dragging it
        /// the given cells along the row (right) or up the column, then lifted.</summary>
        private static void Drag(bool alongRow, int index, float cells)
        {
            GameController board = GameController.Instance;
            Vector3 start = Keys.FindGameCamera().WorldToScreenPoint(alongRow ? board.GetPosition(index, 2) : board.GetPosition(2, index));
            Vector3 unit = alongRow ? new Vector3(board.ScreenHorizontalMoveUnitSize, 0f, 0f) : new Vector3(0f, board.ScreenVerticalMoveUnitSize, 0f);
            Vector3 position = start;
            EngineHost.SetMouseButton(0, true);
            for (int step = 0; step <= 10; step++)
            {
                position = start + unit * cells * step / 10f;
                EngineHost.SetMousePosition(position);
                EngineHost.SetTouches(new Touch { position = position, phase = step == 0 ? TouchPhase.Began : TouchPhase.Moved });
                EngineHost.Step();
            }
            EngineHost.SetMouseButton(0, false);
            EngineHost.SetTouches(new Touch { position = position, phase = TouchPhase.Ended });
            EngineHost.Step();
            EngineHost.SetTouches();
        }

        /// <summary>Taps through the tutorial's lines until done, each once the board has settled (or is held), as a
        /// player reads.</summary>
        private static bool Talk(Func<bool> done)
        {
            for (int i = 0; i < 100 && !done(); i++)
            {
                EngineHost.RunUntil(() => GameController.Instance == null || TimeManager.timeScale == 0f
                    || GameController.Instance.currentState.Equals(GameController.State.Idle), 300);
                TestWorld.Tap();
                EngineHost.RunFrames(8);
            }
            return done();
        }

        /// <summary>A row and the cells to move it right that line three stones of a kind and level up, as the player looks for one.</summary>
        private static int[] CombiningMove(GameData board)
        {
            for (int row = 0; row < 6; row++)
            {
                for (int cells = 1; cells < 6; cells++)
                {
                    var types = new (StoneType, StoneLevel)[6, 6];
                    for (int r = 0; r < 6; r++)
                    {
                        for (int c = 0; c < 6; c++)
                        {
                            Stone stone = board.GetStoneAt(new StonePosition(r, r == row ? (c - cells + 6) % 6 : c));
                            types[r, c] = (stone.Type, stone.Level);
                        }
                    }
                    for (int a = 0; a < 6; a++)
                    {
                        for (int b = 0; b < 4; b++)
                        {
                            if ((types[a, b] == types[a, b + 1] && types[a, b] == types[a, b + 2]) || (types[b, a] == types[b + 1, a] && types[b, a] == types[b + 2, a]))
                            {
                                return new[] { row, cells };
                            }
                        }
                    }
                }
            }
            return null;
        }

        [Fact]
        public void AStagesStoryIsCollectedWhenItIsPassedAndPlayedInTheStoryPanel()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.NewPlayer();
                Stage stage = data.FindCurrentStage();
                Assert.Single(InStageStoryRepositoryFactory.Get().FindByStageAndPhantomKeySequenceAndEvent(stage, 1, StoryEvent.BEFORE_ENEMY));
                Assert.Empty(InStageStoryRepositoryFactory.Get().FindByStageAndPhantomKeySequenceAndEvent(stage, 1, StoryEvent.BEFORE_BATTLE));

                Assert.Null(TestWorld.Await(done => data.Play(stage, 1, (e, d) => done(e))));
                Assert.Null(TestWorld.Await(done => data.PassStage(stage, data.Inventory.FindByDeck(1), null, null, null, 7, null, done)));
                Assert.True(data.HasStory);

                GameObject uiRoot = NewUIRoot();
                RegisterStoryPanel();
                StoryPanelNew panel = StoryPanelNew.Show(uiRoot, data.Stories);
                bool finished = false;
                panel.onFinished = () => finished = true;
                UILabel text = panel.GetComponentsInChildren<TextBox>(true)[0].conversation;
                string line = data.Stories[0].Messages[0].message;
                Assert.True(EngineHost.RunUntil(() => text.text == line, 300));
                Assert.NotNull(GameObject.Find("Graven_Smile(Clone)"));

                Assert.False(EngineHost.RunUntil(() => finished, 30));
                // Then the baton the story hands over, which the first pass brought into the inventory.
                Assert.True(TapUntil(() => finished));
                Assert.Equal(1, Assert.Single(data.Inventory.FindAllBatons()).Details.id);
                EngineHost.Step();
                Assert.True(panel == null);
            }
        }

        [Fact]
        public void GuidedTutorialLeadsANewPlayerThroughChapterOneToTheWorldBoss()
        {
            using (TestWorld world = new TestWorld())
            {
                // Another player shares a musician, the guest featured on the way.
                DataManager other = world.Data();
                Character lent = null;
                Assert.Null(TestWorld.Await(done => other.GetStartCharacters((e, band) => { lent = band[0]; done(e); })));
                Assert.Null(TestWorld.Await(done => other.Share(lent, done)));

                // A new player on another device, who chose to be female.
                world.Boot(world.DataPath + "-new");
                Player.Instance.PlayerSex = Sex.Female;
                DataManager data = world.Data();
                // Today's login chips were collected: the map opens without the daily box.
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.DAILY_REWARD, done)));
                RegisterMainMap();
                RegisterResult();
                BattleFlowJobTests.RegisterScenes();
                RegisterBattleScene();
                RegisterStoryPanel();
                RegisterInGameTutorialPrefabs();
                // The portraits of the tutorial's speakers.
                foreach (string portrait in new[] { "Graven_Challange", "Graven_Think", "Graven_Head_Challange", "Graven_Head_Smile", "Graven_Head_Think",
                    "Phantom_Key_Angry", "Phantom_Key_Hurt", "Player_Female_Fine", "Player_Female_Think", "Player_Head_Female_Fine", "Player_Head_Female_Hurt", "Player_Head_Female_Think" })
                {
                    GameObject speaker = EngineHost.NewPrefab("story/" + portrait);
                    TestWorld.Tween<TweenPosition>(speaker);
                    speaker.AddComponent<SpeakerManager>();
                    TestWorld.Child<UITexture>(speaker, "Standard");
                }
                SceneLoader loader = DynamicSingleton<SceneLoader>.Instance;
                loader.LoadMainMapScene();

                // The special reward of the player's first map load comes first.
                GUIOnMouse2dArea ok = TestWorld.WaitFor<GUIDailyGiftBoxRewardPanel>().btnOk;
                Assert.True(EngineHost.RunUntil(() => IsAllowed(ok), 300));
                Touch(ok);

                // The map hooks the tutorial in; its first dialog ends in the name box.
                GameObject nameBox = null;
                Assert.True(TapUntil(() => (nameBox = GameObject.Find("Textbox")) != null));
                nameBox.transform.FindChild("InputBox").GetComponent<UILabel>().text = "Mira";
                nameBox.transform.FindChild("OkButton").gameObject.SendMessage("OnClick");

                // Named, then a guest (no Facebook), then the second dialog and the three start cards.
                Assert.True(TapUntil(() => GameObject.Find("ThreeCardPopUp(Clone)") != null));
                EngineHost.RunFrames(3);
                Assert.Equal("Mira", Map.PlayerStatusBar.usernameLabel.text);

                // The three cards shown in the gacha hall, one after another.
                GameObject.Find("CenterOKButton").SendMessage("OnClick");
                GUIFullcardFlashMainPanel card = null;
                for (int i = 0; i < 3; i++)
                {
                    Assert.True(EngineHost.RunUntil(() => (card = Object.FindObjectOfType<GUIFullcardFlashMainPanel>()) != null && IsAllowed(card), 900));
                    card.gameObject.SendMessage("OnClick");
                }
                Assert.True(EngineHost.RunUntil(() => Player.Instance.TutorialState == InGameTutorialController.State.ThreeCardsRecieved, 900));

                // String, Percussion and Wind, for the band's red, green and blue slots; the player seats them.
                Assert.Equal(new[] { MusicalInstrument.String, MusicalInstrument.Percussion, MusicalInstrument.Wind },
                    data.Inventory.FindAll().Select(c => c.MusicianType));
                Assert.Empty(data.Inventory.FindByDeck(1));

                // The band: its red, green and blue slots filled in turn with the musician the list offers.
                TouchIcon(GUIMainShortcutIcons.IconType.Band);
                for (int slot = 0; slot < 3; slot++)
                {
                    GUIDeckTabMusicianSlot musicianSlot = null;
                    Assert.True(EngineHost.RunUntil(() => Map.DeckMainPanel != null && Map.DeckMainPanel.DeckTabMainPanel != null
                        && IsAllowed(musicianSlot = Map.DeckMainPanel.DeckTabMainPanel.musiciansSlot[slot]), 900));
                    musicianSlot.gameObject.SendMessage("OnClick");
                    Choose<GUIDeckSelectMusicianSlot>(1);
                }
                Assert.True(EngineHost.RunUntil(() => Player.Instance.TutorialState == InGameTutorialController.State.BandSetted, 900));

                // Back on the map through the disc, the next dialog leads to Destra, its chapter and first stage, and "let's go".
                Click(() => Map.HeadDiscButton);
                ToStage(() => Map.GetDestraButton());
                Assert.True(EngineHost.RunUntil(() => Player.Instance.TutorialState == InGameTutorialController.State.EnterFirstStage, 900));

                // The first stage: the enemy card, the dialogs over the frozen battle, the enemy's attack timer; then it is played out.
                Assert.True(Play(() => Player.Instance.TutorialState == InGameTutorialController.State.WaitingFirstStageClear));
                Assert.True(Play(() => loader.LoadingLevel == loader.mainMapScene, () => true));

                // Back on the map: the band, its baton slot shown, and the baton the first stage gave.
                TouchIcon(GUIMainShortcutIcons.IconType.Band);
                Click(() => Map.DeckMainPanel != null && Map.DeckMainPanel.DeckTabMainPanel != null ? Map.DeckMainPanel.DeckTabMainPanel.batonSlot : null);
                Click(() => Map.DeckMainPanel.DeckTabMainPanel.batonSlot.CurrentStatus == GUIDeckTabBatonPanel.Status.Show ? Map.DeckMainPanel.DeckTabMainPanel.batonSlot : null, "OnImageClick");
                Choose<GUIDeckSelectBatonSlot>(1);
                Assert.True(EngineHost.RunUntil(() => Player.Instance.TutorialState == InGameTutorialController.State.BatonSetted, 900));

                // Back through the disc: Destra's second stage, with the other player's musician as the guest.
                Click(() => Map.HeadDiscButton);
                ToStage(() => Map.GetDestraButton());
                Click(() => Object.FindObjectOfType<GUIDeckSelectFeaturingSlot>());
                Release(Map.DeckMainPanel.LetsButtonDeck);
                Assert.True(EngineHost.RunUntil(() => Player.Instance.TutorialState == InGameTutorialController.State.EnterSecondStage, 900));

                string log = "";
                EngineHost.LogHook = (type, text) => log += text + "\n";
                // The second stage: the swipe its hint shows (the running stone up one cell), the guest's skill, then it is played out.
                Swipe("slide_tutorial_32", 2, 2, 1, false);
                Assert.True(Play(() => Singleton<FeaturePointController>.Instance.button.activeSelf && GameObject.Find("Push_gameplay(Clone)") != null));
                Singleton<FeaturePointController>.Instance.gameObject.SendMessage("OnClick");
                Assert.True(Play(() => Player.Instance.TutorialState == InGameTutorialController.State.WaitingSecondStageClear));
                Assert.True(Play(() => loader.LoadingLevel == loader.mainMapScene, () => true));

                // Back on the map: the inventory's batons, "level up" on the baton, the score the second stage gave and
                // "level up" until the baton rises; then back to the map through the disc.
                TouchIcon(GUIMainShortcutIcons.IconType.Inventory);
                ClickOffered<GUIInventoryMainmenuNoteSlot>();
                ClickOffered<GUIInventoryBatonSlot>();
                PressDialogButton(GUIDialogButtonType.Levelup);
                while (Player.Instance.TutorialState != InGameTutorialController.State.BatonUpgraded)
                {
                    ClickOffered<GUIInventoryBatonLevelupItemMiniSlot>();
                    Click(() => Map.InventoryMainPanel.InventoryBatonLevelUpPanel.btnConfirm);
                    // Until the baton rises, or the failed try is over and a score can be taken again.
                    Assert.True(TapUntil(() => Player.Instance.TutorialState == InGameTutorialController.State.BatonUpgraded
                        || Map.InventoryMainPanel.InventoryBatonLevelUpPanel.scrollHeadSlot.Value == null && Object.FindObjectsOfType<GUIInventoryBatonLevelupItemMiniSlot>().Any(IsAllowed)));
                }
                Back(() => InGameTutorialController.Instance.currentState.Equals(InGameTutorialController.State.BatonUpgraded));

                // Destra's third stage with the guest: two swipes (a column up two cells, a row right two), each ending in a skill.
                ToStage(() => Map.GetDestraButton());
                Click(() => Object.FindObjectOfType<GUIDeckSelectFeaturingSlot>());
                Release(Map.DeckMainPanel.LetsButtonDeck);
                Swipe("slide_tutorial_39", 2, 4, 2, false);
                Swipe("slide_tutorial_40", 1, 1, 2, true);
                Assert.True(Play(() => Player.Instance.TutorialState == InGameTutorialController.State.WaitingThirdStageCleared));
                // Each skill's cut-scene played its musician's voice.
                EngineHost.LogHook = null;
                Assert.DoesNotContain("Audio Missing", log);
                Assert.True(Play(() => loader.LoadingLevel == loader.mainMapScene, () => true));

                // The map is free; Destra's fourth stage, whose boss the tutorial presents before it is beaten.
                ToStage(() => Map.GetDestraButton(), false);
                Click(() => Object.FindObjectOfType<GUIDeckSelectFeaturingSlot>());
                Release(Map.DeckMainPanel.LetsButtonDeck);
                Assert.True(Play(() => Player.Instance.TutorialState == InGameTutorialController.State.ForthStageCleared, () =>
                    DataInitializer.Instance.GameContext.EnemyData.HasNext() || Player.Instance.TutorialState == InGameTutorialController.State.WaitingForthStageCleared));

                // The store (past the day's offers): the musician card for the melodian stones the fourth stage gave,
                // shown in the gacha hall.
                Touch(Pointed(() => Map.GetStoreButton().btnOnMouse));
                GUIRandomSellPopupPanel offers = null;
                Assert.True(TapUntil(() => (offers = Object.FindObjectOfType<GUIRandomSellPopupPanel>()) != null && IsAllowed(offers.btnOk)));
                Touch(offers.btnOk);
                ClickOffered<GUIStoreMainmenuIcon>();
                for (int i = 0; i < 1; i++)
                {
                    Assert.True(TapUntil(() => (card = Object.FindObjectOfType<GUIFullcardFlashMainPanel>()) != null && IsAllowed(card)));
                    card.gameObject.SendMessage("OnClick");
                }
                // Back on the map: the friends screen, the shared musician slot, and the musician the list offers shared.
                Back(() => GameObject.Find("PushParent") != null);
                TouchIcon(GUIMainShortcutIcons.IconType.Friends);
                ClickOffered<GUIFriendMainmenuMusicianNoteSlot>();
                ClickOffered<GUIFriendMusicianShareSlot>();
                Back(() => Map.MainIconMenus != null && InGameTutorialController.Instance.currentState.Equals(InGameTutorialController.State.FeaturingChose));

                // Festa's stages; at the fourth the tutorial presents its boss and the genre bonus.
                for (int stage = 1; stage <= 4; stage++)
                {
                    PlayStage(() => Map.GetFestraButton(), () => DataInitializer.Instance.GameContext.EnemyData.HasNext()
                        || !InGameTutorialController.Instance.currentState.Equals(InGameTutorialController.State.EnterEighthStage));
                }
                Assert.Equal(InGameTutorialController.State.EighthStageCleared, InGameTutorialController.Instance.currentState);

                // Heimlich's stages; the fourth's boss falls in a cut-scene. Then Glanzend's first, whose last phantom key
                // becomes Shvi in another.
                for (int stage = 1; stage <= 4; stage++)
                {
                    PlayStage(() => Map.GetHeimlichButton(), () => true);
                }
                Assert.Equal(InGameTutorialController.State.TwelveStageCleared, InGameTutorialController.Instance.currentState);
                PlayStage(() => Map.GetGlanzandButton(), () => true);
                Assert.Equal(InGameTutorialController.State.ThirteenStageCleared, InGameTutorialController.Instance.currentState);

                // Glanzend's second stage with a phantom key: the band's phantom key slot, the second key listed.
                PlayStage(() => Map.GetGlanzandButton(), () => true, () =>
                {
                    ClickOffered<GUIDeckTabPhantomkeySlot>();
                    Choose<GUIDeckSelectPhantomkeySlot>(1);
                });
                Assert.Equal(InGameTutorialController.State.ForteenStageCleared, InGameTutorialController.Instance.currentState);

                // The inventory's phantom keys: the first consumed, fed the first key the sacrifice panel lists.
                TouchIcon(GUIMainShortcutIcons.IconType.Inventory);
                ClickOffered<GUIInventoryMainmenuNoteSlot>();
                Choose<GUIInventoryPhantomkeySlot>(0, GUIDialogButtonType.Consume);
                ClickOffered<GUISacrificePhantomkeyItemSlot>();
                Click(() => Map.InventoryMainPanel.InventorySacrificePhantomPanel.btnConfirm);
                Assert.True(TapUntil(() => InGameTutorialController.Instance.currentState.Equals(InGameTutorialController.State.PhantomKeyCardConsumed)));

                // Back on the map, Glanzend's last two stages; the fourth's boss turns into Shvi in a cut-scene, and its story gives a Keyboard musician.
                Back(() => Map.InventoryMainPanel == null && Disc(GUIHeadDiscEvent.DiscType.Option));
                PlayStage(() => Map.GetGlanzandButton(), () => true);
                PlayStage(() => Map.GetGlanzandButton(), () => true);
                Assert.Equal(InGameTutorialController.State.PurpleCardRecieved, InGameTutorialController.Instance.currentState);

                // The band's purple slot, filled with the Keyboard musician the last stage gave.
                TouchIcon(GUIMainShortcutIcons.IconType.Band);
                Click(() => Map.DeckMainPanel != null && Map.DeckMainPanel.DeckTabMainPanel != null ? Map.DeckMainPanel.DeckTabMainPanel.musiciansSlot[3] : null);
                Choose<GUIDeckSelectMusicianSlot>(1);
                Assert.True(EngineHost.RunUntil(() => InGameTutorialController.Instance.currentState.Equals(InGameTutorialController.State.PurpleCardSetted), 900));
                Back(() => InGameTutorialController.Instance.currentState.Equals(InGameTutorialController.State.IntroductionToWorldBoss));

                // The league is on: the leaderboard, and its world boss battle, which ends the tutorial.
                TouchIcon(GUIMainShortcutIcons.IconType.LeaderBoard);
                // (A first press shows the battle board if another is up.)
                ClickUntil(() => Map.LeaderBoardDisplayMainPanel != null ? Map.LeaderBoardDisplayMainPanel.GetWorldBossBattleButton() : null,
                    () => Player.Instance.IsFinishInGameTutorial && Map.DeckMainPanel != null);
                Player.Instance.IsFinishInGameTutorial = false;
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.TUTORIAL_STATE, done)));
                Assert.True(Player.Instance.IsFinishInGameTutorial);
                Assert.False(Player.Instance.IsWaitingWorldBossTutorial);
            }
        }

        /// <summary>A battle with the tutorial over it: taps through its dialogs and meets each enemy's card,
        /// and when strike says so beats the enemy the band faces; the result's screens; until done.</summary>
        private static bool Play(System.Func<bool> done, System.Func<bool> strike = null)
        {
            HashSet<EnemyInfo> met = new HashSet<EnemyInfo>();
            for (int i = 0; i < 600 && !done(); i++)
            {
                // The card's name animation ends (its animation event), then its slide bar is pressed.
                EnemyInfo card = Object.FindObjectOfType<EnemyInfo>();
                if (card != null && card.nameLabel.gameObject.activeSelf && met.Add(card))
                {
                    card.gameObject.SendMessage("OnNameAnimationFinished");
                }
                if (card != null && card.slideBar.IsAllowClick)
                {
                    card.slideBar.gameObject.SendMessage("OnClick");
                }
                // The result's "next" and "complete", no friend request to the guest, "OK" to a message.
                GUIResultMainPanel result = Singleton<GUIResultBackgroundManager>.InstanceExists ? Singleton<GUIResultBackgroundManager>.Instance.ResultMainPanel : null;
                if (result != null && IsAllowed(result.btnUnder))
                {
                    result.btnUnder.gameObject.SendMessage("CallTargetFunction");
                }
                GUIButtonMsgTextbox cancel = result == null ? null : Object.FindObjectsOfType<GUIButtonMsgTextbox>().FirstOrDefault(b => b.myNameLabel.text == Localization.Get("Cancel"));
                if (cancel != null && IsAllowed(cancel))
                {
                    cancel.gameObject.SendMessage("PlayScaleMotion");
                }
                foreach (PopupWindow popup in Object.FindObjectsOfType<PopupWindow>())
                {
                    popup.OnOk();
                }
                // The band's attacks, each enough for the enemy facing it.
                if (strike != null && GameController.Instance != null && GameController.State.Idle.Equals(GameController.Instance.currentState) && strike())
                {
                    EnemyData enemy = DataInitializer.Instance.GameContext.EnemyData;
                    enemy.TakeDamage(new Damage(enemy.Hp, Genre.None, false, 1, true));
                }
                TestWorld.Tap();
                EngineHost.RunFrames(8);
            }
            return done();
        }

        /// <summary>Once the tutorial's swipe hint shows (the battle frozen for it), a finger on the board's
        /// cell dragged the cells up its column or right along its row, then lifted.</summary>
        private static void Swipe(string hint, int row, int column, int cells, bool alongRow)
        {
            Assert.True(Play(() => GameObject.Find(hint + "(Clone)") != null && TimeManager.timeScale == 0f));
            GameController board = GameController.Instance;
            Vector3 start = Keys.FindGameCamera().WorldToScreenPoint(board.GetPosition(row, column));
            Vector3 unit = alongRow ? new Vector3(board.ScreenHorizontalMoveUnitSize, 0f, 0f) : new Vector3(0f, board.ScreenVerticalMoveUnitSize, 0f);
            EngineHost.SetMousePosition(start);
            EngineHost.SetMouseButton(0, true);
            for (int step = 0; step <= 10; step++)
            {
                EngineHost.SetMousePosition(start + unit * cells * step / 10f);
                EngineHost.Step();
            }
            EngineHost.SetMouseButton(0, false);
            EngineHost.Step();
        }

        /// <summary>Taps (reveal, then next line) until done; a message box that opens is answered "OK".</summary>
        private static bool TapUntil(System.Func<bool> done)
        {
            for (int i = 0; i < 60 && !done(); i++)
            {
                foreach (PopupWindow popup in Object.FindObjectsOfType<PopupWindow>())
                {
                    popup.OnOk();
                }
                TestWorld.Tap();
                EngineHost.RunFrames(8);
            }
            return done();
        }

        private static void RegisterInGameTutorialPrefabs()
        {
            const string folder = "Tutorial/Prefabs/InGameTutorial/";
            InGameTutorialController controller = EngineHost.NewPrefab(folder + "InGameTutorialController").AddComponent<InGameTutorialController>();
            controller.floorMarkPrefab = EngineHost.NewPrefab("FloorMark");
            // The map's pointer when chapter 2 opens.
            EngineHost.NewPrefab("Tutorial/Prefabs/Here_MM_Reflect_Parent");
            controller.runningLightPrefab = EngineHost.NewPrefab("RunningLight");
            // The pointers, hints and cut-scene effects the battle steps show, and the two faces of the stage 12 to 16 boss.
            foreach (string effect in new[] { "Let's Go", "Feat_Here", "slide_tutorial_32", "Push_gameplay", "slide_tutorial_39", "slide_tutorial_40",
                "GenreBonusPanelTutorial", "Spore", "Shvi_Born", "Shvi_Gone" })
            {
                EngineHost.NewPrefab(folder + effect);
            }
            EngineHost.RegisterResource(folder + "Bondonee", Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero));
            EngineHost.RegisterResource(folder + "Shvi", Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero));
            GameObject effects = EngineHost.NewPrefab(folder + "InGameTutorialControllerEffects");
            foreach (string pointer in new[] { "PushParent", "Here_MM_Parent", "Here_MM_Reflect_Parent" })
            {
                // Hidden until the tutorial points with it.
                TestWorld.Child(effects, pointer).SetActive(false);
            }
            GameObject background = TestWorld.Child(EngineHost.NewPrefab(folder + "BackgroundPanel"), "Background");
            TestWorld.Tween<TweenAlpha>(background);
            TestWorld.Tween<TweenAlpha>(background);
            GameObject textbox = TestWorld.Child(TestWorld.Child(EngineHost.NewPrefab(folder + "NameInputPanel"), "NameInputBoxAnchor"), "Textbox");
            TestWorld.Tween<TweenScale>(textbox);
            TestWorld.Tween<TweenScale>(textbox);
            TestWorld.Child(textbox, "OkButton");
            TestWorld.Child<UILabel>(textbox, "InputBox");
            GameObject window = TestWorld.Child(EngineHost.NewPrefab(folder + "ThreeCardPopUp"), "Window");
            TestWorld.Tween<TweenScale>(window);
            TestWorld.Tween<TweenScale>(window);
            TestWorld.Child(window, "CenterOKButton");
        }

        /// <summary>The top UI root with its camera, as the tutorial and the story panel look them up.</summary>
        private static GameObject NewUIRoot()
        {
            GameObject root = new GameObject("UIRoot");
            root.tag = "Top_UIRoot";
            TestWorld.Child<Camera>(root, "Camera");
            return root;
        }

        /// <summary>The prefabs StoryPanelNew loads: the panel with its portrait anchors and boxes, and
        /// the portrait of the speaker the story files name.</summary>
        private static void RegisterStoryPanel()
        {
            GameObject prefab = EngineHost.NewPrefab("Story/StoryPanelNew");
            prefab.AddComponent<AudioSource>();
            StoryPanelNew panel = prefab.AddComponent<StoryPanelNew>();
            panel.messageSpeed = 30f;
            panel.leftSideObj = TestWorld.Child(prefab, "LeftSpeakerAnchor");
            panel.rightSideObj = TestWorld.Child(prefab, "RightSpeakerAnchor");
            panel.leftSideCenterObj = TestWorld.Child<UIAnchor>(prefab, "LeftCenterSpeakerAnchor").gameObject;
            panel.rightSideCenterObj = TestWorld.Child<UIAnchor>(prefab, "RightCenterSpeakerAnchor").gameObject;

            GameObject textBox = EngineHost.NewPrefab("Story/TextBox");
            TextBox box = textBox.AddComponent<TextBox>();
            box.characterName = TestWorld.Child<UILabel>(textBox, "Name");
            box.conversation = TestWorld.Child<UILabel>(textBox, "Conversation");
            box.skipButton = TestWorld.Child<UIButton>(textBox, "SkipButton");
            box.anchor = textBox.AddComponent<UIAnchor>();
            GameObject tweenPos = TestWorld.Child(textBox, "TweenPos");
            TestWorld.Tween<TweenPosition>(tweenPos);
            TestWorld.Tween<TweenPosition>(tweenPos);
            panel.textBoxPrefab = textBox;

            GameObject center = EngineHost.NewPrefab("Story/TextBoxCenter");
            TextBoxCenter centerBox = center.AddComponent<TextBoxCenter>();
            centerBox.mainAlphaVal = new GUIAlphaValue();
            centerBox.alpha = TestWorld.Tween<TweenAlpha>(center);
            centerBox.characterName = TestWorld.Child<UILabel>(center, "Name");
            centerBox.conversation = TestWorld.Child<UILabel>(center, "Conversation");
            centerBox.anchor = center.AddComponent<UIAnchor>();
            GameObject centerScale = TestWorld.Child(center, "TextBoxCenterScale");
            TestWorld.Tween<TweenScale>(centerScale);
            TestWorld.Tween<TweenScale>(centerScale);
            panel.textBoxCenterPrefab = center;

            // The menus' localisation keys (the reward box reads one), each the prefab's key of that name.
            LocalizeRuntimeMenu keys = EngineHost.NewPrefab("GUI/Localize Runtime Menu").AddComponent<LocalizeRuntimeMenu>();
            foreach (FieldInfo key in typeof(LocalizeRuntimeMenu).GetFields().Where(f => f.FieldType == typeof(string) && f.GetValue(keys) == null))
            {
                key.SetValue(keys, key.Name);
            }
            GameObject itemBox = EngineHost.NewPrefab("Story/ShowItemBox");
            ShowItemBox items = itemBox.AddComponent<ShowItemBox>();
            items.anchor = itemBox.AddComponent<UIAnchor>();
            Wire(items);
            GameObject itemPanel = TestWorld.Child(itemBox, "ShowItemPanel");
            TestWorld.Tween<TweenScale>(itemPanel);
            TestWorld.Tween<TweenScale>(itemPanel);
            panel.showItemBoxPrefab = itemBox;

            GameObject portrait = EngineHost.NewPrefab("story/Graven_Smile");
            TestWorld.Tween<TweenPosition>(portrait);
            portrait.AddComponent<SpeakerManager>();
            TestWorld.Child<UITexture>(portrait, "Standard");
        }

        /// <summary>A confirm button as the first-run scenes carry it: its bounce tween and its two widgets.</summary>
        private static T NewConfirmButton<T>(GameObject parent) where T : GUI2DBaseButtonBouncer
        {
            GameObject go = TestWorld.Child(parent, "Submit");
            TestWorld.Tween<TweenScale>(go);
            T button = go.AddComponent<T>();
            typeof(T).GetField("slotTexture").SetValue(button, TestWorld.Child<UITexture>(go, "Slot"));
            typeof(T).GetField("nameLabel").SetValue(button, TestWorld.Child<UILabel>(go, "Name"));
            return button;
        }

        private static Language NewLanguageTile(GameObject parent, string name)
        {
            GameObject go = TestWorld.Child(parent, name);
            return new Language {
                language = name, tweenScale = TestWorld.Tween<TweenScale>(go), transform = go.transform,
                frameTexture = TestWorld.Child<UITexture>(go, "Frame"), texture = TestWorld.Child<UITexture>(go, "Flag"),
                label = TestWorld.Child<UILabel>(go, "Label")
            };
        }

        private static SelectLanguage NewSelectLanguage()
        {
            GameObject root = new GameObject("SelectLanguage");
            root.SetActive(false);
            root.AddComponent<AudioSource>();
            SelectLanguage panel = root.AddComponent<SelectLanguage>();
            panel.buttons = new List<UIButton>();
            panel.Languages = new[] { NewLanguageTile(root, "English"), NewLanguageTile(root, "Thai") };
            panel.buttonScript = NewConfirmButton<SelectLanguageButton>(root);
            panel.backDropAlpha = TestWorld.Tween<TweenAlpha>(TestWorld.Child(root, "BackDrop"));
            panel.registerCodePanel = TestWorld.Child(root, "RegisterCode");
            TestWorld.Tween<TweenScale>(TestWorld.Child(TestWorld.Child(panel.registerCodePanel, "RegisterCodeInputAnchor"), "Textbox"));
            root.SetActive(true);
            return panel;
        }

        private static ChooseCharacter NewChooseCharacter()
        {
            GameObject root = new GameObject("ChooseCharacter");
            root.SetActive(false);
            root.AddComponent<AudioSource>();
            ChooseCharacter panel = root.AddComponent<ChooseCharacter>();
            panel.ChooseCharacterUIRoot = root;
            panel.BoyObject = TestWorld.Child(root, "Boy");
            panel.GirlObject = TestWorld.Child(root, "Girl");
            panel.BoyTweenScale = TestWorld.Tween<TweenScale>(panel.BoyObject);
            panel.GirlTweenScale = TestWorld.Tween<TweenScale>(panel.GirlObject);
            panel.BoyUITexture = panel.BoyObject.AddComponent<UITexture>();
            panel.GirlUITexture = panel.GirlObject.AddComponent<UITexture>();
            panel.Label = TestWorld.Child<UILabel>(root, "Label");
            panel.SubmitButtonScript = NewConfirmButton<ChooseCharacterButton>(root);
            panel.backDropAlpha = TestWorld.Tween<TweenAlpha>(TestWorld.Child(root, "BackDrop"));
            root.SetActive(true);
            EngineHost.Step();
            return panel;
        }

        // ---- the main map and the panels the guided tutorial opens, built as their prefabs are ----

        /// <summary>
        /// A prefab as the editor saves it: the component with each inspector field it leaves empty
        /// wired to a child of that type (tweens stopped, the game's own parts wired the same way, a
        /// part of an owner pointing back at it), value blocks and curves at their defaults, lists empty.
        /// </summary>
        private static T Prefab<T>(string path) where T : Component
        {
            GameObject root = EngineHost.NewPrefab(path);
            root.AddComponent<UIPanel>();
            root.AddComponent<AudioSource>();
            return Wire(Kit(root).AddComponent<T>());
        }

        private static T Part<T>(GameObject parent, string name) where T : Component
        {
            return Wire(Kit(TestWorld.Child(parent, name)).AddComponent<T>());
        }

        /// <summary>What a part of a panel carries beside its script: its sprite, its bounce, move, fade and
        /// colour tweens and its touch collider.</summary>
        private static GameObject Kit(GameObject go)
        {
            Widget(go);
            foreach (System.Type type in new[] { typeof(TweenScale), typeof(TweenPosition), typeof(TweenAlpha), typeof(TweenColor), typeof(BoxCollider) })
            {
                if (go.GetComponent(type) == null)
                {
                    go.AddComponent(type);
                }
            }
            foreach (UITweener tween in go.GetComponents<UITweener>())
            {
                tween.enabled = false;
                tween.duration = 0.1f;
            }
            return go;
        }

        /// <summary>A list's grid or table inside its scroll view, with the scroll bar.</summary>
        private static void InScroll(Component list)
        {
            UIScrollView view = TestWorld.Child<UIPanel>(list.transform.parent.gameObject, "Scroll").gameObject.AddComponent<UIScrollView>();
            view.verticalScrollBar = TestWorld.Child<UIScrollBar>(view.gameObject, "Bar");
            list.transform.parent = view.transform;
        }

        private static T Wire<T>(T target, GameObject owner = null, int depth = 0)
        {
            owner = owner ?? (target as Component).gameObject;
            for (System.Type type = target.GetType(); type.Assembly == typeof(Player).Assembly; type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = field.GetValue(target);
                    if ((field.IsPublic || field.IsDefined(typeof(SerializeField), false)) && !field.IsInitOnly && !field.IsNotSerialized
                        && (value == null || (value is Object && (Object)value == null)))
                    {
                        field.SetValue(target, New(field.FieldType, owner, field.Name, depth));
                    }
                }
            }
            return target;
        }

        private static object New(System.Type type, GameObject owner, string name, int depth)
        {
            if (type == typeof(GameObject) || type == typeof(Transform))
            {
                GameObject child = Kit(TestWorld.Child(owner, name));
                return type == typeof(GameObject) ? (object)child : child.transform;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                bool own = type.Assembly == typeof(Player).Assembly;
                for (Transform up = owner.transform; own && up != null; up = up.parent)
                {
                    if (up.GetComponent(type) != null)
                    {
                        return up.GetComponent(type);
                    }
                }
                if (type.IsAbstract)
                {
                    return null;
                }
                Component part = TestWorld.Child(owner, name).AddComponent(type);
                Kit(part.gameObject);
                if (part is UI2DSprite)
                {
                    // A card's picture takes presses, on a still panel or in a scrolled list.
                    part.gameObject.AddComponent<GUIPressImageOnStable2D>();
                    part.gameObject.AddComponent<GUIPressImageOnScrollView>();
                }
                return own && depth < 3 ? Wire(part, null, depth + 1) : part;
            }
            if (type == typeof(AnimationCurve))
            {
                return new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
            }
            if (type.IsArray)
            {
                return System.Array.CreateInstance(type.GetElementType(), 0);
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return System.Activator.CreateInstance(type);
            }
            if (type.IsClass && type.IsSerializable && type != typeof(string) && !typeof(System.Delegate).IsAssignableFrom(type)
                && type.GetConstructor(System.Type.EmptyTypes) != null)
            {
                return Wire(System.Activator.CreateInstance(type), owner, depth + 1);
            }
            return null;
        }

        /// <summary>The sprite a prefab's part is drawn with, unless it is a widget itself.</summary>
        private static GameObject Widget(GameObject go)
        {
            if (go.GetComponent<UIWidget>() == null)
            {
                go.AddComponent<UISprite>();
            }
            return go;
        }

        /// <summary>The battle scene of the other regions, and what the battle scene holds for the guided tutorial: its UI root with the enemy's timer, the
        /// guest's skill button, the skill cut-in's backdrop, the skills' delayed actions and the board's effects.</summary>
        private static void RegisterBattleScene()
        {
            foreach (string region in new[] { "Festa", "Heimlich", "Glanzend" })
            {
                BattleFlowJobTests.SceneConfig("SceneConfigs/" + region, "Battle/Scene");
            }
            GameObject scene = Resources.Load<GameObject>("Battle/Scene");
            GameObject root = TestWorld.Child(scene, "UIRoot");
            root.tag = "UIRoot";
            TestWorld.Child(root, "EnemyTime");
            FeaturePointController featuring = scene.GetComponentsInChildren<FeaturePointController>(true)[0];
            featuring.button = TestWorld.Child(featuring.gameObject, "Button");
            featuring.button.SetActive(false);
            SkillActivatedAnimation cutscene = Wire(scene.GetComponentsInChildren<SkillActivatedAnimation>(true)[0]);
            cutscene.screenBackdropPrefab = Resources.Load<GameObject>("Battle/Backdrop");
            TestWorld.Child(scene, "DelayedActionController").AddComponent<DelayedActionController>();
            // A connect effect for each fever step, and the pooled effects of the third level's stones.
            GameController board = scene.GetComponentsInChildren<GameController>(true)[0];
            board.stringConnectFxs = board.windConnectFxs = board.percussionConnectFxs = board.keyboardConnectFxs = board.heartConnectFxs
                = Enumerable.Repeat(board.stringConnectFxs[0], GameData.MAX_FEVER_STEP + 1).ToArray();
            // A tap skips the end of the battle only after a while of game time, which a cut-scene holds still.
            board.delayBeforeUseCanSkillEndGameAnimation = 1f;
            ObjectPool pool = scene.GetComponentsInChildren<ObjectPool>(true)[0];
            pool.objectPrefabs = pool.objectPrefabs.Concat(new[] { "ToneLv3_Fx_Blue", "ToneLv3_Fx_Green", "ToneLv3_Fx_Red", "ToneLv3_Fx_Violet", "B3_Center", "G3_Center", "R3_Center", "V3_Center" }
                .Select(name => EngineHost.NewPrefab("Battle/" + name).AddComponent<ToneLv3FollowStone>().gameObject)).ToArray();
            // The effects of Heimlich's enemies' skills.
            EngineHost.NewPrefab(Keys.GetPhantomKeyEffectPrefabPath(RushHour.EFFECT_PREFAB_TOP));
            EngineHost.NewPrefab(Keys.GetPhantomKeyEffectPrefabPath(RushHour.EFFECT_PREFAB_BOTTOM));
        }

        /// <summary>Serialised value blocks of a prefab's list, each wired like the prefab's own fields.</summary>
        private static T[] Blocks<T>(GameObject owner, int count) where T : new()
        {
            return Enumerable.Range(0, count).Select(i => Wire(new T(), TestWorld.Child(owner, typeof(T).Name + i))).ToArray();
        }

        /// <summary>The result scene: its manager with the head bar, stamina gauge and music, and the result
        /// panel it opens (the band's exp, then the player's rewards and drops).</summary>
        private static void RegisterResult()
        {
            BattleFlowJobTests.SceneConfig("SceneConfigs/SummaryScene", "ResultUIRoot");
            GUIResultBackgroundManager result = Prefab<GUIResultBackgroundManager>("ResultUIRoot");
            result.gameObject.AddComponent<GUIMainSound>();
            TestWorld.Child<Camera>(result.gameObject, "Camera").gameObject.AddComponent<UICamera>();
            result.introBgSound.clip = result.loopingBgSound.clip = new AudioClip();
            Part<GUIHeadBarResult>(result.gameObject, "HeadBar");
            GUIResultMainPanel panel = Prefab<GUIResultMainPanel>(result.prefPath.resultPanelPath);
            panel.bandPanel.slotPrefab = Prefab<GUIResultMusicianBandNoteSlot>("BandResultSlot").gameObject;
            panel.playerPanel.itemsPosVal = Blocks<GUIResultPlayerPanel.InnerItemMovementValue>(panel.playerPanel.gameObject, 4);
            panel.playerPanel.resultAnimations = Blocks<GUIResultPlayerPanel.InnerItemScaleValue>(panel.playerPanel.gameObject, 4);
            panel.playerPanel.itemSlotPrefab = Prefab<GUIResultItemDroppedSlot>("DroppedSlot").gameObject;
            PlayedThrough(panel.playerPanel.msgLevelupPanel.effectPrefab);
        }

        /// <summary>The main map scene: the UI root with the service manager, the head bar, the map and its
        /// region icons, the sounds and the camera; the dropper and the shortcut icons it creates.</summary>
        private static void RegisterMainMap()
        {
            BattleFlowJobTests.SceneConfig("SceneConfigs/MainMapScene", "MainMapUIRoot");
            GUIServiceBackgroundManager map = Prefab<GUIServiceBackgroundManager>("MainMapUIRoot");
            GameObject root = map.gameObject;
            root.tag = "Top_UIRoot";
            TestWorld.Child<Camera>(root, "Camera").gameObject.AddComponent<UICamera>();
            root.AddComponent<GUIMainSound>();
            map.mainBgMusic.gameObject.AddComponent<TweenVolume>().enabled = false;
            Part<GUIHeadBarResult>(root, "HeadBar");
            Part<GUIHeadDiscEvent>(root, "HeadDisc");
            Part<GUIOnBackToMainmap>(root, "Home");
            TestWorld.Child<ChartboostSDK.Chartboost>(root, "Chartboost");
            map.mainmapBackgroundMainPanel.regionIcons = new[] { Region.Destra, Region.Festa, Region.Glanzend, Region.Heimlich, Region.Maestos_Hall }
                .Select(region => { GUIMainmapBackgroundRegionIcon icon = Part<GUIMainmapBackgroundRegionIcon>(map.mainmapBackgroundMainPanel.gameObject, region.ToString()); icon.region = region; return icon; }).ToArray();
            map.mainmapDroperPrefab = Prefab<GUIMainMapDropper>("Dropper").gameObject;
            map.pref = new GUIServiceBackgroundManager.InnerGuiPrefab();

            Prefab<GUILeaderboardStaminaMainPanel>(map.pref.leaderboardStaminaPath);
            Prefab<GUIDailyGiftBoxRewardPanel>(map.pref.giftboxRewardPrizePanel);
            // The leaderboard: its board with the rank slots and its tabs (Spending, Battle, MaxCombo).
            GUILeaderboardMainDisplayPanel board = Prefab<GUILeaderboardMainDisplayPanel>("LeaderboardDisplay");
            InScroll(board.mGrid);
            board.rankItemSlotPrefab = Slot<GUILeaderboardDisplayUserRankInfoSlot>("RankSlot");
            board.leaderboardButtons = System.Enum.GetValues(typeof(GUILeaderboardMainDisplayPanel.PanelType)).Cast<GUILeaderboardMainDisplayPanel.PanelType>()
                .Select(type => { GUILeaderboardDisplayButton tab = Part<GUILeaderboardDisplayTabButton>(board.gameObject, type + " Tab"); tab.buttonType = type; return tab; }).ToArray();
            Prefab<GUILeaderboardMainPanel>(map.pref.leaderBoardPath).leaderboardMainDisplayPanel = board.gameObject;
            Prefab<GUIEvolutionLoading>(map.pref.loadingBoxPath);
            GUIGachaHallMainPanel hall = Prefab<GUIGachaHallMainPanel>(map.pref.gachaHallPrefPath);
            hall.walkHallPrefabs = Enumerable.Range(2, 4).Select(doors => Hall(doors)).ToList();
            GUIFullcardFlashMainPanel card = Prefab<GUIFullcardFlashMainPanel>("Card");
            card.gameObject.AddComponent<TweenVolume>().enabled = false;
            card.musicianInfoPanels.parent = TestWorld.Child<UIScrollView>(card.gameObject, "Paper").transform;
            card.otherPaperDraggable.gameObject.SetActive(false);
            TestWorld.Tween<TweenScale>(card.genreValue.btnGenre.gameObject);
            TestWorld.Tween<TweenScale>(card.genreValue.trueGenreSprite.gameObject);
            TestWorld.Tween<TweenAlpha>(card.genreValue.trueGenreSprite.gameObject);
            hall.fullcardFlashPrefab = card.gameObject;

            Prefab<GUIHeadTitleBarMainPanel>(map.pref.headtitlebarPrefabPath);
            RegisterDeck(map.pref.deckMainPrefabPath);
            GUIInventoryMainPanel inventory = Prefab<GUIInventoryMainPanel>(map.pref.inventoryMainPrefPath);
            GUIInventoryMainmenuPanel menu = Prefab<GUIInventoryMainmenuPanel>("InventoryMenu");
            InScroll(menu.mGrid);
            menu.menuNoteSlotPrefab = Prefab<GUIInventoryMainmenuNoteSlot>("InventoryMenuSlot").gameObject;
            inventory.mainMenuInventPrefab = menu.gameObject;
            inventory.batonItemsPanelPrefab = List<GUIInventoryBatonItemsPanel, GUIInventoryBatonSlot>("InventoryBatons");
            inventory.levelupPanelPrefab = List<GUIInventoryBatonLevelupPanel, GUIInventoryBatonLevelupItemMiniSlot>("BatonLevelUp");
            inventory.phantomkeyItemsPanelPrefab = List<GUIInventoryPhantomkeyItemsPanel, GUIInventoryPhantomkeySlot>("InventoryPhantomkeys");
            inventory.consumePanelPrefab = List<GUISacrificePhantomkeyMainPanel, GUISacrificePhantomkeyItemSlot>("Sacrifice");
            // Its arrows, lit one after another from the fed key to the consuming one, and its effect.
            GUISacrificePhantomkeyMainPanel sacrifice = inventory.consumePanelPrefab.GetComponent<GUISacrificePhantomkeyMainPanel>();
            sacrifice.arrowsAlpher = Enumerable.Range(0, 3).Select(i => TestWorld.Tween<TweenAlpha>(Widget(TestWorld.Child(sacrifice.gameObject, "Arrow" + i)))).ToArray();
            PlayedThrough(sacrifice.consumeEffectPrefab);
            GUIInventoryBatonLevelupPanel levelUp = inventory.levelupPanelPrefab.GetComponent<GUIInventoryBatonLevelupPanel>();
            foreach (object slot in new object[] { levelUp.batonHeadSlot, levelUp.scrollHeadSlot })
            {
                foreach (FieldInfo effect in slot.GetType().BaseType.GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => f.Name.EndsWith("EffectPrefab")))
                {
                    PlayedThrough((GameObject)effect.GetValue(slot));
                }
            }
            GUIFriendMainPanel friends = Prefab<GUIFriendMainPanel>(map.pref.friendPanelPrefPath);
            GUIFriendMainmenuPanel friendsMenu = Prefab<GUIFriendMainmenuPanel>("FriendsMenu");
            friendsMenu.buttonPrefab = Prefab<GUIFriendMainmenuButton>("FriendsMenuButton").gameObject;
            friends.mainmenuPanelPrefab = friendsMenu.gameObject;
            friends.musicianSharePanelPrefab = List<GUIFriendMusicianSharedPanel, GUIFriendMusicianShareSlot>("FriendsShare");
            GUIStoreMainPanel store = Prefab<GUIStoreMainPanel>(map.pref.storemainPrefabPath);
            GUIStoreMainmenuPanel storeMenu = Prefab<GUIStoreMainmenuPanel>("StoreMenu");
            storeMenu.menuIcons = new[] { GUIStoreMainmenuPanel.MenuType.MusicianGacha, GUIStoreMainmenuPanel.MenuType.BatonGacha }
                .Select(type => { GUIStoreMainmenuIcon icon = Part<GUIStoreMainmenuIcon>(storeMenu.gameObject, type.ToString()); icon.menu = type; return icon; }).ToArray();
            storeMenu.moveVal.movers = Blocks<GUIStoreMainmenuPanel.InnerMoveValue>(storeMenu.gameObject, 2);
            store.menuPrefab = storeMenu.gameObject;
            GUIRandomSellPopupPanel offers = Prefab<GUIRandomSellPopupPanel>("RandomSellPopup");
            InScroll(offers.mGrid);
            offers.itemPrefab = Prefab<GUIStoreRandomSellSlot>("RandomSellSlot").gameObject;
            store.randomSellPopupPanelPrefab = offers.gameObject;
            GUIRegionMainPanel region = Prefab<GUIRegionMainPanel>(map.pref.regionPanelPath);
            region.btnMusic.gameObject.AddComponent<AudioSource>();
            TestWorld.Tween<TweenVolume>(region.btnMusic.gameObject);
            GUIRegionChapterMenuPanel chapters = Prefab<GUIRegionChapterMenuPanel>("Chapters");
            InScroll(chapters.mTable);
            chapters.chapterButtonPrefab = Prefab<GUIRegionChapterButton>("ChapterButton").gameObject;
            region.chapterMenuPanelPrefab = chapters.gameObject;
            GUIRegionStageMenuPanel stages = Prefab<GUIRegionStageMenuPanel>("Stages");
            InScroll(stages.mTable);
            stages.stageButtonPrefab = chapters.stageButtonPrefab = Prefab<GUIRegionStageButton>("StageButton").gameObject;
            region.stageMenuPanelPrefab = stages.gameObject;
            GUIMsgMainTextBox box = Prefab<GUIMsgMainTextBox>(map.pref.messageTextBoxPath);
            box.msgButtonPrefab = Prefab<GUIButtonMsgTextbox>("MsgButton").gameObject;

            GUIMainmapShortcutPanel icons = Prefab<GUIMainmapShortcutPanel>(map.pref.mainmapShortcutIconPath);
            Button(icons.storeIcon.gameObject);
            icons.shortcutIcons = System.Enum.GetValues(typeof(GUIMainShortcutIcons.IconType)).Cast<GUIMainShortcutIcons.IconType>().Take(5)
                .Select(type => { GUIMainShortcutIcons icon = Part<GUIMainShortcutIcons>(icons.gameObject, type.ToString()); icon.iconType = type; Button(icon.gameObject); return icon; }).ToArray();
        }

        /// <summary>The band screen: the deck tab with its four musician slots (red, green, blue, purple), the
        /// baton and phantom key slots, the "let's go" button, and the panels that pick what goes in them.</summary>
        private static void RegisterDeck(string path)
        {
            GUIDeckMainPanel deck = Prefab<GUIDeckMainPanel>(path);
            Wire(deck.btnLetsMoved.gameObject.AddComponent<GUIDeckLetsButton>());
            Wire(deck.detailDataMoved.gameObject.AddComponent<GUIDetailDeckData>());
            GUIDeckTabMainPanel tab = Prefab<GUIDeckTabMainPanel>("DeckTab");
            tab.musiciansSlot = new[] { MusicalInstrument.String, MusicalInstrument.Percussion, MusicalInstrument.Wind, MusicalInstrument.Keyboard }
                .Select(type => { GUIDeckTabMusicianSlot slot = Part<GUIDeckTabMusicianSlot>(tab.gameObject, type.ToString()); slot.musicianType = type; return slot; }).ToArray();
            tab.tabIconPanel.iconPrefab = Prefab<GUIDeckTabIconTabIcon>("DeckTabIcon").gameObject;
            deck.deckTabPrefab = tab.gameObject;
            deck.selectMusicianPanelPreab = List<GUIDeckSelectMusicianPanel, GUIDeckSelectMusicianSlot>("SelectMusician");
            deck.selectBatonPanelPrefab = List<GUIDeckSelectBatonPanel, GUIDeckSelectBatonSlot>("SelectBaton");
            deck.selectFeaturingPanelPrefab = List<GUIDeckSelectFeaturingPanel, GUIDeckSelectFeaturingSlot>("SelectFeaturing");
            deck.selectPhantomkeyPanelPrefab = List<GUIDeckSelectPhantomkeyPanel, GUIDeckSelectPhantomkeySlot>("SelectPhantomkey");
        }

        /// <summary>A panel that lists items to pick from: its grid in a scroll view, and the slot it fills the grid with.</summary>
        private static GameObject List<TPanel, TSlot>(string path) where TPanel : Component where TSlot : Component
        {
            TPanel panel = Prefab<TPanel>(path);
            InScroll((Component)typeof(TPanel).GetField("mGrid").GetValue(panel));
            typeof(TPanel).GetField("slotPrefab").SetValue(panel, Slot<TSlot>(path + "Slot"));
            // An inventory list's sell bar.
            FieldInfo sell = typeof(TPanel).GetField("sellPanelPrefab");
            if (sell != null)
            {
                sell.SetValue(panel, Resources.Load<GameObject>("SellPanel") ?? Prefab<GUISellInventoryMainPanel>("SellPanel").gameObject);
            }
            return panel.gameObject;
        }

        /// <summary>A slot of a list in a scroll view: its press on the image and its status tag.</summary>
        private static GameObject Slot<T>(string path) where T : Component
        {
            GameObject slot = Prefab<T>(path).gameObject;
            slot.AddComponent<GUIPressImageOnScrollView>();
            Wire(slot.AddComponent<GUITagStatusAnimation>());
            return slot;
        }

        /// <summary>A one-shot effect: its particle system plays through once, as the prefab's does.</summary>
        private static void PlayedThrough(GameObject effect)
        {
            effect.AddComponent<ParticleSystem>().loop = false;
        }

        /// <summary>A gacha hall walk through its doors, the last one the card's.</summary>
        private static GameObject Hall(int doors)
        {
            GUIGachaHallWalkPanel hall = Prefab<GUIGachaHallWalkPanel>("Hall" + doors);
            hall.doorCount = doors;
            hall.dataValues = Enumerable.Range(0, doors).Select(i => new GUIGachaHallWalkPanel.InnerDataValue {
                door = Part<GUIGachaHallDoorPanel>(hall.gameObject, "Door" + i), duration = 0.3f }).ToList();
            return hall.gameObject;
        }

        /// <summary>The region's icon on the map once the tutorial points at it (through its dialogs), its
        /// chapter, its first stage listed and "let's go" on the band screen.</summary>
        private static void ToStage(System.Func<GUIMainmapBackgroundRegionIcon> icon, bool pointed = true, System.Action band = null)
        {
            Assert.True(TapUntil(() => (!pointed || GameObject.Find("PushParent") != null) && IsAllowed(icon())));
            icon().gameObject.SendMessage("OnItemClick");
            Click(() => Object.FindObjectOfType<GUIRegionChapterButton>());
            // Tapped again after a stamina refill (the "OK" to the message offering it).
            ClickUntil(() => Object.FindObjectOfType<GUIRegionStageButton>(), () => Map.DeckMainPanel != null);
            if (band != null)
            {
                band();
            }
            GUIDeckLetsButton letsGo = null;
            Assert.True(TapUntil(() => Map.DeckMainPanel != null && IsAllowed(letsGo = Map.DeckMainPanel.LetsButtonDeck)));
            Release(letsGo);
        }

        /// <summary>The disc pressed whenever it shows its back arrow and takes a press (each press goes one
        /// screen back), until done.</summary>
        private static void Back(System.Func<bool> done)
        {
            Assert.True(TapUntil(() =>
            {
                if (!done() && IsAllowed(Map.HeadDiscButton) && Disc(GUIHeadDiscEvent.DiscType.Back))
                {
                    Map.HeadDiscButton.gameObject.SendMessage("OnClick");
                }
                return done();
            }));
        }

        private static bool Disc(GUIHeadDiscEvent.DiscType type)
        {
            return type.Equals(typeof(GUIHeadDiscEvent).GetField("discType", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Map.HeadDiscButton));
        }

        /// <summary>A click on the one of its kind the tutorial leaves clickable.</summary>
        private static void ClickOffered<T>() where T : Component
        {
            Click(() => Object.FindObjectsOfType<T>().FirstOrDefault(IsAllowed));
        }

        /// <summary>The region's current stage from the map, with the guest, played out (the band beats each
        /// enemy whenever strike allows) and its result, back to the map.</summary>
        private static void PlayStage(System.Func<GUIMainmapBackgroundRegionIcon> icon, System.Func<bool> strike, System.Action band = null)
        {
            SceneLoader loader = DynamicSingleton<SceneLoader>.Instance;
            ToStage(icon, false, band);
            Click(() => Object.FindObjectOfType<GUIDeckSelectFeaturingSlot>());
            Release(Map.DeckMainPanel.LetsButtonDeck);
            Assert.True(Play(() => loader.LoadingLevel != loader.mainMapScene));
            Assert.True(Play(() => loader.LoadingLevel == loader.mainMapScene, strike));
        }

        /// <summary>The list's slot at the index clicked once it takes clicks, then the dialog's button it opens.</summary>
        private static void Choose<TSlot>(int index, GUIDialogButtonType button = GUIDialogButtonType.Select) where TSlot : Component
        {
            Click(() => Object.FindObjectsOfType<TSlot>().ElementAtOrDefault(index));
            PressDialogButton(button);
        }

        /// <summary>A touch on the dialog's button of that type, once it takes touches (the physics stand-in
        /// finds no collider, so the touch is delivered as the button's Update would).</summary>
        private static void PressDialogButton(GUIDialogButtonType type)
        {
            GUIButtonMsgTextbox button = null;
            Assert.True(EngineHost.RunUntil(() => (button = Object.FindObjectsOfType<GUIButtonMsgTextbox>().FirstOrDefault(b => b.myNameLabel.text == Localization.Get(type.ToString()))) != null
                && IsAllowed(button) && !(bool)typeof(GUIButtonMsgTextbox).GetField("isLocked", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(button), 900));
            button.gameObject.SendMessage("PlayScaleMotion");
        }

        /// <summary>The map's service manager, once the map scene has one.</summary>
        private static GUIServiceBackgroundManager Map
        {
            get { return Singleton<GUIServiceBackgroundManager>.InstanceExists ? Singleton<GUIServiceBackgroundManager>.Instance : null; }
        }

        /// <summary>The button once the tutorial points at it with its reflected pointer and it takes touches.</summary>
        private static GUIOnMouse2dArea Pointed(System.Func<GUIOnMouse2dArea> button)
        {
            Assert.True(TapUntil(() => GameObject.Find("Here_MM_Reflect_Parent") != null && Map.MainIconMenus != null && IsAllowed(button())));
            return button();
        }

        /// <summary>A touch on the map's shortcut icon once the tutorial points at it (through its dialogs).</summary>
        private static void TouchIcon(GUIMainShortcutIcons.IconType type)
        {
            GUIOnMouse2dArea area = null;
            Assert.True(TapUntil(() => GameObject.Find("PushParent") != null && Map.MainIconMenus != null
                && IsAllowed(area = Map.MainIconMenus.shortcutIcons[(int)type].GetComponent<GUIOnMouse2dArea>())));
            Touch(area);
        }

        /// <summary>A finger held on a map button, then lifted (its touch area reports what the physics
        /// stand-in can't find: the touch is inside it).</summary>
        private static void Touch(GUIOnMouse2dArea area)
        {
            Assert.True(IsAllowed(area));
            area.onMouseDownInArea();
            EngineHost.RunFrames(15);
            area.onMouseUpInArea();
            EngineHost.RunFrames(15);
        }

        /// <summary>A click on the button (what NGUI sends a touched collider) once it takes clicks (through
        /// the tutorial's dialogs).</summary>
        private static void Click(System.Func<Component> button, string message = "OnClick")
        {
            Component found = null;
            Assert.True(TapUntil(() => (found = button()) != null && IsAllowed(found)), "no button to click " + found + " " + Player.Instance.TutorialState + " " + InGameTutorialController.Instance.currentState);
            found.gameObject.SendMessage(message);
        }

        /// <summary>The button clicked whenever it takes clicks (through the tutorial's dialogs and messages), until done.</summary>
        private static void ClickUntil(System.Func<Component> button, System.Func<bool> done)
        {
            Assert.True(TapUntil(() =>
            {
                Component found = done() ? null : button();
                if (found != null && IsAllowed(found))
                {
                    found.gameObject.SendMessage("OnClick");
                }
                return done();
            }));
        }

        /// <summary>A finger lifted from a button that polls the touch: the hit the physics stand-in can't
        /// find is set as the button's Update sets it, then the release.</summary>
        private static void Release(Component button)
        {
            Set(button, "isMouseOver", false);
            Set(button, "isOnSelecting", true);
            button.gameObject.SendMessage("OnMouseReleased");
        }

        private static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(target, value);
        }

        private static bool IsAllowed(Component button)
        {
            System.Type type = button.GetType();
            while (type.GetField("isAllowClick", BindingFlags.NonPublic | BindingFlags.Instance) == null)
            {
                type = type.BaseType;
            }
            return (bool)type.GetField("isAllowClick", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(button);
        }

        /// <summary>A map button: its touch area and its press scale.</summary>
        private static void Button(GameObject go)
        {
            if (go.GetComponent<GUIOnMouse2dArea>() == null)
            {
                go.AddComponent<GUIOnMouse2dArea>();
            }
            Wire(go.AddComponent<GUITransformScaleOnMouseActive>());
        }

        [Fact]
        public void AStoryOfTwelveConversationsWithCoinsOnTheirLinesPlaysToItsEnd()
        {
            using (TestWorld world = new TestWorld())
            {
                world.NewPlayer();
                // Conversation 1's eleventh line pays 10 coins, conversation 11's only line pays 20.
                List<StoryConversation> story = Enumerable.Range(0, 12).Select(i => StoryConversation.FromJSON(
                    "{\"speaker\":\"Graven\",\"emotion\":\"Smile\",\"side\":\"Left\",\"messages\":[" + string.Join(",", Enumerable.Range(0, i == 1 ? 11 : 1)
                    .Select(j => "{\"message\":\"Hello\"" + (i == 1 && j == 10 ? ",\"coinReward\":10" : i == 11 ? ",\"coinReward\":20" : "") + "}")) + "]}")).ToList();
                RegisterStoryPanel();
                StoryPanelNew panel = StoryPanelNew.Show(NewUIRoot(), story);
                bool finished = false;
                panel.onFinished = () => finished = true;
                Assert.True(TapUntil(() => finished));
                EngineHost.Step();
                Assert.True(panel == null);
            }
        }
    }
}
