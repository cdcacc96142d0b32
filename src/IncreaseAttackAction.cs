/*
 * Timed attack buff. Execute(Vector3) adds Filter to the player's attack-power filters and queues
 * the action in DelayedActionController, and Execute(GameContext), called after Delay seconds,
 * removes the filter. After a restore, Deserialized waits for Data_Initialized, and HandleEvent
 * re-adds the filter once and then detaches.
 */
using System;
using UnityEngine;

[SerializeAll]
public class IncreaseAttackAction : IDeserialized, CharacterAction, DelayedAction, IEventListener
{
	readonly float percent;
	readonly float duration;
	/// <summary>
	/// Creation time; together with percent and duration it decides equality, so separate casts are
	/// separate queue entries.
	/// </summary>
	readonly float time;

	protected IncreaseAttackAction()
	{
	}

	public IncreaseAttackAction(float percent, float duration)
	{
		this.percent = percent;
		this.duration = duration;
		this.time = Time.time;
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
		if(obj != null && obj is IncreaseAttackAction)
		{
			IncreaseAttackAction action = (IncreaseAttackAction)obj;
			return action.percent == percent &&
				action.duration == duration && 
				action.time == time;
		}
		return false;
	}

	public bool HandleEvent(IEvent evt)
    {
       	Singleton<DataInitializer>.Instance.GameContext.PlayerData.AttackPowerFilters += Filter;
        
        EventManager.instance.DetachListener(this, Events.Data_Initialized);
        return false;
    }

    public void Deserialized()
    {
       	EventManager.instance.AddListener(this, Events.Data_Initialized);
    }

    public void Execute(Vector3 combinedPosition)
    {
        // Only a first submission adds the filter, so an equal action submitted again does not
        // stack the bonus.
        if(!Singleton<DelayedActionController>.Instance.Contains(this))
        {
        	Singleton<DataInitializer>.Instance.GameContext.PlayerData.AttackPowerFilters += Filter;
        }

        Singleton<DelayedActionController>.Instance.SubmitAction(this);
    }

    public void Execute(GameContext gameContext)
    {
        gameContext.PlayerData.AttackPowerFilters -= Filter;
    }

    public float Delay
    {
        get { return duration; }
    }

	private void Filter(ref int val)
	{
		// The bonus is rounded down: val 200 with percent 0.15 gives 200 + 30 = 230, and val 7
		// gives 7 + 1 = 8.
		val += Mathf.FloorToInt(percent * val);
	}
}
