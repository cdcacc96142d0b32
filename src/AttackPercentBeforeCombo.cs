/*
 * Raises attack power by a percentage only while the current combo is still below a threshold. The
 * buff reads combo and percent from its SkillContext. Execute creates an
 * AttackPercentBeforeComboState, registers it for Data_Initialized and stores it in the
 * GameContext under a key built from a per-instance sequence number. When that event fires, the
 * state adds its filter to the player's AttackPowerFilters, and the filter checks the live combo
 * each time it runs.
 */
using UnityEngine;

[SerializeAll]
public class AttackPercentBeforeCombo : BaseBuff
{
    public const string STATE_KEY = "AttackPercentBeforeCombo_State";
    private static int generateSequence;
    private int sequence;
    private float percent;
    private int combo;

    protected AttackPercentBeforeCombo()
    {
    }

    public AttackPercentBeforeCombo(int id, string description, SkillContext context)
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
        var buff = new AttackPercentBeforeComboState(stateKey, this.combo, this.percent);
        EventManager.instance.AddListener(buff, Events.Data_Initialized);
        gameContext.SetValue(stateKey, buff);
    }
}

[SerializeAll]
class AttackPercentBeforeComboState : IDeserialized, IEventListener
{
    private int combo;
    private float percent;

    protected AttackPercentBeforeComboState()
    {
    }

    internal AttackPercentBeforeComboState(string stateKey, int combo, float percent)
    {
        this.combo = combo;
        this.percent = percent;
    }

    public void Deserialized()
    {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
    }

    public bool HandleEvent(IEvent evt)
    {
        var events = EnumHelper.Parse<Events>(evt.GetName());
        switch (events)
        {
            case Events.Data_Initialized:
                // The event payload must be a GameContext, because the filter is attached to its
                // PlayerData.
                var gameContext = evt.GetData() as GameContext;
                gameContext.PlayerData.AttackPowerFilters += this.AttackPowerFilter;
                break;
        }
        return false;
    }

    private void AttackPowerFilter(ref int damage)
    {
        // Strictly less: with a threshold of 10 the bonus applies at combos 0 to 9 and stops at
        // 10. Example: percent 0.5 on damage 40 gives 60.
        if (Singleton<DataInitializer>.Instance.GameContext.GameData.Combo < this.combo)
        {
            damage += Mathf.FloorToInt(damage*this.percent);
            if (damage < 0)
            {
                damage = 0;
            }
        }
    }
}
