/*
 * Skill that, when fired, makes the player's attack damage take the caster's genre for a set
 * duration. The action is wrapped in the looping effect decorator.
 */
using Ixrovel.SymphonicPuzzle;

public class ChangeGenre : BaseCharacterSkill, DurationSkill 
{
    public const string EFFECT_PREFAB = "LoopTest";

    private float duration;

    public ChangeGenre(int id, string name, string description, SkillContext context)
        : base(id, name, description)
    {
        // A missing duration parameter is only logged, and construction still completes. The
        // setter lets CopyCatAction swap the value in for one cast.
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
		return new EffectCharacterActionDecorator (new ChangeGenreAction (duration, Character.Genre), EFFECT_PREFAB, this);
	}
}
