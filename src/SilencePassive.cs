/*
 * Passive silence skill. The constructor reads the required duration, GetAction builds a
 * SilencePassiveAction with it, and CreateEffect takes the horn effect from the resource pool for
 * that action to show.
 */
using UnityEngine;

public class SilencePassive : BaseCharacterSkill, DurationSkill
{
	public const string EFFECT_PREFAB = "Holy_horn";
	private float duration;
	private string effectName;
	public SilencePassive(int id, string name, string description, SkillContext context) : base(id, name, description)
	{
		// A missing duration is logged, and construction continues.
		if (!context.TryGet("duration", out duration)) 
		{
			SkillContext.LogParameterMissing("duration");
		}

	}

	public float Duration
	{
		get
		{
			return duration;
		}
		set
		{
			duration = value;
		}
	}	
	#region Overriden Method

	public override SkillCharacterAction GetAction ()
	{
		return new SilencePassiveAction (duration, this);
	}

	#endregion

	internal static GameObject CreateEffect()
	{
		GameObject obj = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(EFFECT_PREFAB));
		return obj;
	}
}
