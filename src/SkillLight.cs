/*
 * Shows a skill indicator for one character, plus the timed effect of its duration skills.
 * Assigning a Character enables the sprites and, when the character has a skill, subscribes to the
 * skill-started event. When that event names this character, a duration skill calls Play and any
 * other skill asks SkillLights to play its active animation. Play switches to the active frame and
 * effect, then submits a SkillLightDelayedAction whose Execute calls Stop once the duration has
 * passed. The action is serialized; on load it rebinds to the light with the same id and
 * reactivates the effect at game start.
 */
using UnityEngine;
using System.Collections;
using Ixrovel.SymphonicPuzzle;

public class SkillLight : BaseMonoBehaviour, IEventListener
{
	/// <summary>
	/// Matched against the id stored in SkillLightDelayedAction to find this light again after
	/// deserialization.
	/// </summary>
	public int id;
	
	public MusicalInstrument lightType;
	
	public UI2DSprite sprite;
	
	public UISprite genreSprite;
	
	private Character character;
	
	private GameObject cachedGameObject;
	
	private bool isActivated;
	
	private Transform cachedTransform;
	
	private GameObject durationEffect;
	
	internal SkillLightDelayedAction delayedAction;

	private UISprite uiSprite;
	
	void Awake()
	{
		cachedGameObject = gameObject;
		cachedTransform = transform;
		sprite.enabled = false;
		uiSprite = GetComponent<UISprite>();
	}
	
	public bool IsActivated
	{
		get
		{
			return isActivated;
		}
	}
	
	public Transform CachedTransform
	{
		get
		{
			return cachedTransform;
		}
	}
	
	public GameObject CachedGameObject
	{
		get
		{
			return cachedGameObject;
		}
	}
	
	public float MoveToPosition{
		get;		
		set;
	}
	
	public float MoveDuration
	{
		get;
		set;
	}
	
	public Character Character
	{
		get
		{
			return character;
		}
		set
		{
			// Assigning null leaves the sprites in their current enabled state.
			character = value;
			if(character!=null)
			{
				sprite.enabled = true;
				genreSprite.enabled = true;
			}
			if(character!=null && character.HasSkill)
			{
				EventManager.instance.AddListener(this, Events.Skill_Activated_Animation_Started);		
				EventManager.instance.AddListener(this, Events.Enemy_Info_Fading_In);		
				EventManager.instance.AddListener(this, Events.Enemy_Info_Fade_Out_Finished);		
			}
		}
	}
	
	public bool HandleEvent(IEvent evt)
	{		
		Events e = EnumHelper.Parse<Events>(evt.GetName());
		switch(e)
		{
		case Events.Skill_Activated_Animation_Started:			
			CharacterSkill skill = evt.GetData() as CharacterSkill;
			// Skill-started events for other characters are ignored by this light.
			if(skill.Character.Equals(character))
			{
				if(skill is DurationSkill)
				{
					Play((skill as DurationSkill).Duration); 
				}	
				else
				{
					Singleton<SkillLights>.Instance.PlayActiveAnimation(this);
				}
			}
			break;
		case Events.Enemy_Info_Fading_In:
			break;
		case Events.Enemy_Info_Fade_Out_Finished:
		break;
		}
		return false;
	}
	
	/// <summary>
	/// Returns null for an instrument that has no listed effect; ActivateEffect then spawns no
	/// effect and leaves the position unchanged.
	/// </summary>
	private string FindPrefabResoure()
	{
		string path = null;
		switch(lightType)
		{
		case MusicalInstrument.String:
			path = Singleton<SkillLights>.Instance.stringDurationEffect;
			break;
		case MusicalInstrument.Keyboard:
			path = Singleton<SkillLights>.Instance.keyboardDurationEffect;
			break;
		case MusicalInstrument.Wind:
			path = Singleton<SkillLights>.Instance.windDurationEffect;
		break;
		case MusicalInstrument.Percussion:
			path = Singleton<SkillLights>.Instance.percussionDurationEffect;	
		break;
		}
		return path;
	}	

	internal void ActivateEffect()
	{
		// The guard means repeated activations, for example from Play and from the GameStart
		// reactivation, spawn only one effect.
		if(!isActivated)
		{	
			isActivated = true;
			string effectPath = null;
			if (Singleton<DataInitializer>.Instance.GameContext.PlayerData.Featuring != null) {
				
				// The featured character uses the featuring effect, whatever this light's
				// instrument.
				if (Singleton<DataInitializer>.Instance.GameContext.PlayerData.Featuring.shared == character) {
					effectPath = Singleton<SkillLights>.Instance.featuringDurationEffect;
				} else {
					effectPath = FindPrefabResoure();
				}
			} else {
				effectPath = FindPrefabResoure();
			}	
			if(effectPath!=null)
			{
				durationEffect = ResourcesObjectPool.GetObjectOnPath(effectPath);	
				// Moves the light to a fixed y while the effect is shown; Stop sets it to -445
				// when it removes the effect.
				cachedTransform.localPosition = new Vector3(cachedTransform.localPosition.x, -430, cachedTransform.localPosition.z);	
			}	
			uiSprite.spriteName = ActiveFrameSprite;
			uiSprite.MakePixelPerfect();
		}
	}
	
