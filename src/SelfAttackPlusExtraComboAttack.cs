/*
 * Gentleman skill. GetAction combines a plain solo attack, with no attack percent and no solo
 * effects, with a SelfAttackPlusExtraComboAttackAction that adds a combo-scaled damage filter and
 * the gentleman effects. The static helpers take those effects from the resource pool: the top
 * effect beside a stone position, one of five path effects by type, and the bomb effect.
 */
using UnityEngine;

public class SelfAttackPlusExtraComboAttack : BaseCharacterSkill
{

	#region Field
	
	public const string GENTLEMAN_TOP = "Gentleman_top";
	public const string GENTLEMAN_WAY1 = "Gentleman_way_1";
	public const string GENTLEMAN_WAY2 = "Gentleman_way_2";
	public const string GENTLEMAN_WAY3 = "Gentleman_way_3";
	public const string GENTLEMAN_WAY4 = "Gentleman_way_4";
	public const string GENTLEMAN_WAY5 = "Gentleman_way_5";
	
	public const string GENTLEMAN_BOMB_EFFECT = "Gentleman_way_spere_1";
	
	private int number;
	
	#endregion
	#region Constructor
	
	public SelfAttackPlusExtraComboAttack(int id, string name, string description, SkillContext context) : base(id, name, description)
	{
		// A missing hit count is logged, and construction continues.
		if (!context.TryGet("number", out number)) 
		{
			SkillContext.LogParameterMissing("number");
		}
	}	
	#endregion
	
	#region Overridden Method

	public override SkillCharacterAction GetAction ()
	{
		// Both parts receive the same hit count, so the extra action's filter duration and effect
		// schedule match the hit series.
		return CompositeCharacterAction.Create(this, 
		                                       new SelfAttackAction(this, Character.Atk, number, Character.Critical, Character.Genre, Character.Id, 0f, false),
		                                       new SelfAttackPlusExtraComboAttackAction(number, this, Character.Id));
	}

	#endregion

	#region Internal Static Method

	internal static GameObject CreateGentlemanBomb()
	{
		GameObject obj = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(GENTLEMAN_BOMB_EFFECT));
		return obj;
	}

	/// <summary>
	/// create the effect in the top 
	/// </summary>
	/// <returns>The gentleman top.</returns>
	/// <param name="pos">position of the stone</param>
	internal static GameObject CreateGentlemanTop(Vector2 pos)
	{
		GameObject obj = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(GENTLEMAN_TOP));
		// Offset from the given stone position: (0, 0) becomes (1.8, -5.6).
		obj.transform.localPosition = new Vector3 (pos.x + 1.8f, pos.y - 5.6f);
		return obj;
	}

	internal static GameObject CreateGentlemanWay(int type)
	{
		GameObject obj = null;
		
		// Types above 5 wrap modulo 5, so 7 gives 2, but 10 gives 0, which falls to the default
		// and returns null. A type of 0 or below also returns null.
		if(type > 5)
		{
			type %= 5;
		}
		
		switch (type)
		{
		case 1:
			obj = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(GENTLEMAN_WAY1));
			break;
		case 2:
			obj = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(GENTLEMAN_WAY2));
			break;
		case 3:
			obj = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(GENTLEMAN_WAY3));
			break;
		case 4:
			obj = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(GENTLEMAN_WAY4));
			break;
		case 5:
			obj = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(GENTLEMAN_WAY5));
			break;
		default:
			obj = null;
			break;
		}
		return obj;
	}

	#endregion
}
