/*
 * Turns one solo cast into a series of delayed hits. Execute reads the current enemy id and finds
 * or creates the UI root and tween-path objects. It then submits number attack actions, plus a
 * matching effect action for each when effects are shown, all spaced 0.3 seconds apart.
 */
using UnityEngine;

public class SelfAttackAction : CharacterAction,SkillCharacterAction
{
	#region Field
	
	private int atk;
	private float attackPercent;
	private int number;
	private float critical;
	private Genre genre;
	private CharacterSkill skill;
	private int characterId;
	private GameObject tweenPath;
	private GameObject root;
	private bool isShowEffect;
	#endregion
	#region Property
	
	public CharacterSkill Skill
	{
		get
		{
			return skill;
		}
	}
	
	#endregion
	#region Constructor
	
	internal SelfAttackAction(CharacterSkill skill, int atk, int number, float critical, Genre genre, int characterId, float attackPercent = 0, bool isShowEffect = true)
	{
		this.atk = atk;
		this.number = number;
		this.critical = critical;
		this.genre = genre;
		this.attackPercent = attackPercent;
		this.skill = skill;
		this.characterId = characterId;
		this.isShowEffect = isShowEffect;
	}
	#endregion
	
	#region Execution
	
	public void Execute (Vector3 combinedPosition)
	{
		// Captured now, so each delayed hit is dropped if the enemy changes before it lands.
		int targetEnemyId = Singleton<DataInitializer>.Instance.GameContext.EnemyData.Enemy.Id;

		root = GameObject.FindWithTag("Top_UIRoot");

		// The tween path is found by its clone name and reactivated if inactive, or created when
		// absent.
		tweenPath = GameObject.Find ("ItweenPathCollection(Clone)");

		if (tweenPath != null) {
			if(!tweenPath.activeSelf)
			{
				tweenPath.SetActive(true);
			}
		
		} else {
			tweenPath = SelfAttack.CreateTweenPath ();
		}

		// Hit i waits i * 0.3 s, so number 3 gives delays 0, 0.3 and 0.6, and a number of 0 or
		// less schedules nothing.
		for (int i = 0; i < number; i++) 
		{
			if (isShowEffect)
			{
				Singleton<DelayedActionController>.Instance.SubmitAction(new AttackEffectDelayedAction(targetEnemyId, i * 0.3f,characterId, root,tweenPath));
			}
			Singleton<DelayedActionController>.Instance.SubmitAction(new AttackDelayedAction(targetEnemyId, i * 0.3f, atk, critical, genre, number,attackPercent, isShowEffect));
		}
	}
	#endregion
}
