/// <summary>
/// Skill whose action is a ChillingAction for this skill. The context parameter is not read.
/// </summary>
public class Chilling : BaseCharacterSkill {

    public const string EFFECT_PREFAB = "Chilling_Sunday";

    public Chilling(int id, string name, string description, SkillContext context)
        : base(id, name, description)
    {}

    public override SkillCharacterAction GetAction()
    {
        return new ChillingAction(this);
    }
}
