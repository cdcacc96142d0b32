/*
 * Passive enemy skill under which only Recover stones damage the enemy, and overhealing becomes
 * extra damage. Execute makes one state per enemy under STATE_KEY plus the enemy id and subscribes
 * it. The state hooks OnlyHeartCanAttack into the current enemy's damage filters at game start and
 * toggles it with silence. On the enemy's death it removes the filter along with its
 * subscriptions.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class OverRecAttackOnly : BaseEnemyPassvieSkill {
	public const string STATE_KEY = "OverRecAttackOnly";
	
	protected OverRecAttackOnly() { }
	public OverRecAttackOnly(int id, string name, string description, SkillContext context) : base(id, name, description) {
		bool immuneToSilent;
		if(context.TryGet("immuneToSilent", out immuneToSilent)) this.ImmuneToSilent = immuneToSilent;
	}
	
	public override string SkillLogo { get { return "OverRecovery"; } }

	public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext) {
		var state = new OverRecAttackOnlyState(Enemy.Id, ImmuneToSilent);
		EventManager.instance.AddListener(state, Events.GameStart);
		EventManager.instance.AddListener(state, Events.Enemy_Death);
        EventManager.instance.AddListener(state, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(state, Events.SilencePassiveSkillInActive);
		EventManager.instance.AddListener(state, Events.Stones_Combined);
		gameContext.SetValue(STATE_KEY + Enemy.Id, state);
	}
}

[SerializeAll]
public partial class OverRecAttackOnlyState : IDeserialized, IEventListener {
	/// <summary>
	/// Id of the owning enemy. Handlers compare it with the current enemy before touching filters
	/// or dealing damage.
	/// </summary>
	int enemyId;
	bool isSkillSilence;
	bool immuneToSilent;
	
	protected OverRecAttackOnlyState() { }
	public OverRecAttackOnlyState(int enemyId, bool immuneToSilent) {
		this.enemyId = enemyId;
		this.immuneToSilent = immuneToSilent;
	}

	/// <summary>
	/// Refreshed at the start of each HandleEvent call and not serialized.
	/// </summary>
	[DoNotSerialize]
	GameContext gameContext;

	public bool HandleEvent(IEvent evt) {
		var evtEnum = EnumHelper.Parse<Events>(evt.GetName());
		gameContext = Singleton<DataInitializer>.Instance.GameContext;
		switch(evtEnum) {
		case Events.GameStart:
			// A silence active at game start keeps the filter off until it ends.
			if(gameContext.EnemyData.Enemy.Id == enemyId && !isSkillSilence) {
				gameContext.EnemyData.SpecialDamageFilters += OnlyHeartCanAttack;	
			}
            break;
		case Events.Enemy_Death:
			if(gameContext.EnemyData.Enemy.Id == enemyId) {
				gameContext.EnemyData.SpecialDamageFilters -= OnlyHeartCanAttack;
				EventManager.instance.DetachListener(this, Events.GameStart);
				EventManager.instance.DetachListener(this, Events.Enemy_Death);
        		EventManager.instance.DetachListener(this, Events.SilencePassiveSkillActive);
 			    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillInActive);
				EventManager.instance.DetachListener(this, Events.Stones_Combined);
				Singleton<DataInitializer>.Instance.GameContext.Remove(OverRecAttackOnly.STATE_KEY + enemyId);
			}
			break;
		case Events.SilencePassiveSkillActive:
			// Immune states ignore silence. Otherwise the flag changes even when another enemy is
			// current.
			if(!immuneToSilent) {
				isSkillSilence = true;
				if(gameContext.EnemyData.Enemy.Id == enemyId) {
					gameContext.EnemyData.SpecialDamageFilters -= OnlyHeartCanAttack;
				}
			}
			break;
		case Events.SilencePassiveSkillInActive:
			if(!immuneToSilent) {
				isSkillSilence = false;
				if(gameContext.EnemyData.Enemy.Id == enemyId) {
					gameContext.EnemyData.SpecialDamageFilters += OnlyHeartCanAttack;
				}
			}
			break;	
        case Events.Stones_Combined:
			if(gameContext.EnemyData.Enemy.Id == enemyId && !isSkillSilence) {
				var infos = (List<CombinationInfo>)evt.GetData();
				foreach(var info in infos) {
					// Computes the heal this Recover combination gives and compares it with the
					// player's Hp as it stands when the event is handled.
					if(info.stoneGroup.Type == StoneType.Recover) {
						var recover = Singleton<DefaultCharacterActionFactory>.Instance.ApplyBonusAndRecoveryFilter(gameContext.PlayerData.Recover, info.stoneGroup.Level, info.stoneGroup.Count, 0);
						if(recover + gameContext.PlayerData.Hp > gameContext.PlayerData.MaxHp) {
							// Only the overflow becomes damage, e.g. Hp 900, MaxHp 1000 and a heal
							// of 250 deal 150 to the enemy. A heal that fits deals nothing.
							recover = (recover + gameContext.PlayerData.Hp) - gameContext.PlayerData.MaxHp;
							// The damage carries the Recover type, so it passes this state's own
							// filter.
							var damage = new Damage(recover, Genre.None, false, 1, false, info.stoneGroup.Type, info.stoneGroup.Level);
							gameContext.EnemyData.TakeDamage(damage);
						}
					}
				}
			}
			break;	
 		}
		return false;
	}
	
	/// <summary>
	/// Restores the subscriptions made in Execute when the state is loaded.
	/// </summary>
	public void Deserialized() {
    	EventManager.instance.AddListener(this, Events.GameStart);
		EventManager.instance.AddListener(this, Events.Enemy_Death);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillInActive);
		EventManager.instance.AddListener(this, Events.Stones_Combined);
	}

	/// <summary>
	/// Only damage from Recover stones reaches the enemy.
	/// </summary>
	private void OnlyHeartCanAttack(ref Damage damage, bool prediction) {
		// Any non-Recover damage is replaced by a copy with amount 0 and every other field kept,
		// e.g. 300 becomes 0.
		if(damage.StoneType != StoneType.Recover) {
			damage = new Damage(0, damage.Genre, damage.IsCritical, damage.Hit, damage.DirectDamage, damage.StoneType, damage.StoneLevel);
		}
	}
}
