/*
 * Plays game sound effects on the AudioSources attached to this object. Each sound takes the first
 * source that is not playing, and the sound is dropped when all sources are busy. Game events
 * drive most sounds. Data_Initialized supplies the player and enemy data that Update needs for the
 * periodic death warning, so no warning check runs before that event. After GameOver, fever
 * changes no longer play sounds.
 */
using UnityEngine;
using System.Collections;
using Ixrovel.SymphonicPuzzle;
using System;

[RequireComponent(typeof(AudioSource))]
public class SoundEffectController : Singleton<SoundEffectController>, IEventListener {
	
	public float warningCheckPeriod;
	public AudioClip[] feverEffects;
	public AudioClip[] hitSounds;
	public AudioClip critical;
    public AudioClip warning;
    public AudioClip comboBroken;
    public float hitSoundDelay;
    public float limitIdleTime;
	
	private AudioSource[] audios;
	/// <summary>
	/// Negative infinity lets the first check pass as soon as the enemy is ready.
	/// </summary>
	private float lastCheckWarning = float.NegativeInfinity;
	private int lastFeverStep = 0;
	private AudioSource warningAudio;
	
	private PlayerData playerData;
	private EnemyData enemyData;
	private bool isGameOver = false;
	
	private void Awake() {
		
		audios = GetComponents<AudioSource>();
		
		EventManager.instance.AddListener(this, Events.Data_Initialized);
		EventManager.instance.AddListener(this, Events.GameOver);
		EventManager.instance.AddListener(this, Events.Fever_Increased);
		EventManager.instance.AddListener(this, Events.Fever_Decreased);
		EventManager.instance.AddListener(this, Events.Critical);
		EventManager.instance.AddListener(this, Events.Enemy_Death);
		EventManager.instance.AddListener(this, Events.Enemy_TakeDamage);
        EventManager.instance.AddListener(this, Events.SFX_Volume_Change);
	}

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		
		// The warning check runs only on even frames, and at most once per warningCheckPeriod
		// seconds of Time.time.
		if(Time.frameCount % 2 == 0) {
			
			if(enemyData != null && enemyData.IsReady && Time.time - lastCheckWarning > warningCheckPeriod) {
				
				CheckToPlayWarningSound();
				lastCheckWarning = Time.time;
			}
		}
	}
	
	public void PlayOneShot(AudioClip clip) {
		
		AudioSource idle;
		
		if(FindIdleAudio(out idle)) {
			
			idle.volume = SoundSettingManager.SFXVolume;
			idle.PlayOneShot(clip);
		}
	}
	
	private bool FindIdleAudio(out AudioSource idle) {
		
		idle = null;
		
		for(int i = 0; i < audios.Length; i++) {
			
			AudioSource audio = audios[i];
			if(!audio.isPlaying) {
				
				idle = audio;
				return true;
			}
		}
		
		return false;
	}

	public bool HandleEvent (IEvent evt) {
		
		AudioSource idle;
		
		// The event name string is parsed back into the Events enum to choose a case.
		Events eventType = (Events) Enum.Parse(typeof(Events), evt.GetName());
		switch(eventType) {
		case Events.Fever_Increased:
		case Events.Fever_Decreased:
			{
				if(!isGameOver) {
					
					int feverStep = (int) evt.GetData();
                    if (FindIdleAudio(out idle))
                    { 
                        idle.volume = SoundSettingManager.SFXVolume;
                        
                        // feverStep is a one-based index into feverEffects, so rising from step 1
                        // to step 2 plays feverEffects[1]. An equal or lower step plays
                        // comboBroken.
                        if (feverStep > lastFeverStep)
                            idle.PlayOneShot(feverEffects[feverStep - 1]);
                        else
                            idle.PlayOneShot(comboBroken);
                    }
				    
					// The step is recorded even when no source was free, so the next comparison
					// uses the latest step.
					lastFeverStep = feverStep;
				}
				break;
			}
		case Events.Critical:
			
			if(FindIdleAudio(out idle)) {
				
				idle.volume = SoundSettingManager.SFXVolume;
				idle.PlayOneShot(critical);
			}
			break;
		case Events.Enemy_TakeDamage:
		case Events.Enemy_Death:
			
			RandomPlayHitSound();
			break;
		case Events.Data_Initialized:
			
			GameContext context = evt.GetData() as GameContext;
			playerData = context.PlayerData;
			enemyData = context.EnemyData;
			// Seeds the last step from the game data so the first fever event compares against the
			// real starting step.
			lastFeverStep = context.GameData.FeverStep;
			
			foreach(AudioSource audio in audios) {
				
				audio.volume = SoundSettingManager.SFXVolume;
			}
			break;
		case Events.GameOver:
			
			isGameOver = true;
			break;
        case Events.SFX_Volume_Change: 
            {
                float newVolume = (float)evt.GetData();
                foreach (AudioSource audio in audios)
                { 
                    audio.volume = newVolume;
                }
                break;
            }
		}
		
		return false;
	}

	private IEnumerator DelayedPlayHitSound() {

        // Waits through TimeManager, then picks a random clip. Random.Range with int arguments
        // excludes the upper bound, so every index it returns is valid.
        yield return StartCoroutine(TimeManager.WaitForSeconds(hitSoundDelay));

        AudioSource aus;
        if (FindIdleAudio(out aus)) {

            aus.volume = SoundSettingManager.SFXVolume;
            aus.PlayOneShot(hitSounds[UnityEngine.Random.Range(0, hitSounds.Length)]);
        }
	}
	
	private void RandomPlayHitSound() {
		
		StartCoroutine(DelayedPlayHitSound());
	}
	
	private void CheckToPlayWarningSound() {
        // Warns while a living enemy's attack is predicted to kill the player. A non-null
        // warningAudio means the loop is already playing, so it is started only once.
        if (!enemyData.IsDeath && playerData.PredictDeath(enemyData.Atk))
        {
            if (warningAudio == null)
            {
				
				AudioSource idle;
				if(FindIdleAudio(out idle)) {
					
					idle.volume = SoundSettingManager.SFXVolume;
					idle.clip = warning;
					idle.loop = true;
					// A looping source keeps isPlaying true, so FindIdleAudio will not hand it out
					// while the warning lasts.
					idle.Play();
					
					warningAudio = idle;
				}
				
				EventManager.instance.QueueEvent(new BaseEvent(Events.Warning_Sound, true));
			}
		}
        else if (warningAudio != null)
        {
			warningAudio.Stop();
			warningAudio.loop = false;
			// Clearing loop and clip returns the source to plain one-shot use.
			warningAudio.clip = null;
			warningAudio = null;
			
			EventManager.instance.QueueEvent(new BaseEvent(Events.Warning_Sound, false));
		}
	}
}
