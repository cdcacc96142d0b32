/*
 * Plays stage background music on the attached AudioSource, taking its clip set from a theme
 * prefab loaded in Awake: the player's alternative theme for the stage's region on Normal stages,
 * otherwise themeResource. Fever events swap to the clip for the new step at the same playback
 * position, and GameOver stops those swaps. The fade methods only set state, which Update then
 * drives frame by frame: lower the old clip, switch clips, raise the new one, then run any
 * callback. Music volume events rescale every level through realVolume.
 */
using UnityEngine;
using System.Collections;
using System;

[RequireComponent(typeof(AudioSource))]
public class BgmController : Singleton<BgmController>, IEventListener {
	#region properties
	
	public string themeResource;

	private AudioClip[] bgms;
	private int lastFeverStep;

	public AudioClip victoryTrack;
	public AudioClip defeatedTrack;

	private float audio1Volume;
	private float audio2Volume;
	private bool track2Playing;
	private AudioClip newTrack;
	private bool isFading;
	private bool isGameOver;
	private AudioSource mainAudio;
	private float _fadeSpeed;
	private AudioClip[] alternativeBgms;
	
	//音量数值会导致bgm音量不对，而bgmController会覆盖soundcontroller的设置，所以这里需要取SoundSettingManager直接获取
	private float realVolume;
	private Action fadedCallback;
	public float fadeSpeed; 	// 音乐出战临界点渐入渐出
	public float bgmFadeSpeed;	// Bgm跳频渐变速度
	
	public AudioClip[] AlternativeBgms {
		get {
			return alternativeBgms;
		}
		set {
			alternativeBgms = value;
		}
	}
	
	private AudioClip[] Bgms {
		get {
			// A non-null AlternativeBgms overrides the loaded theme clips for all step lookups.
			return alternativeBgms != null ? alternativeBgms :  bgms;
		}
	}

	private void Awake() {
		EventManager.instance.AddListener(this, Events.Data_Initialized);
		EventManager.instance.AddListener(this, Events.GameOver);
		EventManager.instance.AddListener(this, Events.Fever_Increased);
		EventManager.instance.AddListener(this, Events.Fever_Decreased);
		EventManager.instance.AddListener(this, Events.Music_Volume_Change);
		EventManager.instance.AddListener(this, Events.SFX_Volume_Change);

		// RequireComponent ensures this AudioSource exists.
		mainAudio = audio;
		//音量数值会导致bgm音量不对，而bgmController会覆盖soundcontroller的设置，所以这里需要取SoundSettingManager直接获取
		realVolume = SoundSettingManager.MusicVolume;
		mainAudio.volume = realVolume;

		// Reset so the themeResource fallback below runs when no alternative is chosen, or when it
		// fails to load or lacks a ThemeSource.
		bgms = null;

		var curStage = DynamicSingleton<SceneLoader>.Instance.SelectedStage;
		string alterBgm = null;
		if (curStage != null && curStage.StageType == StageType.Normal) {
			// Only change bgm on Stage
			if (!string.IsNullOrEmpty(
				alterBgm = Player.GetSelectedAlternativeBgm(((Stage)curStage).Region))) {
				var source = LoadThemeSource(alterBgm);
				if (source != null){
					bgms = source.bgms;
				}
			}
		}
		if (bgms == null) {
			var source = LoadThemeSource(themeResource);
			if (source != null){
				bgms = source.bgms;
			}
		}
	}

	private ThemeSource LoadThemeSource(string resource) {
		var obj = Resources.Load<GameObject>(resource);
		if (obj != null) {
			var c = obj.GetComponent<ThemeSource>();
			if (c == null) {
				Debug.LogWarning ("The Theme Source: " + resource + " does not attach ThemeSource!");
			}
			// May be null when the component is missing, which the caller treats the same as a
			// missing resource.
			return c;
		} else {
			Debug.LogWarning ("The Theme Source: " + resource + " does not exists!");
		}
		return null;
	}

	public bool IsFading {
		get {
			return isFading;
		}
	}

	public bool isBgmPlaying {
		get {
			return mainAudio.isPlaying;
		}
	}
	
	// 游戏开始 
	public void FadeInBgm(){
		_fadeSpeed = bgmFadeSpeed;
		// Both volumes start at 0, so Update skips the fade-out phase, starts the current step's
		// clip silently, and then raises it.
		newTrack = CurrentBgm;
		track2Playing = false;
		audio1Volume = 0;
		audio2Volume = 0;
		isFading = true;
		mainAudio.volume = 0;
	}

	public void SetBgmVolume(float volume) {
		// The name-based stop cancels any running fade so two coroutines never fight over the
		// volume.
		StopCoroutine("FadeBgmTo");
		StartCoroutine("FadeBgmTo", volume);
	}
	
