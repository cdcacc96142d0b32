/*
 * Timed skill that raises attack power by "percent" for "duration" seconds. GetAction wraps an
 * IncreaseAttackAction in an EffectCharacterActionDecorator that shows the effect named by
 * effectName.
 */
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

public class IncreaseAttack : BaseCharacterSkill, DurationSkill
{
    public const string EFFECT_PREFAB = "Atk_up";

	private float percent;
	private float duration;
	/// <summary>
	/// Default effect name, replaced when the config supplies the optional "effectName". Unlike
	/// percent and duration, its absence is not logged.
	/// </summary>
	private string effectName = "Atk_up";

	public IncreaseAttack(int id, string name, string description, SkillContext context)
		: base(id, name, description)
	{
		if(!context.TryGet<float>("percent", out percent))
        {
            SkillContext.LogParameterMissing("percent");
        }

        if (!context.TryGet<float>("duration", out duration))
        {
            SkillContext.LogParameterMissing("duration");
        }

        string customEffectName;
        if(context.TryGet<string>("effectName", out customEffectName))
        {
        	effectName = customEffectName;
        }
	}

	public float Duration
	{
		get { return duration; }
		set { duration = value; }
	}

	public override SkillCharacterAction GetAction()
	{
		return new EffectCharacterActionDecorator(new IncreaseAttackAction(percent, duration), effectName, this);
	}
}
