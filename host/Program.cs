using System;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The start: runs the stand-in game server on this machine, plays the engine's part (GameStart.Boot),
/// creates the first scene's objects, StatisticsService and CheckGameState, and runs frames, printing the game's log and
/// how far its start-up got; it stops at the first scene whose config is not written. Optional argument: the data
/// folder (default host/run under the repo).
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string root = GameStart.RepoRoot();
        HostSettings settings = HostSettings.Load(Path.Combine(root, "host", "settings.json"));
        string dataPath = args.Length > 0 ? args[0] : Path.Combine(root, "host", "run");

        using (GameServer server = new GameServer(settings.ServerPort, GameStart.ServerSettings(settings)))
        {
            server.Start();
            Console.WriteLine("[host] game server stand-in on " + server.BaseUrl);
            GameStart.Boot(dataPath, settings, server.BaseUrl);
            Console.WriteLine("[host] data folder " + dataPath);

            // The first scene's objects.
            Object.Instantiate(Resources.Load<GameObject>("StatisticsService"));
            new GameObject("CheckGameState").AddComponent<CheckGameState>();

            string lastScene = null;
            for (int frame = 0; frame < settings.Frames && !EngineHost.QuitRequested; frame++)
            {
                EngineHost.Step();
                string scene = DynamicSingleton<SceneLoader>.InstanceExists ? DynamicSingleton<SceneLoader>.Instance.LoadingLevel : null;
                if (scene != lastScene)
                {
                    Console.WriteLine("[host] frame " + Time.frameCount + ": loading scene " + scene);
                    lastScene = scene;
                }
                if (scene != null && Resources.Load<TextAsset>(scene) == null)
                {
                    Console.WriteLine("[host] reached scene " + scene + ": it has no scene config in src/Resources; the engine's scenes"
                        + " are not part of the project, so the start stops here");
                    break;
                }
            }
            Console.WriteLine("[host] stopped after " + Time.frameCount + " frames; loaded scene: "
                + (DynamicSingleton<SceneLoader>.InstanceExists ? DynamicSingleton<SceneLoader>.Instance.LoadedScene : null));
            server.Stop();
        }
        return 0;
    }
}
