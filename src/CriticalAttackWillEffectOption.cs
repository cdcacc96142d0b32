/*
 * Plays a shock effect whenever the enemy takes critical damage. Execute builds a
 * CriticalAttackWillEffectAction, subscribes it to Data_Initialized and Enemy_TakeDamage, and
 * stores it in the game context under a key that includes the option id, so several such options
 * keep separate entries. The action creates its ShockAction on Data_Initialized, because that
 * field is not serialized, and fires it on each critical hit. After loading, Deserialized
 * subscribes the action to both events again.
 */
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class CriticalAttackWillEffectOption : BaseBatonOption
{
    public const string STATE_KEY = "criticalAttackWillEffectOption";
    //エフェクトの持続時間
    float duration;
    //エフェクト名
    string effectName;
    protected CriticalAttackWillEffectOption()
    {
    }

    public CriticalAttackWillEffectOption(int id, int detailsId, string descrition, List<ConfigParameter> configParameters, SkillContext context) : base(id, detailsId, descrition, configParameters)
    {
        // A missing duration or effectName is only logged; the option is still built.
        if (!context.TryGet<float>("duration", out duration))
        {
            SkillContext.LogParameterMissing("duration");
        }
        if (!context.TryGet<string>("effectName", out effectName))
        {
            SkillContext.LogParameterMissing("effectName");
        }
    }

    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        if (gameDataBuilder == null || enemyDataBuilder == null)
        {
            return;
        }
        // Appending id keeps the key unique per option.
        string state_Key = CriticalAttackWillEffectOption.STATE_KEY + this.id;
        CriticalAttackWillEffectAction action = new CriticalAttackWillEffectAction(state_Key, this.duration, this.effectName);
        EventManager.instance.AddListener(action, Events.Data_Initialized);
        EventManager.instance.AddListener(action, Events.Enemy_TakeDamage);
        gameContext.SetValue(state_Key, action);
        Debug.Log("Execute Active CriticalAttackWillEffectAction StateKey : " + CriticalAttackWillEffectOption.STATE_KEY + " Duration : " + duration + " EffectName : " + effectName);
    }
}

[SerializeAll]
class CriticalAttackWillEffectAction : IDeserialized, IEventListener
{
    string stateKey;

    float duration;

    string effectName;

    /// <summary>
    /// Rebuilt on each Data_Initialized instead of being saved.
    /// </summary>
    [DoNotSerialize]
    ShockAction shockAction;

    protected CriticalAttackWillEffectAction()
    {
    }


    internal CriticalAttackWillEffectAction(string _stateKey ,float _duration, string _effectName)
    {
        this.stateKey = _stateKey;
        this.duration = _duration;
        this.effectName = _effectName;
    }

    public bool HandleEvent (IEvent evt)
    {
        var parsedEvent = EnumHelper.Parse<Events> (evt.GetName ());
        switch (parsedEvent) {
        case Events.Data_Initialized:
            // Uses the option's duration and effect name together with a fixed "Tube_electric"
            // name; the last argument is null.
            shockAction = new ShockAction(this.duration, this.effectName, "Tube_electric", null);
            Debug.Log("Create Option CriticalAttackWillEffectAction ShockAction MiniShock :");
            break;
        case Events.Enemy_TakeDamage:
            Damage damage = (Damage)evt.GetData ();
            // Only critical damage triggers the effect, and the shock runs at Vector3.zero.
            if(damage.IsCritical == true) {
                EffectAction();
            }
            break;
        }
        return false;
    }

    private void EffectAction() {
        Debug.Log("effect action!!!");
        shockAction.Execute(Vector3.zero);
    }

    public void Deserialized ()
    {
        Debug.Log("Deserialized Active CriticalAttackWillEffectAction StateKey : "+ this.stateKey + " Duration : " + this.duration + " EffectName : " + this.effectName);
        EventManager.instance.AddListener (this, Events.Data_Initialized);
        EventManager.instance.AddListener (this, Events.Enemy_TakeDamage);
    }
}
