using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Start-up jobs: CheckGameState's routes, the patch scene (server status, forced update, maintenance,
    /// registration, patch download, the opening touch), binding another user, the main map load and its
    /// entry popups, the daily box.
    /// </summary>
    public class StartupJobTests
    {
        [Fact]
        public void BootRoutesToPatchDownloadsTheDataAndATouchOpensTheMainMap()
        {
            using (TestWorld world = new TestWorld())
            {
                // A player past the tutorial, not in a battle, goes to the patch scene; the stale inventory and battle go.
                Player.Instance.IsPassTutorial = true;
                GameStateManager.GameState = GameState.LoadingResult;
                // Both stale files must be deleted on the way to the patch scene.
                File.WriteAllText(Keys.PersistenceInventoryFilepath, "stale");
                string save = Path.Combine(Application.persistentDataPath, Keys.GameContextFilename);
                File.WriteAllText(save, "stale");
                new GameObject("CheckGameState").AddComponent<CheckGameState>();
                // One step runs CheckGameState's Start, which picks the route.
                EngineHost.Step();
                Assert.Equal("SceneConfigs/PatchScene", DynamicSingleton<SceneLoader>.Instance.LoadingLevel);
                Assert.False(File.Exists(Keys.PersistenceInventoryFilepath));
                Assert.False(File.Exists(save));

                // Runs the patch scene until its data is downloaded.
                PatchManager patch = world.Patch();
                Assert.Equal("1.0.0.1", ObscuredPrefs.GetString(Keys.PatchVersionKey));
                string file = Path.Combine("Languages", "th", "6an5SXfGNovWMO");
                // The downloaded file is stored encrypted and must decrypt to the repository's
                // copy.
                Assert.Equal(File.ReadAllText(Path.Combine(GameStart.RepoRoot(), "src", "PatchData", file)),
                    Player.DecryptFile(Path.Combine(Keys.PatchPath, file)));

                patch.gameObject.AddComponent<AudioSource>();
                OpeningGems gems = new GameObject("Gems").AddComponent<OpeningGems>();
                gems.gameObject.AddComponent<AudioSource>();
                // No gem particles, so the opening only fades the backdrop.
                gems.gemParticles = new GemParticle[0];
                OpeningBackdrop backdrop = TestWorld.Child<UI2DSprite>(gems.gameObject, "Backdrop").gameObject.AddComponent<OpeningBackdrop>();
                backdrop.fadeDuration = 1f;
                EngineHost.Step();
                TestWorld.Tap();
                // The touch hides the prompt at once, before the backdrop fades.
                Assert.False(patch.touchToStart.activeSelf);
                // With fadeDuration 1 the backdrop's alpha reaches 1 well inside 60 frames.
                Assert.True(EngineHost.RunUntil(() => backdrop.GetComponent<UI2DSprite>().color.a >= 1f, 60));
                Assert.True(EngineHost.RunUntil(() => DynamicSingleton<SceneLoader>.Instance.LoadingLevel == "SceneConfigs/MainMapScene", 300));
            }
        }

        [Fact]
        public void TheMainMapLoadFetchesTodaysEventsAndSyncsThenTheHubOpensTheDailyBox()
        {
            using (TestWorld world = new TestWorld())
            {
                // A player past the guided tutorial who has just passed the first stage for the first time.
                DataManager data = world.Data();
                // Start characters and synced data give the player a deck to pass the first stage
                // with.
                Assert.Null(TestWorld.Await(done => data.GetStartCharacters((e, c) => done(e))));
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER | GameDataFlags.INVENTORY, done)));
                Stage stage = data.FindCurrentStage();
                DynamicSingleton<SceneLoader>.Instance.SelectedStage = stage;
                Assert.Null(TestWorld.Await(done => data.Play(stage, 1, (e, d) => done(e))));
                Assert.Null(TestWorld.Await(done => data.PassStage(stage, data.Inventory.FindByDeck(1), null, null, null, 0, null, done)));
                Player.Instance.IsFinishInGameTutorial = true;
                // Copied now because the second pass below leaves no stage rewards, and this list
                // is compared later.
                List<IReward> stageRewards = new List<IReward>(data.StageRewards);

                // The map scene's hub and the head bar parts it finds, built as their prefabs would be.
                BattleFlowJobTests.SceneConfig("SceneConfigs/MainMapScene", "MainMapUIRoot");
                GameObject map = EngineHost.NewPrefab("MainMapUIRoot");
                GUIHeadBarResult head = TestWorld.Child<GUIHeadBarResult>(map, "HeadBar");
                head.usernameLabel = TestWorld.Child<UILabel>(map, "Username");
                head.levelLabel = TestWorld.Child<UILabel>(map, "Level");
                head.percentLabel = TestWorld.Child<UILabel>(map, "Percent");
                head.coinLabel = TestWorld.Child<UILabel>(map, "Coins");
                head.gemLabel = TestWorld.Child<UILabel>(map, "Gems");
                head.expTubeSprite = TestWorld.Child<UISprite>(map, "Exp");
                TestWorld.Child<GUIHeadDiscEvent>(map, "HeadDisc");
                TestWorld.Child<GUIOnBackToMainmap>(map, "Home");
                TestWorld.Child<ChartboostSDK.Chartboost>(map, "Chartboost");
                GUIServiceBackgroundManager hub = map.AddComponent<GUIServiceBackgroundManager>();
                hub.guiMainRoot = map.transform;
                hub.titlebarParent = map.transform;
                hub.mainBgMusic = map.AddComponent<AudioSource>();
                map.AddComponent<GUIMainSound>();
                hub.mainmapBackgroundMainPanel = TestWorld.Child<GUIMainmapBackgroundMainPanel>(map, "Map");
                // Empty arrays let the map and stamina gauge loop over nothing.
                hub.mainmapBackgroundMainPanel.regionIcons = new GUIMainmapBackgroundRegionIcon[0];
                hub.pinStamina = TestWorld.Child<GUIStamGuage>(map, "Stamina");
                hub.pinStamina.cropRotate = TestWorld.Child<TweenRotation>(map, "Crop");
                hub.pinStamina.rotateValue = new GUIStamGuage.InnerRotate();
                hub.pinStamina.staminaLabel = TestWorld.Child<UILabel>(map, "StaminaLabel");
                hub.pinStamina.redLightSprite = TestWorld.Child<UISprite>(map, "Red");
                hub.pinStamina.greenLightSprite = TestWorld.Child<UISprite>(map, "Green");
                hub.pinStamina.digitsDisplay = new GUIDigitTimeAnimation[0];
                hub.mainmapDroperPrefab = EngineHost.NewPrefab("Dropper");
                GUIMainMapDropper dropper = hub.mainmapDroperPrefab.AddComponent<GUIMainMapDropper>();
                dropper.alphaValue = new GUIAlphaValue();
                dropper.myTextureAlpha = TestWorld.Child<TweenAlpha>(hub.mainmapDroperPrefab, "Texture");
                dropper.myTextureAlpha.gameObject.AddComponent<UIWidget>();
                hub.pref = new GUIServiceBackgroundManager.InnerGuiPrefab();
                // The daily box prefab is placed at the path the hub's defaults load it from.
                DailyBoxPrefab(hub.pref.dailyBoxPath);
                // The special reward's popup and the stage rewards' panel with its cards, and the menu's keys they use.
                LocalizeRuntimeMenu keys = LocalizeRuntimeMenu.Instance;
                // Placeholders the popups fill in, e.g. "{unit} chips" with 5 becomes "5 chips".
                keys.quantity_chip = "{unit} chips";
                keys.quantity_piece = "{unit} pieces";
                keys.congrate_stage_pass_title = "{stage} passed";
                TestWorld.PanelPrefab<GUIDailyGiftBoxRewardPanel>(hub.pref.giftboxRewardPrizePanel);
                GameObject prizes = EngineHost.NewPrefab(hub.pref.dailyRewardPrize);
                GUIRewardPrizeMainPanel prizePanel = prizes.AddComponent<GUIRewardPrizeMainPanel>();
                prizePanel.widgetPanels = prizes.transform;
                prizePanel.rewardDisplayPrefab = TestWorld.PanelPrefab<GUIRewardPrizeDisplayPanel>("RewardCard");
                // The shortcut icons, which the hub brings up once its entry popups are done.
                TestWorld.PanelPrefab<GUIMainmapShortcutPanel>(hub.pref.mainmapShortcutIconPath);

                DynamicSingleton<SceneLoader>.Instance.LoadMainMapScene();
                // Announcements are loaded last, so once they are in, the events and the chips
                // reward are too.
                Assert.True(EngineHost.RunUntil(() => data.HaveAnnouncements, 600));
                Assert.Equal(GameState.WorldMap, GameStateManager.GameState);
                Assert.NotNull(data.DailyEvent);
                Assert.Single(data.SeasonEvents);
                Assert.Single(data.OneTimeEvents);
                Assert.True(data.HaveChipsReward);

                // The first entry popup: the daily box, with the day's announcement first.
                GUIDailyAnnouncePanel announce = TestWorld.WaitFor<GUIDailyAnnouncePanel>();
                hub = TestWorld.WaitFor<GUIServiceBackgroundManager>();
                // "#,0" groups thousands, e.g. 12345 shows as "12,345" in a culture that groups
                // with commas.
                Assert.Equal(Player.Instance.Coins.ToString("#,0"), hub.PlayerStatusBar.coinLabel.text);
                Assert.True(hub.IsInitialized);

                // After the daily box, the special reward of the player's first map load in its popup, kept by the server.
                Press(announce.btnOk);
                Press(TestWorld.WaitFor<GUIDailyRewardPanel>().btnOk);
                Press(TestWorld.WaitFor<GUIDailyEventPanel>().btnOk);
                // The first map load must give exactly one special reward, and it must be chips.
                ChipGiftBox special = Assert.IsType<ChipGiftBox>(Assert.Single(data.SpecialRewards));
                GUIDailyGiftBoxRewardPanel popup = TestWorld.WaitFor<GUIDailyGiftBoxRewardPanel>();
                Assert.Equal(special.Number + " chips", popup.quantityLabel.text);
                int chips = Player.Instance.Chips;
                // A fresh sync leaves the chip count unchanged, so the server had already counted
                // the reward.
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER, done)));
                Assert.Equal(chips, Player.Instance.Chips);
                Press(popup.btnOk);
                // Unity's equality makes a destroyed component compare equal to null.
                Assert.True(EngineHost.RunUntil(() => popup == null, 100));

                // Then the first pass's stage rewards, a card each, in the player's inventory.
                GUIRewardPrizeMainPanel prize = TestWorld.WaitFor<GUIRewardPrizeMainPanel>();
                Assert.NotEmpty(stageRewards);
                // The cards are created over several frames, so all must exist before their names
                // are read.
                Assert.True(EngineHost.RunUntil(() => prize.RewardPrizeDisplays != null && prize.RewardPrizeDisplays.All(card => card != null), 300));
                Assert.Equal(stageRewards.Select(r => r.name), prize.RewardPrizeDisplays.Select(card => card.nameLabel.text));
                foreach (GUIRewardPrizeDisplayPanel card in prize.RewardPrizeDisplays)
                {
                    Assert.True(EngineHost.RunUntil(() => card.gameObject.activeSelf, 100));
                    Press(card.btnOk);
                }
                Assert.True(EngineHost.RunUntil(() => prize == null, 100));
                // At least, since the inventory may already have held some of those items.
                Assert.All(stageRewards.OfType<ItemRewardUnit>(), item => Assert.True(data.Inventory.GetByItemDetails(item.item).number >= item.number));

                // The stage played again pays no stage rewards: the next map load shows neither the special reward nor a prize,
                // the hub goes on to its shortcut icons.
                Assert.Null(TestWorld.Await(done => data.Play(stage, 1, (e, d) => done(e))));
                Assert.Null(TestWorld.Await(done => data.PassStage(stage, data.Inventory.FindByDeck(1), null, null, null, 0, null, done)));
                GUIServiceBackgroundManager first = hub;
                DynamicSingleton<SceneLoader>.Instance.LoadMainMapScene();
                // first becoming null proves the old hub went with the scene reload. The message
                // names whichever reward popup the hub stopped at.
                Assert.True(EngineHost.RunUntil(() => first == null && (hub = UnityEngine.Object.FindObjectOfType<GUIServiceBackgroundManager>()) != null && hub.MainIconMenus != null, 1800),
                    "the hub stopped at " + UnityEngine.Object.FindObjectOfType<GUIDailyGiftBoxRewardPanel>() + UnityEngine.Object.FindObjectOfType<GUIRewardPrizeMainPanel>());

                // The exit prompt (the head disc's back key): OK schedules the stamina notice and quits.
                TestWorld.PopupPrefab();
                hub.QuitPopup();
                TestWorld.Popup().OnOk();
                Assert.True(EngineHost.RunUntil(() => EngineHost.QuitRequested, 100));
            }
        }

        [Fact]
        public void RegisteringDropsTheOldInventoryAndBindingAnotherUserReEncryptsThePatch()
        {
            using (TestWorld world = new TestWorld())
            {
                File.WriteAllText(Keys.PersistenceInventoryFilepath, "another account");
                // Female here, so the bind below can be shown to bring this account's sex back.
                Player.Instance.PlayerSex = Sex.Female;
                world.Patch();
                string first = Player.Instance.UserId;
                Assert.False(string.IsNullOrEmpty(first));
                // Registering deletes the inventory file another account left.
                Assert.False(File.Exists(Keys.PersistenceInventoryFilepath));

                // The same account's id typed into the tester overlay on a device where another user registered.
                Directory.Delete(Keys.PatchPath, true);
                // An empty id makes the patch scene register a new user.
                Player.Instance.UserId = "";
                Player.Instance.PlayerSex = Sex.Male;
                world.Patch();
                string second = Player.Instance.UserId;
                Assert.NotEqual(first, second);
                DataManager data = world.Data();
                // Binding switches to the first account and re-encrypts the patch for it.
                Assert.Null(TestWorld.Await(done => data.BindNewUser(first, done)));
                Assert.Equal(first, Player.Instance.UserId);
                Assert.Equal(Sex.Female, Player.Instance.PlayerSex);
                string file = "6an5SXfGNovWMO";
                Assert.Equal(File.ReadAllText(Path.Combine(GameStart.RepoRoot(), "src", "PatchData", file)),
                    Player.DecryptFile(Path.Combine(Keys.PatchPath, file)));
                Player.Instance.UserId = second;
                // Decrypting with the second user's id must fail, so the files depend on whose id
                // is current.
                Assert.ThrowsAny<CryptographicException>(() => Player.DecryptFile(Path.Combine(Keys.PatchPath, file)));
            }
        }

        [Fact]
        public void AnUnfinishedBattleIsOfferedWhileItsSessionLastsAndDroppedOtherwise()
        {
            using (TestWorld world = new TestWorld())
            {
                TestWorld.PopupPrefab();
                new GameObject("UI Root").tag = "UIRoot";
                Player.Instance.IsPassTutorial = true;
                Player.Instance.IsFinishInGameTutorial = true;
                GameStateManager.GameState = GameState.InBattle;
                string save = Path.Combine(world.DataPath, Keys.GameContextFilename);
                File.WriteAllText(save, "battle");
                // The session ends one minute from now, in Unix milliseconds.
                ObscuredPrefs.SetLong(Keys.GameSessionExpiredKey, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() + 60000);

                new GameObject("CheckGameState").AddComponent<CheckGameState>();
                PopupWindow resume = TestWorld.Popup();
                Assert.Equal("BATTLE NOT OVER", resume.HeaderLabel);
                // Declining drops the saved battle and goes to the patch scene.
                resume.OnCancel();
                Assert.True(EngineHost.RunUntil(() => DynamicSingleton<SceneLoader>.Instance.LoadingLevel == "SceneConfigs/PatchScene", 100));
                Assert.False(File.Exists(save));

                // An expired session is dropped without asking.
                EngineHost.RunFrames(10);
                File.WriteAllText(save, "battle");
                // One millisecond in the past counts as expired, so no popup is shown.
                ObscuredPrefs.SetLong(Keys.GameSessionExpiredKey, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 1);
                new GameObject("CheckGameState").AddComponent<CheckGameState>();
                EngineHost.RunFrames(2);
                Assert.Null(UnityEngine.Object.FindObjectOfType<PopupWindow>());
                Assert.False(File.Exists(save));
            }
        }

        [Fact]
        public void ServerStatusBlocksAnOutdatedAppAndHoldsMaintenanceUntilTheServerLetsThePlayerPass()
        {
            using (TestWorld world = new TestWorld())
            {
                TestWorld.PopupPrefab();
                GameServerSettings server = world.ServerSettings;
                // The start touches SceneLoader first, which sets the numeric version comparison.
                SceneLoader loader = DynamicSingleton<SceneLoader>.Instance;
                server.ClientVersion = "1.0.100";
                PatchManager patch = TestWorld.NewPatchManager();
                PopupWindow update = TestWorld.Popup();
                // A forced update shows no OK button, so it cannot be dismissed.
                Assert.False(update.centerOkButton.gameObject.activeSelf || update.okButton.gameObject.activeSelf);
                Assert.Equal("NEW VERSION", update.HeaderLabel);
                // Taps go nowhere: no user is registered and the start prompt stays hidden.
                TestWorld.Tap();
                EngineHost.RunFrames(60);
                Assert.True(string.IsNullOrEmpty(Player.Instance.UserId));
                Assert.False(patch.touchToStart.activeSelf);
                UnityEngine.Object.Destroy(patch.gameObject);

                server.ClientVersion = "1.0.25";
                // A full patch run at the server's version, so the maintenance pass below starts
                // with a registered user.
                UnityEngine.Object.Destroy(world.Patch().gameObject);
                server.Maintenance = true;
                patch = TestWorld.NewPatchManager();
                PopupWindow maintenance = TestWorld.Popup();
                Assert.Equal("THE SERVER IS UNDER MAINTENANCE.", maintenance.DescriptionLabel);
                maintenance.OnOk();
                // OK closes the popup, but maintenance reopens it until the server lets the player
                // pass.
                Assert.True(EngineHost.RunUntil(() => maintenance == null, 100));
                maintenance = TestWorld.Popup();
                Assert.False(patch.touchToStart.activeSelf);

                // The server lets this player pass; seven taps fetch that flag, OK asks again.
                GameObject testerService = (GameObject)UnityEngine.Object.Instantiate(Resources.Load<GameObject>("RestfulTesterService"));
                Assert.Null(TestWorld.Await(done => testerService.GetComponent<RestfulTesterService>().Register(Player.Instance.UserId, done)));
                // Seven taps fetch the player's pass flag from the server.
                for (int i = 0; i < 7; i++)
                {
                    TestWorld.Tap();
                }
                Assert.True(EngineHost.RunUntil(() => Player.Instance.IsPassMaintenanceMode, 300));
                maintenance.OnOk();
                Assert.True(EngineHost.RunUntil(() => patch.touchToStart.activeSelf, 300));

                // A newer app on the server sends a map load back to the patch scene, its inventory dropped.
                world.Data();
                server.ClientVersion = "1.0.100";
                loader.LoadMainMapScene();
                Assert.True(EngineHost.RunUntil(() => loader.LoadingLevel == "SceneConfigs/PatchScene", 300));
                // The map load drops the DataManager along with the inventory.
                Assert.False(DynamicSingleton<DataManager>.InstanceExists);
            }
        }

        [Fact]
        public void APatchWritesAndDeletesOnlyInsideItsFolders()
        {
            using (TestWorld world = new TestWorld())
            using (HttpListener patchServer = new HttpListener())
            {
                UnityEngine.Object.Destroy(world.Patch().gameObject);
                // A file beside the data folder, named after it, which a patch path climbing out
                // of its folder could reach.
                string outside = Path.Combine(world.DataPath, "..", Path.GetFileName(world.DataPath) + "-victim");
                File.WriteAllText(outside, "keep");
                File.WriteAllText(Path.Combine(Keys.PatchPath, "old"), "old");

                // A server that sends a patch with paths out of the folders.
                TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                patchServer.Prefixes.Add(url + "/");
                patchServer.Start();
                // Climbs one folder out, for both the download and the delete commands.
                string victim = "../" + Path.GetFileName(outside);
                string summary = "{\"downloadUrl\":\"" + url + "/download\",\"patchVersion\":\"1.0.0.2\",\"patchLength\":2,\"commands\":["
                    + "{\"filePath\":\"" + victim + "\",\"command\":\"Download\"},{\"filePath\":\"images/new.png\",\"command\":\"Download\"},"
                    + "{\"filePath\":\"" + victim + "\",\"command\":\"Delete\"},{\"filePath\":\"patch/old\",\"command\":\"Delete\"}]}";
                Server.Instance.baseUrl = url;
                // Answers server status and the summary. Every other path, downloads included,
                // gets "ok".
                System.Threading.Tasks.Task.Run(() =>
                {
                    while (patchServer.IsListening)
                    {
                        HttpListenerContext context = patchServer.GetContext();
                        string path = context.Request.Url.AbsolutePath;
                        byte[] body = Encoding.UTF8.GetBytes(path == "/getServerStatus" ? "{\"status\":\"NEW_PATCH_AVAILABLE\",\"clientVersion\":\"1.0.25\"}"
                            : path == "/getSummary" ? summary : "ok");
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                });

                PatchManager patch = TestWorld.NewPatchManager();
                Assert.True(EngineHost.RunUntil(() => patch.touchToStart.activeSelf, 600));
                Assert.Equal("1.0.0.2", ObscuredPrefs.GetString(Keys.PatchVersionKey));
                // The download's body lands under the patch folder.
                Assert.Equal("ok", File.ReadAllText(Path.Combine(Keys.PatchPath, "images", "new.png")));
                // "patch/old" resolves to the old file in the patch folder, which is deleted.
                Assert.False(File.Exists(Path.Combine(Keys.PatchPath, "old")));
                // The file outside keeps its content, and no copy of it is written in the data
                // folder.
                Assert.Equal("keep", File.ReadAllText(outside));
                Assert.False(File.Exists(Path.Combine(world.DataPath, Path.GetFileName(outside))));
                // Removed by hand because it lies outside the test's folder.
                File.Delete(outside);
            }
        }

        [Fact]
        public void TheDailyBoxShowsAnnouncementsThenRewardsThenTodaysEvents()
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.Data();
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER | GameDataFlags.DAILY_REWARD | GameDataFlags.ANNOUNCEMENTS, done)));
                Assert.Null(TestWorld.Await(done => data.LoadDailyEvent(done)));
                Assert.Null(TestWorld.Await(done => data.LoadSeasonEvents(done)));
                Assert.Null(TestWorld.Await(done => data.LoadOneTimeEvents(done)));
                GameObject uiRoot = new GameObject("UI Root");
                GUIDailyBoxMainPanel box = FunctionBeta.CreatePrefab<GUIDailyBoxMainPanel>(DailyBoxPrefab("DailyBox"), uiRoot.transform);
                bool toMainmap = false;
                // Receives whether closing the box goes back to the main map.
                box.onCloseFinished = back => toMainmap = back;
                box.FadeIn();

                GUIDailyAnnouncePanel announce = TestWorld.WaitFor<GUIDailyAnnouncePanel>();
                GUIDailyAnnounceImageContentBlog announcement = announce.GetComponentInChildren<GUIDailyAnnounceImageContentBlog>();
                Assert.True(EngineHost.RunUntil(() => announcement.LoadImageFinished, 300));
                Assert.Equal("WELCOME", announcement.titleLabel.text);
                Assert.NotNull(announcement.profileImageTexture.mainTexture);
                Press(announce.btnOk);

                GUIDailyRewardPanel reward = TestWorld.WaitFor<GUIDailyRewardPanel>();
                // Filled from "Day {day}" and "Chips {chip}" set in DailyBoxPrefab.
                Assert.Equal(new[] { "Day 1", "Chips 1" }, Array.ConvertAll(reward.GetComponentsInChildren<GUIDailyRewardDescriptionBlog>(), row => row.descriptionLabel.text));
                Press(reward.btnOk);

                GUIDailyEventPanel events = TestWorld.WaitFor<GUIDailyEventPanel>();
                Assert.Equal(new[] { "Daily Event", "Events" }, Array.ConvertAll(events.GetComponentsInChildren<GUIDailyEventBlog>(), row => row.titleLabel.text));
                Press(events.btnOk);
                Assert.True(EngineHost.RunUntil(() => box == null, 100));
                Assert.True(toMainmap);

                // Back on the map the same day, there is no reward to show again.
                Assert.Null(TestWorld.Await(done => data.SyncData(GameDataFlags.USER | GameDataFlags.DAILY_REWARD, done)));
                Assert.False(data.HaveChipsReward);
            }
        }

        [Theory]
        [InlineData(12, true)]
        [InlineData(0, false)]
        [InlineData(23, false)]
        public void TodaysEventsComeFromTheCacheUntilMidnight(int hour, bool kept)
        {
            using (TestWorld world = new TestWorld())
            {
                DataManager data = world.Data();
                // Fetched at that hour of the device's day (its time zone moved there): kept until local
                // midnight, unless the day's first or last hour leaves nothing worth keeping.
                string zone = Environment.GetEnvironmentVariable("TZ");
                // The UTC offset that makes local time read the given hour, from -12 to 11. For
                // hour 12 at UTC 20: (12 - 20 + 36) % 24 - 12 = 4 - 12 = -8, and 20 - 8 = 12.
                int offset = (hour - DateTime.UtcNow.Hour + 36) % 24 - 12;
                // Etc/GMT names carry the opposite sign, so an offset of -8 is written Etc/GMT+8.
                Environment.SetEnvironmentVariable("TZ", "Etc/GMT" + (offset > 0 ? "-" : "+") + Math.Abs(offset));
                // Clearing the cache makes TimeZoneInfo.Local read TZ again.
                TimeZoneInfo.ClearCachedData();
                try
                {
                    Assert.Null(TestWorld.Await(done => data.LoadSeasonEvents(done)));
                }
                finally
                {
                    Environment.SetEnvironmentVariable("TZ", zone);
                    TimeZoneInfo.ClearCachedData();
                }

                // With the server stopped and the list cleared, only the cache can supply the
                // events.
                world.Server.Stop();
                data.SeasonEvents.Clear();
                // A kept fetch loads with no error. Otherwise the load fails and leaves the list
                // empty.
                Assert.Equal(kept, TestWorld.Await(done => data.LoadSeasonEvents(done)) == null);
                Assert.Equal(kept ? 1 : 0, data.SeasonEvents.Count);
            }
        }

        /// <summary>An OK button of the daily panels, pressed once its panel has faded in (no hit tests here).</summary>
        private static void Press(GUIOnMouse2dArea button)
        {
            // Thirty frames let the panel fade in first, since there are no hit tests to wait on.
            EngineHost.RunFrames(30);
            button.onMouseUpInArea();
        }

        /// <summary>The daily box prefab: its announcement, reward and event panels with their rows, and the
        /// menu of localisation keys and the UI sounds they use.</summary>
        private static GameObject DailyBoxPrefab(string path)
        {
            new GameObject("Sounds").AddComponent<GUIMainSound>();
            // The menu's instance outlives an engine reset, so its keys are set on whichever one is loaded.
            EngineHost.NewPrefab("GUI/Localize Runtime Menu").AddComponent<LocalizeRuntimeMenu>();
            LocalizeRuntimeMenu keys = LocalizeRuntimeMenu.Instance;
            keys.announce_login_daily = "Day {day}";
            keys.announce_chip_daily = "Chips {chip}";

            GameObject announceRow = EngineHost.NewPrefab("AnnounceRow");
            GUIDailyAnnounceImageContentBlog announce = announceRow.AddComponent<GUIDailyAnnounceImageContentBlog>();
            announce.titleLabel = TestWorld.Child<UILabel>(announceRow, "Title");
            announce.descriptionLabel = TestWorld.Child<UILabel>(announceRow, "Description");
            announce.profileImageTexture = TestWorld.Child<UITexture>(announceRow, "Image");
            announce.goldBarWidget = TestWorld.Child<UIWidget>(announceRow, "GoldBar");
            GameObject rewardRow = EngineHost.NewPrefab("RewardRow");
            GUIDailyRewardDescriptionBlog reward = rewardRow.AddComponent<GUIDailyRewardDescriptionBlog>();
            reward.descriptionLabel = TestWorld.Child<UILabel>(rewardRow, "Description");
            reward.goldBarWidget = TestWorld.Child<UIWidget>(rewardRow, "GoldBar");
            GameObject eventRow = EngineHost.NewPrefab("EventRow");
            GUIDailyEventBlog events = eventRow.AddComponent<GUIDailyEventBlog>();
            events.titleLabel = TestWorld.Child<UILabel>(eventRow, "Title");
            events.dailyContent = new GUIDailyEventBlog.InnerDailyEvent { descriptionLabel = TestWorld.Child<UILabel>(eventRow, "Daily") };
            events.allEventContent = new GUIDailyEventBlog.InnerAllEvent { weekDescriptionLabel = TestWorld.Child<UILabel>(eventRow, "Week") };
            events.allEventContent.timeDescriptionLabel = TestWorld.Child<UILabel>(eventRow, "Time");
            foreach (GUIDailyEventBlog.InnerBaseContent content in new GUIDailyEventBlog.InnerBaseContent[] { events.dailyContent, events.allEventContent })
            {
                content.contentPanels = TestWorld.Child<Transform>(eventRow, "Content");
                content.goldBarWidget = TestWorld.Child<UIWidget>(eventRow, "GoldBar");
            }

            GameObject box = EngineHost.NewPrefab(path);
            GUIDailyBoxMainPanel panel = box.AddComponent<GUIDailyBoxMainPanel>();
            panel.widgetPanels = box.transform;
            panel.announcePanelPrefab = FadePanel<GUIDailyAnnouncePanel>("imageContentBlogPrefab", announceRow);
            panel.rewardPanelPrefab = FadePanel<GUIDailyRewardPanel>("rewardDescriptionBlogPrefab", rewardRow);
            panel.eventPanelPrefab = FadePanel<GUIDailyEventPanel>("dailyEventBlogPrefab", eventRow);
            return box;
        }

        /// <summary>A daily panel prefab: scale and alpha tweens, a table in a scroll view, an OK button, the row prefab.</summary>
        private static GameObject FadePanel<T>(string rowField, GameObject row) where T : Component
        {
            GameObject root = EngineHost.NewPrefab(typeof(T).Name);
            T panel = root.AddComponent<T>();
            TweenScale scaler = TestWorld.Child<TweenScale>(root, "Main");
            scaler.gameObject.AddComponent<UIWidget>();
            UIScrollView view = TestWorld.Child<UIScrollView>(scaler.gameObject, "Scroll");
            view.verticalScrollBar = TestWorld.Child<UIScrollBar>(view.gameObject, "Bar");
            GUIOnMouse2dArea ok = TestWorld.Child<GUIOnMouse2dArea>(root, "Ok");
            ok.gameObject.AddComponent<UIWidget>();
            ok.gameObject.AddComponent<TweenScale>();
            // Set by reflection because the three panel types are unrelated. Each name must match
            // a public field of T, or GetField returns null and SetValue throws.
            foreach (var field in new (string, object)[] { ("mainScaler", scaler), ("mainAlpher", scaler.gameObject.AddComponent<TweenAlpha>()),
                ("mainScaleVal", new GUIScaleValue()), ("mainAlphaVal", new GUIAlphaValue()), ("mTable", TestWorld.Child<UITable>(view.gameObject, "Table")),
                ("btnOk", ok), (rowField, row) })
            {
                typeof(T).GetField(field.Item1).SetValue(panel, field.Item2);
            }
            return root;
        }
    }
}
