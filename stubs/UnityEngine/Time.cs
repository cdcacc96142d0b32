// Stand-in for Unity's UnityEngine.Time and UnityEngine.Debug. Time is simulated: every EngineHost.Step
// adds EngineHost.FrameDelta (times timeScale for the scaled clock). Debug writes to the console and to
// EngineHost.LogHook.
using System;

namespace UnityEngine
{
    public static class Time
    {
        static float scale = 1f;

        internal static void Reset()
        {
            scale = 1f;
            time = 0f;
            unscaledTime = 0f;
            frameCount = 0;
        }

        internal static void Advance()
        {
            frameCount++;
            time += deltaTime;
            unscaledTime += EngineHost.FrameDelta;
        }

        public static float deltaTime
        {
            get { return EngineHost.FrameDelta * scale; }
        }

        public static float unscaledDeltaTime
        {
            get { return EngineHost.FrameDelta; }
        }

        public static float time { get; private set; }

        static float unscaledTime;

        /// <summary>Simulated: frames run so far times EngineHost.FrameDelta.</summary>
        public static float realtimeSinceStartup
        {
            get { return unscaledTime; }
        }

        public static int frameCount { get; private set; }

        public static float timeScale
        {
            get { return scale; }
            set { scale = Math.Max(0f, value); }
        }
    }

    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        /// <summary>
        /// Always false in this stub. In Unity it is true in the editor and in development builds.
        /// </summary>
        public static bool isDebugBuild
        {
            get { return false; }
        }

        static void Write(LogType type, string message)
        {
            if (EngineHost.LogHook != null)
            {
                EngineHost.LogHook(type, message);
            }
            if (EngineHost.LogToConsole)
            {
                string prefix = type == LogType.Log ? "" : "[" + type + "] ";
                Console.WriteLine(prefix + message);
            }
        }

        public static void Log(object message)
        {
            Write(LogType.Log, message == null ? "Null" : message.ToString());
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message == null ? "Null" : message.ToString());
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message == null ? "Null" : message.ToString());
        }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception == null ? "Null" : exception.ToString());
        }

    }
}
