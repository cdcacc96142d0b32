using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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

        /// <summary>The game server stand-in's settings, handed to it here so a test can change them.</summary>
        public readonly GameServerSettings ServerSettings = GameStart.ServerSettings(Settings);
        public readonly GameServer Server;
        public readonly string DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));

        public TestWorld()
        {
            Server = new GameServer(0, ServerSettings);
            Server.Start();
            Boot(DataPath);
        }

        /// <summary>The app started on a data folder, as on a device of its own: Player read afresh.</summary>
        public void Boot(string dataPath)
        {
            // Player is a process-wide singleton that caches what it read.
            typeof(Player).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            GameStart.Boot(dataPath, Settings, Server.BaseUrl);
        }

        /// <summary>The engine reset on a fresh data folder (returned) with a Server carrying keys, for user-1.</summary>
        public static string Reset()
        {
            string dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
            EngineHost.Reset(dir, null);
            Server server = new GameObject("Server").AddComponent<Server>();
            server.baseUrl = new Uri(dir + "/").AbsoluteUri;
            server.secret = "server-secret";
            server.salt = "server-salt";
            server.iv = "server-iv";
            Player.Instance.UserId = "user-1";
            Directory.CreateDirectory(Keys.PatchPath);
            return dir;
        }

        /// <summary>A child GameObject of parent.</summary>
        public static GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.parent = parent.transform;
            return go;
        }

        /// <summary>A child GameObject of parent with the component.</summary>
        public static T Child<T>(GameObject parent, string name) where T : Component
        {
            return Child(parent, name).AddComponent<T>();
        }

        /// <summary>A tween on go, idle until its owner plays it.</summary>
        public static T Tween<T>(GameObject go) where T : UITweener
        {
            T tween = go.AddComponent<T>();
            tween.enabled = false;
            return tween;
        }

        /// <summary>The first T in the scene, once there is one.</summary>
        public static T WaitFor<T>() where T : Component
        {
            T found = null;
            Assert.True(EngineHost.RunUntil(() => (found = UnityEngine.Object.FindObjectOfType<T>()) != null, 300), "no " + typeof(T).Name);
            return found;
        }

        /// <summary>The open dialog (the one with that header, if given), once it has opened.</summary>
        public static PopupWindow Popup(string header = null)
        {
            PopupWindow popup = null;
            Assert.True(EngineHost.RunUntil(() => (popup = UnityEngine.Object.FindObjectsOfType<PopupWindow>()
                .FirstOrDefault(p => header == null || p.HeaderLabel == header.ToUpper())) != null, 600), "no dialog");
            EngineHost.RunFrames(15);
            return popup;
        }

        /// <summary>A musician of attack 100 (details id 1 is in the character data, so a saved battle loads).</summary>
        public static Character Musician(int id = 7, MusicalInstrument type = MusicalInstrument.String, CharacterSkill skill = null)
        {
            var details = new CharacterDetails { id = 1, musicianType = type, maxLevel = 10, minAtk = 100, maxAtk = 200, minHp = 500, maxHp = 900, minRec = 50, maxRec = 90 };
            var character = new Character(id, details, 1, 0, 0, null, 0, Genre.Rock);
            character.Skill = skill;
            return character;
        }

        public static PlayerDataBuilderImpl Band(params Character[] musicians)
        {
            var band = new PlayerDataBuilderImpl { Characters = new Dictionary<MusicalInstrument, Character>() };
            foreach (Character musician in musicians)
            {
                band.Characters[musician.MusicianType] = musician;
            }
            return band;
        }

        /// <summary>An enemy of attack 50 whose minute-long cooldown keeps it from attacking in a test.</summary>
        public static Enemy Enemy(int id, int hp, EnemySkill skill = null)
        {
            var behaviour = new EnemyBehaviour { Atk = 50, Cd = 60f, Skill = skill };
            return new Enemy(id, new EnemyDetails { id = 3 }, hp, false, new List<EnemyBehaviour> { behaviour }, Genre.None);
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
            return Parts(go.GetComponent<T>() ?? go.AddComponent<T>(), go, depth);
        }

        /// <summary>The holder's parts and values filled as Prefab fills them, on children of owner.</summary>
        public static T Parts<T>(T target, GameObject owner, int depth = 2)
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
                    if (typeof(UITweener).IsAssignableFrom(type)) child.AddComponent<UITexture>();
                    if (type == typeof(GUIOnMouse2dArea)) child.AddComponent<UISprite>().gameObject.AddComponent<TweenScale>().enabled = false;
                    Component part = child.GetComponent(type) ?? child.AddComponent(type);
                    if (part is UITweener) ((UITweener)part).enabled = false;
                    if (depth > 0) Parts(part, child, depth - 1);
                    value = part;
                }
                else if (type.IsArray) value = Array.CreateInstance(type.GetElementType(), 0);
                else if (type.IsClass && type.IsSerializable && type.GetConstructor(Type.EmptyTypes) != null)
                {
                    value = Activator.CreateInstance(type);
                    if (depth > 0) Parts(value, owner, depth - 1);
                }
                if (value != null) field.SetValue(target, value);
            }
            return target;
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

        /// <summary>A registered player with the start band in deck 1, synced.</summary>
        public DataManager NewPlayer()
        {
            DataManager data = Data();
            Assert.Null(Await(done => data.GetStartCharacters((e, band) => { band?.ForEach(c => data.Inventory.AddToDeck(1, c, c.MusicianType)); done(e); })));
            // The player seats them, as the guided tutorial's band step does.
            Assert.Null(Await(done => data.UpdateDecks(DecksUpdate.GetFromInventory(data.Inventory), done)));
            Assert.Null(Await(done => data.SyncData(GameDataFlags.USER | GameDataFlags.INVENTORY, done)));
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
            return Prefab<T>(EngineHost.NewPrefab(path)).gameObject;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }
}
