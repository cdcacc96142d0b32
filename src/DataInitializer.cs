/*
 * Provides the battle's GameContext and announces it as the data-initialized event. Start reuses a
 * GameContext already in the scene. Otherwise it loads the saved one when persistence is on and a
 * save exists, or builds a fresh one from the scene's builders. It then waits waitTime seconds and
 * triggers itself, since this class is its own event whose data is the context. On game over the
 * context is saved or deleted, and it is also saved when the application pauses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class GenreConfiguration {
	public Genre WinnerGenre;
	public Genre LoserGenre;
	public ObscuredFloat DamageScale;
}

public class DataInitializer : Singleton<DataInitializer>, Factory<BandExplorer>, BandExplorer, IEventListener, IEvent {
	public bool persistance;
	public float waitTime;

	public GenreConfiguration[] genreConfigurations;

	private GameContext gameContext;
	private bool isInit = false;

	public GameContext GameContext {
		get {
			return this.gameContext;
		}
	}

	public bool IsInit {
		get {
			return this.isInit;
		}
	}

	public string GetName () {
		return Events.Data_Initialized.ToString ();
	}

	public object GetData () {
		return gameContext;
	}

	public void DeleteSaved () {
		GameContextImpl.DeleteSaveFile (Keys.GameContextFilename);
	}

	public void SaveGameContext () {
		if (persistance) {
			gameContext.SaveToFile (Keys.GameContextFilename);
		}
	}

	public bool HandleEvent (IEvent evt) {
		// The game-over data says whether to keep the battle; a discarded world-boss battle still
		// keeps its save file.
		bool keepData = (bool)evt.GetData ();
		if (keepData) {
			SaveGameContext ();
		} else {
			if (!gameContext.EnemyData.IsWorldBoss) {
				DeleteSaved ();
			}
		}
		return false;
	}

	/// <summary>
	/// Acts as its own factory, exposing the player's key, baton and characters from the context.
	/// </summary>
	public BandExplorer Get () {
		return this;
	}

	public PhantomKey PhantomKey {
		get {
			return gameContext.PlayerData.PhantomKey;
		}
	}
	
	public Baton Baton {
		get {
			return gameContext.PlayerData.Baton;
		}
	}
	
	public Dictionary<MusicalInstrument, Character> Characters {
		get {
			return gameContext.PlayerData.Characters;
		}
	}

	private IEnumerator Start () {
		EventManager.instance.AddListener (this, Events.GameOver);
		gameContext = FindObjectOfInterface<GameContext> ();
		if (gameContext == null) {
			if (persistance && (GameContextImpl.SaveFileExists (Keys.GameContextFilename))) {
				// The context is assigned through a callback, so the loop below waits frame by
				// frame until it is set.
				GameContextImpl.LoadFromFile (Keys.GameContextFilename, (GameContext obj) => this.gameContext = obj);
			} else {
				GameDataBuilder gameDataBuilder = FindObjectOfInterface<GameDataBuilder> ();
				PlayerDataBuilder playerDataBuilder = FindObjectOfInterface<PlayerDataBuilder> ();
				EnemyDataBuilder enemyDataBuilder = FindObjectOfInterface<EnemyDataBuilder> ();
				
				gameContext = SceneLoader.InitializeGame (GameContextImpl.Create ("GameContext"), 
					playerDataBuilder, gameDataBuilder, enemyDataBuilder, InventoryFactory.Instance.Get(), null, false);
			}
			while (gameContext == null) {
				yield return null;
			}
		}
		isInit = true;
		yield return new WaitForSeconds (waitTime);
		EventManager.instance.TriggerEvent (this);
	}

	private void OnApplicationPause (bool pauseStatus) {
		if (pauseStatus && gameContext != null) {
			SaveGameContext ();
		}
	}
}