	private string ActiveFrameSprite
	{
		get
		{
			// A featured character with a featuring skill gets the featuring frame; otherwise the
			// colour follows lightType, and any other instrument gets an empty name.
			if (DataInitializer.Instance.GameContext.PlayerData.HasFeaturingSkill
				&& DataInitializer.Instance.GameContext.PlayerData.Featuring.shared == character)
			{
				return Singleton<SkillLights>.Instance.activeFeaturingFrameSprite;
			}
			else
			{
				switch(lightType)
				{
				case MusicalInstrument.String:
					return Singleton<SkillLights>.Instance.activeFrameSpriteRed;
				case MusicalInstrument.Keyboard:
					return Singleton<SkillLights>.Instance.activeFrameSpritePurple;
				case MusicalInstrument.Wind:
					return Singleton<SkillLights>.Instance.activeFrameSpriteBlue;
				case MusicalInstrument.Percussion:
					return Singleton<SkillLights>.Instance.activeFrameSpriteGreen;
				default:
					return string.Empty;
				}
			}
		}
	}
	
	private string NormalFrameSprite
	{
		get
		{
			if (DataInitializer.Instance.GameContext.PlayerData.HasFeaturingSkill
				&& DataInitializer.Instance.GameContext.PlayerData.Featuring.shared == character)
			{
				return Singleton<SkillLights>.Instance.featuringFrameSprite;
			}
			else
			{
				switch(lightType)
				{
				case MusicalInstrument.String:
					return Singleton<SkillLights>.Instance.normalFrameSpriteRed;
				case MusicalInstrument.Keyboard:
					return Singleton<SkillLights>.Instance.normalFrameSpritePurple;
				case MusicalInstrument.Wind:
					return Singleton<SkillLights>.Instance.normalFrameSpriteBlue;
				case MusicalInstrument.Percussion:
					return Singleton<SkillLights>.Instance.normalFrameSpriteGreen;
				default:
					return string.Empty;
				}
			}
		}
	}
	
	public void Play(float duration)
	{
		ActivateEffect();
		// Stored so that Stop can cancel it, and so that a deserialized action can reattach itself
		// to this light.
		DelayedActionController.Instance.SubmitAction(delayedAction = new SkillLightDelayedAction(Character.Id, duration, this));		
	}
	
	public void Stop()
	{
		// Clears activation even when no effect was spawned, so a later Play activates again.
		isActivated = false;
		if(durationEffect!=null)
		{
			durationEffect.SetActive(false);		
			durationEffect = null;
			cachedTransform.localPosition = new Vector3(cachedTransform.localPosition.x, -445, cachedTransform.localPosition.z);	
		}

		uiSprite.spriteName = NormalFrameSprite;
		uiSprite.MakePixelPerfect();
		if(delayedAction !=null)
		{
			DelayedActionController.Instance.CancelAction(delayedAction);
		}
	}
}

public class SkillLightDelayedAction: IDeserialized, DelayedAction, IEventListener
{
	[SerializeThis]
	private int characterId;
	
	[SerializeThis]
	private int skillLightId;
	
	[SerializeThis]
	private float duration;
	
	private SkillLight skillLight;
	
	/// <summary>
	/// Parameterless constructor for deserialization; skillLight stays null until Deserialized
	/// binds it.
	/// </summary>
	protected SkillLightDelayedAction(){}
	
	public SkillLightDelayedAction(int characterId, float duration, SkillLight skillLight)
	{
		this.characterId = characterId;		
		this.skillLightId = skillLight.id;		
		this.duration = duration;
		this.skillLight = skillLight;		
	}
	
	/// <summary>
	/// Fires on GameStart after deserialization: it waits for the light's character, reactivates
	/// the effect, then unsubscribes so this runs only once.
	/// </summary>
	public bool HandleEvent(IEvent evt)
	{
		if (skillLight != null)
			skillLight.StartCoroutine(WaitLoadCharacterFinish());
		EventManager.instance.DetachListener(this, Events.GameStart);
		return false;
	}
	
	private IEnumerator WaitLoadCharacterFinish()
	{
		while(skillLight.Character==null)
		{
			yield return null;
		}
		skillLight.ActivateEffect();
	}
	
	/// <summary>
	/// Called after Delay seconds; a null skillLight means no light with the stored id was found.
	/// </summary>
	public void Execute(GameContext gameContext)
	{
		if (skillLight != null)
			skillLight.Stop();		
	}
	
	public float Delay
	{
		get
		{
			return duration;
		}
	}
	
	public void Deserialized()
	{
		SkillLight[] lights = GameObject.FindObjectsOfType<SkillLight>();
		for (int i = 0; i < lights.Length; i++) {
			if (lights[i].id == skillLightId) {
				skillLight = lights[i];
				skillLight.delayedAction = this;
				break;
			}
		}
		EventManager.instance.AddListener(this, Events.GameStart);
	}
	
	public override string ToString ()
	{
		return string.Format ("[SkillLightDelayedAction: id={0}]", skillLightId);
	}
	
	public override int GetHashCode ()
	{
		return Hash.HashObject(Hash.HashValue(Hash.HashValue(17, characterId), skillLightId), this.GetType());
	}
	
	/// <summary>
	/// Equality uses only the light id, so any two actions for the same light compare equal.
	/// </summary>
	public override bool Equals (object obj)
	{
		if (this == obj) {
			return true;
		}
		if (obj != null && obj is SkillLightDelayedAction) {
			SkillLightDelayedAction impl = obj as SkillLightDelayedAction;
			return impl.skillLightId == this.skillLightId;
		}
		return false;
	}	
}
