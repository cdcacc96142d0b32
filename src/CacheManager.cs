/*
 * Keeps a disk cache of values, each encrypted with AES into its own file under the app's
 * persistent data folder, plus an encrypted index that maps each cache key to its expiry time.
 * Every public static entry point goes through the single instance and calls Init first, which
 * lazily loads the index from disk or starts it empty. Set, Remove, ClearAll and ClearExpires
 * change both the files and the index, then call SaveKeys to rewrite the index. File names and
 * encryption both use the current player's salt, so the same key gives a different file per salt.
 * Expired or idle entries are removed whenever the app is paused.
 */
using UnityEngine;
using System;
using System.IO;
using Serialization;
using System.Collections.Generic;
using Common.Cryptography;
using CodeStage.AntiCheat.ObscuredTypes;

public class CacheManager : DynamicSingleton<CacheManager>
{
	/// <summary>
	/// Read back as a plain string through Password and used, with Salt and IV, for every encrypt
	/// and decrypt of cache files and of the index.
	/// </summary>
	public ObscuredString password;
    public ObscuredString iv;
    
	/// <summary>
	/// 60*60*24*30 = 2,592,000 seconds; ClearExpires deletes any file last written longer ago than
	/// this, whatever expiry it has in the index.
	/// </summary>
	public const int MAX_IDLE_TIME_SECONDS = 60 * 60 * 24 * 30;		// 30 days

	/// <summary>
	/// The index is stored through GetCacheFilepath like any other key, so its file name is also
	/// derived from the salt.
	/// </summary>
	public const string KEYS_STORE_FILENAME = "xWPq7aj3";
	public const string cacheDir = "cache";
	/// <summary>
	/// Maps each cache key to its expiry in UTC ticks, or to long.MinValue when no lifetime was
	/// given; it stays null until Init has run.
	/// </summary>
	private Dictionary<string, long> keys;
    private bool init;

    public CacheManager()
    {
    }

	/// <summary>
	/// Runs once per instance: it makes sure the cache folder exists, then loads the index from its
	/// encrypted file, or starts an empty one when there is no file.
	/// </summary>
	private void Init()
	{
        if (!init) 
        {
            string cacheDir = Application.persistentDataPath + "/" + CacheManager.cacheDir;
            if (!File.Exists(cacheDir))
            {
                Directory.CreateDirectory(cacheDir);
            }
            string keysFilepath = GetCacheFilepath(KEYS_STORE_FILENAME);
            if (File.Exists(keysFilepath))
            {
                string json = AES.DecryptFile(keysFilepath, Password, Salt, IV);
                keys = UnitySerializer.JSONDeserialize<Dictionary<string, long>>(json);
            }
            else 
            {
                keys = new Dictionary<string, long>();
            }
            init = true;
        }
	}
	
	public static void ClearExpires()
	{
		DynamicSingleton<CacheManager>.Instance.Init();
		long curTimestamp = DateTime.UtcNow.Ticks;
		// Iterates over a copy of the keys, because entries are removed from the dictionary inside
		// the loop, and changing a Dictionary while enumerating it throws.
		List<string> keys = new List<string>(DynamicSingleton<CacheManager>.Instance.keys.Keys);
		bool changed = false;
		foreach (string key in keys)
		{
			string filepath = GetCacheFilepath(key);
			long expires = DynamicSingleton<CacheManager>.Instance.keys[key];
			if (File.Exists(filepath))
			{
				// The expires > 0 test skips long.MinValue entries, so those age out only by the
				// idle rule. For example, a file last written 31 days ago is deleted even with a
				// future expiry.
				if ((expires > 0 && curTimestamp > expires)
					|| curTimestamp > File.GetLastWriteTimeUtc(filepath).AddSeconds(CacheManager.MAX_IDLE_TIME_SECONDS).Ticks)
				{
					File.Delete(filepath);
					DynamicSingleton<CacheManager>.Instance.keys.Remove(key);
					changed = true;
				}
			}
			else
			{
				// An index entry whose file is gone is dropped.
				DynamicSingleton<CacheManager>.Instance.keys.Remove(key);
				changed = true;
			}
		}
		// The index file is rewritten only when at least one entry was removed.
		if (changed)
		{
			SaveKeys();
		}
	}
	
	public static void ClearAll()
	{
		DynamicSingleton<CacheManager>.Instance.Init();
		List<string> keys = new List<string>(DynamicSingleton<CacheManager>.Instance.keys.Keys);
		foreach (string key in keys)
		{
			string filepath = GetCacheFilepath(key);
			if (File.Exists(filepath))
			{
				File.Delete(filepath);
			}
		}
        // The index is emptied only after the files are deleted, because their paths are worked
        // out from these keys.
        DynamicSingleton<CacheManager>.Instance.keys.Clear();
	    SaveKeys();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Runs only on pause, not on resume.
        if (pauseStatus)
        {
            CacheManager.ClearExpires();
        }
    }

