// Plain stand-in for the game's server (not the real service): an HTTP server (System.Net.HttpListener) on
// 127.0.0.1 that answers the endpoints RestfulGameService, PatchServiceImpl, RestfulInAppProductService,
// RestfulTesterService and StatisticsService call, from the request and a small in-memory state per user
// seeded from the data files. Each client URL field named <name>Url is the path "/<name>" on BaseUrl.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

/// <summary>
/// What the stand-in needs: the keys the client's Server prefab carries (secret, salt, iv), the folder of
/// plain data files that the patch download serves and the rules read, and the versions it reports.
/// </summary>
public class GameServerSettings
{
    public string Secret;
    public string Salt;
    public string Iv;
    /// <summary>The plain data files (src/PatchData); served encrypted with the server key.</summary>
    public string DataFolder;
    /// <summary>The newest client version; a client below it is told to update the app.</summary>
    public string ClientVersion = "1.0.25";
    /// <summary>The patch version of the data files; a client with another one is sent the patch.</summary>
    public string PatchVersion = "1.0.0.1";
    /// <summary>Reports MAINTENANCE to everyone but testers.</summary>
    public bool Maintenance;
    /// <summary>Seed of the server's dice (drops, gacha, spin, random shop, baton level-up).</summary>
    public int Seed = 1;
    /// <summary>How long a season of the world boss league and of the combo and spent leaderboards lasts; the
    /// first request after its end ends it and starts the next. Shorter in a run that must see a season end.</summary>
    public TimeSpan SeasonLength = TimeSpan.FromDays(7);
}

/// <summary>
/// The stand-in server. Start and Stop it from the host or a test; requests are answered one at a time.
/// </summary>
public sealed partial class GameServer : IDisposable
{
    private readonly GameServerSettings settings;
    private readonly HttpListener listener = new HttpListener();
    private readonly Dictionary<string, Func<Request, Reply>> routes = new Dictionary<string, Func<Request, Reply>>(StringComparer.Ordinal);
    private readonly object gate = new object();
    private readonly GameTables tables;
    private readonly Random random;
    private Task loop;

    /// <summary>Port 0 picks a free port.</summary>
    public GameServer(int port, GameServerSettings settings)
    {
        this.settings = settings;
        if (port == 0)
        {
            port = FreePort();
        }
        BaseUrl = "http://127.0.0.1:" + port;
        listener.Prefixes.Add(BaseUrl + "/");
        tables = new GameTables(settings.DataFolder);
        random = new Random(settings.Seed);
        AddPatchRoutes();
        AddAccountRoutes();
        AddBattleRoutes();
        AddInventoryRoutes();
        AddFriendRoutes();
        AddLeaderboardRoutes();
        AddInAppProductRoutes();
    }

    /// <summary>"http://127.0.0.1:port", without a trailing slash.</summary>
    public string BaseUrl { get; private set; }

    /// <summary>How many requests each route has had, for a test to see what the client asked.</summary>
    public readonly ConcurrentDictionary<string, int> Requests = new ConcurrentDictionary<string, int>(StringComparer.Ordinal);

    public void Start()
    {
        listener.Start();
        loop = Task.Run(Listen);
    }

    public void Stop()
    {
        if (listener.IsListening)
        {
            listener.Stop();
        }
    }

    public void Dispose()
    {
        Stop();
        listener.Close();
    }

    private static int FreePort()
    {
        TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    private void Route(string name, Func<Request, Reply> handler)
    {
        routes[name] = handler;
    }

    private async Task Listen()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await listener.GetContextAsync();
            }
            catch (Exception)
            {
                return;
            }
            Handle(context);
        }
    }

    private void Handle(HttpListenerContext context)
    {
        Reply reply;
        try
        {
            Request request = Request.Read(context.Request);
            Requests.AddOrUpdate(request.Route, 1, (route, count) => count + 1);
            Func<Request, Reply> handler;
            if (!routes.TryGetValue(request.Route, out handler))
            {
                reply = Reply.NotFound();
            }
            else
            {
                lock (gate)
                {
                    reply = handler(request);
                }
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("game server: " + e);
            reply = Reply.Error("UNKNOWN_ERROR");
        }
        try
        {
            reply.Write(context.Response);
        }
        catch (Exception)
        {
            // The client went away (a timed-out request); nothing to answer.
        }
    }
}
