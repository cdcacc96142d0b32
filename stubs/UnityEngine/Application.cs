// Stand-in for Unity's UnityEngine.Application, Screen and SystemInfo (plain stand-in): a desktop player
// (LinuxPlayer unless EngineHost.Platform says otherwise; not the editor); the paths are the folders
// EngineHost.Reset was given; the screen is a fixed 1280x720.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13
    }

    public static class Application
    {
        static string persistentPath = "";
        static string resourcesPath = "";

        internal static void Reset(string persistentDataPath, string resourcesFolder)
        {
            persistentPath = persistentDataPath;
            resourcesPath = resourcesFolder;
            platform = RuntimePlatform.LinuxPlayer;
            targetFrameRate = -1;
            runInBackground = false;
        }

        internal static string ResourcesFolder
        {
            get { return resourcesPath; }
        }

        public static string persistentDataPath
        {
            get { return persistentPath; }
        }

        /// <summary>The folder that holds the resources folder.</summary>
        public static string dataPath
        {
            get { return string.IsNullOrEmpty(resourcesPath) ? "" : Path.GetDirectoryName(Path.GetFullPath(resourcesPath).TrimEnd('/', '\\')); }
        }

        public static RuntimePlatform platform { get; internal set; } = RuntimePlatform.LinuxPlayer;

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static int targetFrameRate { get; set; }

        public static bool runInBackground { get; set; }

        /// <summary>Records the request; the host reads EngineHost.QuitRequested.</summary>
        public static void Quit()
        {
            EngineHost.QuitRequested = true;
        }
    }


    public static class Screen
    {
        public static int width
        {
            get { return 1280; }
        }

        public static int height
        {
            get { return 720; }
        }
    }

    public static class SystemInfo
    {
        static string deviceId;

        /// <summary>A fixed id for this machine: a SHA-1 of /etc/machine-id (or the host name), 40 hex digits.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (deviceId == null)
                {
                    string seed = Environment.MachineName;
                    try
                    {
                        if (File.Exists("/etc/machine-id"))
                        {
                            seed = File.ReadAllText("/etc/machine-id").Trim();
                        }
                    }
                    catch (IOException)
                    {
                    }
                    StringBuilder sb = new StringBuilder();
                    foreach (byte b in SHA1.HashData(Encoding.UTF8.GetBytes(seed)))
                    {
                        sb.Append(b.ToString("x2"));
                    }
                    deviceId = sb.ToString();
                }
                return deviceId;
            }
        }

        public static int systemMemorySize
        {
            get { return 4096; }
        }
    }
}
