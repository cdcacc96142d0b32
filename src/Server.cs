/*
 * Provides one persistent Server component that holds the base URL and the decryption settings,
 * reads obscured preferences, and keeps a clock anchored to the last known server time. Instance
 * finds an existing Server in the scene or instantiates the "Server" prefab from Resources, and
 * the static helpers all go through it. Awake starts speed hack detection; once that fires,
 * CurrentTimeMillis stops advancing and returns the last anchored server time.
 */
using CodeStage.AntiCheat.Detectors;
using CodeStage.AntiCheat.ObscuredTypes;
using Common.Cryptography;
using System;
using UnityEngine;

public class Server : BaseMonoBehaviour
{
    public string baseUrl;

    public ObscuredString secret;
    public ObscuredString salt;
    public ObscuredString iv;

    private static bool speedHack;
    
    // singleton implementation.
    public static Server Instance
    {
        get
        {
            if (instance == null)
            {
                // try to find any instance exists.
                instance = FindObjectOfType(typeof(Server)) as Server;

                // if we did not find anyone, follow the standard singleton's way: instantiate it.
                if (instance == null)
                {
                    GameObject prefab = Resources.Load<GameObject>(prefabResource);
                    var go = Instantiate(prefab) as GameObject;
                    instance = go.GetComponent<Server>();
                }
            }

            return instance;
        }
    }

    public static int GetInt(string key, int defaultValue)
    {
        return ObscuredPrefs.GetInt(key, defaultValue);
    }

    /// <summary>
    /// The configured value has a floor of 3: a missing key gives 10, and a stored 2 gives 3.
    /// </summary>
    public static int BatonMaxLevel
    {
        get
        {
            int maxLevelConfig = GetInt(Keys.BatonMaxLevelKey, 10);
            return maxLevelConfig < 3 ? 3 : maxLevelConfig;
        }
    }

    private static string prefabResource = "Server";
    
    private static Server instance;
    private static long lastSystemTicks = -1L;
    private static long lastServerTime = -1L;

    private void Awake()
    {
        SpeedHackDetector.StartDetection(SpeedHackDetect);
        // Keeps the object across scene loads, so Instance keeps pointing at a live component.
        DontDestroyOnLoad(this);
    }

    private void SpeedHackDetect()
    {
        speedHack = true;
        Debug.LogWarning("Speed hack detected!");
    }

    /// <summary>
    /// Both overloads decrypt with AES, using the secret, salt and IV fields read through Instance.
    /// </summary>
    public static byte[] Decrypt(byte[] bytes)
    {
        return AES.DecryptToBytes(bytes, Secret, Salt, IV);
    }

    public static string Decrypt(string cipherText)
    {
        return AES.Decrypt(cipherText, Secret, Salt, IV);
    }

    public static string Secret
    {
        get { return Instance.secret; }
    }

    public static string Salt
    {
        get { return Instance.salt; }
    }

    public static string IV
    {
        get { return Instance.iv; }
    }

    public static string GetRelativeUrl(String url)
    {
        return Instance.baseUrl + url;
    }

    /// <summary>
    /// Anchors the clock by storing the server time together with the local UTC tick count at that
    /// moment.
    /// </summary>
    public static void SetLastServerTime(long serverTime)
    {
        lastServerTime = serverTime;
        lastSystemTicks = DateTime.UtcNow.Ticks;
    }

    /// <summary>
    /// Returns the anchored server time plus the local time elapsed since anchoring. A server time
    /// of 1,000,000 ms anchored 2.5 s ago gives 1,002,500. With no anchor yet, DateTimeUtils.Millis
    /// and the current ticks become the anchor first.
    /// </summary>
    public static long CurrentTimeMillis
    {
        get
        {
            if (lastServerTime == -1L)
            {
                lastServerTime = DateTimeUtils.Millis;
                lastSystemTicks = DateTime.UtcNow.Ticks;
            }

            if (!speedHack)
            {
                long elapsedTicks = DateTime.UtcNow.Ticks - lastSystemTicks;
                long elapsedTime = elapsedTicks / TimeSpan.TicksPerMillisecond;

                var ret = lastServerTime + elapsedTime;
                return ret;
            }
            else
            {
                return lastServerTime;
            }
        }
    }
}
