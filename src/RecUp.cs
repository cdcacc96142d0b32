/*
 * Timed skill that raises the player's Rec by "percent" for "duration" seconds. It wraps a
 * RecUpAction in an effect decorator whose effect defaults to "Rec_Up" and can be replaced by an
 * optional "effectName" parameter.
 */
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

public class RecUp : BaseCharacterSkill, DurationSkill
{
    public const string EFFECT_PREFAB = "Rec_Up";

    float percent;
    float duration;
    string effectName = "Rec_Up";

	public RecUp(int id, string name, string description, SkillContext context)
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
        // An absent effectName is not logged, and the default stays.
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
        return new EffectCharacterActionDecorator(new RecUpAction(percent, duration), effectName, this);
    }
}
