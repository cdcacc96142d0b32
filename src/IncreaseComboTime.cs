/*
 * Timed skill that lengthens the combo timeout by "second" seconds for "duration" seconds. Its
 * IncreaseComboTimeAction is wrapped in an effect decorator that shows "Let_slow_it_down".
 */
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

public class IncreaseComboTime : BaseCharacterSkill, DurationSkill
{
    public const string EFFECT_PREFAB = "Let_slow_it_down";

	float second;
	float duration;

	public IncreaseComboTime(int id, string name, string description, SkillContext context)
		: base(id, name, description)
	{
		// Missing parameters are only logged, and the action is still built with whatever values
		// TryGet left.
		if(!context.TryGet<float>("second", out second))
        {
            SkillContext.LogParameterMissing("second");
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
		return new EffectCharacterActionDecorator(new IncreaseComboTimeAction(second, duration), 
			EFFECT_PREFAB, this);
	}
}
