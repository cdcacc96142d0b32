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

        /// <summary>The component of a prefab with the inspector values the panels read: each unset public
        /// component field gets a child holding one (a tween stopped, beside a label to tween; a grid inside a
        /// scroll view's panel), each serializable class its defaults, each array none; filled so two levels deep.</summary>
        public static T Prefab<T>(GameObject go, int depth = 2) where T : Component
        {
            T component = go.GetComponent<T>() ?? go.AddComponent<T>();
            Fill(component, go, depth);
            return component;
        }

        private static void Fill(object target, GameObject owner, int depth)
        {
            foreach (FieldInfo field in target.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                Type type = field.FieldType;
                if (field.GetValue(target) != null || type.IsAbstract) continue;
                object value = null;
                if (type == typeof(Transform)) value = Child<Transform>(owner, field.Name);
                else if (typeof(Component).IsAssignableFrom(type))
                {
                    GameObject child = Child<Transform>(type == typeof(UIGrid) ? Child<UIPanel>(owner, "Scroll View").gameObject.AddComponent<UIScrollView>().gameObject : owner, field.Name).gameObject;
                    if (typeof(UITweener).IsAssignableFrom(type)) child.AddComponent<UILabel>();
                    Component part = child.GetComponent(type) ?? child.AddComponent(type);
                    if (part is UITweener) ((UITweener)part).enabled = false;
                    if (depth > 0) Fill(part, child, depth - 1);
                    value = part;
                }
                else if (type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
                else if (type.IsClass && type.IsSerializable && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    value = Activator.CreateInstance(type);
                    if (depth > 0) Fill(value, owner, depth - 1);
                }
                if (value != null) field.SetValue(target, value);
            }
        }

        /// <summary>A list slot's prefab, with the collider, tween and press area its code finds beside it.</summary>
        public static T SlotPrefab<T>(string name) where T : Component
        {
            GameObject slot = EngineHost.NewPrefab(name);
            slot.AddComponent<BoxCollider>();
            slot.AddComponent<TweenScale>();
            slot.AddComponent<GUIPressImageOnScrollView>();
            return Prefab<T>(slot);
        }

        /// <summary>The main map's hub as its scene holds it, not started: the UI root, the sound, the head disc
        /// and home buttons it found, and the head title bar, loading box and menu keys prefabs the panels load.</summary>
        public static GUIServiceBackgroundManager Hub()
        {
            GameObject root = new GameObject("UI Root");
            GUIServiceBackgroundManager hub = Child<GUIServiceBackgroundManager>(root, "GUIServiceBackgroundManager");
            hub.enabled = false;
            hub.guiMainRoot = hub.titlebarParent = root.transform;
            hub.pref = new GUIServiceBackgroundManager.InnerGuiPrefab();
            Child<GUIMainSound>(root, "GUI Sound");
            typeof(GUIServiceBackgroundManager).GetField("btnHeadDisc", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(hub, Prefab<GUIHeadDiscEvent>(new GameObject("HeadDisc")));
            typeof(GUIServiceBackgroundManager).GetField("btnMainmap", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(hub, Prefab<GUIOnBackToMainmap>(new GameObject("Home")));
            Prefab<GUIHeadTitleBarMainPanel>(EngineHost.NewPrefab(hub.pref.headtitlebarPrefabPath));
            Prefab<GUIEvolutionLoading>(EngineHost.NewPrefab(hub.pref.loadingBoxPath));
            EngineHost.NewPrefab("GUI/Localize Runtime Menu").AddComponent<LocalizeRuntimeMenu>();
            return hub;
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

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
