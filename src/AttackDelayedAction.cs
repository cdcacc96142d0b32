/*
 * Deals one delayed hit of a multi-hit attack. When its delay expires, Execute boosts the stored
 * attack by the fever bonus, passes it through the player's attack filter, rolls a critical and
 * applies the hit to the enemy. The hit lands only if the enemy targeted when it was scheduled is
 * still the current one.
 */
using UnityEngine;


[SerializeAll]
public class AttackDelayedAction : DelayedAction
{
	private int targetEnemyId;
	private float delay;
	private int atk;
	private float attackPercent;
	private float critical;
	private Genre genre;
	private int number;
	private bool isShowEffect;
	
	#region Constructor
	
	protected AttackDelayedAction()
	{
	}
	
	public AttackDelayedAction(int targetEnemyId, float delay, int atk, float critical, Genre genre, int number, float attackPercent = 0, bool isShowEffect = true)
	{
		this.targetEnemyId = targetEnemyId;
		this.delay = delay;
		this.atk = atk;
		this.critical = critical;
		this.genre = genre;
		this.number = number;
		this.attackPercent = attackPercent;
		this.isShowEffect = isShowEffect;
	}
	
	#endregion
	
	#region Execution
	
	public void Execute (GameContext gameContext)
	{
		// The fever bonus is added floored: atk 100 with a bonus of 0.25 gives 100 + 25 = 125.
		int newAtk = atk + Mathf.FloorToInt(atk * Singleton<ComboController>.Instance.FeverStepBonus);
		
		gameContext.PlayerData.ApplyAttackPowerFilter(out newAtk, newAtk);
		// A different id means the enemy changed during the delay, and the hit is then dropped
		// without effect.
		if (targetEnemyId == gameContext.EnemyData.Enemy.Id)
		{
			Damage damage;
			if (NormalAttackCharacterAction.CalculateCritical(newAtk, critical, gameContext.PlayerData.CriticalRate, out damage, genre, number))
			{
				Singleton<CriticalAnimation>.Instance.Play();
			}
			
			// The attack percent scales the rolled damage and the result is truncated to int: 150
			// at 0.2 gives 180, and at the default 0 the value is unchanged.
			damage = new Damage((int)(damage.Value + damage.Value * attackPercent), damage.Genre, damage.IsCritical, damage.Hit, damage.DirectDamage, damage.StoneType, damage.StoneLevel);
			gameContext.EnemyData.TakeDamage(damage);

			if (isShowEffect)
			{
				SelfAttack.CreateImpactEffect();
			}
		}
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
