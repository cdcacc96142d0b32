/*
 * Skill that adds "seconds" of extra cooldown to the enemy, capped at "limit". Its
 * PhantomKeyCdPlusAction is wrapped in an effect decorator that shows "Phantom CD+".
 */
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

public class PhantomKeyCdPlus : BaseCharacterSkill
{
	public const string EFFECT_PREFAB = "Phantom CD+";
	float limit;
	float seconds;

	public PhantomKeyCdPlus(int id, string name, string description, SkillContext context)
		: base(id, name, description)
	{
		// Missing values are logged, and construction still goes ahead.
		if(!context.TryGet<float>("seconds", out seconds))
        {
            SkillContext.LogParameterMissing("seconds");
        }

        if (!context.TryGet<float>("limit", out limit))
        {
            SkillContext.LogParameterMissing("limit");
        }
	}

	public override SkillCharacterAction GetAction()
    {
        return new EffectCharacterActionDecorator(new PhantomKeyCdPlusAction(seconds, limit), EFFECT_PREFAB, this);
    }
}
