/*
 * A persistent debug overlay that draws one button on the main map scene while a user is logged in
 * and no load is in progress. The button reads "Register Tester" until a tester id is stored in
 * ObscuredPrefs under "testerId", and "Test Stage" after that. Registering stores the player's own
 * user id as the tester id. Loading asks TesterService for a test stage, rebuilds the deck, baton,
 * phantom key, featuring friend and exclude type from the returned JSON, and passes them to
 * SceneLoader. The loading flag hides the button from that request until SceneLoader reports that
 * a scene has loaded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using SimpleJSON;

[ExecuteInEditMode]
public class Debugger : Singleton<Debugger>
{
	TesterService testerService;

	public Rect testStageButtonRect;
	public string changeUserId;
	bool loading;
	public GUISkin skin;
	public string setTesterId;

	void OnGUI()
	{
		GUI.skin = skin;
		ScreenUtils.SetGUIMartix();
		
		SceneLoader sceneLoader = DynamicSingleton<SceneLoader>.Instance;
		
		// All three conditions must hold: a user id exists, no test load is pending, and the
		// loaded scene is the main map.
		if (Player.Instance.UserId != null && !loading && sceneLoader.mainMapScene.Equals(sceneLoader.LoadedScene)) {
			
			if (!ObscuredPrefs.HasKey("testerId"))  {
				// testerService is looked up only in Start, so the register button stays hidden
				// until then, or for good if this object has no TesterService.
				if (testerService != null && GUI.Button(testStageButtonRect, "Register Tester")) {
					RegisterTester();
				}
			} else {
				if( GUI.Button(testStageButtonRect, "Test Stage"))
				{
					LoadTesterStage();
				}
			}
		}
	}
	
	void Awake()
	{
		Debug.Log(Player.Instance.UserId + " =========================================== ");
		
		SceneLoader.DontDestroyOnLoad(gameObject);
		// Every scene load clears the flag, which lets OnGUI show the button again after a test
		// stage has loaded.
		DynamicSingleton<SceneLoader>.Instance.onSceneLoadedListeners += delegate() {
			loading = false;
		};
		
		// A non-empty inspector value replaces any stored tester id before OnGUI or
		// LoadTesterStage read it.
		if (!string.IsNullOrEmpty(setTesterId))
			ObscuredPrefs.SetString("testerId", setTesterId);
	}

	void Start()
	{
		testerService = GetComponent(typeof(TesterService)) as TesterService;
		
		if (ObscuredPrefs.HasKey("testerId")) {
			Debug.Log("Tester Id:" + ObscuredPrefs.GetString("testerId"));
		}
		
		if (!string.IsNullOrEmpty(changeUserId)) {
			// Rebinding runs only when an inspector user id is set; failures are not logged, only
			// success is.
			DynamicSingleton<DataManager>.Instance.BindNewUser(changeUserId, delegate(string error) {
				if (error == null) {
					Debug.Log("Binding User Success, userId: " + changeUserId);
				}
			});
		}
	}

	public void RegisterTester(Action<string> callback = null)
	{
		// If an id is already stored, nothing happens and the callback is never invoked.
		if (!ObscuredPrefs.HasKey("testerId"))
		{
			Debug.Log("Registering Tester");
			testerService.Register(Player.Instance.UserId, delegate(string error) {
				
				if (error != null) {
					Debug.LogError (error);
				} else {
					Debug.Log("Tester registered, Tester id:" + Player.Instance.UserId);
					// The tester id is the player's user id, and it is stored only after the
					// service reports no error.
					ObscuredPrefs.SetString("testerId", Player.Instance.UserId);	
				}
				
				if (callback != null) {
					callback (error);
				}
				
			});
		}
	}

	public void LoadTesterStage()
	{
		loading = true;
		if (!ObscuredPrefs.HasKey("testerId")) {
			// After a successful registration, the method calls itself again and now takes the
			// stored-id branch. On an error there is no retry and loading stays true, so the
			// button stays hidden until the next scene load.
			RegisterTester(delegate(string error) {
				if (error == null) {
					LoadTesterStage();
				}
			});
		} else {
			
			string testerId = ObscuredPrefs.GetString("testerId");
			
			testerService.PlayTestStage(testerId, delegate(string error, JSONNode data) {
				if (error != null) {
					Debug.Log(error);
				} else {
					
					Dictionary<MusicalInstrument, Character> deckChars = new Dictionary<MusicalInstrument, Character>(4);
					JSONNode charsJson = data["deckCharacters"];
					// Each instrument's enum name is used as a JSON key, and missing keys are
					// skipped, so the deck may hold fewer entries than there are instruments.
					foreach (MusicalInstrument instr in Enum.GetValues(typeof(MusicalInstrument))) {
						if (charsJson[instr.ToString()] != null) {
							deckChars.Add(instr, DataManager.CreateCharacterFromJSON(charsJson[instr.ToString()], true));
						}
					}
					
					Baton baton = null;
					if (data["baton"] != null) {
						baton = DataManager.CreateBatonFromJson(data["baton"], true);
					}
					
					PhantomKey phantomKeyCard = null;
					if (data["phantomKeyCard"] != null) {
						phantomKeyCard = DataManager.CreatePhantomKeyFromJson(data["phantomKeyCard"], true);
						// Whatever durability came from the JSON, the test key card is set to 10.
						phantomKeyCard.Durability = 10;
					}
					
					FriendData featuringChar = null;
					if (data["featuring"] != null) {
						Character featuring = DataManager.CreateCharacterFromJSON(data["featuring"], true);
						// The featuring character is wrapped in a FriendData at level 1, with
						// "Test" as both its user id and its name.
						featuringChar = new FriendData();
						featuringChar.level = 1;
						featuringChar.shared = featuring;
						featuringChar.userId = "Test";
						featuringChar.username = "Test";
					}
					
					ExcludeType excludeType = ExcludeType.None;
					if (data["excludeType"] != null) {
						excludeType = EnumHelper.Parse<ExcludeType>((string)data["excludeType"]);
					}
					
					// The stage gets the count of entries in the "phantomKeys" array and the
					// "configResource" string.
					IStage testStage = new DebugStage(excludeType, data["phantomKeys"].Count, (string)data["configResource"]);
					DynamicSingleton<SceneLoader>.Instance.LoadCustomGameScene(testStage, data, deckChars, baton, phantomKeyCard, featuringChar);
				}
			});
		}
	}
}
