/*
 * Skill that, depending on the enemy's remaining life, either executes a weakened enemy or deals a
 * scaled hit. Its InstantKillAction receives both percents and the owning Character, and the
 * static helpers fetch the kill and non-kill effects from the object pool.
 */
using UnityEngine;

public class InstantKill : BaseCharacterSkill
{
    /// <summary>
    /// Key under which the pending action is stored in GameContext while a kill is in progress.
    /// </summary>
    public const string STATE_KEY = "InstantKill";
    
    float lifePercent;
    float attackPercent;

    public InstantKill(int id, string name, string description, SkillContext context)
		: base(id, name, description)
	{
		if(!context.TryGet<float>("lifePercent", out lifePercent))
        {
            SkillContext.LogParameterMissing("lifePercent");
        }

        if (!context.TryGet<float>("attackPercent", out attackPercent))
        {
            SkillContext.LogParameterMissing("attackPercent");
        }
	}

    static string EFFECT_KILL = "Excution";
    static string EFFECT_NOT_KILL = "Excution_s";

    public override SkillCharacterAction GetAction()
    {
        // The Character from the base class supplies the attack and genre, which the action copies
        // when it is built.
        return new InstantKillAction(lifePercent, attackPercent, this.Character, this);
    }

    internal static GameObject CreateKillEffect()
    {
        var effect = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(EFFECT_KILL));
        
        return effect;
    }

    internal static void CreateNotKillEffect()
    {
        var effect = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(EFFECT_NOT_KILL));
    }
}
