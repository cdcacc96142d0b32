/*
 * Freezes the enemy for shockTime seconds. Execute spawns the main and time-bar effects, queues
 * Skill_Shock_Activated and sets a transient enemy time scale of 0 for that time.
 * DelayedDeactivate waits shockTime through the time manager, queues Skill_Shock_UnActivated and
 * hides the time-bar effect. An Enemy_Death listener clears the transient time scale early and
 * detaches itself.
 */
using System.Collections;
using UnityEngine;

public class ShockAction : CharacterAction,SkillCharacterAction, IEventListener
{
	#region Field
	private float shockTime;
	private string effectName;
	private string timeBarEffectName;
	private CharacterSkill skill;
	#endregion
	#region Constructor
	internal ShockAction(float shockTime, string effectName, string timeBarEffectName, CharacterSkill skill)
	{
		this.shockTime = shockTime;
		this.effectName = effectName;
		this.timeBarEffectName = timeBarEffectName;
		this.skill = skill;
	}	
	#endregion
	#region Property
	
	public CharacterSkill Skill
	{
		get
		{
			return skill;
		}
	}
	
	#endregion
	#region Method
	
	public void Execute (Vector3 combinedPosition)
	{
		// A null or empty name skips the matching effect.
		if(!string.IsNullOrEmpty(effectName)){
			Shock.CreateEffect(effectName);
		}

		if(!string.IsNullOrEmpty(timeBarEffectName)){
			// Only the electric tube is placed on the enemy HP position, rotated 270 degrees about
			// x; any other time-bar prefab keeps its pooled placement.
			if(timeBarEffectName == Shock.TIME_BAR_EFFECT_PREFAB){
				GameObject newElecPrefab = Shock.CreateEffect(timeBarEffectName, Singleton<EnemyHealth>.Instance.HpPosition3D, Quaternion.Euler(new Vector3(270, 0, 0)));
				// Skill_Shock_UnActivated is queued only from this coroutine, so it follows only
				// casts that spawned a time-bar effect.
				EnemyController.Instance.StartCoroutine(DelayedDeactivate(newElecPrefab));
			}else{
				GameObject newStarPrefab = Shock.CreateEffect(timeBarEffectName);
				EnemyController.Instance.StartCoroutine(DelayedDeactivate(newStarPrefab));
			}
		}

		EventManager.instance.AddListener(this, Events.Enemy_Death);
		EventManager.instance.QueueEvent(new Ixrovel.SymphonicPuzzle.BaseEvent(Events.Skill_Shock_Activated, null));

		EnemyController.Instance.SetTransientTimeScale(0, shockTime);
	}

	private IEnumerator DelayedDeactivate(GameObject effect){
		yield return DynamicSingleton<TimeManager>.Instance.StartCoroutine(TimeManager.WaitForSeconds(shockTime));
		
		EventManager.instance.QueueEvent(new Ixrovel.SymphonicPuzzle.BaseEvent(Events.Skill_Shock_UnActivated, null));
		effect.SetActive(false);
	}
	
	public bool HandleEvent (IEvent evt)
	{
		// Runs on the first Enemy_Death after the cast, and the listener is detached so later
		// deaths are ignored.
		EnemyController.Instance.ClearTransientTimeScale();
		EventManager.instance.DetachListener(this, Events.Enemy_Death);
		return false;
	}
	#endregion
}
