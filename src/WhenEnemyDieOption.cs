/*
 * Baton option that refills the player's HP each time an enemy dies. Execute registers the option
 * itself for Enemy_Death and stores it in the GameContext under WhenEnemyDieOption plus its Id.
 * Deserialized runs the base logic and then registers again for a restored option.
 */
using System.Collections.Generic;
using UnityEngine;

public class WhenEnemyDieOption : BaseBatonOption,IDeserialized,IEventListener
{
    private const string STATE_KEY = "WhenEnemyDieOption";


    public WhenEnemyDieOption()
    {
        
    }

    /// <summary>
    /// The SkillContext is accepted, but no parameter is read from it.
    /// </summary>
    public WhenEnemyDieOption(int id, int detailsId, string description, List<ConfigParameter> configParameters,
        SkillContext context) : base(id, detailsId, description, configParameters)
    {

    }
    
    
    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
       
        if (gameDataBuilder == null || enemyDataBuilder == null) return;
        string stateKey = (STATE_KEY + Id);
        EventManager.instance.AddListener(this, Events.Enemy_Death);
        gameContext.SetValue(stateKey, this);
        Debug.Log("Baton Option State Key: " + stateKey + " Is Execute !");
    }


    public bool HandleEvent(IEvent evt)
    {
        // Ignores the event's name and payload; every event it receives calls FullHp on the
        // current player data.
        PlayerData playerData = Singleton<DataInitializer>.Instance.GameContext.PlayerData;
        Debug.Log("option active hp:  " +playerData.Hp +" max hp: " + playerData.MaxHp);
        playerData.FullHp();
        Debug.Log("oprtion activate hp: " +playerData.Hp +" max hp: " + playerData.MaxHp);
        return false;
    }

    public override void Deserialized()
    {
        base.Deserialized();
        Debug.Log("Deserialized on WhenEnemyDieOption !");
        EventManager.instance.AddListener(this, Events.Enemy_Death);
    }
}
