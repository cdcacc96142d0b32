// Plain stand-in for the game's server (not the real service): server status, patch summary, latest patch
// version and the patch file download. A client whose patch version differs from the server's gets every
// data file; files are served encrypted with the server key, except those under images, Audios and Bgms.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

public sealed partial class GameServer
{
    private readonly Dictionary<string, byte[]> served = new Dictionary<string, byte[]>(StringComparer.Ordinal);

    private void AddPatchRoutes()
    {
        Route("getServerStatus", GetServerStatus);
        Route("getSummary", GetPatchSummary);
        Route("getLastestPatchVersion", r => Reply.Text(settings.PatchVersion));
        Route("download", Download);
    }

    private Reply GetServerStatus(Request request)
    {
        string status = settings.Maintenance && request.Field("tester") != "true" ? "MAINTENANCE"
            : request.Field("clientPatchVersion") != settings.PatchVersion ? "NEW_PATCH_AVAILABLE" : "READY";
        return Reply.Json(new JsonObject
        {
            ["status"] = status, ["message"] = status == "MAINTENANCE" ? "The server is under maintenance." : "", ["clientVersion"] = settings.ClientVersion
        });
    }

    private Reply GetPatchSummary(Request request)
    {
        List<string> files = request.Field("clientVersion") == settings.PatchVersion ? new List<string>() : PatchFiles();
        return Reply.Json(new JsonObject
        {
            ["downloadUrl"] = BaseUrl + "/download", ["patchVersion"] = settings.PatchVersion,
            ["patchLength"] = files.Sum(f => (long)Served(f).Length), ["testPatch"] = request.Field("tester") == "true",
            ["commands"] = new JsonArray(files.Select(f => (JsonNode)new JsonObject { ["filePath"] = f, ["command"] = "Download" }).ToArray())
        });
    }

    private Reply Download(Request request)
    {
        string file = request.Field("file");
        if (file == null || !PatchFiles().Contains(file))
        {
            return Reply.NotFound();
        }
        return Reply.Bytes(Served(file), "application/octet-stream");
    }

    /// <summary>Every file under the data folder, as a path with '/' relative to it.</summary>
    private List<string> PatchFiles()
    {
        string root = System.IO.Path.GetFullPath(settings.DataFolder);
        return Directory.GetFiles(root, "*", SearchOption.AllDirectories)
            .Select(f => System.IO.Path.GetRelativePath(root, f).Replace('\\', '/')).OrderBy(f => f, StringComparer.Ordinal).ToList();
    }

    private byte[] Served(string file)
    {
        byte[] bytes;
        if (!served.TryGetValue(file, out bytes))
        {
            bytes = File.ReadAllBytes(System.IO.Path.Combine(settings.DataFolder, file));
            if (!file.Contains("images") && !file.Contains("Audios") && !file.Contains("Bgms"))
            {
                bytes = EncryptWithServerKey(bytes);
            }
            served[file] = bytes;
        }
        return bytes;
    }
}
