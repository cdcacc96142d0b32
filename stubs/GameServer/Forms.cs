// Plain stand-in for the game's server (not the real service): reading a request (path, query, url-encoded
// form, the user id of the Basic Authorization header, whose token is not checked), writing an answer, and
// the encryption of the fields the client decrypts, through the project's own AES class.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using Common.Cryptography;

/// <summary>One request: route (first path segment), the rest of the path, query and form fields.</summary>
public sealed class Request
{
    private readonly Dictionary<string, List<string>> fields = new Dictionary<string, List<string>>(StringComparer.Ordinal);

    public string Route { get; private set; }
    public string[] Path { get; private set; }
    /// <summary>The id before the colon of "Authorization: Basic b64(id:token)"; null without the header.</summary>
    public string UserId { get; private set; }

    public static Request Read(HttpListenerRequest http)
    {
        Request request = new Request();
        string[] segments = http.Url.AbsolutePath.Trim('/').Split('/');
        request.Route = segments[0];
        request.Path = new string[segments.Length - 1];
        Array.Copy(segments, 1, request.Path, 0, request.Path.Length);
        request.AddFields(http.Url.Query.TrimStart('?'));
        if (http.HasEntityBody)
        {
            using (StreamReader reader = new StreamReader(http.InputStream, Encoding.UTF8))
            {
                request.AddFields(reader.ReadToEnd());
            }
        }
        string auth = http.Headers["Authorization"];
        if (auth != null && auth.StartsWith("Basic ", StringComparison.Ordinal))
        {
            try
            {
                string pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6)));
                int colon = pair.IndexOf(':');
                request.UserId = colon < 0 ? pair : pair.Substring(0, colon);
            }
            catch (FormatException)
            {
            }
        }
        return request;
    }

    private void AddFields(string encoded)
    {
        foreach (string pair in encoded.Split('&'))
        {
            if (pair.Length == 0)
            {
                continue;
            }
            int eq = pair.IndexOf('=');
            string key = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq));
            string value = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
            List<string> list;
            if (!fields.TryGetValue(key, out list))
            {
                list = new List<string>();
                fields[key] = list;
            }
            list.Add(value);
        }
    }

    public bool Has(string name)
    {
        return fields.ContainsKey(name);
    }

    public string Field(string name)
    {
        List<string> list;
        return fields.TryGetValue(name, out list) ? list[0] : null;
    }

    /// <summary>Every value of a repeated field (giftBoxIds, consumings), in order.</summary>
    public List<string> All(string name)
    {
        List<string> list;
        return fields.TryGetValue(name, out list) ? list : new List<string>();
    }

    public int Int(string name, int fallback = 0)
    {
        int value;
        return int.TryParse(Field(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : fallback;
    }

    public long Long(string name)
    {
        long value;
        return long.TryParse(Field(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
    }

    public float Float(string name)
    {
        float value;
        return float.TryParse(Field(name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0f;
    }

    /// <summary>The integer after the route, as in "/stageDetails/12".</summary>
    public int PathInt()
    {
        int value;
        return Path.Length > 0 && int.TryParse(Path[0], out value) ? value : 0;
    }

    /// <summary>The values of fields name[0], name[1], ... (or name[0].suffix ...), until one is missing.</summary>
    public List<string> Indexed(string name, string suffix = "")
    {
        List<string> values = new List<string>();
        for (int i = 0; Has(name + "[" + i + "]" + suffix); i++)
        {
            values.Add(Field(name + "[" + i + "]" + suffix));
        }
        return values;
    }
}

/// <summary>An answer: JSON, an errorCode body, plain bytes or nothing.</summary>
public sealed class Reply
{
    private int status = 200;
    private string contentType = "application/json";
    private byte[] body = new byte[0];
    private JsonNode json;

    public static Reply Json(JsonNode node)
    {
        return new Reply { json = node, body = Encoding.UTF8.GetBytes(node.ToJsonString()) };
    }

    /// <summary>The answer with a field added: a JSON object takes it, an empty answer becomes one; other
    /// answers stay as they are.</summary>
    public Reply With(string name, string value)
    {
        JsonObject target = json as JsonObject ?? (status == 200 && body.Length == 0 ? new JsonObject() : null);
        if (target != null)
        {
            target[name] = value;
            return Json(target);
        }
        return this;
    }

    /// <summary>The client reads errorCode from any body; the status stays 200 because the engine's WWW
    /// turns an error status into a network error.</summary>
    public static Reply Error(string errorCode)
    {
        return Json(new JsonObject { ["errorCode"] = errorCode });
    }

    public static Reply Empty()
    {
        return new Reply { contentType = "text/plain" };
    }

    public static Reply Text(string text)
    {
        return new Reply { contentType = "text/plain", body = Encoding.UTF8.GetBytes(text) };
    }

    public static Reply Bytes(byte[] bytes, string contentType)
    {
        return new Reply { contentType = contentType, body = bytes };
    }

    public static Reply NotFound()
    {
        return new Reply { status = 404, contentType = "text/plain" };
    }

    public void Write(HttpListenerResponse response)
    {
        response.StatusCode = status;
        response.ContentType = contentType;
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body, 0, body.Length);
        response.OutputStream.Close();
    }
}

public sealed partial class GameServer
{
    /// <summary>The user's salt as the client's UserSaltGenerator makes it: the user id hashed with the
    /// server salt.</summary>
    private string UserSalt(string userId)
    {
        return TokenGenerator.Generate(userId, settings.Salt);
    }

    /// <summary>A field the client decrypts with Player.Decrypt: base64 of AES(secret, user salt, iv) over the JSON.</summary>
    private string EncryptForUser(string userId, JsonNode node)
    {
        return Convert.ToBase64String(Encrypt(Encoding.UTF8.GetBytes(node.ToJsonString()), UserSalt(userId)));
    }

    /// <summary>What Server.Decrypt reads: AES(secret, server salt, iv).</summary>
    private byte[] EncryptWithServerKey(byte[] data)
    {
        return Encrypt(data, settings.Salt);
    }

    /// <summary>The project's AES writes ciphertext only to a file, so it goes through a scratch file.</summary>
    private byte[] Encrypt(byte[] data, string salt)
    {
        string scratch = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-server-" + Guid.NewGuid().ToString("N"));
        try
        {
            AES.EncryptToFile(scratch, data, settings.Secret, salt, settings.Iv);
            return File.ReadAllBytes(scratch);
        }
        finally
        {
            File.Delete(scratch);
        }
    }

    /// <summary>Adds the encrypted form of node under name.</summary>
    private void PutEncrypted(JsonObject target, string name, string userId, JsonNode node)
    {
        target[name] = EncryptForUser(userId, node);
    }
}
