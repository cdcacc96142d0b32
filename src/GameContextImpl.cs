/*
 * Holds one game session's state on a component attached to its own GameObject: treasures, game,
 * player and enemy data, pending drops, and a lazily created string-keyed bag of values. Saving
 * serializes that object's tree, writes it encrypted under persistent storage, and stores a hash
 * of the written file in obscured prefs. Loading recomputes the file's hash and decrypts and
 * rebuilds the tree only when it equals the stored hash, then hands the rebuilt context to a
 * callback.
 */
using System.Collections.Generic;
using System;
using System.IO;

[Serializable]
[SerializeAll]
public class GameContextImpl : BaseMonoBehaviour, GameContext
{
	int treasures;

	GameData gameData;

	PlayerData playerData;

	EnemyData enemyData;

	List<WillDropItem> willDropItems;

	/// <summary>
	/// Created on first SetValue; until then every reader treats the bag as empty.
	/// </summary>
	private Dictionary<string, object> context;
	
	public GameContextImpl () {}

	public static GameContext Create(string name = "GameContext") {
		var obj = new UnityEngine.GameObject(name);
		return obj.AddComponent<GameContextImpl> ();
	}

	public int Treasures {
		get {
			return treasures;
		}
		set {
			treasures = value;
		}
	}
	
	public List<WillDropItem> WillDropItems {
		get {
			if(willDropItems == null)
			{
				willDropItems = new List<WillDropItem>();
			}
			return willDropItems;
		}
		set {
			willDropItems = value;
		}
	}

	public void SetValue(string key, object value)
	{
		if (context == null) {
			context = new Dictionary<string, object> ();
		}
		context [key] = value;
	}

	public bool Remove(string key) {
		return context != null && context.Remove (key);
	}
	
	public T GetValue<T>(string key, T defaultValue = default(T))
	{
		if (context != null && context.ContainsKey(key))
		{
			// Casting the stored object to T throws InvalidCastException if it is not a T.
			return (T) context[key];
		}
		return defaultValue;
	}
	
	public bool ContainsKey(string key)
	{
		return context != null && context.ContainsKey(key);
	}
	
	public bool TryGetValue<T>(string key, out T value)
	{
		value = default(T);
		if (ContainsKey(key))
		{
			// ContainsKey has just confirmed the key, so this returns the stored value rather than
			// the default.
			value = GetValue(key, default(T));
			return true;
		}
		return false;
	}
	
	public GameData GameData {
		get {
			return gameData;
		}
		set {
			gameData = value;
		}
	}

	public PlayerData PlayerData {
		get {
			return playerData;
		}
		set {
			playerData = value;
		}
	}

	public EnemyData EnemyData {
		get {
			return enemyData;
		}
		set {
			enemyData = value;
		}
	}

	public void SaveToFile (string filename)
	{
		var data = LevelSerializer.SaveObjectTree (gameObject);
		var filepath = GetFilepath (filename);
		Player.EncryptToFile (filepath, data);

		// Hashed after writing, so the stored checksum covers the encrypted bytes that
		// LoadFromFile checks.
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.SetString(Keys.GameContextChecksumKey, TokenGenerator.CreateHashFromFile(filepath));
		CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.Save();
	}

	public static bool SaveFileExists(string filename)
	{
		return File.Exists (GetFilepath (filename));
	}
	
	private static string GetFilepath (string filename)
	{
		// For example, "save.dat" becomes persistentDataPath/save.dat where the separator is a
		// slash.
		return UnityEngine.Application.persistentDataPath + Path.DirectorySeparatorChar + filename;
	}
	
	public static void DeleteSaveFile(string filename)
	{
		File.Delete (GetFilepath (filename));
	}

	public static void LoadFromFile (string filename, Action<GameContext> callback)
	{
		var gameContextChecksum = CodeStage.AntiCheat.ObscuredTypes.ObscuredPrefs.GetString(Keys.GameContextChecksumKey);
		var filepath = GetFilepath (filename);
		var checksum = TokenGenerator.CreateHashFromFile(filepath);
		// On a mismatch only a warning is logged, and the callback is never invoked.
		if(gameContextChecksum.Equals(checksum))
		{
			var data = Player.DecryptFileToBytes (filepath);
			// The callback receives the GameContext component found on the rebuilt root object.
			LevelSerializer.LoadObjectTree (data, loader =>
			                                callback (loader.rootObject.GetInterfaceComponent<GameContext>()));
		}
		else
		{
			UnityEngine.Debug.LogWarning("game context file get modified!");
		}
	}
}
