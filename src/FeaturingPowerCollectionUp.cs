/*
 * Timed skill that raises featuring-point gains by "percent" for "duration" seconds. GetAction
 * returns its action without an effect decorator, because that action shows and hides the
 * "Double_strokes" effect itself through CreateEffect.
 */
using UnityEngine;

public class FeaturingPowerCollectionUp : BaseCharacterSkill, DurationSkill
{
    public const string EFFECT_PREFAB = "Double_strokes";

    float percent;
    float duration;

	public FeaturingPowerCollectionUp(int id, string name, string description, SkillContext context)
		: base(id, name, description)
	{
		if(!context.TryGet<float>("percent", out percent))
		{
			SkillContext.LogParameterMissing("percent");
		}

		if(!context.TryGet<float>("duration", out duration))
		{
			SkillContext.LogParameterMissing("duration");
		}
	}

	public float Duration
	{
		// Writable so other code can change the duration, and GetAction reads it each time it
		// builds an action.
		set { duration = value; }
		get { return duration; }
	}
	
	public override SkillCharacterAction GetAction()
	{
		return new FeaturingPowerCollectionUpAction(percent, duration, this);
	}

    internal static GameObject CreateEffect()
	{
        var effect = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(EFFECT_PREFAB));

		return effect;
	}
}
