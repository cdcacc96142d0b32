/*
 * Picks the first scene to load at startup from the player's progress and the saved game state. A
 * player who has not passed the tutorial goes to language selection. On Android the expansion
 * files must be present first: if either is missing, a download starts and a coroutine polls for
 * the main file before loading it. Otherwise an interrupted battle can be resumed through a popup
 * unless its session has expired, and every other case clears the battle save and loads the patch
 * scene.
 */
using System.Collections;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public class CheckGameState : BaseMonoBehaviour {
	/// <summary>
	/// Polls every half second until the main expansion path resolves, then loads that file through
	/// WWW with version 0. Language selection opens only if the load reports no error; a non-null
	/// mainPath ends the loop after the first wait.
	/// </summary>
	private IEnumerator LoadSelectLanguageScene (string expPath, string mainPath) {
		do {
			yield return new WaitForSeconds (0.5f);
			if (mainPath == null) {
				mainPath = GooglePlayDownloader.GetMainOBBPath (expPath);
			}
			Debug.Log ("MAIN PATH ========= " + mainPath);
		} while (mainPath == null);

		string path = "file://" + mainPath;
		WWW www = WWW.LoadFromCacheOrDownload (path, 0);
		Debug.Log ("LOADING =================================== ");

		yield return www;
		Debug.Log ("LOAD FINISHED ============================= ");

		if (www.error != null) {
			Debug.Log ("WWW Error ======== " + www.error);
		} else {
			DynamicSingleton<SceneLoader>.Instance.LoadSelectLanguageScene ();
		}
	}

	private void Start () {
		SceneLoader.DontDestroyOnLoad (SaveGameManager.Instance.gameObject);
		Application.runInBackground = false;

		if (!Player.Instance.IsPassTutorial && DynamicSingleton<SceneLoader>.Instance.enableTutorial) {
			if (!GooglePlayDownloader.RunningOnAndroid ()) {
				DynamicSingleton<SceneLoader>.Instance.LoadSelectLanguageScene ();
				return;
			}

			string expPath = GooglePlayDownloader.GetExpansionFilePath ();
			if (expPath == null) {
				Debug.LogError ("External storage is not available!");
			} else {
				string mainPath = GooglePlayDownloader.GetMainOBBPath (expPath);
				string patchPath = GooglePlayDownloader.GetPatchOBBPath (expPath);

				// Either missing file starts a fetch, but the coroutine gets the main path as
				// found here, so it only keeps polling when that one was missing.
				if (mainPath == null || patchPath == null) { 
					Debug.Log ("FETCH NEW DATAAAAAA ======================= ");
					GooglePlayDownloader.FetchOBB ();

					StartCoroutine (LoadSelectLanguageScene (expPath, mainPath));
				} else {
					Debug.Log ("NO FETCH DATA ====================== ");
					DynamicSingleton<SceneLoader>.Instance.LoadSelectLanguageScene ();
				}
			}
		} else {
			Debug.Log ("Game State:" + GameStateManager.GameState);
			if (GameStateManager.GameState.Equals (GameState.InBattle)) {
				if (!Player.Instance.IsFinishInGameTutorial && DynamicSingleton<SceneLoader>.Instance.enableTutorial) {
					InGameTutorialController inGameTutorial = InGameTutorialController.Instance;
					DynamicSingleton<SceneLoader>.Instance.LoadGameScene ();
				} else if (ObscuredPrefs.HasKey (Keys.GameSessionExpiredKey) && GameContextImpl.SaveFileExists (Keys.GameContextFilename)) {
					// A resumable battle needs both the stored expiry and the save file, and the
					// player is asked only while the session is still valid.
					if (!IsExpired) {
						GameObject uiRoot = GameObject.FindWithTag ("UIRoot");
						PopupWindow window = PopupWindow.Show (uiRoot, PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
						window.HeaderLabel = Localization.Get ("battle_not_over");
						window.DescriptionLabel = Localization.Get ("would_you_like_to_continue");
						// The scene load is deferred to onClosed so it runs after the popup
						// closes; declining also deletes the battle save first.
						window.onSelected = ok => {
							if (!ok) {
								GameContextImpl.DeleteSaveFile (Keys.GameContextFilename);
								window.onClosed = () => DynamicSingleton<SceneLoader>.Instance.LoadPatchScene ();
							} else {
								window.onClosed = () => DynamicSingleton<SceneLoader>.Instance.LoadGameScene ();
							}
						};
					} else {
						Debug.Log ("game session expired");
						GameContextImpl.DeleteSaveFile (Keys.GameContextFilename);
						DynamicSingleton<SceneLoader>.Instance.LoadPatchScene ();
					}
				} else {
					DynamicSingleton<SceneLoader>.Instance.LoadPatchScene ();
				}
			} else {
				// Leaving from any state other than the world map also discards the persisted
				// inventory file.
				if (!GameStateManager.GameState.Equals (GameState.WorldMap)) {
					System.IO.File.Delete (Keys.PersistenceInventoryFilepath);
				}
				GameContextImpl.DeleteSaveFile (Keys.GameContextFilename);
				Debug.Log ("Load Patch Scene");
				DynamicSingleton<SceneLoader>.Instance.LoadPatchScene ();
			}
		}
	}

	/// <summary>
	/// True once the current time in milliseconds passes the stored expiry; expiry 1000 and now
	/// 1001 means expired, while equal values count as valid.
	/// </summary>
	private bool IsExpired {
		get {
			long expires = ObscuredPrefs.GetLong (Keys.GameSessionExpiredKey);
			Debug.Log (string.Format ("system time: {0}, expires:{1}", DateTimeUtils.Millis, expires));
			return DateTimeUtils.Millis > expires;
		}	
	}
}
