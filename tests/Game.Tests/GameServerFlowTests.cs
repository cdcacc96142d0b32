using System;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The client's own services (PatchManager, DataManager, RestfulGameService) against the stand-in game
    /// server on 127.0.0.1, wired as the start wires them.
    /// </summary>
    public class GameServerFlowTests
    {
        private const string Secret = "flow-secret";
        private const string Salt = "flow-salt";
        private const string Iv = "flow-iv";

        private static string RepositoryFolder()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "src", "PatchData")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }

        private static T Child<T>(GameObject parent, string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go.AddComponent<T>();
        }

        /// <summary>Calls the client and steps frames until its callback reports; returns the error.</summary>
        private static string Await(Action<Action<string>> call)
        {
            string error = "pending";
            call(e => error = e);
            Assert.True(EngineHost.RunUntil(() => error != "pending", 1800), "no answer");
            return error;
        }

        [Fact]
        public void RegisterSyncPlayAndPassAStageShowTheServersAnswersInTheClient()
        {
            string root = RepositoryFolder();
            EngineHost.Reset(Path.Combine(Path.GetTempPath(), "server-flow-" + Guid.NewGuid().ToString("N")), Path.Combine(root, "src", "Resources"));
            Player.Instance.UserId = "";
            Player.Instance.UserProgress = null;
            using (GameServer server = new GameServer(0, new GameServerSettings { Secret = Secret, Salt = Salt, Iv = Iv, DataFolder = Path.Combine(root, "src", "PatchData") }))
            {
                server.Start();
                ClientWiring.RegisterServerPrefabs(server.BaseUrl, Secret, Salt, Iv);

                // Start-up: status, registration, then the patch files.
                // Built inactive, as a prefab is, so Awake sees the inspector values.
                GameObject patchRoot = new GameObject("Patch");
                patchRoot.SetActive(false);
                PatchManager patch = patchRoot.AddComponent<PatchManager>();
                patch.checking = Child<UIWidget>(patchRoot, "Checking");
                patch.progressBar = Child<UIPanel>(patchRoot, "Progress");
                patch.progressBar.baseClipRegion = new Vector4(0f, 0f, 100f, 10f);
                patch.progressBarBg = Child<UIWidget>(patchRoot, "ProgressBg");
                patch.percentLabel = Child<UILabel>(patchRoot, "Percent");
                patch.clientPatchVersion = Child<UILabel>(patchRoot, "ClientPatch");
                patch.currentPatchVersion = Child<UILabel>(patchRoot, "CurrentPatch");
                patch.bundleVersion = Child<UILabel>(patchRoot, "Bundle");
                patch.touchToStart = new GameObject("TouchToStart");
                patch.touchToStart.SetActive(false);
                patch.uiRoot = patchRoot;
                patchRoot.SetActive(true);
                Assert.True(EngineHost.RunUntil(() => patch.touchToStart.activeSelf, 3000), "patch did not finish");
                Assert.False(string.IsNullOrEmpty(Player.Instance.UserId));

                DataManager data = DynamicSingleton<DataManager>.Instance;
                Assert.True(EngineHost.RunUntil(() => data.IsInitialized, 300));
                Assert.Null(Await(done => data.GetStartCharacters((e, characters) => done(e))));
                Assert.Null(Await(done => data.SyncData(GameDataFlags.USER | GameDataFlags.INVENTORY, done)));
                List<Character> deck = data.Inventory.FindByDeck(1);
                Assert.Equal(3, deck.Count);
                int coins = Player.Instance.Coins;
                int stamina = Player.Instance.Stamina;

                Stage stage = data.FindCurrentStage();
                JSONNode battle = null;
                Assert.Null(Await(done => data.Play(stage, 1, (e, d) => { battle = d; done(e); })));
                Assert.Equal(stage.Rounds, battle["phantomKeys"].Count);

                Assert.Null(Await(done => data.PassStage(stage, deck, null, null, null, 7, null, done)));
                StagePassedSummary summary = data.StagePassedSummary;
                Assert.Equal(stage.Id, Player.Instance.UserProgress.LastPassedStageId);
                Assert.NotEqual(stage.Id, data.FindCurrentStage().Id);
                Assert.Equal(summary.exp, data.Inventory.FindById(deck[0].Id).Exp);
                Assert.Equal(summary.itemDrops.phantomKeys.Count, data.Inventory.FindAllPhantomKeys().Count);

                // The session is spent: a second pass is refused and changes nothing.
                string again = Await(done => data.PassStage(stage, deck, null, null, null, 7, null, done));
                Assert.Equal((string)Errors.FromErrorCode(ErrorCode.GAME_SESSION_DOES_NOT_EXISTS), again);

                Assert.Null(Await(done => data.SyncData(GameDataFlags.USER, done)));
                Assert.Equal(coins + summary.coins, Player.Instance.Coins);
                Assert.Equal(stamina - stage.Stamina, Player.Instance.Stamina);
            }
        }
    }
}
