/*
 * Drives the result scene: Start builds the status head bar and the result main panel, picking the
 * leaderboard layout for a world boss summary and the story layout otherwise. It then runs two
 * coroutines, one fading the panel in and starting the stamina gauge after startDelay, the other
 * playing the intro music and handing over to the looping track. It also creates loading and
 * message boxes from Resources paths, fades the loop out on request, and queues items into the
 * shared sell command while adding their coin value to the head bar.
 */
using UnityEngine;
using System.Collections;

public class GUIResultBackgroundManager : Singleton<GUIResultBackgroundManager> {
    public GUIStamGuage guageStamina;
	
	/// <summary>
	/// Seconds before the result panel fades in and the stamina gauge begins.
	/// </summary>
	public float startDelay = 2.560f;
	
	public float startSampleSound = 1f;
	
	public AudioSource introBgSound;
	public AudioSource loopingBgSound;
		
	[Range(0,1)]
	public float introBgSoundPass = 1f;
	
	private GUIResultMainPanel resultMain;
	private GUIHeadBarResult headStatusBar;
	
	private GameObject mRoot;
	
	[System.Serializable] 
	public class InnerPrefabPath {
        public string loadingBoxPath = "GUI/Loading/Prefab/_Evolution Loading Panel";
		public string resultPanelPath = "GUI/Result/Prefab/[+]_Result Main Panel";
		public string messageTextBoxPath = "GUI/MessageTexteBox/Prefab/[+]_Message TextBox Main Panel Main Panel";
    }
	
	public GUIResultBackgroundManager.InnerPrefabPath prefPath;
	
	void Start () {
		Debug.Log("<< GUI Result Started >>");
		mRoot = NGUITools.GetRoot(gameObject);
		
		headStatusBar = GUIHeadBarResult.Init();
		
		GUIResultMainPanel.ResultType resultType = 
			DynamicSingleton<DataManager>.Instance.IsWorldBossSummary ? GUIResultMainPanel.ResultType.Leaderboard : GUIResultMainPanel.ResultType.Story;
		resultMain = CreateResultMainPanel();
		resultMain.Init(resultType);
		
		
		StartCoroutine(WaitForLoadingClosed());
        StartCoroutine(OpenSoundOfScene());
	}
	private IEnumerator WaitForLoadingClosed() {
		yield return new WaitForSeconds(startDelay);
		resultMain.FadeIn();
        guageStamina.Begin();
	}
    private IEnumerator OpenSoundOfScene() {
        bool mFinish = false;

        introBgSound.playOnAwake = false;

        yield return new WaitForSeconds(startSampleSound);
        introBgSound.Play();

        // Polled once per frame; the isPlaying test also ends the wait if the clip stops before
        // the fraction is reached.
        while (!mFinish) {
            float mPercent = introBgSound.time / introBgSound.clip.length;
            if (mPercent >= introBgSoundPass || !introBgSound.isPlaying) {
                mFinish = true;
            }
            yield return null;
        }
        yield return null;
        loopingBgSound.Play();
    }
	public TweenVolume SleepMainSound(float _duration = 0.15f, float _delay = 0f){
		TweenVolume tweener = loopingBgSound.transform.gameObject.GetComponent<TweenVolume>();
		
		if(tweener == null){
			tweener = loopingBgSound.transform.gameObject.AddComponent<TweenVolume>();
		}
		
		tweener.duration = _duration;
		tweener.delay = _delay;		
		// Linear curve from the current music volume to silence; an existing tweener is reused and
		// returned so callers can react when it finishes.
		tweener.animationCurve = new AnimationCurve( new Keyframe[] { new Keyframe(0f, 0f), new Keyframe(1f, 1f) } );
		tweener.from = SoundSettingManager.MusicVolume;
		tweener.to = 0f;
		
		tweener.enabled  = true;
		tweener.ResetToBeginning();
		
		return tweener;
	}
	
	public GUIResultMainPanel CreateResultMainPanel(){
		
		GameObject prefab = Resources.Load(prefPath.resultPanelPath) as GameObject;	
		GUIResultMainPanel script = FunctionBeta.CreatePrefab<GUIResultMainPanel>(prefab, mRoot.transform);
		NGUITools.SetLayer(script.gameObject, gameObject.layer);
		
		// Only the result panel gets the extra GUIScaleTransfrom component.
		script.gameObject.AddComponent<GUIScaleTransfrom>();
				
		return script;
	}
	public GUIEvolutionLoading CreateLoadingBox(){
		
		GameObject prefab = Resources.Load(prefPath.loadingBoxPath) as GameObject;	
		GUIEvolutionLoading script = FunctionBeta.CreatePrefab<GUIEvolutionLoading>(prefab, mRoot.transform);
		NGUITools.SetLayer(script.gameObject, gameObject.layer);
				
		return script;
	}
	public GUIMsgMainTextBox CreateMessageTextBoxMainPanel(){
		
		GameObject prefab = Resources.Load(prefPath.messageTextBoxPath) as GameObject;	
		GUIMsgMainTextBox script = FunctionBeta.CreatePrefab<GUIMsgMainTextBox>(prefab, mRoot.transform);
		NGUITools.SetLayer(script.gameObject, gameObject.layer);
			
		return script;
	}
	
	public void SellItems(Character _characters, System.Action<int> _callback, bool _synUserStatus = true){
		
		DynamicSingleton<DataManager>.Instance.SellItemCommand.characters.Add(_characters);
		int coin = _characters.Sell;
				
		// The callback must not be null; it receives the coin value before the head bar is
		// updated, and only the displayed coin label changes here, not the player data.
		_callback(coin);
		
		if(_synUserStatus && headStatusBar != null){			
			headStatusBar.Coin += coin;
		}
	}
	public void SellItems(PhantomKey _phantomkey, System.Action<int> _callback, bool _synUserStatus = true){
		DynamicSingleton<DataManager>.Instance.SellItemCommand.phantomKeys.Add(_phantomkey);		
		int coin = _phantomkey.Sell;
		
		_callback(coin);
		
		if(_synUserStatus && headStatusBar != null){			
			headStatusBar.Coin += coin;
		}
	}
	public void SellItems(Baton _baton, System.Action<int> _callback, bool _synUserStatus = true){
		DynamicSingleton<DataManager>.Instance.SellItemCommand.batons.Add(_baton);		
		int coin = _baton.Sell;
		
		_callback(coin);
		
		if(_synUserStatus && headStatusBar != null){			
			headStatusBar.Coin += coin;
		}
	}
	public void SellItems(ItemGroup _item, int _quantity, System.Action<int> _callback, bool _synUserStatus = true){
		
		DynamicSingleton<DataManager>.Instance.SellItemCommand.items.Add( new SellItemSlot() { item = _item, quantity = _quantity } );		
		// Total value is the unit sell price times quantity, e.g. 50 times 3 gives 150.
		int coin = _item.itemDetails.sell * _quantity;
		
		_callback(coin);
		
		if(_synUserStatus && headStatusBar != null){			
			headStatusBar.Coin += coin;
		}
	}
	
	/// <summary>
	/// Backs ResultMainPanel separately from resultMain; Start does not assign it.
	/// </summary>
	private GUIResultMainPanel resultMainPanel;
	public GUIResultMainPanel ResultMainPanel {
		get { return resultMainPanel; }
		set { resultMainPanel = value; }
	}
	
	public GUIHeadBarResult HeadStatusBar {
		get { return headStatusBar; }
	}
}
