/*
 * Delayed action that runs only if the targeted enemy is still current when its delay expires. It
 * then spawns the gentleman path effect chosen by type and, 0.75 seconds later, the bomb effect.
 */
using UnityEngine;
using System.Collections;

[SerializeAll]
public class DelayEffectAction : DelayedAction
{

	#region Field
	
	private int targetEnemyId;
	private float delay;
	private int type;

	#endregion
	#region Constructor
	
	protected DelayEffectAction()
	{
	}
	
	public DelayEffectAction(float delay, int targetEnemyId, int type)
	{
		this.delay = delay;
		this.targetEnemyId = targetEnemyId;
		this.type = type;
	}
	
	#endregion
	
	#region Overridden Method
	
	public void Execute (GameContext gameContext)
	{
		if (targetEnemyId == gameContext.EnemyData.Enemy.Id)
		{
			//Create the effect
			SelfAttackPlusExtraComboAttack.CreateGentlemanWay (type);
			//Create the Bomb
			EventManager.instance.StartCoroutine(	CreateGentlemanBomb());
		}

	}
	
	/// <summary>
	/// WaitForSeconds counts scaled game time, so a changed time scale stretches the gap before the
	/// bomb.
	/// </summary>
	private IEnumerator CreateGentlemanBomb()
	{
		yield return new WaitForSeconds (0.75f);
		SelfAttackPlusExtraComboAttack.CreateGentlemanBomb ();
	}

	public float Delay
	{
		get
		{
			return delay;
		}
	}
	#endregion
}
