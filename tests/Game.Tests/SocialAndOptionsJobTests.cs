using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Friends, sharing a musician, the language option, the region's alternative music, the gallery and the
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
                Assert.Null(AsUser(other, done => GameServiceFactory.Get().SendFriendRequest(me, (e, d) => done(e))));

                FriendData found = null;
                Assert.Null(TestWorld.Await(done => data.FindUser(other, (e, f) => { found = f; done(e); })));
                Assert.False(found.isFriend);
                List<FriendData> requests = null;
                Assert.Null(TestWorld.Await(done => data.GetFriendRequests((e, r) => { requests = r; done(e); })));
                Assert.Equal(new[] { other }, requests.Select(f => f.userId));

                Assert.Null(TestWorld.Await(done => data.AcceptFriendRequest(requests[0], (e, r) => done(e))));
                Assert.Equal(1, Player.Instance.FriendsCount);
                Assert.Equal(0, Player.Instance.FriendRequestsCount);
                HashSet<FriendData> friends = null;
                Assert.Null(TestWorld.Await(done => data.GetFriendsList((e, f) => { friends = f; done(e); })));
                Assert.Equal(new[] { other }, friends.Select(f => f.userId));

                Assert.Null(TestWorld.Await(done => data.RemoveFriend(requests[0], (e, r) => done(e))));
                Assert.Equal(0, Player.Instance.FriendsCount);
                Assert.Null(TestWorld.Await(done => data.GetFriendsList((e, f) => { friends = f; done(e); })));
                Assert.Empty(friends);
            }
        }

        [Fact]
        public void FriendRequestsToOneselfOrUnknownUsersAndPastTheLimitAreRefused()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.Data();
                string me = Player.Instance.UserId;
                Assert.Equal((string)Errors.FromErrorCode(ErrorCode.SELF_FRIEND_REQUEST), TestWorld.Await(done => data.SendFriendRequest(me, (e, r) => done(e))));
                FriendData nobody = new FriendData();
                Assert.Null(TestWorld.Await(done => data.FindUser("999999999", (e, f) => { nobody = f; done(e); })));
                Assert.Null(nobody);
                Assert.Equal((string)Errors.FromErrorCode(ErrorCode.USER_DOES_NOT_EXISTS), AsUser("0", done => data.GetFriendRequests((e, r) => done(e))));

                // A full list: the accept answers "mine is full" and makes no friend, until the limit is extended.
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER, done)));
                int limit = Player.Instance.FriendsLimit;
                List<string> others = Enumerable.Range(0, limit + 1).Select(i => RegisterAnotherUser()).ToList();
                others.ForEach(other => Assert.Null(AsUser(other, done => GameServiceFactory.Get().SendFriendRequest(me, (e, d) => done(e)))));
                foreach (string other in others)
                {
                    FriendOperationResponse answer = null;
                    Assert.Null(TestWorld.Await(done => data.AcceptFriendRequest(new FriendData { userId = other }, (e, r) => { answer = r; done(e); })));
                    Assert.Equal(other == others[limit], answer.MyFriendIsFull);
                }
                Assert.Equal(limit, Player.Instance.FriendsCount);
                Assert.Equal(1, Player.Instance.FriendRequestsCount);

                int diamonds = Player.Instance.Diamonds;
                Assert.Null(TestWorld.Await(done => data.ExtendLimitFriendsNumber(done)));
                Assert.Equal(limit + data.ExtendLimitFriendsNumberSize, Player.Instance.FriendsLimit);
                Assert.Equal(diamonds - data.ExtendLimitFriendsNumberPrice, Player.Instance.Diamonds);
                List<FriendData> requests = null;
                Assert.Null(TestWorld.Await(done => data.GetFriendRequests((e, r) => { requests = r; done(e); })));
                Assert.Null(TestWorld.Await(done => data.AcceptFriendRequest(requests[0], (e, r) => done(e))));
                Assert.Equal(limit + 1, Player.Instance.FriendsCount);
            }
        }

        [Fact]
        public void ASharedMusicianIsWhatOthersFindAsTheGuest()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.Data();
                Assert.Null(TestWorld.Await(done => data.GetStartCharacters((e, c) => done(e))));
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER | GameDataFlags.INVENTORY, done)));
                Character musician = data.Inventory.FindAll().Last();

                Assert.Null(TestWorld.Await(done => data.Share(musician, done)));
                Assert.Equal(musician.Id, Player.Instance.SharedCharacterId);
                Assert.Equal(musician.Id, data.GetSharedCharacter().Id);

                string me = Player.Instance.UserId;
                string other = RegisterAnotherUser();
                SimpleJSON.JSONNode seen = null;
                Assert.Null(AsUser(other, done => GameServiceFactory.Get().FindUser(me, (e, d) => { seen = d; done(e); })));
                Assert.Equal(musician.Id, seen["shared"]["id"].AsInt);
            }
        }

        [Fact]
        public void ALanguageChangeReloadsTheLocalizedNamesOfStagesMusiciansAndTheInventory()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.Data();
                Assert.Null(TestWorld.Await(done => data.GetStartCharacters((e, c) => done(e))));
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER | GameDataFlags.INVENTORY, done)));
                Character musician = data.Inventory.FindAll().First(c => c.Details.id == 1);
                Assert.Equal("Aria", musician.Name);
                Assert.Equal("Opening Night", data.FindById(1).Name);

                try
                {
                    // The option menu's language page: Thai is applied once the server took it.
                    GameObject go = new GameObject("Language Page");
                    go.SetActive(false);
                    go.transform.parent = TestWorld.Hub().guiMainRoot;
                    GUIOptionLanguageSettingPanel page = TestWorld.Prefab<GUIOptionLanguageSettingPanel>(go);
                    page.languageButtons = new[] { TestWorld.Child<GUIOnMouse2dArea>(go, "English"), TestWorld.Child<GUIOnMouse2dArea>(go, "Thai") };
                    GUIOptionMenuPanel menu = TestWorld.Prefab<GUIOptionMenuPanel>(EngineHost.NewPrefab("Option Menu"));
                    menu.facebookButtonPrefab = menu.buttonPrefab = TestWorld.Prefab<GUIOptionMenuButton>(EngineHost.NewPrefab("Option Button").AddComponent<TweenPosition>().gameObject).gameObject;
                    page.mainmenuPrefab = menu.gameObject;
                    page.FadeIn();
                    EngineHost.RunFrames(30);
                    page.languageButtons[1].onMouseUpInArea();
                    Assert.True(EngineHost.RunUntil(() => Localization.language == "Thai", 600), "language not applied");
                    Assert.Equal("คืนเปิดการแสดง", data.FindById(1).Name);
                    Assert.Equal("อาเรีย", CharacterDetailsRepositoryFactory.Get().FindById(1).name);
                    Assert.True(EngineHost.RunUntil(() => data.Inventory.FindById(musician.Id).Name == "อาเรีย", 150));
                    Assert.True(EngineHost.RunUntil(() => UnityEngine.Object.FindObjectsOfType<GUIOptionMenuButton>().Any(b => b.nameLabel.text == "ภาษา"), 300), "no menu in Thai");
                }
                finally
                {
                    Localization.language = "English";
                }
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
                AudioClip battle = Theme("Themes/Battle"), nocturne = Theme("Themes/Destra Nocturne");
                Theme("Themes/Destra");
                DataManager data = world.Data();
                Stage stage = data.FindById(1);
                Assert.Equal(Region.Destra, stage.Region);
                data.Inventory.AddAlternativeBgm(AlternativeBgmRepositoryFactory.Get().FindById(1));

                // The region's music button, then the menu's choice.
                GameObject go = new GameObject("Music Button");
                go.AddComponent<AudioSource>();
                go.AddComponent<TweenVolume>();
                GUIRegionAlternetiveBgmButton button = go.AddComponent<GUIRegionAlternetiveBgmButton>();
                button.musicNameLabel = TestWorld.Child<UILabel>(go, "Name");
                button.btnBar = TestWorld.Child<GUIOnButtonItemSelected>(go, "Bar");
                button.SetValueAlternetiveBgmButton(stage.Region);
                Assert.Equal("Destra", button.musicNameLabel.text);
                List<AlternativeBgm> owned = data.Inventory.FindAlternativeBgmByRegion(stage.Region);
                Assert.Equal(new[] { "Destra", "Destra Nocturne" }, owned.Select(b => b.DefaultName));
                button.SetValueAlternetiveBgmButton(stage.Region, owned[1]);

                Assert.Same(nocturne, BattleMusic(stage));
                Assert.Same(battle, BattleMusic(data.FindById(3)));
            }
        }

        [Fact]
        public void TheGalleryHoldsTheCardsTheServerCountsAsCollected()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.Data();
                Assert.Null(TestWorld.Await(done => data.GetStartCharacters((e, c) => done(e))));
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.INVENTORY, done)));

                HashSet<int> owned = new HashSet<int>(data.Inventory.FindAll().Select(c => c.Details.id));
                List<CharacterDetails> cards = CharacterDetailsRepositoryFactory.Get().FindAll(false);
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
                Assert.Equal(cards.Select(c => c.id).OrderBy(id => id), slots.Select(s => s.Value.Details.id).OrderBy(id => id));
                Assert.All(slots, s => Assert.Equal(!owned.Contains(s.Value.Details.id), s.IsLocked));
                GUIHeadTitleBarMainPanel title = UnityEngine.Object.FindObjectOfType<GUIHeadTitleBarMainPanel>();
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
                EngineHost.Step();

                debugger.LoadTesterStage();
                Assert.True(EngineHost.RunUntil(() => GameStateManager.GameState == GameState.InBattle, 600));
                Assert.Equal(Player.Instance.UserId, CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString("testerId"));
                IStage stage = DynamicSingleton<SceneLoader>.Instance.SelectedStage;
                Assert.Equal(StageType.Debug, stage.StageType);
                Assert.Equal(data.FindById(1).Rounds, stage.Rounds);
            }
        }

        [Fact]
        public void TheStoryEditorOffersTheStagesEnemiesAndSavesTheStoryTheBattleShows()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.Data();
                GameObject go = new GameObject("Story Editor");
                StoryEditorMenu editor = go.AddComponent<StoryEditorMenu>();
                editor.stageSelectionPopUpList = TestWorld.Child<UIPopupList>(go, "Stage");
                editor.enemySelectionPopUpList = TestWorld.Child<UIPopupList>(go, "Enemy");
                editor.eventSelectionPopUpList = TestWorld.Child<UIPopupList>(go, "Event");
                editor.stageSelectionLabel = TestWorld.Child<UILabel>(go, "Stage Label");
                EngineHost.Step();
                editor.eventSelectionPopUpList.value = "Normal";
                editor.onSelectionStage();
                Assert.Equal(new[] { "Hush - 1", "Static - 2" }, editor.enemySelectionPopUpList.items);

                // The enemies the editor offers are the ones the server sends for a battle of the stage.
                Stage stage = data.FindById(1);
                Assert.Null(TestWorld.Await(done => data.GetStartCharacters((e, c) => done(e))));
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER | GameDataFlags.INVENTORY, done)));
                SimpleJSON.JSONNode battle = null;
                Assert.Null(TestWorld.Await(done => data.Play(stage, 1, (e, d) => { battle = d; done(e); })));
                Assert.Equal(new[] { 1, 2 }, battle["phantomKeys"].AsArray.Children.Select(enemy => enemy["detailId"].AsInt));

                // What it saves before the second enemy is what the battle finds there.
                StoryConversation line = StoryConversation.FromJSON("{\"speaker\":\"Graven\",\"emotion\":\"Challange\",\"side\":\"Right\",\"messages\":[{\"message\":\"Again!\"}]}");
                StoryEditorService.SaveInStageConversations(StoryEditorService.Stages.First(), StoryEvent.BEFORE_ENEMY, 2, new List<StoryConversation> { line }, status => { });
                List<StoryConversation> found = InStageStoryRepositoryFactory.Get().FindByStageAndPhantomKeySequenceAndEvent(stage, 2, StoryEvent.BEFORE_ENEMY);
                Assert.Equal("Again!", found.Single().Messages[0].message);
            }
        }

        /// <summary>The battle's music controller, as its scene has it, for the stage.</summary>
        private static AudioClip BattleMusic(IStage stage)
        {
            DynamicSingleton<SceneLoader>.Instance.SelectedStage = stage;
            GameObject go = new GameObject("Bgm");
            go.SetActive(false);
            go.AddComponent<AudioSource>();
            BgmController bgm = go.AddComponent<BgmController>();
            bgm.themeResource = "Themes/Battle";
            go.SetActive(true);
            bgm.FadeInBgm();
            EngineHost.Step();
            AudioClip playing = go.GetComponent<AudioSource>().clip;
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
            Assert.Null(TestWorld.Await(done => service.Register(key, RegistrationTokenGenerator.Generate(key, "UTC", 0), "en", "UTC", 0, Sex.Male, (e, id) => { userId = id; done(e); })));
            return userId;
        }

        /// <summary>Sends a request as another user (requests carry the player's id).</summary>
        private static string AsUser(string userId, Action<Action<string>> call)
        {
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
