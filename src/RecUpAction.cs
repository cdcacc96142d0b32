/*
 * Timed Rec buff. Execute(Vector3) adds Filter to the player's Rec filters and queues the action,
 * and Execute(GameContext), run after Delay seconds, removes the filter. After a restore,
 * HandleEvent re-adds the filter on Data_Initialized and then detaches.
 */
using System;
using UnityEngine;

[SerializeAll]
public class RecUpAction : IDeserialized, CharacterAction, DelayedAction, IEventListener
{
	readonly float percent;
	readonly float duration;
	/// <summary>
	/// Creation time, part of equality, so separate casts stay separate queue entries.
	/// </summary>
	readonly float time;

	protected RecUpAction()
	{
	}

	public RecUpAction(float percent, float duration)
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
		if(obj != null && obj is RecUpAction)
		{
			RecUpAction action = (RecUpAction)obj;
			return action.percent == percent &&
				action.duration == duration && 
				action.time == time;
		}
		return false;
	}

	public bool HandleEvent(IEvent evt)
    {
       	Singleton<DataInitializer>.Instance.GameContext.PlayerData.RecFilters += Filter;
        
        EventManager.instance.DetachListener(this, Events.Data_Initialized);
        return false;
    }

    public void Deserialized()
    {
       	EventManager.instance.AddListener(this, Events.Data_Initialized);
    }

    public void Execute(Vector3 combinedPosition)
    {
        // Only a first submission adds the filter, so an equal action resubmitted does not stack.
        if(!Singleton<DelayedActionController>.Instance.Contains(this))
        {
        	Singleton<DataInitializer>.Instance.GameContext.PlayerData.RecFilters += Filter;
        }

        Singleton<DelayedActionController>.Instance.SubmitAction(this);
    }

    public void Execute(GameContext gameContext)
    {
        gameContext.PlayerData.RecFilters -= Filter;
    }

    public float Delay
    {
        get { return duration; }
    }

	private void Filter(ref int val)
	{
		// Rounds down: val 50 with percent 0.25 gives 50 + 12 = 62.
		val += Mathf.FloorToInt(percent * val);
	}
}
