/*
 * Runs the in-battle pause menu. It shows chapter, stage and round labels, and it opens the band,
 * phantom-key, sound-setting and leave dialogs. The isAllowClick flag gates each button, and each
 * dialog also turns off pausing in Settings until its close callback restores both. Round data
 * arrives through the Data_Initialized event registered in Awake. Show and Hide are static and go
 * through the singleton instance.
 */
using UnityEngine;

public class GameMenu : Singleton<GameMenu>, IEventListener {
	public GameObject root;
	public string bandPanelPrefabResource;
	public GameObject uiRoot;
	public GameObject screenBackdropPrefab;
	public UILabel chapterLabel;
	public UILabel stageLabel;
	public UILabel roundLabel;
	public string enemyInfoPrefabPath;
	public BoxCollider leaveCollider;
	public BoxCollider bandCollider;
	public BoxCollider phantomKeyCollider;
	[HideInInspector] public bool isPhantomKeyInfoShow = false;
	private ScreenBackdrop screenBackdrop;
	private EnemyData enemyData;
	/// <summary>
	/// Set true by Show; cleared while any sub-dialog is open so a second tap can't open another.
	/// </summary>
	private bool isAllowClick = false;

	public bool cannotShowBand {
		get;
		set;
	}

	public bool HandleEvent(IEvent evt) {
		// Every Data_Initialized event adds another OnNextEnemy handler; none is ever removed
		// here.
		enemyData = (evt.GetData() as GameContext).EnemyData;
		enemyData.OnNextEnemyListeners += enemy => UpdateRound();
		UpdateRound();
		return false;
	}

	void UpdateRound() {
		if (enemyData.IsReady) {
			// CurrentIndex is zero-based. For example, index 0 of 5 enemies shows "ROUND 1/5".
			roundLabel.text = string.Format("ROUND {0}/{1}", enemyData.CurrentIndex + 1, enemyData.EnemiesCount);
		}
	}
	
	void Awake() {
		// Assigned in Awake so the static Show, Hide and IsVisible can reach the instance before
		// or during other objects' Start.
		instance = this;
		EventManager.instance.AddListener(this, Events.Data_Initialized);
	}

	void Start()
	{
		var stage = DynamicSingleton<SceneLoader>.Instance.SelectedStage;
		chapterLabel.text = stage.ChapterName;
		stageLabel.text = stage.Name;
	}

	public static bool IsVisible {
		get {
			if (instance == null) return false;
			return instance.root.activeSelf;
		}
	}

	public static void Show() {
		if (instance == null) return;
		instance.root.SetActive(true);
		instance.isAllowClick = true;
		// The backdrop is created once under uiRoot on the first Show, then reused and only faded
		// afterwards.
		if (instance.screenBackdrop == null) {
			var go = NGUITools.AddChild(instance.uiRoot, instance.screenBackdropPrefab);
			NGUITools.SetLayer(go, instance.uiRoot.layer);
			instance.screenBackdrop = go.GetComponent<ScreenBackdrop>();
		}
		instance.screenBackdrop.FadeIn(0.3f);
	}

	public void ShowBand() {
		if (cannotShowBand) return;
		if (isAllowClick) {
			isAllowClick = false;
			Singleton<Settings>.Instance.pauseAllowed = false;
			audio.Play();
			var panel = MusicianInfoInGame.CreateMusicianInfoInGame(gameObject);
			// Closing the band panel re-enables clicks and pausing, destroys the panel and unloads
			// assets it no longer uses.
			panel.onCloseFinished = delegate
				{
					isAllowClick = true;
					Singleton<Settings>.instance.pauseAllowed = true;
					Destroy(panel.gameObject);
					Resources.UnloadUnusedAssets();
				};
		}
	}

	public void ShowPhantomKey()
	{
		if(isAllowClick){
			isAllowClick = false;
			Singleton<Settings>.Instance.pauseAllowed = false;
			audio.Play();
			// When the info is already marked as shown, the tap just restores clicks and pausing
			// and forwards to Settings.OnClicked.
			if(!isPhantomKeyInfoShow){
				EnemyInfo pi = null;
				GameObject eimgo = Resources.Load<GameObject>(enemyInfoPrefabPath);
				GameObject ego = NGUITools.AddChild(uiRoot, eimgo);
				pi = ego.GetComponent<EnemyInfo>();
				pi.ShowMenuInfo(enemyData);
				// After the info panel's start animation, DelayBeforeHide waits 0.4 s, re-enables
				// clicks and hides this menu.
				pi.onStartFinished = () => StartCoroutine(DelayBeforeHide());
			}else{
				Singleton<Settings>.instance.pauseAllowed = true;
				isAllowClick = true;
				Singleton<Settings>.instance.OnClicked();
			}
		}
	}

	private System.Collections.IEnumerator DelayBeforeHide()
	{
		yield return new WaitForSeconds(0.4f);
		isAllowClick = true;
		Hide();
	}

	public static void Hide() {
		if (instance == null) return;
		instance.root.SetActive(false);
		// The backdrop exists only after Show has run once, so Hide expects a prior Show.
		instance.screenBackdrop.FadeOut(0.3f);
	}

	public void Leave() {
		if (isAllowClick) {
			audio.Play();
			Singleton<Settings>.Instance.pauseAllowed = false;
			// The menu root is hidden while the confirmation popup is up. The cancel path re-shows
			// it once the popup has closed.
			root.SetActive(false);
			PopupWindow popup = PopupWindow.Show(uiRoot, PopupWindow.Layout.OK_CANCEL, false, false, 1);
			popup.onSelected = (bool ok) => {
				if (ok) {
					// Confirming deletes the saved data before loading the main map scene.
					Singleton<DataInitializer>.Instance.DeleteSaved();
					DynamicSingleton<SceneLoader>.Instance.LoadMainMapScene();
				} else {
					popup.onClosed = () => {
						Singleton<Settings>.Instance.pauseAllowed = true;
						root.SetActive(true);
					};
				}
			};
			popup.HeaderLabel = Localization.Get("leave_battle_header");
			popup.DescriptionLabel = Localization.Get("leave_battle_warn");
		}
	}

	public void SetLeaveBoxCollider(bool status){
		leaveCollider.enabled = status;
	}

	public void SetBandBoxCollider(bool status){
		bandCollider.enabled = status;
	}

	public void SetPhantomKeyBoxCollider(bool status){
		phantomKeyCollider.enabled = status;
	}

	public void Resume() {
		if (isAllowClick) {
			audio.Play();
			Singleton<Settings>.Instance.OnClicked();
		}
	}

	public void SoundSetting() {
		if (isAllowClick) {
			audio.Play();
			Singleton<Settings>.Instance.pauseAllowed = false;
			isAllowClick = false;
			// Clicks and pausing stay off until the sound box reports it has finished closing.
			var soundBox = SoundSettingManager.CreateSoundSettingManager(gameObject, "Top_UILayer", true, true);
			var script = soundBox.GetComponent<SoundSettingManager>();
			script.OnCloseFinished = () => {
				Singleton<Settings>.Instance.pauseAllowed = true;
				isAllowClick = true;
			};
		}
	}
}
