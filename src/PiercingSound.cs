/*
 * Implements an enemy passive that sets the enemy's attack to a fixed share of the player's
 * maximum HP and marks it as a direct attack. PiercingSound reads percent, and Execute stores a
 * PiercingSoundState that listens for GameStart and Enemy_Death. Game start sets Atk and
 * DirectAttack for the matching enemy. Death clears DirectAttack, unsubscribes the state and
 * removes it.
 */
using UnityEngine;
using System.Collections.Generic;

[SerializeAll]
class PiercingSoundState :IDeserialized,IEventListener
{
	protected PiercingSoundState()
	{

	}
	int enemyId;
	/// <summary>
	/// Fraction of the player's MaxHp used as the enemy's attack.
	/// </summary>
	float percent;


	internal PiercingSoundState(int enemyId,float percent)
	{
		this.enemyId = enemyId;
		this.percent = percent;
	}


	public void Deserialized ()
	{
		EventManager.instance.AddListener(this,Events.GameStart);
		EventManager.instance.AddListener(this,Events.Enemy_Death);
	}

	public bool HandleEvent (IEvent evt)
	{
		var eventEnum = evt.GetName().Parse<Events>();
		var context = Singleton<DataInitializer>.Instance.GameContext;
		switch (eventEnum) 
		{
		case Events.GameStart:
			if (context.EnemyData.Enemy.Id == enemyId)
			{
				// For example, MaxHp 800 and percent 0.25 give Atk 200. Mathf.RoundToInt rounds
				// halves to the even integer, so 250.5 becomes 250.
				context.EnemyData.Atk =(Damage) Mathf.RoundToInt(context.PlayerData.MaxHp*percent);
				context.EnemyData.DirectAttack = true;
			}
			break;
		case Events.Enemy_Death:
			if (context.EnemyData.Enemy.Id == enemyId)
			{
				// Only DirectAttack is reset; Atk keeps the value set at game start.
				context.EnemyData.DirectAttack = false;
				EventManager.instance.DetachListener(this,Events.GameStart);
				EventManager.instance.DetachListener(this,Events.Enemy_Death);
				Singleton<DataInitializer>.Instance.GameContext.Remove(PiercingSound.STATE_KEY+enemyId.ToString());
			}
			break;
		}
		return false;
	}
}
[SerializeAll]
public class PiercingSound : BaseEnemyPassvieSkill
{
	public const string STATE_KEY = "PiercingSound";
	protected PiercingSound()
	{

	}
	public PiercingSound (int id, string name, string description, SkillContext context) : base (id, name, description)
	{

		// A missing percent is logged, but construction continues.
		if(!context.TryGet("percent", out percent)) 
		{
			SkillContext.LogParameterMissing("percent");
		}
	}

	public override string SkillLogo {
		get {
			return "Piercing_Sound";
		}
	}

	float percent;
	public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
	{
		PiercingSoundState state = new PiercingSoundState (this.Enemy.Id,percent);
		EventManager.instance.AddListener(state,Events.GameStart);
		EventManager.instance.AddListener(state,Events.Enemy_Death);
		gameContext.SetValue (STATE_KEY+this.Enemy.Id.ToString(), state);
	}

}

public class PiercingSound2  {
}
