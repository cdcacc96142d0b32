/*
 * Passive enemy skill that creates one PhantomMask1State per enemy, stored under STATE_KEY plus
 * the enemy id. Only Data_Initialized is subscribed here. The state subscribes its touch, silence
 * and death handlers when that event arrives.
 */
using UnityEngine;

[SerializeAll]
public class PhantomMask1 : BaseEnemyPassvieSkill {
	public const string STATE_KEY = "PhantomKey1";
	
	protected PhantomMask1() { }
	public PhantomMask1(int id, string name, string description, SkillContext context) : base(id, name, description) {
		bool immuneToSilent;
		if(context.TryGet("immuneToSilent", out immuneToSilent)) this.ImmuneToSilent = immuneToSilent;
	}
	
	public override string SkillLogo { get { return "Phantom_Mask"; } }

	public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext) {
		var state = new PhantomMask1State(Enemy.Id, ImmuneToSilent);
		EventManager.instance.AddListener(state, Events.Data_Initialized);
		gameContext.SetValue(STATE_KEY + Enemy.Id, state);
	}
}
