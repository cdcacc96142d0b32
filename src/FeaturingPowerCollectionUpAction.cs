/*
 * Timed action that adds a filter to FeaturePointController, so each featuring-point gain grows by
 * percent, and keeps a pooled effect visible until DelayedActionController calls
 * Execute(GameContext) after Delay seconds. Execute(Vector3) starts or resubmits the buff, and
 * Execute(GameContext) ends it. After a restore, Deserialized waits for Data_Initialized so
 * HandleEvent can re-add the filter and effect if isSkillActive was saved as true.
 */
using System;
using UnityEngine;

[SerializeAll]
public class FeaturingPowerCollectionUpAction : IDeserialized, CharacterAction, DelayedAction, SkillCharacterAction, IEventListener
{
	readonly float percent;
	readonly float duration;
	/// <summary>
	/// Time.time at creation, part of Equals and GetHashCode, so two casts with equal percent and
	/// duration stay distinct actions.
	/// </summary>
	readonly float time;
	/// <summary>
	/// Serialized flag that tells HandleEvent whether the buff was running when the save was made.
	/// </summary>
	bool isSkillActive;

	[DoNotSerialize]
	CharacterSkill skill;

    [DoNotSerialize]
    GameObject effect;

	protected FeaturingPowerCollectionUpAction()
	{
	}

	public FeaturingPowerCollectionUpAction(float percent, float duration, CharacterSkill skill)
	{
		this.percent = percent;
		this.duration = duration;
		this.time = Time.time;
		this.skill = skill;
	}

	public CharacterSkill Skill
	{
		get { return skill; }
	}

	public override int GetHashCode()
	{
		int result = 17;
		result = Hash.HashValue(Hash.HashValue(Hash.HashValue(Hash.HashObject(result, this.GetType()), percent), duration), time);
		return result;
	}

	public override bool Equals(object obj)
	{
		if(this == obj)
			return true;
		if(obj != null && obj is FeaturingPowerCollectionUpAction)
		{
			FeaturingPowerCollectionUpAction action = (FeaturingPowerCollectionUpAction)obj;
			return action.percent == percent &&
				action.duration == duration && 
				action.time == time;
		}
		return false;
	}

	public bool HandleEvent(IEvent evt)
    {
        if (isSkillActive)
        {
			effect = FeaturingPowerCollectionUp.CreateEffect();
			Singleton<FeaturePointController>.Instance.FeaturingPointFilters += FeaturingPointFilter;
        }

        // Detaches after the first event, so the restore step runs only once.
        EventManager.instance.DetachListener(this, Events.Data_Initialized);
        return false;
    }

    public void Deserialized()
    {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
    }

    public void Execute(GameContext gameContext)
    {
        isSkillActive = false;
        Singleton<FeaturePointController>.Instance.FeaturingPointFilters -= FeaturingPointFilter;
        effect.SetActive(false);
    }

    public float Delay
    {
        get { return duration; }
    }

	public void Execute(Vector3 combinedPosition)
	{
		// The filter and effect are added only when no equal action is already queued, so
		// resubmitting the same action does not stack the bonus.
		if(!Singleton<DelayedActionController>.Instance.Contains(this))
		{
            Singleton<FeaturePointController>.Instance.FeaturingPointFilters += FeaturingPointFilter;
            if(effect != null)
            {
                effect.SetActive(true);
            }
            else
            {
                effect = FeaturingPowerCollectionUp.CreateEffect();
            }
		}
		
		isSkillActive = true;
		
        Singleton<DelayedActionController>.Instance.SubmitAction(this);
	}

    private void FeaturingPointFilter(ref int val)
    {
        // The cast truncates toward zero: val 40 with percent 0.5 gives 40 + 20 = 60, and val 3
        // gives 3 + 1 = 4.
        val += (int)(val * percent);
    }
}
