/// <summary>
/// Skill whose action calls GameData.ChangeAllHeartToLevel2Stone with a stone type from the skill
/// context, shown with a recovery effect. A missing stoneType is only logged.
/// </summary>
public class ChangeHeartToLevel2Stone : BaseCharacterSkill {

    public const string EFFECT_PREFAB = "Mass_recover";

    private StoneType stoneType;

    public ChangeHeartToLevel2Stone(int id, string name, string description, SkillContext context)
        : base(id, name, description)
    {
        if (!context.TryGet<StoneType>("stoneType", out stoneType))
            SkillContext.LogParameterMissing("stoneType");
    }
    
    public override SkillCharacterAction GetAction ()
 	{
        return new ChangeHeartToLevel2StoneAction(stoneType, this);
 	}
}
