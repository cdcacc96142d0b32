/*
 * Timed buff that raises damage of one genre by a percent. Executing it as a character action
 * attaches a damage filter to the enemy and submits the action to the delayed-action controller,
 * whose later call to Execute(GameContext) after Delay, the duration, detaches the filter.
 * Equality and hashing use duration, percent and creation time, while characterGenre takes no part
 * in either. The filter subscription is not part of the saved fields, so after a restore
 * Deserialized waits for GameStart and HandleEvent attaches the filter again.
 */
using UnityEngine;
using System;

[SerializeAll]
public partial class SameGenreIncreaseAttackAction : CharacterAction, DelayedAction, IEventListener, IDeserialized
{
	#region Field
	private float duration = 0;
	private float percent = 0;
	private Genre characterGenre;
	private float time = 0;
	#endregion
	
	#region Constructor

	protected SameGenreIncreaseAttackAction()
	{
	}
	
	public SameGenreIncreaseAttackAction(float duration, float percent, Genre genre)
	{
		this.duration = duration;
		this.percent = percent;
		this.characterGenre = genre;
		// Time.time at construction makes casts made at different times compare unequal, even with
		// the same duration and percent.
		this.time = Time.time;
	}
	
	#endregion
	
	#region Public Overridden Method
	
	public override int GetHashCode()
	{
		return Hash.HashValue(Hash.HashValue(Hash.HashValue(Hash.HashObject(17,GetType()), duration), percent), time);
	}
	
	public override bool Equals(object obj)
	{
		if(this == obj)
		{
			return true;
		}
		if(obj != null && obj is SameGenreIncreaseAttackAction)
		{
			var action = (SameGenreIncreaseAttackAction)obj;
			return action.duration == duration && action.percent == percent && action.time == time;
		}
		
		return false;
	}
	
	#endregion
	
	#region Method
	
	public void Execute (Vector3 combinedPosition)
	{
		// The filter is attached only when the controller reports this action absent; the action
		// is submitted either way.
		if (!Singleton<DelayedActionController>.Instance.Contains(this))
		{
			Singleton<DataInitializer>.Instance.GameContext.EnemyData.DamageFilters += AttackDamageFilter;
		}

		Singleton<DelayedActionController>.Instance.SubmitAction (this);
	}
	
	public void Execute (GameContext gameContext)
	{
		// Removes the filter from the live game context, and removing a delegate that is not in
		// the list leaves the list unchanged.
		Singleton<DataInitializer>.Instance.GameContext.EnemyData.DamageFilters -= AttackDamageFilter;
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
		EventManager.instance.AddListener(this, Events.GameStart);
	}

	/// <summary>
	/// Detaches itself so the filter is re-attached once per restore.
	/// </summary>
	public bool HandleEvent(IEvent evt)
	{
		Singleton<DataInitializer>.Instance.GameContext.EnemyData.DamageFilters += AttackDamageFilter;
		EventManager.instance.DetachListener(this, Events.GameStart);
		return false;
	}
	#endregion

	/// <summary>
	/// Damage of the caster's genre is raised by percent, floored: 100 at 0.2 gives 120.
	/// </summary>
	private void AttackDamageFilter(ref Damage damage, bool prediction)
	{
		// The prediction flag is ignored, so predicted damage shows the bonus as well.
		if (damage.Genre == characterGenre)
		{
			damage = new Damage(damage.Value + Mathf.FloorToInt(damage.Value * percent), damage.Genre, damage.IsCritical, damage.Hit, damage.DirectDamage, damage.StoneType, damage.StoneLevel);
		}
	}
}
