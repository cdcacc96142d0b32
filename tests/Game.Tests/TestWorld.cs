using System;
using System.Collections.Generic;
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

        /// <summary>Registers the "PopupWindow" prefab with the parts PopupWindow.Show and its buttons use.</summary>
        public static void PopupPrefab()
        {
            GameObject root = EngineHost.NewPrefab(PopupWindow.prefabResource);
            root.AddComponent<UIPanel>();
            root.AddComponent<AudioSource>();
            PopupWindow popup = root.AddComponent<PopupWindow>();
            popup.poses = new List<Vector3> { Vector3.zero, Vector3.zero };
            popup.window = Child<TweenScale>(root, "Window");
            popup.window.enabled = false;
            popup.mainAlpher = popup.window.gameObject.AddComponent<TweenAlpha>();
            popup.mainAlpher.enabled = false;
            popup.backdrop = Child<ScreenBackdrop>(root, "Backdrop");
            popup.backdrop.gameObject.AddComponent<UIWidget>();
            popup.backdrop.gameObject.AddComponent<TweenAlpha>().enabled = false;
            popup.shadowObj = new GameObject("Shadow");
            popup.shadowObj.transform.parent = root.transform;
            popup.okButton = Child<UIWidget>(root, "Ok");
            popup.centerOkButton = Child<UIWidget>(root, "CenterOk");
            popup.cancelButton = Child<UIWidget>(root, "Cancel");
            foreach (UIWidget button in new[] { popup.okButton, popup.centerOkButton, popup.cancelButton })
            {
                button.gameObject.AddComponent<TweenScale>().enabled = false;
            }
            popup.okLabel = Child<UILabel>(root, "OkLabel");
            popup.centerOkLabel = Child<UILabel>(root, "CenterOkLabel");
            popup.cancelLabel = Child<UILabel>(root, "CancelLabel");
            popup.descriptionLabel = Child<UILabel>(root, "Description");
            popup.headerLabel = Child<UILabel>(root, "Header");
            popup.tweenScaleValue = new PopupWindow.InnerScaleValue();
            popup.buttonScaleValue = new GUIPingpongScaleValue();
            popup.mainAlphaVal = new GUIAlphaValue();
        }

        /// <summary>A touch: the mouse button pressed for one frame, then released.</summary>
        public static void Tap()
        {
            EngineHost.SetMouseButton(0, true);
            EngineHost.Step();
            EngineHost.SetMouseButton(0, false);
            EngineHost.Step();
        }

        /// <summary>The patch scene's PatchManager, built as its prefab is, left to run.</summary>
        public static PatchManager NewPatchManager()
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
            patch.touchToStart = Child<Transform>(patchRoot, "TouchToStart").gameObject;
            patch.touchToStart.SetActive(false);
            patch.uiRoot = patchRoot;
            patchRoot.SetActive(true);
            return patch;
        }

        /// <summary>The patch scene run until "touch to start": server status, registration of a new
        /// user, the patch download.</summary>
        public PatchManager Patch()
        {
            PatchManager patch = NewPatchManager();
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

        /// <summary>A panel's prefab with its parts, as the prefab holds them: a child with the part's component
        /// for each component field (tweens on a widget, buttons on a sprite with their scale tween), and the
        /// inspector values; the game's own parts and values are filled the same way. Arrays and prefabs are left
        /// to the caller.</summary>
        public static GameObject PanelPrefab<T>(string path) where T : Component
        {
            GameObject root = EngineHost.NewPrefab(path);
            Fill(root.AddComponent<T>(), root, 2);
            return root;
        }

        private static void Fill(object holder, GameObject root, int depth)
        {
            foreach (FieldInfo field in holder.GetType().GetFields())
            {
                Type type = field.FieldType;
                if (field.GetValue(holder) != null || type == typeof(string) || type == typeof(GameObject) || type.IsArray || typeof(Delegate).IsAssignableFrom(type))
                {
                    continue;
                }
                object part = null;
                if (typeof(Component).IsAssignableFrom(type))
                {
                    GameObject child = new GameObject(field.Name);
                    child.transform.parent = root.transform;
                    if (type == typeof(GUIOnMouse2dArea))
                    {
                        child.AddComponent<UISprite>();
                        child.AddComponent<TweenScale>();
                    }
                    else if (typeof(UITweener).IsAssignableFrom(type))
                    {
                        child.AddComponent<UITexture>();
                    }
                    part = child.GetComponent(type) ?? child.AddComponent(type);
                }
                else if (type.IsClass && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    part = Activator.CreateInstance(type);
                }
                if (part != null)
                {
                    field.SetValue(holder, part);
                    if (depth > 0 && type.Assembly == typeof(DataManager).Assembly)
                    {
                        Fill(part, part is Component ? ((Component)part).gameObject : root, depth - 1);
                    }
                }
            }
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
