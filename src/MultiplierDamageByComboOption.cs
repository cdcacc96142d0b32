/*
 * Sets up a MultiplierDamageByComboAction for battle. Execute creates it with a starting value of
 * 0, subscribes it to Data_Initialized and stores it in the game context under a key made of
 * STATE_KEY and the option id. The option reads no parameters.
 */
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class MultiplierDamageByComboOption : BaseBatonOption
{
    public const string STATE_KEY = "multiplierDamageByComboOption";

    protected MultiplierDamageByComboOption ()
    {
    }

    public MultiplierDamageByComboOption (int id, int detailsId, string descrition, List<ConfigParameter> configParameters, SkillContext context)
        : base (id, detailsId, descrition, configParameters)
    {
    }

    public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        // Without game and enemy builders, no action is created.
        if (gameDataBuilder == null || enemyDataBuilder == null) {
            return;
        }

        string state_Key = STATE_KEY + id;
        MultiplierDamageByComboAction action = new MultiplierDamageByComboAction (state_Key,0);
        EventManager.instance.AddListener (action, Events.Data_Initialized);
        gameContext.SetValue (state_Key, action);
        Debug.Log("Execute Active MultiplierDamageByComboAction StateKey : " + MultiplierDamageByComboOption.STATE_KEY + " ExtraComboFadeTime :" + gameDataBuilder.ComboTimeout);
    }
}
