using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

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

        [Fact]
        public void TheTutorialBattleIsBuiltFromTheScenesScriptedBuilders()
        {
            using (TestWorld world = new TestWorld())
            {
                SceneLoader loader = DynamicSingleton<SceneLoader>.Instance;
                StoneType[] scripted = { StoneType.Keyboard, StoneType.Keyboard, StoneType.Percussion };
                RegisterTutorialScene(scripted);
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
        /// tweens and anchors, the speakers' roots and portraits, the walk animation, the boss theme, the hints and
        /// effects (the boss's are one-shot particle systems) and the boss's aura.
        /// </summary>
        private static void RegisterTutorialScene(StoneType[] scripted)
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
            TestWorld.Child(scene, "BossTheme").AddComponent<BossThemeProvider>().themeResource = "Battle/Theme";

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
                TestWorld.Tap();
                Assert.True(EngineHost.RunUntil(() => finished, 300));
                EngineHost.Step();
                Assert.True(panel == null);
            }
        }

        [Fact]
        public void GuidedTutorialSendsSexAndNameThenGivesTheStartCharacters()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.Data();
                Player.Instance.PlayerSex = Sex.Female;
                NewUIRoot();
                GameObject map = new GameObject("GUIServiceBackgroundManager");
                GUIServiceBackgroundManager manager = map.AddComponent<GUIServiceBackgroundManager>();
                manager.enabled = false;
                GUIHeadBarResult headBar = TestWorld.Child<GUIHeadBarResult>(map, "HeadBar");
                headBar.usernameLabel = TestWorld.Child<UILabel>(headBar.gameObject, "Username");
                // What the map's Start would have found.
                typeof(GUIServiceBackgroundManager).GetField("playerStatusBar", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, headBar);
                RegisterStoryPanel();
                RegisterInGameTutorialPrefabs();

                // The map hooks the tutorial in; its first dialog ends in the name box.
                Assert.NotNull(InGameTutorialController.Instance);
                GameObject nameBox = null;
                Assert.True(TapUntil(() => (nameBox = GameObject.Find("Textbox")) != null));
                nameBox.transform.FindChild("InputBox").GetComponent<UILabel>().text = "Mira";
                nameBox.transform.FindChild("OkButton").gameObject.SendMessage("OnClick");

                // Named, then a guest (no Facebook), then the second dialog and the three start cards.
                Assert.True(TapUntil(() => GameObject.Find("ThreeCardPopUp(Clone)") != null));
                EngineHost.RunFrames(3);
                Assert.Equal("Mira", headBar.usernameLabel.text);

                // All of it is on the server now.
                Player.Instance.PlayerSex = Sex.Male;
                Player.Instance.Username = "GUEST";
                Player.Instance.TutorialState = InGameTutorialController.State.Initial;
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER | GameDataFlags.INVENTORY | GameDataFlags.TUTORIAL_STATE, done)));
                Assert.Equal(Sex.Female, Player.Instance.PlayerSex);
                Assert.Equal("Mira", Player.Instance.Username);
                Assert.Equal(InGameTutorialController.State.ThreeCardsRecieved, Player.Instance.TutorialState);
                Assert.Equal(3, data.Inventory.FindByDeck(1).Count);
            }
        }

        /// <summary>Taps (reveal, then next line) until done.</summary>
        private static bool TapUntil(System.Func<bool> done)
        {
            for (int i = 0; i < 60 && !done(); i++)
            {
                TestWorld.Tap();
                EngineHost.RunFrames(8);
            }
            return done();
        }

        private static void RegisterInGameTutorialPrefabs()
        {
            const string folder = "Tutorial/Prefabs/InGameTutorial/";
            EngineHost.NewPrefab(folder + "InGameTutorialController").AddComponent<InGameTutorialController>();
            GameObject effects = EngineHost.NewPrefab(folder + "InGameTutorialControllerEffects");
            foreach (string pointer in new[] { "PushParent", "Here_MM_Parent", "Here_MM_Reflect_Parent" })
            {
                TestWorld.Child(effects, pointer);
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
            panel.leftSideCenterObj = TestWorld.Child(prefab, "LeftCenterSpeakerAnchor");
            panel.rightSideCenterObj = TestWorld.Child(prefab, "RightCenterSpeakerAnchor");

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

            GameObject itemBox = EngineHost.NewPrefab("Story/ShowItemBox");
            ShowItemBox items = itemBox.AddComponent<ShowItemBox>();
            items.anchor = itemBox.AddComponent<UIAnchor>();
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
    }
}
