/*
 * Skill whose action joins DebuffAction to a ChillingAction that shows no chilling effect.
 * CreateEffect takes the Unholylight_ligh prefab from the object pool, and DebuffAction uses it as
 * its visual.
 */
using UnityEngine;

public class DebuffAndFreeze : BaseCharacterSkill {
    public const string EFFECT_PREFAB = "Unholylight_ligh";

    public DebuffAndFreeze(int id, string name, string description, SkillContext context)
        : base(id, name, description)
    {
    }

    public override SkillCharacterAction GetAction() {
        return CompositeCharacterAction.Create(this, new DebuffAction(this), new ChillingAction(this, false));
    }

    internal static GameObject CreateEffect() {
        var objToSpawn = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(EFFECT_PREFAB));
        return objToSpawn;
    }
}
