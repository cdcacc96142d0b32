/*
 * Shock skill. The constructor reads the required duration and an optional effect name that
 * replaces the default effect prefab, and GetAction builds a ShockAction with them and the
 * electric time-bar prefab. Both CreateEffect overloads take a prefab from the resource pool, and
 * one also places it at a world position and rotation.
 */
using UnityEngine;

public class Shock : BaseCharacterSkill,DurationSkill {
	public const string EFFECT_PREFAB = "Melody_shock_d";
	public const string TIME_BAR_EFFECT_PREFAB = "Tube_electric";
	private float duration;
	private string effectName = EFFECT_PREFAB;
	
	public Shock(int id, string name, string description, SkillContext context) : base(id, name, description)
	{
		// A missing duration is logged, and construction continues.
		if (!context.TryGet("duration", out duration)) 
		{
			SkillContext.LogParameterMissing("duration");
		}
		string tmpEffectName;
		if (context.TryGet("effectName", out tmpEffectName)) 
		{
			effectName = tmpEffectName;
		}

	}
	/// <summary>
	/// Settable, so the duration can change after construction, and GetAction reads the current
	/// value.
	/// </summary>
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
		return new ShockAction (duration, effectName, TIME_BAR_EFFECT_PREFAB, this);
	}

	#endregion 
	#region Internal Method

	public static GameObject CreateEffect(string effectName, Vector3 position, Quaternion rotation){
		GameObject obj = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(effectName));
		obj.transform.rotation = rotation;
		obj.transform.position = position;
		return obj;
	}
	public static GameObject CreateEffect(string effectName){
		GameObject obj = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(effectName));
		return obj;
	}
	#endregion
}
