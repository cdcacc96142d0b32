/*
 * Defines a buff that reads percent and take from its SkillContext. On Execute it builds a
 * ReflectBuffAction, subscribes it to Data_Initialized and Enemy_Attacked, and stores it in the
 * game context under the state key plus the buff id.
 */
using UnityEngine;
using System;

[SerializeAll]
public class ReflectEnemyDamage : BaseBuff {
	
	public const string STATE_KEY = "reflectEnemyDamage";

	private float percent;
	private float take;

	public ReflectEnemyDamage (){}
	
	public ReflectEnemyDamage(int id, string description, SkillContext context):base(id,description){
		// A missing percent stays 0, and Random.value is never below 0, so the reflect would never
		// trigger.
		if(!context.TryGet("percent", out percent)){
			Debug.Log("id: " + id + " desc: " + description);
			SkillContext.LogParameterMissing("percent");
		}
		if(!context.TryGet("take", out take)){
			Debug.Log("id: " + id + " desc: " + description);
			SkillContext.LogParameterMissing("take");
		}
	}

	public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
	{
		String stateKey = STATE_KEY + Id;
		ReflectBuffAction state = new ReflectBuffAction(percent, take);
		EventManager.instance.AddListener(state, Events.Data_Initialized);
		EventManager.instance.AddListener(state, Events.Enemy_Attacked);
		
		gameContext.SetValue(stateKey, state);
	}
}
