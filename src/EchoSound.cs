/*
 * Passive enemy skill that holds a configured percent and silence immunity in an EchoSoundState,
 * registers that state for Data_Initialized and stores it in the game context under STATE_KEY plus
 * the enemy id. Two static helpers fetch its aura and reflect effects from the object pool.
 */
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

[SerializeAll]
public class EchoSound : BaseEnemyPassvieSkill
{
	public const string AURA_EFFECT_PREFAB = "Echo_soud_default";
	public const string EFFECT_PREFAB = "Echo_sound_reflect";
	public const string STATE_KEY = "EchoSound";
	private float percent;

	protected EchoSound() { }

	public EchoSound(int id, string name, string description, SkillContext context) : base(id, name, description)
	{
		// A missing percent is only logged; the skill is still built.
		if (!context.TryGet("percent", out percent))
		{
			SkillContext.LogParameterMissing("percent");
		}
		bool immuneToSilent;
		if (context.TryGet("immuneToSilent", out immuneToSilent))
		{
			ImmuneToSilent = immuneToSilent;
		}
	}

	public override String SkillLogo { get { return "Echo_Sound"; } }

	public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
	{
		EchoSoundState state = new EchoSoundState(percent, Enemy.Id, ImmuneToSilent);
		// Unlike the other passive skills here, the state is registered for Data_Initialized
		// rather than GameStart.
		EventManager.instance.AddListener(state, Events.Data_Initialized);
		gameContext.SetValue(STATE_KEY + this.Enemy.Id, state);
	}

	internal static GameObject CreateAuraEffect()
	{
		GameObject go = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(AURA_EFFECT_PREFAB));
		return go;
	}

	internal static void CreateEffect()
	{
		GameObject go = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EFFECT_PREFAB));
	}
}
