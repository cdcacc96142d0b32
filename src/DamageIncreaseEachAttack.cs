/*
 * Passive enemy skill that raises the enemy's attack by a fixed rate every time it attacks,
 * compounding over the fight. Execute creates a DamageIncreaseEachAttackState, subscribes it to
 * start, attack, death and silence events and stores it under STATE_KEY plus the enemy id. On each
 * Enemy_Attacked for its enemy, the state multiplies the current attack and remembers the result.
 * GameStart writes that result back into the enemy data after a reload. Silence pauses the growth
 * unless the skill is immune, and death detaches the listeners and removes the state from the
 * context.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using CodeStage.AntiCheat.ObscuredTypes;

[SerializeAll]
public class DamageIncreaseEachAttack : BaseEnemyPassvieSkill
{
    public const string STATE_KEY = "DamageIncreaseEachAttack";
    private float attackIncreaseRate;

    protected DamageIncreaseEachAttack() { }

	public DamageIncreaseEachAttack(int id, string name, string description, SkillContext context) : base(id, name, description)
	{
		// A missing attackIncreaseRate is only logged; the skill is still built.
		if (!context.TryGet("attackIncreaseRate", out attackIncreaseRate))
		{
			SkillContext.LogParameterMissing("attackIncreaseRate");
		}
		bool immuneToSilent;
		if (context.TryGet("immuneToSilent", out immuneToSilent))
		{
			ImmuneToSilent = immuneToSilent;
		}
	}

	public override String SkillLogo { get {return "Giant"; } }
    
    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {        
        DamageIncreaseEachAttackState state = new DamageIncreaseEachAttackState(attackIncreaseRate, Enemy.Id, ImmuneToSilent);
		EventManager.instance.AddListener(state, Events.GameStart);
        EventManager.instance.AddListener(state, Events.Enemy_Attacked);
        EventManager.instance.AddListener(state, Events.Enemy_Death);
        EventManager.instance.AddListener(state, Events.SilencePassiveSkillActive);
        EventManager.instance.AddListener(state, Events.SilencePassiveSkillInActive);
        // Keying by enemy id gives one stored state per enemy.
        gameContext.SetValue(STATE_KEY + this.Enemy.Id, state);
    }
}

[SerializeAll]
public class DamageIncreaseEachAttackState : IDeserialized, IEventListener
{
    float attackIncreaseRate;
    int enemyId;
    bool isSkillSilence;
    /// <summary>
    /// Set on the first growth so GameStart knows currentAttack holds a value to restore; before
    /// that the enemy keeps its own attack.
    /// </summary>
    bool didSkillActive;
    /// <summary>
    /// Last grown attack value, serialized with the state so it can be restored.
    /// </summary>
    int currentAttack;
    bool immuneToSilent;
    protected DamageIncreaseEachAttackState() { }

    public DamageIncreaseEachAttackState(float attackIncreaseRate, int enemyId, bool immuneToSilent)
    {
        this.attackIncreaseRate = attackIncreaseRate;
        this.enemyId = enemyId;
        this.immuneToSilent = immuneToSilent;
        this.didSkillActive = false;
    }

    public bool HandleEvent(IEvent evt)
    {
        var eventName = EnumHelper.Parse<Events>(evt.GetName());
		GameContext context = Singleton<DataInitializer>.Instance.GameContext;
		switch (eventName)
        {
            case Events.GameStart:
				if (enemyId == context.EnemyData.Enemy.Id)
				{
					// Writes the saved grown attack back into the enemy data, so growth already
					// gained carries into the new game start.
					if (didSkillActive)
					{
						context.EnemyData.Atk = (Damage)currentAttack;
					}

					// Listeners are added here because a deserialized state registers only for
					// GameStart.
					EventManager.instance.AddListener(this, Events.Enemy_Attacked);
					EventManager.instance.AddListener(this, Events.Enemy_Death);
					EventManager.instance.AddListener(this, Events.SilencePassiveSkillActive);
					EventManager.instance.AddListener(this, Events.SilencePassiveSkillInActive);
				}
				break;

			case Events.Enemy_Attacked:
				// Growth compounds, since each attack multiplies the value left by the previous
				// one, e.g. 100 at rate 0.1 becomes 110, then 121.
				if (enemyId == context.EnemyData.Enemy.Id && !isSkillSilence)
				{
					didSkillActive = true;
					EnemyData enemyData = Singleton<DataInitializer>.Instance.GameContext.EnemyData;
					// Takes the base attack only; the extra percent is not baked in here.
					currentAttack = (int)enemyData.Atk;
					// Applies the growth to that attack and truncates, e.g. 115 at rate 0.1 gives
					// 126.
					enemyData.Atk = (Damage)(int)((currentAttack) + ((currentAttack) * attackIncreaseRate));
					// currentAttack keeps the grown base attack, for restoring on
					// GameStart.
					currentAttack = (int)enemyData.Atk;
				}
				break;

			case Events.Enemy_Death:
                if (enemyId == context.EnemyData.Enemy.Id)
                {
                    EventManager.instance.DetachListener(this, Events.GameStart);
                    EventManager.instance.DetachListener(this, Events.Enemy_Attacked);
                    EventManager.instance.DetachListener(this, Events.Enemy_Death);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillActive);
                    EventManager.instance.DetachListener(this, Events.SilencePassiveSkillInActive);
                    Singleton<DataInitializer>.Instance.GameContext.Remove(DamageIncreaseEachAttack.STATE_KEY + enemyId);
                }
                break;
            case Events.SilencePassiveSkillActive:
                // Silence only pauses growth; attack already gained is kept.
                if (!immuneToSilent)
                {
                    isSkillSilence = true;
                }
                break;
            case Events.SilencePassiveSkillInActive:
                if (!immuneToSilent)
                {
                    isSkillSilence = false;
                }
                break;
        }
		return false;
    }
    public void Deserialized()
    {
        // Only GameStart is registered on load; its handler adds the rest.
        EventManager.instance.AddListener(this, Events.GameStart);
    }
}
