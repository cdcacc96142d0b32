/*
 * Passive skill that, while game data is built, writes the configured "timeScale" value into the
 * enemy data builder. No combination ever triggers it, and it has no action of its own.
 */
using System;
using UnityEngine;

public class EnemyTimeScaleCustomizer : BaseCharacterSkill, CharacterPassiveSkill
{
	private float timeScale;

	public EnemyTimeScaleCustomizer(int id, string name, string description, SkillContext skillContext)
		: base(id, name, description)
	{
		// A missing parameter is only logged, and construction goes on with whatever TryGet left
		// in timeScale.
		if(!skillContext.TryGet<float>("timeScale", out timeScale))
		{
			SkillContext.LogParameterMissing("timeScale");
		}
	}

	public override bool IsActivate(CombinationInfo info)
	{
		// Always false, so this skill acts only through Execute.
		return false;
	}

	public override SkillCharacterAction GetAction()
	{
		throw new NotSupportedException();
	}

	public void Execute(GameDataBuilder gameDataBuilder, 
		PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
	{
		enemyDataBuilder.TimeScale = timeScale;
	}
}