    private static string Password
    {
        get { return (string)DynamicSingleton<CacheManager>.Instance.password; }
    }

    private static string Salt
    {
        get { return Player.Instance.Salt; }
    }

    private static string IV
    {
        get { return (string)DynamicSingleton<CacheManager>.Instance.iv; }
    }

    private static string GetCacheFilepath(string key)
    {
        // Result is persistentDataPath/cache/ followed by a token from the key and the player's
        // salt, with invalid file name characters removed.
        return Application.persistentDataPath + "/" + CacheManager.cacheDir + "/" + CleanFileName(TokenGenerator.Generate(key, Salt));
    }

    private static string CleanFileName(string filename)
    {
        // Splitting on the invalid characters and joining the pieces removes them, e.g. "a/b:c"
        // becomes "abc".
        return string.Concat(filename.Split(Path.GetInvalidFileNameChars(), StringSplitOptions.RemoveEmptyEntries));
    }

    public static void Set(string key, string value, int lifeTimeSeconds = 0)
    {
        // The string is stored as its UTF-8 bytes.
        Set(key, System.Text.Encoding.UTF8.GetBytes(value), lifeTimeSeconds);
    }

	public static void Set(string key, byte[] value, int lifeTimeSeconds = 0)
	{
		DynamicSingleton<CacheManager>.Instance.Init();
		string filepath = GetCacheFilepath(key);
        AES.EncryptToFile(filepath, value, Password, Salt, IV);
		// Entries with no lifetime get long.MinValue, which is never a valid expiry. For example,
		// lifeTimeSeconds = 3600 stores UtcNow plus 36,000,000,000 ticks instead.
		DynamicSingleton<CacheManager>.Instance.keys[key] = long.MinValue;
		if (lifeTimeSeconds > 0)
		{
			DynamicSingleton<CacheManager>.Instance.keys[key] = DateTime.UtcNow.AddSeconds(lifeTimeSeconds).Ticks;
		}
		// The index is saved on every Set, even when the key was already in it.
		SaveKeys();
	}
	
	public static void Remove(string key)
	{
		DynamicSingleton<CacheManager>.Instance.Init();
		// An unknown key does nothing and does not save the index.
		if (DynamicSingleton<CacheManager>.Instance.keys.ContainsKey(key))
		{
			string filepath = GetCacheFilepath(key);
			if (File.Exists(filepath))
			{
				File.Delete(filepath);
			}
			DynamicSingleton<CacheManager>.Instance.keys.Remove(key);
			SaveKeys();
		}
	}

    private static void SaveKeys()
    {
		// SaveKeys does not call Init, so each caller runs Init before it to make sure keys is
		// loaded.
		string filepath = GetCacheFilepath(KEYS_STORE_FILENAME);
        
        string json = UnitySerializer.JSONSerialize(DynamicSingleton<CacheManager>.Instance.keys);
        AES.EncryptToFile(filepath, json, Password, Salt, IV);
	}

	public static bool TryGet(string key, out string cache)
	{
		DynamicSingleton<CacheManager>.Instance.Init();
		cache = null;
        
		string filepath = GetCacheFilepath(key);
		// A value is read only when the key is in the index and its file exists; otherwise cache
		// stays null.
		if (IsCacheExists(key, filepath))
		{
			cache = AES.DecryptFile(filepath, Password, Salt, IV);
			return true;
		}
		return false;
	}
    public static bool TryGet(string key, out byte[] cache)
    {
        DynamicSingleton<CacheManager>.Instance.Init();
        cache = null;

        string filepath = GetCacheFilepath(key);
        if (IsCacheExists(key, filepath) && File.Exists(filepath))
        {
            cache = AES.DecryptFileToBytes(filepath, Password, Salt, IV);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Returns null when the key has no cached value.
    /// </summary>
    public static string GetString(string key)
    {
        string result;
        TryGet(key, out result);
        return result;
    }

    public static byte[] GetBytes(string key)
    {
        byte[] result;
        TryGet(key, out result);
        return result;
    }

    public static bool IsCacheExists(string key)
	{
		return IsCacheExists(key, GetCacheFilepath(key));
	}
	
	private static bool IsCacheExists(string key, string cacheFile)
	{
		DynamicSingleton<CacheManager>.Instance.Init();
		// Both the index entry and the file must be present; a file without an index entry counts
		// as missing.
		return DynamicSingleton<CacheManager>.Instance.keys.ContainsKey(key) && File.Exists(cacheFile);
	}

	public static bool IsCacheValid(string key)
	{
		string cacheFile = GetCacheFilepath(key);
		if (IsCacheExists(key, cacheFile))
		{
			long expires = DynamicSingleton<CacheManager>.Instance.keys[key];
			// Compares the stored expiry with the current UTC ticks, so an entry stored with no
			// lifetime (long.MinValue) never counts as valid.
			return expires > DateTime.UtcNow.Ticks;
		}
		return false;
	}
}
