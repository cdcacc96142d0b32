using System;
using System.IO;
using System.Reflection;
using System.Text.Json;
using UnityEngine;

/// <summary>
/// The start's settings (host/settings.json): the port of the stand-in game server on 127.0.0.1, the keys
/// that the Server and CacheManager prefabs carry as inspector values, and how many frames to run.
/// </summary>
public class HostSettings
{
    public int ServerPort { get; set; }
    public string ServerSecret { get; set; }
    public string ServerSalt { get; set; }
    public string ServerIv { get; set; }
    public string CachePassword { get; set; }
    public string CacheIv { get; set; }
    public int Frames { get; set; }

    public static HostSettings Load(string path)
    {
        return JsonSerializer.Deserialize<HostSettings>(File.ReadAllText(path));
    }
}

/// <summary>
/// Plays the engine's part before the first scene: resets the stand-in engine on a data folder and on
/// src/Resources, and registers the prefabs the game loads by name with their inspector values.
/// </summary>
public static class GameStart
{
    /// <summary>The repository's root, as the build recorded it.</summary>
    public static string RepoRoot()
    {
        foreach (AssemblyMetadataAttribute a in typeof(GameStart).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>())
        {
            if (a.Key == "RepoRoot")
            {
                return a.Value;
            }
        }
        return Directory.GetCurrentDirectory();
    }

    public static GameServerSettings ServerSettings(HostSettings settings)
    {
        return new GameServerSettings {
            Secret = settings.ServerSecret,
            Salt = settings.ServerSalt,
            Iv = settings.ServerIv,
            DataFolder = Path.Combine(RepoRoot(), "src", "PatchData")
        };
    }

    /// <summary>Resets the engine and registers the prefabs "Server", "GameService", "PatchService" and
    /// the other server-side services (pointed at serverUrl), "SceneLoader", "CacheManager" and the
    /// singletons whose tables are inspector values.</summary>
    public static void Boot(string persistentDataPath, HostSettings settings, string serverUrl)
    {
        EngineHost.Reset(persistentDataPath, Path.Combine(RepoRoot(), "src", "Resources"));
        ClientWiring.RegisterServerPrefabs(serverUrl, settings.ServerSecret, settings.ServerSalt, settings.ServerIv);

        SceneLoader sceneLoader = EngineHost.NewPrefab("SceneLoader").AddComponent<SceneLoader>();
        sceneLoader.patchScene = "SceneConfigs/PatchScene";
        sceneLoader.mainMapScene = "SceneConfigs/MainMapScene";
        sceneLoader.summaryScene = "SceneConfigs/SummaryScene";
        sceneLoader.startScene = "SceneConfigs/StartScene";
        sceneLoader.chooseCharacterScene = "SceneConfigs/ChooseCharacterScene";
        sceneLoader.selectLanguageScene = "SceneConfigs/SelectLanguageScene";
        sceneLoader.gameTutorialScene = "SceneConfigs/GameTutorialScene";
        sceneLoader.enableTutorial = true;

        CacheManager cacheManager = EngineHost.NewPrefab("CacheManager").AddComponent<CacheManager>();
        cacheManager.password = settings.CachePassword;
        cacheManager.iv = settings.CacheIv;

        // Tables that are inspector values on their prefabs: no quest items, one default theme a region.
        EngineHost.NewPrefab("QuestItemManager").AddComponent<QuestItemManager>().questItemSets = new QuestItemSet[0];
        EngineHost.NewPrefab("StageQuestItemSetter").AddComponent<StageQuestItemSetter>().stageQuestItems = new StageQuestItem[0];
        AlternativeBgmRepositoryHolder bgms = EngineHost.NewPrefab("AlternativeBgmRepositoryHolder").AddComponent<AlternativeBgmRepositoryHolder>();
        bgms.defaultBmgs = Array.ConvertAll((Region[])Enum.GetValues(typeof(Region)),
            region => new DefaultBgmMapping { region = region, name = region.ToString(), resource = "Themes/" + region });
    }
}
