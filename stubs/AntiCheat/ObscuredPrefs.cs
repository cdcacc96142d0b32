// Stand-in for CodeStage Anti-Cheat Toolkit's ObscuredPrefs: a key store of its own, apart from PlayerPrefs, kept
// unencrypted as JSON in Application.persistentDataPath and written on every change.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace CodeStage.AntiCheat.ObscuredTypes
{
	public static class ObscuredPrefs
	{
		const string FileName = "obscuredprefs.json";

		static string loadedFrom;
		static Dictionary<string, string> values;

		/// <summary>The store of the current persistentDataPath; a new path gives that folder's own store.</summary>
		static Dictionary<string, string> Store
		{
			get
			{
				string path = Path.Combine(Application.persistentDataPath, FileName);
				if (values == null || path != loadedFrom)
				{
					loadedFrom = path;
					values = File.Exists(path)
						? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path))
						: new Dictionary<string, string>();
				}
				return values;
			}
		}

		static void Put(string key, string value)
		{
			Store[key] = value;
			Save();
		}

		static bool TryGet(string key, out string value)
		{
			return Store.TryGetValue(key, out value);
		}

		public static bool HasKey(string key)
		{
			return Store.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			if (Store.Remove(key)) Save();
		}

		public static void Save()
		{
			var store = Store;
			string folder = Path.GetDirectoryName(loadedFrom);
			if (folder != "") Directory.CreateDirectory(folder);
			File.WriteAllText(loadedFrom, JsonSerializer.Serialize(store));
		}

		public static void SetString(string key, string value)
		{
			Put(key, value);
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			string s;
			return TryGet(key, out s) ? s : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Put(key, value.ToString(CultureInfo.InvariantCulture));
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			string s;
			int v;
			return TryGet(key, out s) && int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}

		public static void SetLong(string key, long value)
		{
			Put(key, value.ToString(CultureInfo.InvariantCulture));
		}

		public static long GetLong(string key)
		{
			return GetLong(key, 0);
		}

		public static long GetLong(string key, long defaultValue)
		{
			string s;
			long v;
			return TryGet(key, out s) && long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}

		public static void SetFloat(string key, float value)
		{
			Put(key, value.ToString("R", CultureInfo.InvariantCulture));
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			string s;
			float v;
			return TryGet(key, out s) && float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : defaultValue;
		}

		public static void SetBool(string key, bool value)
		{
			Put(key, value ? "1" : "0");
		}

		public static bool GetBool(string key)
		{
			return GetBool(key, false);
		}

		public static bool GetBool(string key, bool defaultValue)
		{
			string s;
			return TryGet(key, out s) ? s == "1" : defaultValue;
		}
	}
}
