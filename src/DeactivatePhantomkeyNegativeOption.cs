/*
 * Turns off the phantom key negative buff for the player by setting a flag on the player builder
 * at battle setup; it reads no parameters and keeps no event state.
 */
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class DeactivatePhantomkeyNegativeOption : BaseBatonOption {
    public DeactivatePhantomkeyNegativeOption()
    {
    }

    public DeactivatePhantomkeyNegativeOption(int id, int detailsId, string description, List<ConfigParameter> configParameters, SkillContext context) : base(id, detailsId, description, configParameters) { 
    }

    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        // Returns early without a game or enemy builder.
        if (gameDataBuilder == null || enemyDataBuilder == null)
        {
            return;
        }

        playerDataBuilder.DisablePhantomKeyNegativeBuff = true;
        Debug.Log("active :: DeactivatePhantomkeyNegative option");
    }
}
