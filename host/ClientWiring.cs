using System.Reflection;
using UnityEngine;

/// <summary>
/// Plays the part of the prefabs the client loads from Resources for server work, with their inspector
/// values: the server's base URL and keys, and every URL field. A string field named &lt;name&gt;Url is the path
/// "/&lt;name&gt;": relative (Server.GetRelativeUrl adds the base URL) on the services that call through it, on
/// the base URL where the client uses the field as it is.
/// </summary>
public static class ClientWiring
{
    public const float RequestTimeout = 30f;

    /// <summary>Registers the prefabs "Server", "GameService", "PatchService", "RestfulInAppProductService",
    /// "StatisticsService" and "RestfulTesterService". Call it after each EngineHost.Reset.</summary>
    public static void RegisterServerPrefabs(string baseUrl, string secret, string salt, string iv)
    {
        Server server = EngineHost.NewPrefab("Server").AddComponent<Server>();
        server.baseUrl = baseUrl;
        server.secret = secret;
        server.salt = salt;
        server.iv = iv;

        RestfulGameService gameService = EngineHost.NewPrefab("GameService").AddComponent<RestfulGameService>();
        SetUrls(gameService, "");
        gameService.salt = salt;
        gameService.secret = secret;
        gameService.requestTimeout = RequestTimeout;
        gameService.maxRetrys = 5;

        SetUrls(EngineHost.NewPrefab("PatchService").AddComponent<PatchServiceImpl>(), "");
        SetUrls(EngineHost.NewPrefab(typeof(RestfulInAppProductService).Name).AddComponent<RestfulInAppProductService>(), "");
        SetUrls(EngineHost.NewPrefab(typeof(StatisticsService).Name).AddComponent<StatisticsService>(), baseUrl);
        RestfulTesterService testerService = EngineHost.NewPrefab(typeof(RestfulTesterService).Name).AddComponent<RestfulTesterService>();
        SetUrls(testerService, baseUrl);
        testerService.requestTimeout = RequestTimeout;
    }

    /// <summary>Sets every public string field named &lt;name&gt;Url of the component to prefix + "/&lt;name&gt;".</summary>
    public static void SetUrls(Component component, string prefix)
    {
        foreach (FieldInfo field in component.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
        {
            if (field.FieldType == typeof(string) && field.Name.EndsWith("Url") && field.Name.Length > 3)
            {
                field.SetValue(component, prefix + "/" + field.Name.Substring(0, field.Name.Length - 3));
            }
        }
    }
}
