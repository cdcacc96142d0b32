/*
 * Timed skill that, for "duration" seconds, adds "criticalChance" to the player's critical chance
 * and "criticalDamageScale" to the critical rate. GetAction wraps the action in an effect
 * decorator that shows "Critical_C".
 */
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

public class IncreaseCriticalRateAndScale : BaseCharacterSkill, DurationSkill
{
    public const string EFFECT_PREFAB = "Critical_C";

	float criticalChance;
	float criticalDamageScale;
	float duration;

	public IncreaseCriticalRateAndScale(int id, string name, string description, SkillContext context)
		: base(id, name, description)
	{
		// Each missing parameter is logged on its own, and construction continues.
		if(!context.TryGet<float>("criticalChance", out criticalChance))
        {
            SkillContext.LogParameterMissing("criticalChance");
        }

        if(!context.TryGet<float>("criticalDamageScale", out criticalDamageScale))
        {
            SkillContext.LogParameterMissing("criticalDamageScale");
        }

        if (!context.TryGet<float>("duration", out duration))
        {
            SkillContext.LogParameterMissing("duration");
        }
	}

	public float Duration
	{
		get { return duration; }
		set { duration = value; }
	}

	public override SkillCharacterAction GetAction()
	{
		return new EffectCharacterActionDecorator(new IncreaseCriticalRateAndScaleAction(criticalChance, criticalDamageScale, duration), 
			EFFECT_PREFAB, this);
	}
}
