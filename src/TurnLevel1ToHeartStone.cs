/*
 * Skill that turns level-one stones into Recover stones. The constructor reads the required
 * amount, GetAction builds the action, and CreateEffect places the effect offset from a board
 * position.
 */
using UnityEngine;

public class TurnLevel1ToHeartStone : BaseCharacterSkill {
	public const string EFFECT_PREFAB = "Wonder_girl";

	#region Fields
	private int amount;
	#endregion

	public TurnLevel1ToHeartStone(int id, string name, string description, SkillContext context) : base(id, name, description)
	{	
		if(!context.TryGet("amount", out amount))
		{
			// A missing amount is logged, and construction continues.
			SkillContext.LogParameterMissing("amount");
		}

	}

	#region Overriden Method

	public override SkillCharacterAction GetAction ()
	{
		return new TurnLevel1ToHeartStoneAction (amount, this);
	}
	#endregion
	
	#region Internal Method
	
	internal static void CreateEffect(Vector2 pos)
	{
		GameObject obj = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(EFFECT_PREFAB));
		// Offset from the stone position: (1, 1) becomes (3.2, -2.3).
		obj.transform.localPosition = new Vector3 (pos.x + 2.2f, pos.y - 3.3f);
	}
	#endregion
}
