/*
 * Timed critical buff that registers two additive filters on PlayerData, one for critical chance
 * and one for critical rate. Both are removed when DelayedActionController calls
 * Execute(GameContext) after Delay seconds. isSkillActive is serialized, so after a restore
 * HandleEvent re-adds the filters on Data_Initialized only if the buff was still running, then
 * stops listening.
 */
using System;
using UnityEngine;

[SerializeAll]
public class IncreaseCriticalRateAndScaleAction : IDeserialized, CharacterAction, DelayedAction, IEventListener
{
	readonly float criticalChance;
	readonly float criticalDamageScale;
	readonly float duration;
	/// <summary>
	/// Creation time, part of Equals and GetHashCode, so two casts with equal values are still
	/// different actions.
	/// </summary>
	readonly float time;
	bool isSkillActive;

	protected IncreaseCriticalRateAndScaleAction()
	{
	}

	public IncreaseCriticalRateAndScaleAction(float criticalChance, float criticalDamageScale, float duration)
	{
		this.criticalChance = criticalChance;
		this.criticalDamageScale = criticalDamageScale;
		this.duration = duration;
		this.time = Time.time;
	}

	public override int GetHashCode()
	{
		int result = 17;
		result = Hash.HashValue(Hash.HashValue(Hash.HashValue(Hash.HashValue(Hash.HashObject(result, this.GetType()), criticalChance), criticalDamageScale), duration), time);
		return result;
	}

	public override bool Equals(object obj)
	{
		if(this == obj)
			return true;
		if(obj != null && obj is IncreaseCriticalRateAndScaleAction)
		{
			IncreaseCriticalRateAndScaleAction action = (IncreaseCriticalRateAndScaleAction)obj;
			return action.criticalChance == criticalChance &&
				action.criticalDamageScale == criticalDamageScale &&
				action.duration == duration && 
				action.time == time;
		}
		return false;
	}

	public void Execute(Vector3 combinedPosition)
	{
		// Only an action that is not yet queued adds the filters, so resubmitting the same action
		// keeps a single pair.
		if(!Singleton<DelayedActionController>.Instance.Contains(this))
		{
			Singleton<DataInitializer>.Instance.GameContext.PlayerData.CriticalChanceFilters += CriticalChanceFilter;
			Singleton<DataInitializer>.Instance.GameContext.PlayerData.CriticalRateFilters += CriticalRateFilter;
		}
		
		// Set on every call, including resubmits, so a save made at any point while the action is
		// queued restores the buff.
		isSkillActive = true;

		Singleton<DelayedActionController>.Instance.SubmitAction(this);
	}

	public void Execute(GameContext gameContext)
	{
		isSkillActive = false;
		// Both filters are removed together, undoing Execute(Vector3).
		Singleton<DataInitializer>.Instance.GameContext.PlayerData.CriticalChanceFilters -= CriticalChanceFilter;
		Singleton<DataInitializer>.Instance.GameContext.PlayerData.CriticalRateFilters -= CriticalRateFilter;
	}

	public float Delay
	{
		get { return duration; }
	}

	public void Deserialized()
    {
       	EventManager.instance.AddListener(this, Events.Data_Initialized);
    }

    public bool HandleEvent(IEvent evt)
    {
    	if(isSkillActive)
        {
    		Singleton<DataInitializer>.Instance.GameContext.PlayerData.CriticalChanceFilters += CriticalChanceFilter;
			Singleton<DataInitializer>.Instance.GameContext.PlayerData.CriticalRateFilters += CriticalRateFilter;
        }

    	EventManager.instance.DetachListener(this, Events.Data_Initialized);
    	return false;
    }

	private void CriticalChanceFilter(ref float val)
	{
		// Additive: a base chance of 0.1 with criticalChance 0.2 becomes 0.3.
		val += criticalChance;
	}

	private void CriticalRateFilter(ref float val)
	{
		// Also additive: a rate of 1.5 with criticalDamageScale 0.5 becomes 2.0.
		val += criticalDamageScale;
	}
}
