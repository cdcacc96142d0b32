/*
 * Plays skill cut-in animations one at a time: skills queued through QueueAnimation are dequeued
 * in Update whenever nothing is playing. Play sets the character image, the skill name and a
 * backdrop chosen by instrument, then tweens them in, starts the shout sound and a screen
 * backdrop, sets TimeManager.timeScale to 0 and queues the Started event. A coroutine counts
 * unpaused frame time up to delayBeforeFadeOut. It then fades out, restores the time scale, queues
 * the Finished event and resets the widgets to their saved positions. GamePause hides the widgets
 * and freezes both the tweens and that countdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ixrovel.SymphonicPuzzle;
using UnityEngine;

public class SkillActivatedAnimation: Singleton<SkillActivatedAnimation>, IEventListener
{
	public float duration;
	
	public float delayBeforeFadeOut;
	
	public float shoutDelay;
	
	public iTween.EaseType easeType;
	
	public UITexture skillBackdrop;
	
	public UITexture character;
	
	public UILabel skillName;
	
	public TweenPosition backdropTweenPos;
	
	public TweenPosition characterTweenPos;
	
	public TweenPosition skillNameTweenPos;
	
	public GameObject screenBackdropPrefab;
	
	public GameObject uiRoot;
	
	private Vector3 characterPos;
	
	private Vector3 backdropPos;
	
	private Vector3 skillNamePos;
	
	public ParticleSystem skillFlash;
	
	public SkillBackdropMapping[] skillBackdrops;
	
	private CharacterSkill skill;
	
	private Queue<CharacterSkill> queue;
	
	private bool isPlaying;
	
	private bool isPause;
	
	private ImageLoader imageLoader;
	
	private AudioLoader audioLoader;
	
	private ScreenBackdrop screenBackdrop;
	
	void Awake()
	{
		EventManager.instance.AddListener(this,Events.GamePause);
		EventManager.instance.AddListener(this, Events.SFX_Volume_Change);
		queue = new Queue<CharacterSkill>(5);
	}
	
	public bool HandleEvent (IEvent evt)
	{
		Events e = EnumHelper.Parse<Events>(evt.GetName());
		switch(e)
		{
		case Events.GamePause:
			bool pause = (bool) evt.GetData();
			skillBackdrop.enabled = !pause;
			character.enabled = !pause;
			skillName.enabled = !pause;
			skillFlash.renderer.enabled = !pause;
			// Read by StartFadeOutCoRoutine, which stops its timer while this is true.
			isPause = pause;
			if(pause)
			{
				backdropTweenPos.enabled = false;
				characterTweenPos.enabled = false;
				skillNameTweenPos.enabled = false;
			}
			else
			{
				backdropTweenPos.enabled = true;
				characterTweenPos.enabled = true;
				skillNameTweenPos.enabled = true;
			}
			
			break;
		case Events.SFX_Volume_Change:
				float SFXVolume = (float) evt.GetData();
				audio.volume = SFXVolume;
			
			break;
		}
		return false;
	}
	
	void Start () 
	{		
		imageLoader = FactoryFactory.Get<ImageLoader>();
		audioLoader = FactoryFactory.Get<AudioLoader>();
		// Starting positions are captured here because the tweens move the widgets; Finished
		// restores them after each animation.
		characterPos = character.cachedTransform.position;
		backdropPos = skillBackdrop.cachedTransform.position;
		skillNamePos = skillName.cachedTransform.position;
		audio.volume = SoundSettingManager.SFXVolume;
	}

	public void QueueAnimation(CharacterSkill skill)
	{	
		queue.Enqueue(skill);	
	}
	
	void Update () 
	{
		if(!isPlaying && queue.Count >0)
		{
			Play(queue.Dequeue());	
		}
	}
	
	public bool IsPlaying
	{
		get
		{
			// True while any skill is still waiting in the queue, not only during the current
			// animation.
			return queue.Count>0 || isPlaying;
		}
	}
	
	private void Play(CharacterSkill skill)
	{	
		isPlaying = true;
		this.skill = skill;
		StartCoroutine(ShoutDelayed());	
        skillFlash.Play();
		imageLoader.LoadCharacterMedium(skill.Character, delegate(Texture2D image) {
			character.mainTexture = image;
		});		
		PlayerData playerData = Singleton<DataInitializer>.instance.GameContext.PlayerData;
		// Keys and Values enumerate in matching order, so instTypes[i] is the instrument slot of
		// charList[i]; a character that is not found keeps Mystery.
		List<Character> charList = new List<Character>(playerData.Characters.Values);
		List<MusicalInstrument> instTypes = new List<MusicalInstrument>(playerData.Characters.Keys);
		MusicalInstrument genre = MusicalInstrument.Mystery;
		for (int i = 0; i < charList.Count; i++) {
			if (charList[i].Id == skill.Character.Id) {
				genre = instTypes[i];
				break;
			}
		}
		// The featured character's own musician type overrides the slot lookup.
		if (playerData.Featuring != null) {
			if (skill.Character.Id.Equals(playerData.Featuring.shared.Id)) {
				genre = playerData.Featuring.shared.MusicianType;
			}
		}
		skillBackdrop.mainTexture = GetBackdropTexture(genre);
		skillName.text = this.skill.Name;
		backdropTweenPos.ResetToBeginning();
		characterTweenPos.ResetToBeginning();
		skillNameTweenPos.ResetToBeginning();
		StartFadeIn();
		backdropTweenPos.PlayForward();
		characterTweenPos.PlayForward();
		skillNameTweenPos.PlayForward();
		// Runs on the EventManager's MonoBehaviour, so the countdown is tied to that object rather
		// than to this one.
		EventManager.instance.StartCoroutine(StartFadeOutCoRoutine());
		// Only one screen backdrop exists at a time: the older one is destroyed before a new child
		// of uiRoot is added.
		if(screenBackdrop != null)
		{
			Destroy(screenBackdrop.gameObject);
		}
		GameObject go = NGUITools.AddChild(uiRoot, screenBackdropPrefab); 
		screenBackdrop = go.GetComponent<ScreenBackdrop>();
		screenBackdrop.FadeIn(duration);	
	}
	
	private IEnumerator ShoutDelayed()
	{
		float start = Time.time;
		bool finished = false;
		AudioClip clip = null;
		Debug.Log(audioLoader);
		audioLoader.LoadCharacterAudio(skill.Character.Details, delegate (AudioClip sound) {
			clip = sound;
			finished = true;
		});				
		while(!finished)
		{
			yield return null;
		}
	    // This is the part of shoutDelay left after the clip loaded: with shoutDelay 1 and a 0.3
	    // second load it waits 0.7, and a load longer than 1 second plays at once.
	    float delay = shoutDelay - (Time.time - start);
		if(delay>0)
		{
			yield return new WaitForSeconds(delay);
		}
		if(clip==null)
		{
			Debug.LogError("Audio Missing");
		}
		else
		{
			audio.PlayOneShot(clip);
		}
	}

	private void StartFadeIn()
	{
		TimeManager.timeScale = 0;
		EventManager.instance.QueueEvent(new Ixrovel.SymphonicPuzzle.BaseEvent(Events.Skill_Activated_Animation_Started, skill));
	}
	
	private IEnumerator StartFadeOutCoRoutine()
	{
		float timer = 0;
		// Uses <= so the loop ends on the first frame past delayBeforeFadeOut; paused frames add
		// nothing to the timer.
		while(timer<=delayBeforeFadeOut)
		{
			if(!isPause)
			{
				timer+= Time.deltaTime;
			}
			yield return null;
		}
		StartFadeOut();
		Finished();
	}
	
	private void StartFadeOut()
	{
		// Cleared here so that Update can start the next queued skill while this one's backdrop is
		// still fading out.
		isPlaying = false;
        skillFlash.Stop();
		screenBackdrop.FadeOut(duration);
		TimeManager.timeScale = 1;
		EventManager.instance.QueueEvent(new Ixrovel.SymphonicPuzzle.BaseEvent(Events.Skill_Activated_Animation_Finished, skill));
	}
	
	private Texture2D GetBackdropTexture(MusicalInstrument type)
	{
		// The first mapping with a matching instrument wins; if nothing matches, the backdrop
		// texture is null.
		for (int i = 0; i < skillBackdrops.Length; i++) {
			if (skillBackdrops[i].type.Equals(type))
				return skillBackdrops[i].texture;
		}
		return null;
	}	
	
	private void Finished()
	{
		skillBackdrop.mainTexture = null;
		character.mainTexture = null;
		skillName.text = string.Empty;
		skillBackdrop.cachedTransform.position = backdropPos;
		character.cachedTransform.position = characterPos;
		skillName.cachedTransform.position = skillNamePos;	
	}
}

[Serializable]
public class SkillBackdropMapping
{
	public MusicalInstrument type;
	public Texture2D texture;
}
