/*
 * Passive enemy skill under which only third-level or Recover stone combinations damage the enemy.
 * Execute makes one state per enemy, stores it under STATE_KEY plus the enemy id, and subscribes
 * it to game start, death, silence and combination events. At game start the state hooks a damage
 * filter and a connect-effect filter into the current enemy and the game controller. It unhooks
 * them while silenced and on death, and plays the Puzzelato effect on each combination it filters
 * out.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class OnlyLv3StoneCanAttack : BaseEnemyPassvieSkill {
	public const string STATE_KEY = "OnlyLv3StoneCanAttack";
	
	protected OnlyLv3StoneCanAttack() { }
	public OnlyLv3StoneCanAttack(int id, string name, string description, SkillContext context) : base(id, name, description) {
		bool immuneToSilent;
		// ImmuneToSilent keeps its base value unless the context supplies the flag.
		if(context.TryGet("immuneToSilent", out immuneToSilent)) this.ImmuneToSilent = immuneToSilent;
	}
	
	public override string SkillLogo { get { return "Lv3"; } }

	public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext) {
		var state = new OnlyLv3StoneCanAttackState(Enemy.Id, ImmuneToSilent);
		EventManager.instance.AddListener(state, Events.Enemy_Death);
		EventManager.instance.AddListener(state, Events.GameStart);
        EventManager.instance.AddListener(state, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(state, Events.SilencePassiveSkillInActive);
		EventManager.instance.AddListener(state, Events.Stones_Combined);
		
		// Keying by enemy id lets several enemies with this skill keep separate states.
		gameContext.SetValue(STATE_KEY + Enemy.Id, state);
	}
}

[SerializeAll]
public partial class OnlyLv3StoneCanAttackState : IDeserialized, IEventListener {
	/// <summary>
	/// Id of the owning enemy. Events reach the states of all enemies, so handlers compare this id
	/// with the current enemy.
	/// </summary>
	int enemyId;
	/// <summary>
	/// True while a silence is active. It gates the hooking at game start and the combination
	/// effect.
	/// </summary>
	bool isSkillSilence;
	bool immuneToSilent;
	
	protected OnlyLv3StoneCanAttackState() { }
	public OnlyLv3StoneCanAttackState(int enemyId, bool immuneToSilent) {
		this.enemyId = enemyId;
		this.immuneToSilent = immuneToSilent;
	}

	/// <summary>
	/// Restores the subscriptions made in Execute when the state is loaded.
	/// </summary>
	public void Deserialized() {
		EventManager.instance.AddListener(this, Events.Enemy_Death);
		EventManager.instance.AddListener(this, Events.GameStart);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(this, Events.SilencePassiveSkillInActive);
		EventManager.instance.AddListener(this, Events.Stones_Combined);
	}
	
	public bool HandleEvent (IEvent evt) {
		var evtEnum = EnumHelper.Parse<Events>(evt.GetName());
		var gameContext = Singleton<DataInitializer>.Instance.GameContext;
		var gameController = GameController.Instance;
		switch(evtEnum) {
		case Events.GameStart:
			// If a silence started before game start, the filters stay off until it ends.
			if(gameContext.EnemyData.Enemy.Id == enemyId && !isSkillSilence) {
				gameContext.EnemyData.SpecialDamageFilters += SpecialDamageFilter;
				gameController.ShowConnectFX += ConnectFXFilter;
			}
			break;
		case Events.SilencePassiveSkillActive:
			// Immune states ignore silence entirely. Otherwise the flag is updated, but the
			// filters are only unhooked when this enemy is current.
			if(!immuneToSilent) {
				isSkillSilence = true;
				if(gameContext.EnemyData.Enemy.Id == enemyId) {
					gameContext.EnemyData.SpecialDamageFilters -= SpecialDamageFilter;
					gameController.ShowConnectFX -= ConnectFXFilter;
				}
			}
			break;
		case Events.SilencePassiveSkillInActive:
			if(!immuneToSilent) {
				isSkillSilence = false;
				if(gameContext.EnemyData.Enemy.Id == enemyId) {
					gameContext.EnemyData.SpecialDamageFilters += SpecialDamageFilter;
					gameController.ShowConnectFX += ConnectFXFilter;
				}
			}
			break;	
		case Events.Stones_Combined:
			if(gameContext.EnemyData.Enemy.Id == enemyId && !isSkillSilence) {
				var infos = (List<CombinationInfo>)evt.GetData();
				foreach(var info in infos) {
					// Same test as the filters: any combination that is neither Third level nor
					// Recover gets the effect at its combine position.
					if(info.stoneGroup.Level != StoneLevel.Third && info.stoneGroup.Type != StoneType.Recover) {
						Puzzelato.CreateEffect(GameController.Instance.GetPosition3d(info.combinePosition.row, info.combinePosition.column));
					}
				}
			}
			break;
		case Events.Enemy_Death:
		    if(gameContext.EnemyData.Enemy.Id == enemyId) {
				gameContext.EnemyData.SpecialDamageFilters -= SpecialDamageFilter;
				gameController.ShowConnectFX -= ConnectFXFilter;
 				EventManager.instance.DetachListener(this, Events.GameStart);
 				EventManager.instance.DetachListener(this, Events.Enemy_Death);
        		EventManager.instance.DetachListener(this, Events.SilencePassiveSkillActive);
 			    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillInActive);
				EventManager.instance.DetachListener(this, Events.Stones_Combined);
				Singleton<DataInitializer>.Instance.GameContext.Remove(OnlyLv3StoneCanAttack.STATE_KEY + enemyId);
			}
			break;
		}
		return false;
	}
	
	void ConnectFXFilter(CombinationInfo info, ref bool showConnectFX) {
		// This only ever turns the effect off, so a hide set by another filter is kept.
		if(info.stoneGroup.Level != StoneLevel.Third && info.stoneGroup.Type != StoneType.Recover) {
			showConnectFX = false;			
		}
	}

	/// <summary>
	/// Only damage from third-level or Recover stones reaches the enemy.
	/// </summary>
	void SpecialDamageFilter(ref Damage damage, bool prediction) {
		// E.g. a Damage of 120 from a non-Recover stone that is not Third level becomes 0. Genre,
		// hit and the other fields are copied unchanged.
		if(damage.StoneLevel != StoneLevel.Third && damage.StoneType != StoneType.Recover) {
			damage = new Damage(0, damage.Genre, damage.IsCritical, damage.Hit, damage.DirectDamage, damage.StoneType, damage.StoneLevel);
		}
	}
}
