/*
 * Runs HTTP requests as coroutines on a lazily created singleton and reports each result through a
 * Callback of error, text and bytes. Every Execute overload funnels into the byte[] form of
 * _Execute. That method first serves a still-valid cache entry; otherwise it issues a WWW request
 * with a frame-time timeout and repeats only timed-out attempts. When headers are supplied and an
 * ETag is cached, it sends If-None-Match and serves the cached body on a 304. Fresh responses are
 * cached when they carry an ETag or a positive Cache-Control max-age.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using SimpleJSON;
using UnityEngine;

public class RequestExecutor : BaseMonoBehaviour
{
    private static RequestExecutor instance;

    /// <summary>
    /// Creates a GameObject named after the class on first access to host coroutines; OnDestroy
    /// clears the reference, so the next access builds a new one.
    /// </summary>
    public static RequestExecutor Instance
    {
        get
        {
            if (instance == null)
            {
                var go = new GameObject(typeof(RequestExecutor).Name);
                instance = go.AddComponent<RequestExecutor>();
            }

            return instance;
        }
    }

    private void OnDestroy()
    {
        instance = null;
    }

    public static void Execute(string url, Callback callback, float timeout, WWWForm form, Hashtable headers,
        int maxRetrys)
    {
        Instance.StartCoroutine(Instance._Execute(url, callback, timeout, maxRetrys, form, headers));
    }

    public static void Execute(string url, Callback callback, float timeout, byte[] data, Hashtable headers,
        int maxRetrys)
    {
        Instance.StartCoroutine(Instance._Execute(url, callback, timeout, maxRetrys, data, headers));
    }

    /// <summary>
    /// Overloads without a retry count use 3 attempts, except the WWWForm-only form, which makes a
    /// single attempt.
    /// </summary>
    public static void Execute(string url, Callback callback, float timeout, WWWForm form, Hashtable headers)
    {
        Instance.StartCoroutine(Instance._Execute(url, callback, timeout, 3, form, headers));
    }

    public static void Execute(string url, Callback callback, float timeout, byte[] data, Hashtable headers)
    {
        Instance.StartCoroutine(Instance._Execute(url, callback, timeout, 3, data, headers));
    }

    public static void Execute(string url, Callback callback, float timeout, WWWForm form)
    {
        Instance.StartCoroutine(Instance._Execute(url, callback, timeout, 1, form, null));
    }

    public static void Execute(string url, Callback callback, float timeout, Hashtable headers)
    {
        Execute(url, callback, timeout, 3, headers);
    }

    public static void Execute(string url, Callback callback, float timeout, int maxRetry, Hashtable headers)
    {
        byte[] nullData = null;
        Instance.StartCoroutine(Instance._Execute(url, callback, timeout, maxRetry, nullData, headers));
    }

    public static void Execute(string url, Callback callback, float timeout)
    {
        Instance.StartCoroutine(Instance._Execute(url, callback, timeout, 3));
    }

    /// <summary>
    /// Decodes the response into a texture; LoadImage replaces the 1x1 size, and data it cannot
    /// decode reports "cannot load image".
    /// </summary>
    public static void GetImage(string url, Action<string, Texture2D> callback, float timeout = 10)
    {
        Instance.StartCoroutine(Instance._Execute(url, delegate(string error, string text, byte[] bytes)
        {
            if (error != null)
            {
                callback(error, null);
            }
            else
            {
                var texture = new Texture2D(1, 1);

                if (texture.LoadImage(bytes))
                {
                    callback(null, texture);
                }
                else
                {
                    callback("cannot load image", null);
                }
            }
        }, timeout, 3));
    }

    private IEnumerator _Execute(string url, Callback callback, float timeout, int maxRetrys)
    {
        WWWForm form = null;
        return _Execute(url, callback, timeout, maxRetrys, form, null);
    }

    private IEnumerator _Execute(string url, Callback callback, float timeout, int maxRetrys, WWWForm form,
        Hashtable headers)
    {
        // Form fields are sent as the form's encoded body bytes.
        return _Execute(url, callback, timeout, maxRetrys, form != null ? form.data : null, headers);
    }

    private IEnumerator _Execute(string url, Callback callback, float timeout, int maxRetrys, byte[] data,
        Hashtable headers)
    {
        // A still-valid cache entry answers without any request; its bytes are also decoded as
        // UTF-8 for the text argument.
        var cacheKey = GetCacheKey(url);

        if (CacheManager.IsCacheValid(cacheKey))
        {
            var cache = CacheManager.GetBytes(cacheKey);
            Debug.Log("use valid cache for url:" + url);
            callback(null, System.Text.Encoding.UTF8.GetString(cache), cache);
        }
        else
        {
            WWW www = null;
            string error = null;
            var retrys = 0;
            var httpStatus = "200";

            Dictionary<string, string> headersDic = null;
            // Conditional revalidation only happens when headers are given: If-None-Match is added
            // when both the body and its ETag are cached.
            if (headers != null)
            {
                headersDic = new Dictionary<string, string>(headers.Count);

                foreach (DictionaryEntry entry in headers)
                {
                    headersDic.Add(entry.Key.ToString(), entry.Value.ToString());
                }

                var eTagKey = GetETagKey(url);

                if (CacheManager.IsCacheExists(cacheKey) && CacheManager.IsCacheExists(eTagKey))
                {
                    headersDic["If-None-Match"] = CacheManager.GetString(eTagKey);
                }
            }

            Dictionary<string, string> responseHeaders = null;

            do
            {
                var isTimeout = false;
                error = null;
                www = new WWW(url, data, headersDic);
                // The timeout sums Time.deltaTime, so it follows scaled frame time; with a 30
                // second timeout, the attempt ends once the summed frame deltas pass 30.
                var start = 0f;

                while (!www.isDone)
                {
                    start += Time.deltaTime;

                    if (start > timeout)
                    {
                        error = "Request Timedout";
                        isTimeout = true;
                        www.Dispose();
                        break;
                    }

                    yield return null;
                }

                // Any finished response, including HTTP errors, ends the loop; only a timeout
                // reaches the retry below.
                if (!isTimeout)
                {
                    responseHeaders = www.GetResponseHeaders();

                    if (responseHeaders.ContainsKey("STATUS"))
                    {
                        httpStatus = responseHeaders["STATUS"];
                    }

                    if (!string.IsNullOrEmpty(www.error))
                    {
                        error = www.error;

                        // A 304 can surface as an error, so either the STATUS header or the error
                        // text marks it as a success to be served from cache.
                        if (httpStatus.Equals("304") || error.Contains("304"))
                        {
                            error = null;
                            httpStatus = "304";
                        }
                    }

                    break;
                }

                // On the timed-out path the coroutine waits one second and tries again while
                // attempts remain. With maxRetrys 3 there are at most three attempts, and 0 or 1
                // still makes one.
                error = "Request Timedout";
                retrys++;
                yield return new WaitForSeconds(1f);
                Debug.Log("retry request");
            } while (retrys < maxRetrys);

            if (error != null)
            {
                callback(error, null, null);
            }
            else
            {
                if (httpStatus.Equals("304"))
                {
                    Debug.Log("load url:" + url + " from cached");
                    var cache = CacheManager.GetBytes(cacheKey);
                    callback(null, System.Text.Encoding.UTF8.GetString(cache), cache);
                }
                else
                {
                    if (Application.isEditor)
                    {
                        Debug.Log("request url:" + url + " Content-Length: " + www.text.Length * 2);
                    }

                    // max-age is read from Cache-Control; for max-age=60, maxAge becomes 60 and is
                    // passed to CacheManager.Set with the body.
                    var maxAge = 0;

                    if (responseHeaders.ContainsKey("CACHE-CONTROL"))
                    {
                        var cacheControl = responseHeaders["CACHE-CONTROL"];
                        var match = Regex.Match(cacheControl, "max-age=(\\d+)");

                        if (match.Success)
                        {
                            maxAge = int.Parse(match.Groups[1].Value);
                        }
                    }

                    if (www.bytes != null)
                    {
                        string eTag = null;
                        if (responseHeaders.ContainsKey("ETAG"))
                        {
                            eTag = responseHeaders["ETAG"];
                            var eTageKey = GetETagKey(url);
                            CacheManager.Set(eTageKey, eTag, 0);
                        }

                        // The body is cached when an ETag allows revalidation or max-age allows
                        // reuse; the ETag itself is stored with a max age of 0.
                        if (eTag != null || maxAge > 0)
                        {
                            CacheManager.Set(cacheKey, www.bytes, maxAge);
                        }
                    }

                    // Null text or bytes are replaced with empty values, so a success callback on
                    // this path gets no nulls.
                    callback(null, www.text ?? string.Empty, www.bytes ?? new byte[] {});
                }
            }

            www.Dispose();
        }
    }

    /// <summary>
    /// Cache and ETag entries are keyed by the full URL, query included, with different suffixes.
    /// </summary>
    private static string GetCacheKey(string url)
    {
        return url + "_cache";
    }

    private static string GetETagKey(string url)
    {
        return url + "_etag";
    }

    /// <summary>
    /// error is null on success; bytes defaults to null for callers that pass only text.
    /// </summary>
    public delegate void Callback(string error, string text, byte[] bytes = null);
}
