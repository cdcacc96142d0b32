/*
 * Skill that hurts both sides: its action is a composite of a percentage hit on the player and a
 * percentage hit on the enemy, wrapped in the Trailler effect decorator.
 */
using Ixrovel.SymphonicPuzzle;

public class DamageInPercentToPhantomAndCharacter : BaseCharacterSkill {

    private float percentToPhantom;
    private float percentToCharacter;

    public DamageInPercentToPhantomAndCharacter(int id, string name, string description, SkillContext context)
        : base(id, name, description)
    {
        // Each missing percentage is only logged, and construction continues.
        if (!context.TryGet<float>("percentToPhantom", out percentToPhantom))
            SkillContext.LogParameterMissing("percentToPhantom");

        if (!context.TryGet<float>("percentToCharacter", out percentToCharacter))
            SkillContext.LogParameterMissing("percentToCharacter");
    }

    private static string EFFECTS = "Trailler";

    public override SkillCharacterAction GetAction ()
	{
        return new EffectCharacterActionDecorator(
            CompositeCharacterAction.Create(
                this,
                new DamageInPercentToCharacterAction(percentToCharacter),
                new DamageInPercentToPhantomAction(percentToPhantom)),
            EFFECTS, this);
	}
}
