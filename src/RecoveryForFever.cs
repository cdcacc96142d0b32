/*
 * Builds a map from fever step to recovery multiplier out of context parameters whose keys are
 * fever numbers. On Execute it hands that map to a new RecoveryForFeverState, subscribed to
 * Data_Initialized, which later scales healing by the current fever step.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class RecoveryForFever: BaseBuff {

	public const string STATE_KEY = "RecoveryForFever_State";
	private Dictionary<int, float> recovery;

	protected RecoveryForFever(){}

	public RecoveryForFever(int id, string description, SkillContext context) : base(id, description)
	{
		var parameters = context.ToDict();
		if (parameters.Count == 0) {
			Debug.LogError("at least one fever number paremeter must be specified");
		}
		recovery = new Dictionary<int, float>(parameters.Count);
		
		foreach(var key in parameters.Keys)
		{
			int feverNumber;
			if(int.TryParse(key, out feverNumber))
			{
				// Fever numbers below 1 are skipped with a warning, and keys that are not integers
				// are skipped as well.
				if (feverNumber < 1) {
					Debug.LogWarning("Fever Number must be greater than 1, but " + feverNumber + " given");
					continue;
				}
				float value;
				if(!context.TryGet(key, out value))
				{
					Debug.LogError("value must be float value");
				} else {
					// Keys are 1-based and stored 0-based: parameters 1=0.2 and 3=0.5 become
					// entries 0 and 2.
					recovery[feverNumber - 1] = value;
				}
			} else {
				Debug.LogWarning("parameter:"+ key + " cannot convert to fever number");
			}
		}

	}
	private static int generateSequence = 0;
	public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
	{
		// An empty map creates no state and only logs a warning.
		if (recovery.Count > 0) {
			RecoveryForFeverState state = new RecoveryForFeverState(STATE_KEY + (++generateSequence), recovery);
			EventManager.instance.AddListener(state, Events.Data_Initialized);
			gameContext.SetValue(STATE_KEY, state);
		} else {
			Debug.LogWarning("not have any specified fever");
		}
	}

}
