/*
 * Baton option that rolls a chance each time an enemy takes damage. On success it either silences
 * passive skills for a set time or fires a small shock effect. Execute builds a
 * RandomPercentTimeAction with percent, time and the skill type, registers it for Data_Initialized
 * and Enemy_TakeDamage, and stores it in the GameContext under randomPercentTimeOption plus the
 * id. The action builds its shock on Data_Initialized and rolls on every damage event; a silence
 * ends through the delayed-action controller.
 */
using System;
using System.Collections.Generic;
using Ixrovel.SymphonicPuzzle;
using UnityEngine;

[SerializeAll]
public class RandomPercentTimeOption : BaseBatonOption
{
    public const string STATE_KEY = "randomPercentTimeOption";
    public enum SkillType
    {
        Silence,
        MiniShock
    }

    private float percent;
    private float time;
    private SkillType skillType;
    
    protected RandomPercentTimeOption()
    {
    }

    /// <summary>
    /// skillType comes from the caller rather than the SkillContext, and defaults to Silence.
    /// </summary>
    public RandomPercentTimeOption(int id, int detailsId, string descrition, List<ConfigParameter> configParameters, SkillContext context,SkillType skillType = SkillType.Silence)
        : base(id, detailsId, descrition, configParameters)
    {
        if (!context.TryGet("percent", out percent))
        {
            SkillContext.LogParameterMissing("percent");
        }
        if (!context.TryGet("time", out time))
        {
            SkillContext.LogParameterMissing("time");
        }
        this.skillType = skillType;
    }

    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        if (gameDataBuilder == null || enemyDataBuilder == null) return;
        var stateKey = STATE_KEY + id;
        var action = new RandomPercentTimeAction(stateKey, percent, time,skillType);
        EventManager.instance.AddListener(action, Events.Data_Initialized);
        EventManager.instance.AddListener(action, Events.Enemy_TakeDamage);
        gameContext.SetValue(stateKey, action);
        Debug.Log("First Active RandomPercentTimeOption Id : " + id + " Percent : " + percent + " Time : " + time + " Skill :"+skillType);
    }
}

[SerializeAll]
class RandomPercentTimeAction : IDeserialized, DelayedAction, IEventListener
{
    public const string Effect_Name = "shock_fx";
    private string stateKey;
    private float percent;
    private float time;
    private RandomPercentTimeOption.SkillType skillType;
    
    /// <summary>
    /// Not serialized; it is rebuilt on Data_Initialized, which must come before any MiniShock
    /// roll.
    /// </summary>
    [DoNotSerialize] private ShockAction shockAction;
    
    protected RandomPercentTimeAction()
    {
    }

    internal RandomPercentTimeAction(string stateKey, float percent, float time, RandomPercentTimeOption.SkillType skillType)
    {
        this.stateKey = stateKey;
        this.percent = percent;
        this.time = time;
        this.skillType = skillType;
        Debug.Log("action :: skill :"+skillType);
    }

    public bool HandleEvent(IEvent evt)
    {
        var events = EnumHelper.Parse<Events>(evt.GetName());
        switch (events)
        {
            case Events.Data_Initialized:
                if (skillType == RandomPercentTimeOption.SkillType.MiniShock)
                {
                    // Only MiniShock needs the shock object; for Silence it stays null and is not
                    // touched.
                    shockAction = new ShockAction(time,Effect_Name,"Tube_electric", null);
                    Debug.Log("Create Option Skill ShockAction MiniShock :");
                }
                break;
            case Events.Enemy_TakeDamage:
                if (skillType == RandomPercentTimeOption.SkillType.Silence)
                {
                    RandomActiveSilence();
                }
                if (skillType == RandomPercentTimeOption.SkillType.MiniShock)
                {
                    RandomActiveMiniShock();
                }
                break;
        }
        return false;
    }

    private void RandomActiveSilence()
    {
        if (RandomByPercent())
        {
            // Submits itself as a delayed action and queues the active event at once. Delay
            // returns time, and the later Execute queues the inactive event. Every damage event
            // rolls anew, even while an earlier silence is still pending.
            Singleton<DelayedActionController>.Instance.SubmitAction(this);
            EventManager.instance.QueueEvent(new BaseEvent(Events.SilencePassiveSkillActive));
            Debug.Log(" Start Silencer() ");
        }
    }

    private void RandomActiveMiniShock()
    {
        if (RandomByPercent())
        {
            shockAction.Execute(Vector3.zero);
            Debug.Log("Activate Option Skill ShockAction Result :");
        }
    }

    private bool RandomByPercent()
    {
        // Random.value lies in [0, 1] inclusive. So percent 0.3 succeeds about 30% of the time,
        // percent 1 or more always succeeds, and a negative percent never does.
        var value = UnityEngine.Random.value;
        if (value <= percent)
        {
            return true;
        }
        return false;
    }

    private void SkillDuration(ref float duration)
    {
        Debug.Log("Active Option Skill Duration From : " + duration);
        duration += time;
        Debug.Log("Activate Option Skill Duration Result : " + duration);
    }

    public void Deserialized()
    {
        Debug.Log("Deserialized Active RandomPercentTimeOption StateKey <" + stateKey + "> Percent : " + percent + " Time : " + time);
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.Enemy_TakeDamage);
    }

    public void Execute(GameContext gameContext)
    {
        // Runs when the delayed-action controller calls it, and ends the silence started in
        // RandomActiveSilence.
        EventManager.instance.QueueEvent(new BaseEvent(Events.SilencePassiveSkillInActive));
        Debug.Log(" End Silencer() CanUseSkill :");
    }

    public float Delay
    {
        get
        {
            return time;
        }
    }
}
