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
                loader.LoadGameTutorialScene();
                EngineHost.RunFrames(5);
                Assert.Equal(StageType.GameTutorial, loader.SelectedStage.StageType);

                // The tutorial scene's data builders, as its prefab holds them.
                GameObject scene = new GameObject("GameTutorial");
                scene.SetActive(false);
                GameObject builders = Child(scene, "TutorialDataBuilder");
                TutorialGameDataBuilder board = builders.AddComponent<TutorialGameDataBuilder>();
                board.rows = 6;
                board.columns = 6;
                board.defaultCombinationNumber = 3;
                board.stoneChanges = new[] {
                    new StoneTypeChange { type = StoneType.String, change = 0.5f }, new StoneTypeChange { type = StoneType.Wind, change = 0.5f }
                };
                StoneType[] scripted = { StoneType.Keyboard, StoneType.Keyboard, StoneType.Percussion };
                board.fixedStones = new[] { new ColumnFixedStoneMapping { stones = scripted } };
                TutorialPlayerBuilder band = builders.AddComponent<TutorialPlayerBuilder>();
                band.characterDetails = new[] { MusicalInstrument.String, MusicalInstrument.Keyboard, MusicalInstrument.Wind }
                    .Select(instrument => new TutorialCharacterDetail {
                        musicalInstrument = instrument, characterLevel = 1,
                        detail = new CharacterDetails { id = (int)instrument, musicianType = instrument, maxLevel = 10 }
                    }).ToArray();
                TutorialEnemyBuilder enemies = builders.AddComponent<TutorialEnemyBuilder>();
                enemies.timeScale = 1f;
                enemies.phantomKeyDetails = new[] {
                    new TutorialEnemyDetail { hp = 100, detail = new EnemyDetails(),
                        phantomKeyBehavior = new[] { new TutorialEnemyBehavior { atk = 10, coolDown = 3 } } }
                };
                DataInitializer initializer = scene.AddComponent<DataInitializer>();
                scene.SetActive(true);
                Assert.True(EngineHost.RunUntil(() => initializer.IsInit, 30));

                GameContext context = initializer.GameContext;
                for (int row = 0; row < scripted.Length; row++)
                {
                    Assert.Equal(scripted[row], context.GameData.GetStoneAt(new StonePosition(row, 0)).Type);
                }
                // Past its script a column falls back to the weighted random.
                Assert.Contains(context.GameData.GetStoneAt(new StonePosition(scripted.Length, 0)).Type, new[] { StoneType.String, StoneType.Wind });
                Assert.Equal(3, context.PlayerData.Characters.Count);
                // The tutorial's phantom key never dies, whatever it takes.
                context.EnemyData.Next();
                context.EnemyData.TakeDamage(new Damage(1000, Genre.None, false, 1, true));
                Assert.Equal(0, context.EnemyData.Hp);
                Assert.False(context.EnemyData.IsDeath);

                // At its end it reports the tutorial passed before any user is registered: the call
                // answers with the server's refusal (which the tutorial ignores) instead of throwing.
                Player.Instance.IsPassTutorial = true;
                Assert.NotNull(TestWorld.Await(done => GameServiceFactory.Get().UpdateTutorialState(done)));
            }
        }

        [Fact]
        public void AStagesStoryIsCollectedWhenItIsPassedAndPlayedInTheStoryPanel()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.Data();
                Assert.Null(TestWorld.Await(done => data.GetStartCharacters((e, characters) => done(e))));
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER | GameDataFlags.INVENTORY, done)));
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
                // String, Percussion and Wind, for the band's red, green and blue slots; the player seats them.
                Assert.Equal(new[] { MusicalInstrument.String, MusicalInstrument.Percussion, MusicalInstrument.Wind },
                    data.Inventory.FindAll().Select(c => c.MusicianType));
                Assert.Empty(data.Inventory.FindByDeck(1));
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
                Child(effects, pointer);
            }
            GameObject background = Child(EngineHost.NewPrefab(folder + "BackgroundPanel"), "Background");
            Tween<TweenAlpha>(background);
            Tween<TweenAlpha>(background);
            GameObject textbox = Child(Child(EngineHost.NewPrefab(folder + "NameInputPanel"), "NameInputBoxAnchor"), "Textbox");
            Tween<TweenScale>(textbox);
            Tween<TweenScale>(textbox);
            Child(textbox, "OkButton");
            TestWorld.Child<UILabel>(textbox, "InputBox");
            GameObject window = Child(EngineHost.NewPrefab(folder + "ThreeCardPopUp"), "Window");
            Tween<TweenScale>(window);
            Tween<TweenScale>(window);
            Child(window, "CenterOKButton");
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
            panel.leftSideObj = Child(prefab, "LeftSpeakerAnchor");
            panel.rightSideObj = Child(prefab, "RightSpeakerAnchor");
            panel.leftSideCenterObj = Child(prefab, "LeftCenterSpeakerAnchor");
            panel.rightSideCenterObj = Child(prefab, "RightCenterSpeakerAnchor");

            GameObject textBox = EngineHost.NewPrefab("Story/TextBox");
            TextBox box = textBox.AddComponent<TextBox>();
            box.characterName = TestWorld.Child<UILabel>(textBox, "Name");
            box.conversation = TestWorld.Child<UILabel>(textBox, "Conversation");
            box.skipButton = TestWorld.Child<UIButton>(textBox, "SkipButton");
            box.anchor = textBox.AddComponent<UIAnchor>();
            GameObject tweenPos = Child(textBox, "TweenPos");
            Tween<TweenPosition>(tweenPos);
            Tween<TweenPosition>(tweenPos);
            panel.textBoxPrefab = textBox;

            GameObject center = EngineHost.NewPrefab("Story/TextBoxCenter");
            TextBoxCenter centerBox = center.AddComponent<TextBoxCenter>();
            centerBox.mainAlphaVal = new GUIAlphaValue();
            centerBox.alpha = Tween<TweenAlpha>(center);
            centerBox.characterName = TestWorld.Child<UILabel>(center, "Name");
            centerBox.conversation = TestWorld.Child<UILabel>(center, "Conversation");
            centerBox.anchor = center.AddComponent<UIAnchor>();
            GameObject centerScale = Child(center, "TextBoxCenterScale");
            Tween<TweenScale>(centerScale);
            Tween<TweenScale>(centerScale);
            panel.textBoxCenterPrefab = center;

            GameObject itemBox = EngineHost.NewPrefab("Story/ShowItemBox");
            ShowItemBox items = itemBox.AddComponent<ShowItemBox>();
            items.anchor = itemBox.AddComponent<UIAnchor>();
            GameObject itemPanel = Child(itemBox, "ShowItemPanel");
            Tween<TweenScale>(itemPanel);
            Tween<TweenScale>(itemPanel);
            panel.showItemBoxPrefab = itemBox;

            GameObject portrait = EngineHost.NewPrefab("story/Graven_Smile");
            Tween<TweenPosition>(portrait);
            portrait.AddComponent<SpeakerManager>();
            TestWorld.Child<UITexture>(portrait, "Standard");
        }

        private static T Tween<T>(GameObject go) where T : UITweener
        {
            T tween = go.AddComponent<T>();
            tween.enabled = false;
            tween.duration = 0.2f;
            return tween;
        }

        private static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go;
        }

        /// <summary>A confirm button as the first-run scenes carry it: its bounce tween and its two widgets.</summary>
        private static T NewConfirmButton<T>(GameObject parent) where T : GUI2DBaseButtonBouncer
        {
            GameObject go = Child(parent, "Submit");
            Tween<TweenScale>(go);
            T button = go.AddComponent<T>();
            typeof(T).GetField("slotTexture").SetValue(button, TestWorld.Child<UITexture>(go, "Slot"));
            typeof(T).GetField("nameLabel").SetValue(button, TestWorld.Child<UILabel>(go, "Name"));
            return button;
        }

        private static Language NewLanguageTile(GameObject parent, string name)
        {
            GameObject go = Child(parent, name);
            return new Language {
                language = name, tweenScale = Tween<TweenScale>(go), transform = go.transform,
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
            panel.backDropAlpha = Tween<TweenAlpha>(Child(root, "BackDrop"));
            panel.registerCodePanel = Child(root, "RegisterCode");
            Tween<TweenScale>(Child(Child(panel.registerCodePanel, "RegisterCodeInputAnchor"), "Textbox"));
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
            panel.BoyObject = Child(root, "Boy");
            panel.GirlObject = Child(root, "Girl");
            panel.BoyTweenScale = Tween<TweenScale>(panel.BoyObject);
            panel.GirlTweenScale = Tween<TweenScale>(panel.GirlObject);
            panel.BoyUITexture = panel.BoyObject.AddComponent<UITexture>();
            panel.GirlUITexture = panel.GirlObject.AddComponent<UITexture>();
            panel.Label = TestWorld.Child<UILabel>(root, "Label");
            panel.SubmitButtonScript = NewConfirmButton<ChooseCharacterButton>(root);
            panel.backDropAlpha = Tween<TweenAlpha>(Child(root, "BackDrop"));
            root.SetActive(true);
            EngineHost.Step();
            return panel;
        }
    }
}
