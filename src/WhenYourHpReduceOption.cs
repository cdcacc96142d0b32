/*
 * Baton option that raises attack damage in proportion to how much HP the player has lost. Execute
 * builds a WhenYourHpReduceAction with attackPercent, registers it for Data_Initialized and stores
 * it under WhenYourHpReduceOption plus the Id. On that event the action adds a filter to the
 * player's AttackDamageFilters. The filter reads the current HP share on every call, so the bonus
 * follows HP as it changes.
 */
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class WhenYourHpReduceOption : BaseBatonOption
{
    private const string STATE_KEY = "WhenYourHpReduceOption";
    private float attackPercent;


    public WhenYourHpReduceOption()
    {
    }

    public WhenYourHpReduceOption(int id, int detailsId, string description, List<ConfigParameter> configParameters,
        SkillContext context) : base(id, detailsId, description, configParameters)
    {
        if (!context.TryGet("attackPercent", out attackPercent))
        {
            SkillContext.LogParameterMissing("attackPercent");
        }
    }


    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        // Returns without change when the game or the enemy builder is null, before the action is
        // created or stored.
        if (gameDataBuilder == null || enemyDataBuilder == null) return;
        string stateKey = (STATE_KEY + Id);
        var action = new WhenYourHpReduceAction(attackPercent);
        EventManager.instance.AddListener(action, Events.Data_Initialized);
        gameContext.SetValue(stateKey, action);
        Debug.Log("Baton Option State Key: " + stateKey+" percent: "+ attackPercent + " Is Execute !");
    }
}

[SerializeAll]
partial class WhenYourHpReduceAction : IDeserialized, IEventListener
{
    private float attackPercent;
    
    protected WhenYourHpReduceAction()
    {
    }

    internal WhenYourHpReduceAction(float attackPercent)
    {
        this.attackPercent = attackPercent;
    }

    public bool HandleEvent(IEvent evt)
    {
        PlayerData playerData = Singleton<DataInitializer>.Instance.GameContext.PlayerData;
        playerData.AttackDamageFilters += AttackDamageFilter;
        Debug.Log("option active hp:  " +playerData.Hp +" hp percent: " + playerData.HpPercent + " atk percent: "+ attackPercent);
        return false;
    }

    public void Deserialized()
    {
        Debug.Log("Deserialized on WhenYourHpReduceAction !");
        EventManager.instance.AddListener(this, Events.Data_Initialized);
    }

    /// <summary>
    /// Raises the band's damage by attackPercent times the share of HP lost, floored: 100 at 0.5
    /// with half the HP left gives 125.
    /// </summary>
    private void AttackDamageFilter(ref Damage damage, bool prediction)
    {
        PlayerData playerData = Singleton<DataInitializer>.Instance.GameContext.PlayerData;
        // Example: damage 80, attackPercent 0.5 and 25% HP left give floor(80 × 0.5 × 0.75) = 30,
        // so the result is 110; at full HP the bonus is 0. The prediction flag is not consulted.
        int bonus = Mathf.FloorToInt(damage.Value * attackPercent * (1f - playerData.HpPercent));
        // A new Damage is built with every other field copied, since only Value changes.
        damage = new Damage(damage.Value + bonus, damage.Genre, damage.IsCritical, damage.Hit, damage.DirectDamage, damage.StoneType, damage.StoneLevel);
    }
}
