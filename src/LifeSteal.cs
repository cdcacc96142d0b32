/*
 * Timed skill that, for "duration" seconds, heals the player by "percent" of the damage dealt to
 * the enemy. GetAction wraps a LifeStealAction in an effect decorator that shows "Life_steal";
 * ABSORB_EFFECT names the effect shown on each heal.
 */
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

public class LifeSteal : BaseCharacterSkill, DurationSkill
{
    public const string EFFECT_PREFAB = "Life_steal";
    public const string ABSORB_EFFECT = "We_are_undead";

    float percent;
    float duration;

    public LifeSteal(int id, string name, string description, SkillContext context)
        : base(id, name, description)
    {
        // Missing parameters are only logged.
        if (!context.TryGet<float>("percent", out percent))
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
        return new EffectCharacterActionDecorator(new LifeStealAction(percent, duration),
            EFFECT_PREFAB, this);
    }
}
