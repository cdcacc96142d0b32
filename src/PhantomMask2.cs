/*
 * Passive enemy skill that creates a PhantomMask2State for its enemy, stores it under STATE_KEY
 * plus the enemy id, and subscribes it only to Data_Initialized. Its key differs from
 * PhantomMask1's, so the two skills keep separate states.
 */
using UnityEngine;

public class PhantomMask2 : BaseEnemyPassvieSkill {
	public const string STATE_KEY = "PhantomKey2";
	
	protected PhantomMask2() { }
	public PhantomMask2(int id, string name, string description, SkillContext context) : base(id, name, description) {
		bool immuneToSilent;
		if(context.TryGet("immuneToSilent", out immuneToSilent)) this.ImmuneToSilent = immuneToSilent;
	}
	
	public override string SkillLogo { get { return "Phantom_Mask"; } }

	public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext) {
		var state = new PhantomMask2State(Enemy.Id, ImmuneToSilent);
		EventManager.instance.AddListener(state, Events.Data_Initialized);
		gameContext.SetValue(STATE_KEY + Enemy.Id, state);
	}
}
