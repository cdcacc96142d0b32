using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Friends, the language and sound options, the region's alternative music, the gallery and the
    /// tester stage, through DataManager and the classes the panels call, against the game server stand-in.
    /// </summary>
    public class SocialAndOptionsJobTests
    {
        [Fact]
        public void AFriendIsFoundRequestedAcceptedListedAndRemoved()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.Data();
                string me = Player.Instance.UserId;
                string other = RegisterAnotherUser();
                // The request has to leave as the other user, so the player has one pending
                // request from them to list and accept later.
                Assert.Null(AsUser(other, done => GameServiceFactory.Get().SendFriendRequest(me, (e, d) => done(e))));

                FriendData found = null;
                Assert.Null(TestWorld.Await(done => data.FindUser(other, (e, f) => { found = f; done(e); })));
                // A pending request alone does not make the sender a friend.
                Assert.False(found.isFriend);
                // A player with musicians who shared none is found with no guest musician.
                Assert.Null(AsUser(other, done => GameServiceFactory.Get().GetStartCharacters((e, d) => done(e))));
                Assert.Null(TestWorld.Await(done => data.FindUser(other, (e, f) => { found = f; done(e); })));
                Assert.Null(found.shared);
                // Starts non-null, so the Assert.Null below proves the callback handed back null.
                // An unknown id comes back with no error and no player.
                FriendData nobody = new FriendData();
                Assert.Null(TestWorld.Await(done => data.FindUser("999999999", (e, f) => { nobody = f; done(e); })));
                Assert.Null(nobody);

                // The search panel: the other player's id typed on its pad unlocks the search at its ninth digit,
                // and the search shows them.
                GUIFriendSearchIDPanel search = SearchPanel();
                bool ready = false;
                // Set before FadeIn so the finish callback cannot fire before it is hooked.
                search.onStartFinished = () => ready = true;
                search.FadeIn();
                Assert.True(EngineHost.RunUntil(() => ready, 300), "the search panel did not open");
                UISprite confirm = search.btnConfirm.GetComponent<UISprite>();
                // Each character maps to its pad by its digit value, e.g. '7' - '0' = 7. Confirm
                // is checked before every press, so it must stay gray until the final digit is in.
                foreach (char digit in other)
                {
                    Assert.Equal(Color.gray, confirm.color);
                    // Sends the release half of a press (OnPress with false), which is what the
                    // pad answers.
                    search.buttonsInput[digit - '0'].gameObject.SendMessage("OnPress", false);
                }
                Assert.Equal(other, search.FriendID);
                Assert.Equal(Color.white, confirm.color);
                // Called directly because there are no hit tests here.
                search.btnConfirm.onMouseUpInArea();
                GUIFriendMsgDisplayPanel shown = null;
                // The card is created only after the search reply arrives, so it is polled for
                // rather than looked up once.
                Assert.True(EngineHost.RunUntil(() => (shown = UnityEngine.Object.FindObjectOfType<GUIFriendMsgDisplayPanel>()) != null, 300), "not found");
                bool opened = false;
                shown.onStartFinished = () => opened = true;
                Assert.True(EngineHost.RunUntil(() => opened, 300), "the player's card did not open");
                // The id is shown in groups of three. "123456789" becomes "123-456789" after
                // Insert(3), and Insert(7) counts that first hyphen, giving "123-456-789".
                Assert.Equal("ID : " + other.Insert(3, "-").Insert(7, "-"), shown.idLabel.text);
                List<FriendData> requests = null;
                Assert.Null(TestWorld.Await(done => data.GetFriendRequests((e, r) => { requests = r; done(e); })));
                // Only the one request sent above may be pending.
                Assert.Equal(new[] { other }, requests.Select(f => f.userId));

                // Accepting moves the request into the friend count: one friend, no requests left.
                Assert.Null(TestWorld.Await(done => data.AcceptFriendRequest(requests[0], (e, r) => done(e))));
                Assert.Equal(1, Player.Instance.FriendsCount);
                Assert.Equal(0, Player.Instance.FriendRequestsCount);
                HashSet<FriendData> friends = null;
                Assert.Null(TestWorld.Await(done => data.GetFriendsList((e, f) => { friends = f; done(e); })));
                Assert.Equal(new[] { other }, friends.Select(f => f.userId));

                // The FriendData from the requests list still identifies the friend to remove.
                Assert.Null(TestWorld.Await(done => data.RemoveFriend(requests[0], (e, r) => done(e))));
                Assert.Equal(0, Player.Instance.FriendsCount);
                Assert.Null(TestWorld.Await(done => data.GetFriendsList((e, f) => { friends = f; done(e); })));
                Assert.Empty(friends);
            }
        }

        [Fact]
        public void ALanguageChangeReloadsTheLocalizedNamesOfStagesMusiciansAndTheInventory()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.NewPlayer();
                Character musician = data.Inventory.FindAll().First(c => c.Details.id == 1);
                Assert.Equal("Aria", musician.Name);
                Assert.Equal("Opening Night", data.FindById(1).Name);

                // Localization.language is static and would carry Thai into later tests, so the
                // finally block puts English back.
                try
                {
                    // The option menu's language page: Thai is applied once the server took it.
                    GameObject go = new GameObject("Language Page");
                    // Kept inactive so the page's Awake does not run before its fields are filled.
                    go.SetActive(false);
                    go.transform.parent = TestWorld.Hub().guiMainRoot;
                    GUIOptionLanguageSettingPanel page = TestWorld.Prefab<GUIOptionLanguageSettingPanel>(go);
                    page.languageButtons = new[] { TestWorld.Child<GUIOnMouse2dArea>(go, "English"), TestWorld.Child<GUIOnMouse2dArea>(go, "Thai") };
                    GUIOptionMenuPanel menu = TestWorld.Prefab<GUIOptionMenuPanel>(EngineHost.NewPrefab("Option Menu"));
                    // The Facebook button and the ordinary buttons share one prefab.
                    menu.facebookButtonPrefab = menu.buttonPrefab = TestWorld.Prefab<GUIOptionMenuButton>(EngineHost.NewPrefab("Option Button").AddComponent<TweenPosition>().gameObject).gameObject;
                    page.mainmenuPrefab = menu.gameObject;
                    page.FadeIn();
                    // Lets the page finish fading in before its button is pressed.
                    EngineHost.RunFrames(30);
                    page.languageButtons[1].onMouseUpInArea();
                    // The language is applied only after the server accepts it, which takes
                    // several frames.
                    Assert.True(EngineHost.RunUntil(() => Localization.language == "Thai", 600), "language not applied");
                    Assert.Equal("คืนเปิดการแสดง", data.FindById(1).Name);
                    Assert.Equal("อาเรีย", CharacterDetailsRepositoryFactory.Get().FindById(1).name);
                    // The inventory's names are reloaded after the repository's, so they are
                    // polled.
                    Assert.True(EngineHost.RunUntil(() => data.Inventory.FindById(musician.Id).Name == "อาเรีย", 150));
                    Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectsOfType<GUIOptionMenuButton>().Any(b => b.nameLabel.text == "ภาษา"), 300), "no menu in Thai");
                }
                finally
                {
                    Localization.language = "English";
                }

                // The sound page's box, built as its prefab is (the toggle's and sliders' onChange call its manager):
                // the player's first change of the music volume and of the shader toggle is stored.
                GameObject prefab = EngineHost.NewPrefab(SoundSettingManager.SETTINGMANAGER_PATH);
                prefab.AddComponent<AudioSource>();
                SoundSettingManager box = prefab.AddComponent<SoundSettingManager>();
                box.toggleButton = TestWorld.Child<UIToggle>(prefab, "Shader");
                // The prefab's onChange wiring is what calls the manager, so the same delegates
                // are added by hand.
                box.toggleButton.onChange.Add(new EventDelegate(box.OnToggleValueChange));
                box.musicSlider = TestWorld.Child<UISlider>(prefab, "Music");
                box.musicSlider.onChange.Add(new EventDelegate(box.OnMusicValueChange));
                box.sfxSlider = TestWorld.Child<UISlider>(prefab, "SFX");
                box.sfxSlider.onChange.Add(new EventDelegate(box.OnSFXValueChange));
                box.musicSlider.thumb = box.sfxSlider.thumb = TestWorld.Child<Transform>(prefab, "Thumb");
                // All four fields point at one object, so the thumbs light up together.
                box.purpleLightMusic = box.purpleLightSFX = box.thumbMusic = box.thumbSFX = box.musicSlider.thumb.gameObject;
                // Starts inactive, so the wait below for thumbMusic.activeSelf proves the created
                // box opened.
                box.thumbMusic.SetActive(false);
                box.scaleVal = new GUIScaleValue();
                box.tweenScale = prefab.AddComponent<TweenScale>();
                box.btnOk = TestWorld.Child<GUIOnMouse2dArea>(prefab, "Ok");
                box.btnOk.gameObject.AddComponent<UISprite>();
                // Creates its own copy from SETTINGMANAGER_PATH. The assertions test that copy,
                // not the prefab's component.
                SoundSettingManager sound = SoundSettingManager.CreateSoundSettingManager(new GameObject("Sound Page"), "UI", false, false)
                    .GetComponent<SoundSettingManager>();
                Assert.True(EngineHost.RunUntil(() => sound.thumbMusic.activeSelf, 60), "the sound box did not open");
                sound.musicSlider.value = 0.4f;
                sound.toggleButton.value = false;
                Assert.Equal(0.4f, SoundSettingManager.MusicVolume);
                // The toggle switched off stores ShaderStatus 0.
                Assert.Equal(0, SoundSettingManager.ShaderStatus);
            }
        }

        [Fact]
        public void TheRegionsChosenAlternativeMusicPlaysInItsStages()
        {
            using (TestWorld world = new TestWorld())
            {
                // The holder's prefab maps each region to its default theme; the themes carry their clips.
                EngineHost.NewPrefab("AlternativeBgmRepositoryHolder").AddComponent<AlternativeBgmRepositoryHolder>().defaultBmgs =
                    new[] { new DefaultBgmMapping { region = Region.Destra, name = "Destra", resource = "Themes/Destra" } };
                // Each theme prefab holds one fresh clip, so Assert.Same can tell which theme a
                // controller played.
                AudioClip battle = Theme("Themes/Battle"), nocturne = Theme("Themes/Destra Nocturne");
                // The region's default theme must be loadable too, though its clip is never
                // compared.
                Theme("Themes/Destra");
                DataManager data = world.Data();
                Stage stage = data.FindById(1);
                Assert.Equal(Region.Destra, stage.Region);
                // A new player's gift boxes hold a second theme; opening it makes it the player's.
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.INVENTORY, done)));
                // Single also proves the new player's boxes hold exactly one theme box.
                AlternativeBgmGiftBox themeBox = data.Inventory.FindAllGiftBoxes().OfType<AlternativeBgmGiftBox>().Single();
                Assert.Null(TestWorld.Await(done => data.OpenGiftBox(themeBox, (e, opened) => done(e))));

                // The region's music button, then the menu's choice.
                GameObject go = new GameObject("Music Button");
                go.AddComponent<AudioSource>();
                go.AddComponent<TweenVolume>();
                GUIRegionAlternetiveBgmButton button = go.AddComponent<GUIRegionAlternetiveBgmButton>();
                button.musicNameLabel = TestWorld.Child<UILabel>(go, "Name");
                button.btnBar = TestWorld.Child<GUIOnButtonItemSelected>(go, "Bar");
                // With no choice given, the button shows the region's default theme.
                button.SetValueAlternetiveBgmButton(stage.Region);
                Assert.Equal("Destra", button.musicNameLabel.text);
                List<AlternativeBgm> owned = data.Inventory.FindAlternativeBgmByRegion(stage.Region);
                // The default comes first and the opened theme second, so owned[1] is the opened
                // one.
                Assert.Equal(new[] { "Destra", "Destra Nocturne" }, owned.Select(b => b.DefaultName));
                button.SetValueAlternetiveBgmButton(stage.Region, owned[1]);

                Assert.Same(nocturne, BattleMusic(stage));
                // Stage 3 gets the controller's own Themes/Battle clip, not the chosen theme.
                Assert.Same(battle, BattleMusic(data.FindById(3)));
            }
        }

        [Fact]
        public void TheGalleryHoldsTheCardsTheServerCountsAsCollected()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.NewPlayer();

                HashSet<int> owned = new HashSet<int>(data.Inventory.FindAll().Select(c => c.Details.id));
                List<CharacterDetails> cards = CharacterDetailsRepositoryFactory.Get().FindAll(false);
                // At least one card must be uncollected, or the locked check below could not fail.
                Assert.Contains(cards, c => !owned.Contains(c.id));
                Assert.All(cards, c => Assert.Equal(owned.Contains(c.id), data.Inventory.GalleryExists(c)));

                // The hall's first visit, with no order saved: it sorts First and shows every card, the uncollected locked.
                TestWorld.Hub();
                GameObject go = new GameObject("Hall Musician Panel");
                go.SetActive(false);
                GUIMoreShowViewHallMusicianPanel hall = TestWorld.Prefab<GUIMoreShowViewHallMusicianPanel>(go);
                hall.slotPrefab = TestWorld.SlotPrefab<GUIMoreShowViewHallMusicianSlot>("Hall Musician Slot").gameObject;
                hall.FadeIn();
                Assert.True(EngineHost.RunUntil(() => hall.mGrid.transform.childCount > 0 && hall.mGrid.gameObject.activeSelf, 300), "hall not shown");
                GUIMoreShowViewHallMusicianSlot[] slots = hall.mGrid.GetComponentsInChildren<GUIMoreShowViewHallMusicianSlot>();
                // Both sides are sorted because the hall shows the cards in its own sort order.
                Assert.Equal(cards.Select(c => c.id).OrderBy(id => id), slots.Select(s => s.Value.Details.id).OrderBy(id => id));
                Assert.All(slots, s => Assert.Equal(!owned.Contains(s.Value.Details.id), s.IsLocked));
                GUIHeadTitleBarMainPanel title = UnityEngine.Object.FindObjectOfType<GUIHeadTitleBarMainPanel>();
                // The head label is trimmed before comparing, and "First" is the sort used when no
                // order is saved.
                Assert.Equal(new[] { "Musicians' Hall", "First" }, new[] { title.headNameLabel.text.Trim(), title.sortMainButton.myNameLabel.text });
            }
        }

        [Fact]
        public void ATesterRegistersAndLoadsTheTestStage()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.Data();
                // The map's debug object: the tester service's prefab with the Debugger beside it.
                GameObject go = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("RestfulTesterService")) as GameObject;
                Debugger debugger = go.AddComponent<Debugger>();
                // One step so the Debugger's Start runs before it is called.
                EngineHost.Step();

                debugger.LoadTesterStage();
                Assert.True(EngineHost.RunUntil(() => GameStateManager.GameState == GameState.InBattle, 600));
                // Registering stores the player's id under "testerId".
                Assert.Equal(Player.Instance.UserId, CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("testerId"));
                IStage stage = DynamicSingleton<SceneLoader>.Instance.SelectedStage;
                Assert.Equal(StageType.Debug, stage.StageType);
                // The debug stage takes stage 1's rounds.
                Assert.Equal(data.FindById(1).Rounds, stage.Rounds);
            }
        }

        [Fact]
        public void TheStoryEditorOffersTheStagesEnemiesAndSavesTheStoryTheBattleShows()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.NewPlayer();
                GameObject go = new GameObject("Story Editor");
                StoryEditorMenu editor = go.AddComponent<StoryEditorMenu>();
                editor.stageSelectionPopUpList = TestWorld.Child<UIPopupList>(go, "Stage");
                editor.enemySelectionPopUpList = TestWorld.Child<UIPopupList>(go, "Enemy");
                editor.eventSelectionPopUpList = TestWorld.Child<UIPopupList>(go, "Event");
                editor.stageSelectionLabel = TestWorld.Child<UILabel>(go, "Stage Label");
                // One step lets the editor's Start fill its popup lists.
                EngineHost.Step();
                // The event must be chosen before the stage selection is handled.
                editor.eventSelectionPopUpList.value = "Normal";
                editor.onSelectionStage();
                // Each enemy is offered as its name, " - ", then its detail id.
                Assert.Equal(new[] { "Hush - 1", "Static - 2" }, editor.enemySelectionPopUpList.items);

                // The enemies the editor offers are the ones the server sends for a battle of the stage.
                Stage stage = data.FindById(1);
                SimpleJSON.JSONNode battle = null;
                Assert.Null(TestWorld.Await(done => data.Play(stage, 1, (e, d) => { battle = d; done(e); })));
                // The detail ids 1 and 2 match the two enemies the editor offered.
                Assert.Equal(new[] { 1, 2 }, battle["phantomKeys"].AsArray.Children.Select(enemy => enemy["detailId"].AsInt));

                // What it saves before the second enemy is what the battle finds there.
                StoryConversation line = StoryConversation.FromJSON("{\"speaker\":\"Graven\",\"emotion\":\"Challange\",\"side\":\"Right\",\"messages\":[{\"message\":\"Again!\"}]}");
                // BEFORE_ENEMY with 2 places the line before the second enemy. The status callback
                // is ignored because the repository read below checks the result.
                StoryEditorService.SaveInStageConversations(StoryEditorService.Stages.First(), StoryEvent.BEFORE_ENEMY, 2, new List<StoryConversation> { line }, status => { });
                List<StoryConversation> found = InStageStoryRepositoryFactory.Get().FindByStageAndPhantomKeySequenceAndEvent(stage, 2, StoryEvent.BEFORE_ENEMY);
                Assert.Equal("Again!", found.Single().Messages[0].message);
            }
        }

        /// <summary>The friend menu's search panel, created as the menu creates it, with what it uses: the map's
        /// manager (head bar, loading box, the friend panel that shows a found player), sounds and dialog.</summary>
        private static GUIFriendSearchIDPanel SearchPanel()
        {
            TestWorld.PopupPrefab();
            GUIServiceBackgroundManager manager = TestWorld.Hub();
            Transform root = manager.guiMainRoot;
            GameObject friends = new GameObject("Friends");
            // Inactive so the friend panel's Awake waits until its fields are set.
            friends.SetActive(false);
            manager.FriendMainPanel = friends.AddComponent<GUIFriendMainPanel>();
            // Panels it creates, such as the found player's card, go under the map's root.
            manager.FriendMainPanel.widgetPanels = root;
            GameObject card = TestWorld.PanelPrefab<GUIFriendMsgDisplayPanel>("FriendCard");
            GameObject menu = TestWorld.PanelPrefab<GUIFriendMsgDisplayMenuButton>("FriendMenu");
            menu.AddComponent<UISprite>();
            menu.AddComponent<TweenScale>();
            card.GetComponent<GUIFriendMsgDisplayPanel>().menusPrefab = menu;
            manager.FriendMainPanel.msgFriendPanelPrefab = card;

            GameObject prefab = TestWorld.PanelPrefab<GUIFriendSearchIDPanel>("SearchId");
            GUIFriendSearchIDPanel search = prefab.GetComponent<GUIFriendSearchIDPanel>();
            // Ten pads whose index equals their number, as the digit loop in the friend test
            // relies on.
            search.buttonsInput = new GUIButtonInputIdNumberShare[10];
            for (int digit = 0; digit < 10; digit++)
            {
                search.buttonsInput[digit] = TestWorld.Child<UISprite>(prefab, "Pad" + digit).gameObject.AddComponent<GUIButtonInputIdNumberShare>();
                search.buttonsInput[digit].number = digit;
            }
            // Returns the instantiated copy under root, not the prefab.
            return FunctionBeta.CreatePrefab<GUIFriendSearchIDPanel>(prefab, root);
        }

        /// <summary>The battle's music controller, as its scene has it, for the stage.</summary>
        private static AudioClip BattleMusic(IStage stage)
        {
            // Set before the controller starts, since it picks its music from the selected stage.
            DynamicSingleton<SceneLoader>.Instance.SelectedStage = stage;
            GameObject go = new GameObject("Bgm");
            // Inactive until themeResource is set, so the controller cannot start without it.
            go.SetActive(false);
            go.AddComponent<AudioSource>();
            BgmController bgm = go.AddComponent<BgmController>();
            bgm.themeResource = "Themes/Battle";
            go.SetActive(true);
            bgm.FadeInBgm();
            // One step lets the clip be loaded onto the AudioSource.
            EngineHost.Step();
            AudioClip playing = go.GetComponent<AudioSource>().clip;
            // Destroyed so a later call does not find two controllers.
            UnityEngine.Object.Destroy(go);
            return playing;
        }

        private static AudioClip Theme(string resource)
        {
            AudioClip clip = new AudioClip();
            EngineHost.NewPrefab(resource).AddComponent<ThemeSource>().bgms = new[] { clip };
            return clip;
        }

        /// <summary>A second user, registered as PatchManager registers one; the player stays who they were.</summary>
        private static string RegisterAnotherUser()
        {
            GameService service = GameServiceFactory.Get();
            string key = null, userId = null;
            Assert.Null(TestWorld.Await(done => service.RequestRegistrationKey((e, k) => { key = k; done(e); })));
            // The token is built from the same key, zone "UTC" and offset 0 that the registration
            // sends.
            Assert.Null(TestWorld.Await(done => service.Register(key, RegistrationTokenGenerator.Generate(key, "UTC", 0), "en", "UTC", 0, Sex.Male, (e, id) => { userId = id; done(e); })));
            return userId;
        }

        /// <summary>Sends a request as another user (requests carry the player's id).</summary>
        private static string AsUser(string userId, Action<Action<string>> call)
        {
            // The swap is undone in finally, so a failed or thrown call still leaves the player as
            // who they were.
            string me = Player.Instance.UserId;
            Player.Instance.UserId = userId;
            try
            {
                return TestWorld.Await(call);
            }
            finally
            {
                Player.Instance.UserId = me;
            }
        }
    }
}
