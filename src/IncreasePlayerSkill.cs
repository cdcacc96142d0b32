/*
 * Defines a buff that, on Execute, creates a SkillDurationAction carrying its percent, subscribes
 * it to data-initialized and skill-animation-finished events, and stores it in the game context
 * under the state key plus the buff id. A missing percent is logged and stays 0, which leaves
 * durations unchanged.
 */
using UnityEngine;
using System;

[SerializeAll]
public class IncreasePlayerSkill : BaseBuff {

	public const string STATE_KEY = "increasePlayerSkill";

	private float percent;

	public IncreasePlayerSkill (){}

	public IncreasePlayerSkill(int id, string description, SkillContext context):base(id,description){
		if(!context.TryGet("percent", out percent)){
			Debug.Log("id: " + id + " desc: " + description);
			SkillContext.LogParameterMissing("percent");
		}
	}

	public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
	{
		String stateKey = STATE_KEY + Id;
		SkillDurationAction state = new SkillDurationAction(percent);
		EventManager.instance.AddListener(state, Events.Data_Initialized);
		EventManager.instance.AddListener(state, Events.Skill_Activated_Animation_Finished);

		gameContext.SetValue(stateKey, state);
	}
}