	private IEnumerator FadeBgmTo(float volume) {
		volume *= realVolume;
		if (mainAudio.volume != volume) {
			float dir = (volume > mainAudio.volume) ? 1.0f : -1.0f;
			// Time needed at fadeSpeed per second. For example, going from 0.2 to 0.8 at a speed
			// of 0.5 takes 1.2 s.
			float fadeTime = Mathf.Abs(volume-mainAudio.volume) / fadeSpeed;
			while (fadeTime > 0.0f) {
				fadeTime -= Time.deltaTime;
				mainAudio.volume += (Time.deltaTime * fadeSpeed * dir);
				yield return null;
			}
			// The last frame can overshoot the target, so the volume is snapped to the exact
			// value.
			mainAudio.volume = volume;
		}
	}

	//渐隐Bgm
	public void FadeOutBgm(Action callback = null){		
		_fadeSpeed = bgmFadeSpeed;
		// With no new track, the switch phase plays a null clip, so the callback fires once
		// audio2Volume has climbed to 1.
		newTrack = null;
		track2Playing = false;
		audio1Volume = mainAudio.volume * realVolume;
		audio2Volume = 1.0f * realVolume;
		isFading = true;
		fadedCallback = callback;
	}

	//渐入得胜Bgm
	public void FadeInVictoryTrack(){
		_fadeSpeed = fadeSpeed;
		// The result track plays once instead of looping.
		mainAudio.loop = false;
		newTrack = victoryTrack;
		track2Playing = false;
		audio1Volume = mainAudio.volume * realVolume;
		audio2Volume = 0;
		isFading = true;
	}
	
	//渐入失败Bgm
	public void FadeInDefeatedTrack(){
		_fadeSpeed = fadeSpeed;
		mainAudio.loop = false;
		newTrack = defeatedTrack;
		track2Playing = false;
		audio1Volume = 1.0f * realVolume;
		audio2Volume = 0;
		isFading = true;
	}
	
	// 渐变控制
	void Update(){
		if(isFading){
			// Fade-out ends at 0.1 or below, not 0. From 1.0 at a speed of 0.5, that takes about
			// 1.8 s.
			if(audio1Volume > 0.1f){
				audio1Volume -= _fadeSpeed * Time.deltaTime;
				mainAudio.volume = audio1Volume * realVolume;
			}
			else{
				if(!track2Playing){
					track2Playing = true;
					// The clip switch takes its own frame, and raising the volume begins on the
					// next one.
					mainAudio.clip = newTrack;
					mainAudio.Play ();
				}
				else if(audio2Volume < 1.0f){
					audio2Volume += _fadeSpeed * Time.deltaTime;	
					mainAudio.volume = audio2Volume * realVolume;
				}
				else{
					mainAudio.volume = 1.0f * realVolume;					
					isFading = false;
					// The callback is cleared after it runs, so it fires only once per fade.
					if(fadedCallback != null){
						fadedCallback();
						fadedCallback = null;
					}
				}
			}
		}
	}

	// 进入, 退出terror状态
	private AudioClip CurrentBgm {
		get {
			// Steps past the end clamp to the last clip. With 3 clips, step 5 uses index 2.
			return Bgms[lastFeverStep < Bgms.Length ? lastFeverStep : Bgms.Length - 1];
		}
	}

	public bool HandleEvent(IEvent evt) {
		// The event name must match an Events member, or Enum.Parse throws.
		Events type = (Events)System.Enum.Parse(typeof(Events), evt.GetName());
		switch (type) {
		case Events.Fever_Increased:
		case Events.Fever_Decreased:
			if (!isGameOver && !isFading){
				var step = (int)evt.GetData();
				// The new clip resumes at the old clip's sample offset instead of restarting.
				var currentPos = mainAudio.timeSamples;
				var newClip = Bgms[step < Bgms.Length ? step : Bgms.Length - 1];
				mainAudio.clip = newClip;
				mainAudio.timeSamples = currentPos;
				mainAudio.Play();
			}
			// Recorded even when the swap is skipped, so a later FadeInBgm picks the matching
			// clip.
			lastFeverStep = (int)evt.GetData();
			break;
		case Events.GameOver:
			isGameOver = true;
			break;
		case Events.Data_Initialized:
			lastFeverStep = (evt.GetData() as GameContext).GameData.FeverStep;
			break;
		case Events.Music_Volume_Change:
			realVolume = (float)evt.GetData();
			// Fades to full level under the new volume.
			SetBgmVolume(1.0f);
			break;
		}
		
		// Returns false for every event.
		return false;
	}

	#endregion
}
