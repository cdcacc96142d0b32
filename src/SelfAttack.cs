/*
 * Solo attack skill. The constructor reads the hit count and attack percent from the skill
 * context, and GetAction packs them into a SelfAttackAction with the character's attack, critical,
 * genre and id. The static helpers serve the delayed actions: CreateTweenPath supplies the
 * tween-path object, CreateAtkEffect spawns a projectile effect under a UI root and sends it along
 * a named path, and CreateImpactEffect spawns the impact effect.
 */
using UnityEngine;

public class SelfAttack : BaseCharacterSkill
{
	#region Field
	private const string ATK_EFFECT = "Solo";
	private const string IMPACT_EFFECT = "Solo_Impact";
	private const string TWEENPATH = "ItweenPathCollection";

	private int number;
	private float attackPercent;
	#endregion
	
	public SelfAttack(int id, string name, string description, SkillContext context) : base(id, name, description)
	{
		// A missing key is only logged, and construction continues.
		if (!context.TryGet("number", out number)) 
		{
			SkillContext.LogParameterMissing("number");
		}
		if (!context.TryGet("attackPercent", out attackPercent)) 
		{
			SkillContext.LogParameterMissing("attackPercent");
		}

	}
	
	#region Overriden Method

	public override SkillCharacterAction GetAction ()
	{
		return new SelfAttackAction(this, Character.Atk, number, Character.Critical, Character.Genre, Character.Id, attackPercent);
	}

	#endregion
	
	#region Internal Method

	internal static GameObject CreateTweenPath()
	{
		var obj = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(TWEENPATH));
		return obj;
	}

	internal static void CreateAtkEffect(GameObject root, MusicalInstrument playerIndex,bool isFeaturing)
	{
		// Range(int, int) excludes the upper bound, so the suffix is 1, 2 or 3, and a String
		// instrument can yield RedDefaultPath2.
		int randomIndex = Random.Range(1,4);
		string pathName = string.Empty;
		if(!isFeaturing)
		{
			switch(playerIndex)
			{
			case MusicalInstrument.String:
				pathName = "RedDefaultPath" + randomIndex.ToString();
				break;
			case MusicalInstrument.Percussion:
				pathName = "GreenDefaultPath" + randomIndex.ToString();
				break;
			case MusicalInstrument.Wind:
				pathName = "BlueDefaultPath" + randomIndex.ToString();
				break;
			case MusicalInstrument.Keyboard:
				pathName = "PurpleDefaultPath" + randomIndex.ToString();
				break;
			// Any other instrument leaves pathName empty, and the effect is still spawned and
			// started on it.
			default:
				break;
			}
		}
		else
		{
			pathName = "FeatDefaultPath" + randomIndex.ToString();
		}

		var obj = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(ATK_EFFECT));
		
		Transform objTransform = obj.transform;
		// Reparenting keeps the world scale, so the local scale is reset to one under the root.
		objTransform.parent = root.transform;
		objTransform.localScale = Vector3.one;

		TweenPathPalyer tween = obj.GetComponent<TweenPathPalyer> ();
		tween.StartTweenMove (pathName);
	}
	
	internal static void CreateImpactEffect()
	{
		var obj = ResourcesObjectPool.GetObjectOnPath(Keys.GetCharacterSkillEffecPrefabPath(IMPACT_EFFECT));
	}
	#endregion
}
