/*
 * Stores the current game state as an int in ObscuredPrefs under one key, through a single
 * component that persists across scene loads. Instance finds or creates that component, and Awake
 * destroys any later copy. The static GameState property reads and writes through the instance,
 * and prefs are written to disk when the app pauses.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class GameStateManager: BaseMonoBehaviour
{	
	private const string STATE_KEY = "game_state";	
	
	private GameState gameState
	{
		get
		{
			// Falls back to WorldMap when nothing has been stored yet.
			return (GameState)ObscuredPrefs.GetInt(STATE_KEY, (int)GameState.WorldMap);
		}
		set
		{
			// Only the stored value changes here; OnApplicationPause calls Save to write it to
			// disk.
			ObscuredPrefs.SetInt(STATE_KEY, (int)value);
		}
	}
	
	private static GameStateManager instance;

	public GameStateManager() : base()
	{
	}
	
	public static GameStateManager Instance
	{
		get
		{
			// On first access, an existing scene component is reused; only when none exists is a
			// new GameObject created.
			if (instance == null)
			{
				instance = FindObjectOfType<GameStateManager>();
				if (instance == null)
				{
					GameObject singleton = new GameObject ("GameStateManager");
					instance = singleton.AddComponent<GameStateManager>();
				}
				DontDestroyOnLoad (instance);
			}
			return instance;
		}
	}
	
	void Awake()
	{
		// The first component becomes the instance; any later one destroys its whole GameObject.
		if (instance == null)
		{
			instance = this;
			DontDestroyOnLoad (this);
		}
		else if (instance != this)
		{
			Destroy (this.gameObject);
		}
	}
	
	void OnApplicationPause (bool pauseStatus)
	{
		// Saves only when pausing, not when resuming.
		if (pauseStatus)
		{
			ObscuredPrefs.Save(); 	  // saving to disk
		}
	}
	
	public static GameState GameState
	{
		get
		{
			return Instance.gameState;
		}
		set
		{
			Instance.gameState = value;
		}
	}	
}
