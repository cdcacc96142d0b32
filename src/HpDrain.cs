/*
 * Sets up a passive skill that reads a chance and a percent from its SkillContext. When executed
 * with a game data builder, it creates an HpDrainState, subscribes it to enemy damage and death
 * events, and stores it in the game context under a per-instance key. On enemy death, the state
 * may heal the player by a share of the damage. Both classes re-register on deserialization, since
 * event subscriptions are held by EventManager and not by the saved object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Passive skill for hp drain
/// </summary>
[SerializeAll]
public class HpDrain : BaseBuff, IDeserialized, BatonOption, PassiveSkill
{
	public const string STATE_KEY = "HpDrain_State";
	private static int generateSequence = 0;

	private int sequence;
	private float percent;
	private float chance;
	
    private int detailsId;
    private List<ConfigParameter> configParameters;

	protected HpDrain()
	{
	}
	
	public HpDrain(int id, int detailsId, string description, List<ConfigParameter> configParameters, SkillContext context) : base(id, description)
	{
		this.detailsId = detailsId;
        this.configParameters = configParameters;
		
		// A static counter gives each instance its own key suffix, for example HpDrain_State1 and
		// HpDrain_State2, so two drains don't overwrite each other in the game context.
		this.sequence = ++generateSequence;
		
		// A missing parameter is logged and stays 0. A chance of 0 never fires, because
		// Random.value is never below 0.
		if(!context.TryGet("chance", out chance))
			SkillContext.LogParameterMissing("chance");
		if(!context.TryGet("percent", out percent))
			SkillContext.LogParameterMissing("percent");
	}
	
	public HpDrain(int id, string description, SkillContext context) : this (id, 0, description, null, context)
	{
	}

	/// <summary>
	/// The explicit interface setter writes the base description field directly.
	/// </summary>
	string BatonOption.Description
	{
		get
		{
            return Description;
		}
		set
		{
			description = value;
		}
	}

    public List<ConfigParameter> ConfigParameters
    {
        get
        {
            return configParameters;
        }
    }

    public int DetailsId
    {
        get
        {
            return detailsId;
        }
    }

	public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
	{
		// apply state
		if(gameDataBuilder != null)
		{
			// add hp drain state listener
			String stateKey = STATE_KEY + sequence;
			HpDrainState state = new HpDrainState(stateKey, chance, percent);
			EventManager.instance.AddListener(state, Events.Enemy_TakeDamage);
			EventManager.instance.AddListener(state, Events.Enemy_Death);
			gameContext.SetValue(stateKey, state);
		}
	}
	
	public void Deserialized()
	{
		BaseBatonOption.SetDescription(this);
	}
}

[SerializeAll]
class HpDrainState : IDeserialized, IEventListener
{
	private float chance;
	private float percent;
	
	protected HpDrainState()
	{
	}
	
	internal HpDrainState(String stateKey, float chance, float percent)
	{
		this.chance = chance;
		this.percent = percent;
	}
	
	public void Deserialized()
	{
		EventManager.instance.AddListener(this, Events.Enemy_TakeDamage);
		EventManager.instance.AddListener(this, Events.Enemy_Death);
	}

	public bool HandleEvent(IEvent evt)
	{
		Events eventName = evt.GetName().Parse<Events>();
		switch(eventName)
		{
            case Events.Enemy_TakeDamage:
                break;
		    case Events.Enemy_Death:
			{
				PlayerData playerData = DataInitializer.Instance.GameContext.PlayerData;
				// Heals only when the player is below max hp and the random roll falls under
				// chance.
				if(playerData.Hp < playerData.MaxHp && UnityEngine.Random.value < chance)
				{
					int takenDamage = (int)((Damage)evt.GetData());
					// The heal is rounded up: percent 0.1 on 25 damage gives ceil(2.5) = 3, and
					// any result of 0 or less is skipped.
					int hpRecovery = Mathf.CeilToInt(percent * takenDamage);
					if(hpRecovery > 0)
						LifeStealAction.CreateEffectAndDelayedHeal(hpRecovery);
				}
				break;
			}
		}
		return false;
	}
}
