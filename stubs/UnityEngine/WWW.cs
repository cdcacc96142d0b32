// Stand-in for Unity 4's UnityEngine.WWW and WWWForm, doing real HTTP with System.Net.Http in the
// background (GET without data, POST with it); file:// URLs read the file. EngineHost.Step waits (real
// time, up to EngineHost.WwwWaitSeconds) for requests in flight, so frame-counted timeouts don't fire
// only because frames run faster than real time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWWForm
    {
        readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();

        public void AddField(string fieldName, string value)
        {
            fields.Add(new KeyValuePair<string, string>(fieldName, value ?? ""));
        }

        public void AddField(string fieldName, int i)
        {
            AddField(fieldName, i.ToString());
        }

        /// <summary>application/x-www-form-urlencoded body: key=value pairs joined by '&amp;'.</summary>
        public byte[] data
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (KeyValuePair<string, string> kv in fields)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append('&');
                    }
                    sb.Append(WebUtility.UrlEncode(kv.Key)).Append('=').Append(WebUtility.UrlEncode(kv.Value));
                }
                return Encoding.UTF8.GetBytes(sb.ToString());
            }
        }
    }

    public sealed class WWW : IDisposable
    {
        static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false });
        static readonly List<WWW> inFlight = new List<WWW>();
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        readonly Task task;
        readonly string requestUrl;
        byte[] body = new byte[0];
        string errorText;
        string headerText = "";
        volatile bool finished;

        public WWW(string url) : this(url, null, null)
        {
        }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            requestUrl = url;
            lock (inFlight)
            {
                inFlight.Add(this);
            }
            task = Task.Run(() => Run(url, postData, headers));
        }

        async Task Run(string url, byte[] postData, Dictionary<string, string> headers)
        {
            try
            {
                Uri uri;
                if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
                {
                    errorText = "Unsupported URL";
                }
                else if (uri.IsFile)
                {
                    string path = uri.LocalPath;
                    if (File.Exists(path))
                    {
                        body = File.ReadAllBytes(path);
                    }
                    else
                    {
                        errorText = "Couldn't open file " + path;
                    }
                }
                else
                {
                    await Send(uri, postData, headers);
                }
            }
            catch (Exception e)
            {
                errorText = cancel.IsCancellationRequested ? "Aborted" : Describe(e);
            }
            finally
            {
                finished = true;
                lock (inFlight)
                {
                    inFlight.Remove(this);
                }
            }
        }

        async Task Send(Uri uri, byte[] postData, Dictionary<string, string> headers)
        {
            using (HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, uri))
            {
                if (postData != null)
                {
                    request.Content = new ByteArrayContent(postData);
                    request.Content.Headers.TryAddWithoutValidation("Content-Type", "application/x-www-form-urlencoded");
                }
                if (headers != null)
                {
                    foreach (KeyValuePair<string, string> h in headers)
                    {
                        if (request.Content != null && h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase))
                        {
                            request.Content.Headers.Remove(h.Key);
                            request.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                        else
                        {
                            request.Headers.TryAddWithoutValidation(h.Key, h.Value);
                        }
                    }
                }
                using (HttpResponseMessage response = await client.SendAsync(request, cancel.Token))
                {
                    body = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                    int code = (int)response.StatusCode;
                    StringBuilder sb = new StringBuilder();
                    sb.Append("HTTP/").Append(response.Version.Major).Append('.').Append(response.Version.Minor)
                        .Append(' ').Append(code).Append(' ').Append(response.ReasonPhrase).Append("\r\n");
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Headers)
                    {
                        sb.Append(h.Key).Append(": ").Append(string.Join(", ", h.Value)).Append("\r\n");
                    }
                    foreach (KeyValuePair<string, IEnumerable<string>> h in response.Content.Headers)
                    {
                        sb.Append(h.Key).Append(": ").Append(string.Join(", ", h.Value)).Append("\r\n");
                    }
                    headerText = sb.ToString();
                    if (code >= 400)
                    {
                        errorText = code + " " + response.ReasonPhrase;
                    }
                }
            }
        }

        static string Describe(Exception e)
        {
            while (e.InnerException != null && (e is HttpRequestException || e is AggregateException))
            {
                e = e.InnerException;
            }
            return e.Message;
        }

        /// <summary>Blocks (real time, capped) until every request in flight has finished.</summary>
        internal static void WaitForRequestsInFlight()
        {
            Task[] tasks;
            lock (inFlight)
            {
                tasks = new Task[inFlight.Count];
                for (int i = 0; i < tasks.Length; i++)
                {
                    tasks[i] = inFlight[i].task;
                }
            }
            if (tasks.Length > 0)
            {
                try
                {
                    Task.WaitAll(tasks, TimeSpan.FromSeconds(EngineHost.WwwWaitSeconds));
                }
                catch (AggregateException)
                {
                }
            }
        }

        internal static void AbortAll()
        {
            WWW[] all;
            lock (inFlight)
            {
                all = inFlight.ToArray();
            }
            foreach (WWW w in all)
            {
                w.Dispose();
            }
        }

        public bool isDone
        {
            get { return finished; }
        }

        /// <summary>Null on success; "404 Not Found"-style text on an HTTP error status, else the transport error.</summary>
        public string error
        {
            get { return finished ? errorText : null; }
        }

        public byte[] bytes
        {
            get { return finished ? body : new byte[0]; }
        }

        public string text
        {
            get
            {
                byte[] b = bytes;
                int skip = b.Length >= 3 && b[0] == 0xEF && b[1] == 0xBB && b[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(b, skip, b.Length - skip);
            }
        }

        /// <summary>The raw response header block (status line first), which WWWExtensions reads.</summary>
        internal string responseHeadersString
        {
            get { return finished ? headerText : ""; }
        }

        /// <summary>A new texture that LoadImage was given the body.</summary>
        public Texture2D texture
        {
            get
            {
                Texture2D t = new Texture2D(2, 2);
                t.LoadImage(bytes);
                return t;
            }
        }

        public AudioClip GetAudioClip(bool threeD, bool stream)
        {
            // Both arguments are ignored, and the clip holds no audio, only a name taken from the
            // URL. Unity's GetAudioClip builds the clip from the downloaded bytes.
            AudioClip clip = new AudioClip();
            clip.name = Path.GetFileNameWithoutExtension(requestUrl);
            return clip;
        }

        public static WWW LoadFromCacheOrDownload(string url, int version)
        {
            // The version is ignored and nothing is cached, so every call downloads again. Unity
            // keeps the download in its cache under that version and reuses it.
            return new WWW(url);
        }

        public void Dispose()
        {
            if (!finished)
            {
                cancel.Cancel();
            }
        }
    }
}
