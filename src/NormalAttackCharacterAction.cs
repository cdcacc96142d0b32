/*
 * Carries out one normal attack on the current enemy. It builds a Damage, raises it on a critical
 * hit and plays the matching animation. It then applies the damage through the context's EnemyData
 * and shows a damage label after a delay that grows with hit order. Static helpers roll the
 * critical chance so that callers can compute damage without running an attack.
 */
using Ixrovel.SymphonicPuzzle;
using System;
using System.Collections;
using UnityEngine;

public class NormalAttackCharacterAction : CharacterAction
{
	private bool isCritical;

	private float criticalMultiplier;

	private int damage;

	private MusicalInstrument type;

	private Genre genre;

	private int hit;

	private bool directDamage;

	private int hitOrder;

	private StoneType stoneType;

	private StoneLevel stoneLevel;

	private float animationDelay;

	public NormalAttackCharacterAction(bool isCritical, float criticalMultiplier, int damage, MusicalInstrument type, Genre genre, int hit = 1, bool directDamage = false, int hitOrder = 0, StoneType stoneType = default(StoneType), StoneLevel stoneLevel = default(StoneLevel))
	{
		this.isCritical = isCritical;
		this.damage = damage;
		this.criticalMultiplier = criticalMultiplier;
		this.type = type;
		this.genre = genre;
		this.hit = hit;
		this.directDamage = directDamage;
		this.hitOrder = hitOrder;
		this.stoneType = stoneType;
		this.stoneLevel = stoneLevel;
		// The label delay is hitOrder times this value, so hitOrder 2 shows its label after 0.6
		// seconds.
		this.animationDelay = 0.3f;
	}

	public void Execute(Vector3 combinedPosition)
	{
		Damage damage = new Damage(this.damage, this.genre, false, this.hit, this.directDamage, this.stoneType, this.stoneLevel);
		if (this.isCritical)
		{
			// A critical adds the floored multiplied amount on top of the base damage: 100 damage
			// with a multiplier of 0.5 becomes 100 + 50 = 150.
			damage = new Damage(this.damage + Mathf.FloorToInt((float)this.damage * this.criticalMultiplier), this.genre, true, this.hit, this.directDamage, this.stoneType, this.stoneLevel);
			EventManager.instance.QueueEvent(new BaseEvent(Events.Critical, this));
			Singleton<CriticalAnimation>.Instance.Play();
		}
		else
		{
			Singleton<NormalAttackAnimation>.Instance.Play(this.type);
		}
		GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;
		EnemyData enemyData = gameContext.EnemyData;
		// The Damage that TakeDamage returns replaces the local value, so the genre check, the
		// label and the death test all use what the enemy actually took.
		damage = enemyData.TakeDamage(damage);
		int status = enemyData.CheckGenreStatus(damage);
		EventManager.instance.StartCoroutine(this.DelayToCreateDamageLabel(this.type, damage, combinedPosition, (float)this.hitOrder * this.animationDelay, status));
		// The slow effect plays only when this hit dealt damage and left the enemy dead.
		if (damage > 0 && enemyData.IsDeath)
		{
			Singleton<EnemyGraphic>.Instance.PlaySlowEffect();
		}
	}

	private IEnumerator DelayToCreateDamageLabel(MusicalInstrument type, Damage realDamage, Vector3 combinedPosition, float delay, int status)
	{
		// Time is counted with TimeManager.deltaTime once per frame. With a delay of 0, the label
		// is created inside the StartCoroutine call, before anything yields.
		float timer = 0f;
		while (true)
		{
			if (timer >= delay)
			{
				break;
			}
			timer += TimeManager.deltaTime;
			yield return null;
		}
		Singleton<AnimationLabelPool>.Instance.CreateDamageLabel(type, (int)realDamage, combinedPosition, status);
		yield break;
	}

	public static bool CalculateCritical(float chance)
	{
		// Random.value lies in 0 to 1, so a chance of 0 or below never crits and a chance above 1
		// always does.
		if (UnityEngine.Random.value < chance)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Rolls chance like the overload above and gives atk as damage of genre, raised on a critical
	/// by floor(atk * criticalRate) the same way Execute does.
	/// </summary>
	public static bool CalculateCritical(int atk, float chance, float criticalRate, out Damage damage, Genre genre, int hit)
	{
		bool isCritical = CalculateCritical(chance);
		damage = new Damage(isCritical ? atk + Mathf.FloorToInt((float)atk * criticalRate) : atk, genre, isCritical, hit);
		return isCritical;
	}
}
