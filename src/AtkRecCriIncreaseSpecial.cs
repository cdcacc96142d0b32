/*
 * Reads attack, recovery and critical-rate boost fractions and a duration from a SkillContext, and
 * on activation builds a timed boost action wrapped in an effect decorator. Every instance passes
 * the same STATE_KEY, so the action's stacking logic merges repeated activations into one stored
 * entry.
 */
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

public class AtkRecCriIncreaseSpecial : BaseCharacterSkill, DurationSkill
{
	public const string STATE_KEY = "AtkRecCriIncreaseSpecial";
	public const string EFFECT_PREFAB = "Rec_Up";

	private float attackIncreasePercent;
	private float recoveryIncreasePercent;
	private float criticalIncreasePercent;
	private float duration;

	public AtkRecCriIncreaseSpecial (
		int id,
		string name,
		string description,
        SkillContext context)
		: base(id, name, description)
	{
		// A missing parameter is only logged; construction goes on and the field keeps whatever
		// TryGet left in it.
		if (!context.TryGet<float>("attackIncreasePercent", out this.attackIncreasePercent))
			SkillContext.LogParameterMissing("attackIncreasePercent");
		if (!context.TryGet<float>("recoveryIncreasePercent", out this.recoveryIncreasePercent))
			SkillContext.LogParameterMissing("recoveryIncreasePercent");
		if(!context.TryGet<float>("criticalIncreasePercent", out this.criticalIncreasePercent))
			SkillContext.LogParameterMissing("criticalIncreasePercent");
		if (!context.TryGet<float>("duration", out this.duration))
			SkillContext.LogParameterMissing("duration");
	}

	#region DurationSkill implementation

	public float Duration {
		get { return duration; }
		set { duration = value; }
	}

	#endregion

	// Implements SkillCharacterAction
	public override SkillCharacterAction GetAction()
	{
		// Each call builds a fresh action; the decorator pairs it with the Rec_Up effect and this
		// skill.
		return new EffectCharacterActionDecorator(
			new AtkRecCriIncreaseSpecialAction(
				attackIncreasePercent,
				recoveryIncreasePercent,
				criticalIncreasePercent,
				duration,
				STATE_KEY),
			EFFECT_PREFAB,
			this);
	}
}
