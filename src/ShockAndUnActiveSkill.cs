/*
 * Stun skill. GetAction wraps a composite in an effect decorator. The composite holds a
 * ShockAction with the stun prefabs for duration seconds and a state-light decorator. That
 * decorator sets EnemyController's playerUnActiveSkill flag and lights the character until the
 * player takes damage.
 */
using UnityEngine;
using Ixrovel.SymphonicPuzzle;

public class ShockAndUnActiveSkill : BaseCharacterSkill,DurationSkill {
	public const string STATE_KEY = "ShockAndUnActiveSkill";
	public const string EFFECT_PREFAB = "stun";
	public const string TIME_BAR_EFFECT_PREFAB = "stuning_star";
	private float duration;
	
	public ShockAndUnActiveSkill(int id, string name, string description, SkillContext context) : base(id, name, description)
	{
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
		// The state decorator receives EFFECT_PREFAB as its state key, so the GameContext entry it
		// guards is keyed by that string rather than by STATE_KEY.
		return new EffectCharacterActionDecorator (CompositeCharacterAction.Create (this, 
		                                                                            new ShockAction (duration, EFFECT_PREFAB, TIME_BAR_EFFECT_PREFAB, this),
		                                                                            new ShockAndUnActiveSkillStateLigthDecorator (
			EFFECT_PREFAB, Character)), 
		                                           EFFECT_PREFAB, this);
	}
	
	#endregion 
}
