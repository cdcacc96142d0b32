/*
 * Raises attack power by a percentage while the running combo is above a threshold, and plays a
 * trigger effect once per combo run when that threshold is passed. The buff reads combo and
 * percent from its SkillContext. Execute builds an AttackPercentAfterComboState, registers it for
 * the initialize, combo and combo-broken events, and stores it in the GameContext under a
 * per-instance key. The state attaches its damage filter and effect on Data_Initialized, and
 * Deserialized repeats the three registrations for a restored state.
 */
using UnityEngine;

[SerializeAll]
public class AttackPercentAfterCombo : BaseBuff
{
    public const string STATE_KEY = "AttackPercentAfterCombo_State";
    /// <summary>
    /// Counter shared by all instances: each constructor call takes the next value, so two buffs
    /// built in one run get different state keys, such as AttackPercentAfterCombo_State1 and
    /// AttackPercentAfterCombo_State2.
    /// </summary>
    private static int generateSequence;
    private int sequence;
    private float percent;
    private int combo;
    
    protected AttackPercentAfterCombo()
    {
    }

    public AttackPercentAfterCombo(int id, string description, SkillContext context)
        : base(id, description)
    {
        sequence = ++generateSequence;
        if (!context.TryGet("combo", out combo))
        {
            SkillContext.LogParameterMissing("combo");
        }
        if (!context.TryGet("percent", out percent))
        {
            SkillContext.LogParameterMissing("percent");
        }
    }

    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        var stateKey = STATE_KEY + sequence;

        var buff = new AttackPercentAfterComboState(stateKey, this.combo, this.percent);
        EventManager.instance.AddListener(buff, Events.Data_Initialized);
        EventManager.instance.AddListener(buff, Events.Combo);
        EventManager.instance.AddListener(buff, Events.Combo_Broken);
        gameContext.SetValue(stateKey, buff);
    }
}

[SerializeAll]
class AttackPercentAfterComboState : IDeserialized, IEventListener
{
    private int combo;
    private float percent;
    /// <summary>
    /// Latches after the effect plays, so later Combo events in the same run do not replay it;
    /// Combo_Broken clears it.
    /// </summary>
    private bool isExecuted;
    [DoNotSerialize] private TriggerEffectController triggerFX;

    protected AttackPercentAfterComboState()
    {
    }

    internal AttackPercentAfterComboState(string stateKey, int combo, float percent)
    {
        this.combo = combo;
        this.percent = percent;
    }

    public void Deserialized()
    {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.Combo);
        EventManager.instance.AddListener(this, Events.Combo_Broken);
    }

    public bool HandleEvent(IEvent evt)
    {
        var events = EnumHelper.Parse<Events>(evt.GetName());
        var gameContext = evt.GetData() as GameContext;
        switch (events)
        {
            case Events.Data_Initialized:
                triggerFX = TriggerEffectController.Instance.Set(Singleton<DataInitializer>.Instance.GameContext.PlayerData.PhantomKey.Details);
                gameContext.PlayerData.AttackPowerFilters += this.AttackPowerFilter;
                break;
            case Events.Combo:
                // Strictly greater: with a threshold of 10 the effect first plays at combo 11.
                // triggerFX is set only by Data_Initialized and is not serialized, so that event
                // must come first.
                if (Singleton<DataInitializer>.Instance.GameContext.GameData.Combo > this.combo && !isExecuted)
                {
                    triggerFX.Play();
                    isExecuted = true;
                }
                break;
            case Events.Combo_Broken:
                isExecuted = false;
                break;
        }
        return false;
    }

    private void AttackPowerFilter(ref int damage)
    {
        if (Singleton<DataInitializer>.Instance.GameContext.GameData.Combo > this.combo)
        {
            // Example: percent 0.2 and damage 50 above the threshold give 50 + 10 = 60. A negative
            // percent such as -1.5 on 10 gives 10 - 15 = -5, which the check below turns into 0.
            damage += Mathf.FloorToInt(damage*this.percent);
            if (damage < 0)
            {
                damage = 0;
            }
        }
    }
}
