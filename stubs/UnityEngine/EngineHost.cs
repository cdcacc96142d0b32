// Not Unity API: EngineHost is the stand-in engine's hook for the host program (host/) and tests. It
// plays the part of the Unity player: it resets the scene, registers prefabs and resources, drives
// the frame loop (Step), feeds input and application pause, and exposes the log and the quit request.
using System;
using System.IO;

namespace UnityEngine
{
    public static class EngineHost
    {
        /// <summary>Simulated seconds per frame (unscaled); Time.deltaTime is this times Time.timeScale.</summary>
        public static float FrameDelta = 1f / 30f;

        /// <summary>Longest real time a Step waits for WWW requests in flight.</summary>
        public static float WwwWaitSeconds = 15f;

        /// <summary>Receives every Debug line (type, text). Reset keeps it.</summary>
        public static Action<LogType, string> LogHook;

        /// <summary>When false, Debug lines go only to LogHook.</summary>
        public static bool LogToConsole = true;

        /// <summary>Set by Application.Quit().</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Destroys every object (OnDisable/OnDestroy run), forgets prefabs, resources,
        /// coroutines, invokes and input; time and frame count go to 0; Random is reseeded; the paths
        /// become Application.persistentDataPath and the resources folder; PlayerPrefs are read from there.</summary>
        public static void Reset(string persistentDataPath, string resourcesPath)
        {
            WWW.AbortAll();
            Engine.DestroyAll();
            Resources.Reset();
            Time.Reset();
            Input.Reset();
            Random.Reseed(0);
            QuitRequested = false;
            if (!string.IsNullOrEmpty(persistentDataPath))
            {
                Directory.CreateDirectory(persistentDataPath);
            }
            Application.Reset(persistentDataPath ?? "", resourcesPath ?? "");
            PlayerPrefs.Load();
        }

        /// <summary>Reset with the folders given last time (none before the first call).</summary>
        public static void Reset()
        {
            Reset(Application.persistentDataPath, Application.ResourcesFolder);
        }

        /// <summary>One frame: Start for new behaviours, Update, due invokes and coroutines, LateUpdate,
        /// WaitForEndOfFrame coroutines, then due Destroy calls. Waits first for WWW requests in flight.</summary>
        public static void Step()
        {
            Engine.Step();
        }

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Step();
            }
        }

        /// <summary>Steps until done() is true (checked before each frame); false if maxFrames ran out first.</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done())
                {
                    return true;
                }
                Step();
            }
            return done();
        }

        /// <summary>A new prefab asset: not in the scene (no messages, not found by Find or
        /// FindObjectOfType), returned by Resources.Load(resourcePath), cloned into the scene by
        /// Instantiate. Children parented under it become part of the asset.</summary>
        public static GameObject NewPrefab(string resourcePath)
        {
            string name = resourcePath.Replace('\\', '/').TrimEnd('/');
            GameObject go = new GameObject(name.Substring(name.LastIndexOf('/') + 1));
            go.isPrefabAsset = true;
            Resources.Register(resourcePath, go);
            return go;
        }

        /// <summary>Makes Resources.Load(resourcePath) return the asset (a Sprite, Texture2D, AudioClip ...).</summary>
        public static void RegisterResource(string resourcePath, Object asset)
        {
            Resources.Register(resourcePath, asset);
        }

        /// <summary>What Application.platform reports until the next Reset (LinuxPlayer after one).</summary>
        public static RuntimePlatform Platform
        {
            get { return Application.platform; }
            set { Application.platform = value; }
        }

        /// <summary>Sends OnApplicationPause(paused) (or OnApplicationPause()) to every active behaviour.</summary>
        public static void SetApplicationPause(bool paused)
        {
            Engine.SendApplicationPause(paused);
        }

        public static void SetMousePosition(Vector3 position)
        {
            Input.mousePosition = position;
        }

        /// <summary>Presses or releases a mouse button (0..2); GetMouseButtonDown/Up hold for the next Step.</summary>
        public static void SetMouseButton(int button, bool pressed)
        {
            Input.SetButton(button, pressed);
        }

        /// <summary>The touches Input reports until the next call.</summary>
        public static void SetTouches(params Touch[] touches)
        {
            Input.SetTouches(touches);
        }
    }
}
