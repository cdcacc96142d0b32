using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Boots the game as the start does (GameStart.Boot, with the game server stand-in on 127.0.0.1) on a
    /// fresh data folder, and runs the start-up path a test needs before its job.
    /// </summary>
    public sealed class TestWorld : IDisposable
    {
        public static readonly HostSettings Settings = new HostSettings {
            ServerSecret = "test-secret", ServerSalt = "test-salt", ServerIv = "test-iv",
            CachePassword = "test-cache-password", CacheIv = "test-cache-iv"
        };

        public readonly GameServer Server;
        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

        public TestWorld()
        {
            // Player is a process-wide singleton that caches what it read; each test starts afresh.
            typeof(Player).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Server = new GameServer(0, GameStart.ServerSettings(Settings));
            Server.Start();
            GameStart.Boot(DataPath, Settings, Server.BaseUrl);
        }

        /// <summary>A child GameObject of parent with the component.</summary>
        public static T Child<T>(GameObject parent, string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go.AddComponent<T>();
        }

        /// <summary>The patch scene's PatchManager, built as its prefab is, run until "touch to start":
        /// server status, registration of a new user, the patch download.</summary>
        public PatchManager Patch()
        {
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
            return patch;
        }

        /// <summary>A registered, patched user's DataManager, initialized.</summary>
        public DataManager Data()
        {
            if (string.IsNullOrEmpty(Player.Instance.UserId))
            {
                Patch();
            }
            DataManager data = DynamicSingleton<DataManager>.Instance;
            Assert.True(EngineHost.RunUntil(() => data.IsInitialized, 300), "DataManager did not initialize");
            return data;
        }

        /// <summary>Calls the client and steps frames until its callback reports; returns the error (null for none).</summary>
        public static string Await(Action<Action<string>> call, int maxFrames = 1800)
        {
            string error = "pending";
            call(e => error = e);
            Assert.True(EngineHost.RunUntil(() => error != "pending", maxFrames), "no answer");
            return error;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
