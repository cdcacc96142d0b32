/*
 * Duration skill whose action joins DebuffAction and a SilencePassiveAction for the configured
 * duration, wrapped in the Mass_recover effect decorator. The Duration setter lets CopyCatAction
 * run it with another duration for one cast. A missing duration is only logged.
 */
using Ixrovel.SymphonicPuzzle;

public class DebuffAndSilentPassive : BaseCharacterSkill, DurationSkill {

    public const string EFFECT_PREFAB = "Mass_recover";

    private float duration;

    public DebuffAndSilentPassive(int id, string name, string description, SkillContext context)
        : base(id, name, description)
    {
        if (!context.TryGet<float>("duration", out duration))
            SkillContext.LogParameterMissing("duration");
    }

    public float Duration {
        get {
            return duration;
        }

        set {
            duration = value;
        }
    }

    public override SkillCharacterAction GetAction ()
	{
        return new EffectCharacterActionDecorator(CompositeCharacterAction.Create(this, new DebuffAction(this), new SilencePassiveAction(duration, this)), EFFECT_PREFAB, this);
	}
}
