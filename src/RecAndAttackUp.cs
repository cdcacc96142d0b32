/*
 * Timed skill that raises both attack and Rec by the same "percent" for the same "duration". It
 * combines an IncreaseAttackAction and a RecUpAction into one composite action, shown with the
 * "All_Up" effect.
 */
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

public class RecAndAttackUp : BaseCharacterSkill, DurationSkill
{
	float percent;
	float duration;

    public static string EFFECT_PREFAB = "All_Up";

	public RecAndAttackUp(int id, string name, string description, SkillContext context)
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
	}

	public float Duration
	{
		get { return duration; }
		set { duration = value; }
	}

	public override SkillCharacterAction GetAction()
	{
        // Both inner actions receive the same percent and duration, so each buff matches the other
        // in size and length.
        return new EffectCharacterActionDecorator(

            CompositeCharacterAction.Create(this, new IncreaseAttackAction(percent, duration), new RecUpAction(percent, duration)),

            EFFECT_PREFAB, this);
	}
}
