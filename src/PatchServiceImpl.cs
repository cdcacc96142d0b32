/*
 * Implements PatchService over HTTP. Each call builds a URL from a configured relative path
 * through Server.GetRelativeUrl, appends query parameters, and runs it through RequestExecutor.
 * The JSON reply is turned into values for the caller's callback. Request errors are passed as the
 * first callback argument with placeholder values for the rest, so callers check the error before
 * using anything else.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using SimpleJSON;

public class PatchServiceImpl : BaseMonoBehaviour, PatchService
{
    /// <summary>
    /// Relative paths set on the component and resolved by Server.GetRelativeUrl.
    /// </summary>
    public string getSummaryUrl;

    public string getLastestPatchVersionUrl;

    public string getServerStatusUrl;

    private Action<string, PatchSummary> callback;

    private string GetQueryString(string clientPatchVersionParam, string clientPatchVersion)
    {
        var query = String.Format("{0}={1}", clientPatchVersionParam, Uri.EscapeUriString(clientPatchVersion));

        if (Player.IsTester || Player.Instance.IsPassMaintenanceMode)
        {
            query += "&tester=true";
        }

        return query;
    }

    public void GetPatchSummary(string clientPatchVersion, Action<string, PatchSummary> callback)
    {
        var urlBuilder = new UriBuilder(Server.GetRelativeUrl(getSummaryUrl));
        var clientVersionParam = GetQueryString("clientVersion", clientPatchVersion);

        // The query from UriBuilder starts with '?', which is dropped before joining; a bare '?'
        // is treated as empty.
        if (urlBuilder.Query != null && urlBuilder.Query.Length > 1)
        {
            urlBuilder.Query = urlBuilder.Query.Substring(1) + "&" + clientVersionParam;
        }
        else
        {
            urlBuilder.Query = clientVersionParam;
        }

        // Null data with 5 attempts; RequestExecutor only repeats timed-out attempts.
        byte[] data = null;
        RequestExecutor.Execute(urlBuilder.ToString(),
            delegate(string error, string text, byte[] bytes)
            {
                if (error != null)
                {
                    callback(error, null);
                }
                else
                {
                    var allNode = JSON.Parse(text);
                    var commandsNode = allNode["commands"].AsArray;
                    // Commands are collected into a set, and each one's type is parsed from its
                    // string name.
                    var commands = new HashSet<PatchCommand>();

                    foreach (JSONNode commandNode in commandsNode)
                    {
                        var command = new PatchCommand();
                        command.filePath = (string)commandNode["filePath"];
                        command.command = EnumHelper.Parse<PatchCommand.Command>((string)commandNode["command"]);
                        commands.Add(command);
                    }

                    var patchSummary = new PatchSummary();
                    patchSummary.DownloadUrl = (string)allNode["downloadUrl"];
                    patchSummary.Commands = commands;
                    patchSummary.PatchVersion = (string)allNode["patchVersion"];
                    // patchLength is read as a JSON number and truncated to long; PatchManager
                    // divides downloaded bytes by it for progress.
                    patchSummary.PatchLength = (long)allNode["patchLength"].AsDouble;
                    patchSummary.IsTestPatch = allNode["testPatch"].AsBool;
                    callback(null, patchSummary);
                }
            }, 30f, data, null, 5);
    }

    public void GetLastestPatchVersion(Action<string, string> callback)
    {
        var urlBuilder = new UriBuilder(Server.GetRelativeUrl(getLastestPatchVersionUrl));

        // Only testers add tester=true here; the maintenance pass is not checked.
        if (Player.IsTester)
        {
            if (urlBuilder.Query != null && urlBuilder.Query.Length > 1)
            {
                urlBuilder.Query = urlBuilder.Query.Substring(1) + "&tester=true";
            }
            else
            {
                urlBuilder.Query = "tester=true";
            }
        }

        RequestExecutor.Execute(urlBuilder.ToString(),
            delegate(string error, string text, byte[] bytes)
            {
                if (error != null)
                {
                    callback(error, null);
                }
                else
                {
                    // Returns the raw response body as the version string.
                    callback(null, text);
                }
            }, 30f);
    }

    public void GetServerStatus(string clientPatchVersion, Action<string, ServerStatus, string, string> callback)
    {
        var urlBuilder = new UriBuilder(Server.GetRelativeUrl(getServerStatusUrl));
        var clientPatchVersionParam = GetQueryString("clientPatchVersion", clientPatchVersion);

        if (urlBuilder.Query != null && urlBuilder.Query.Length > 1)
        {
            urlBuilder.Query = urlBuilder.Query.Substring(1) + "&" + clientPatchVersionParam;
        }
        else
        {
            urlBuilder.Query = clientPatchVersionParam;
        }

        RequestExecutor.Execute(urlBuilder.ToString(),
            delegate(string error, string text, byte[] bytes)
            {
                if (error != null)
                {
                    // READY is only a placeholder alongside the error; PatchManager ignores the
                    // status when an error is set.
                    callback(error, ServerStatus.READY, null, null);
                }
                else
                {
                    var jsonNode = JSON.Parse(text);
                    // status must match a ServerStatus name; message and clientVersion feed the
                    // maintenance popup and the bundle version check.
                    var status = EnumHelper.Parse<ServerStatus>((string)jsonNode["status"]);
                    var message = (string)jsonNode["message"];
                    var clientVersion = (string)jsonNode["clientVersion"];
                    callback(null, status, message, clientVersion);
                }
            }, 10f);
    }
}
