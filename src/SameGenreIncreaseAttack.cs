/*
 * Timed skill that builds a SameGenreIncreaseAttackAction from "percent", "duration" and the
 * owning Character's Genre, and shows it with the "Turbo_drum_re" effect.
 */
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

public class SameGenreIncreaseAttack : BaseCharacterSkill, DurationSkill
{
    public const string EFFECT_PREFAB = "Turbo_drum_re";

	float duration;
	float percent;

	public SameGenreIncreaseAttack(int id, string name, string description, SkillContext context)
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
		// This action takes duration before percent, unlike the other actions here; the genre is
		// read from Character each time GetAction runs.
		return new EffectCharacterActionDecorator(new SameGenreIncreaseAttackAction(
			duration, percent, this.Character.Genre), EFFECT_PREFAB, this);
	}
}
