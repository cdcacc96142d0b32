/*
 * Gives the player a chance to reduce incoming damage by a fixed amount. Execute creates a
 * BlockDamageOptionState, stores it in the game context under STATE_KEY and subscribes it to
 * Data_Initialized. When that event fires, the state adds a damage filter to the player data.
 * After loading, the state subscribes itself again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class BlockDamageOption : BaseBatonOption
{
    public const string STATE_KEY = "BlockDamangeOptionState";

    int damage;

    float chance;

    protected BlockDamageOption ()
    {
    }

    public BlockDamageOption (int id, int detailsId, string description, List<ConfigParameter> configParameters, SkillContext context) : base(id, detailsId, description, configParameters)
    {
        // A missing parameter is only logged, and construction still completes.
        if (!context.TryGet<float> ("chance", out chance)) {
            SkillContext.LogParameterMissing ("chance");
        }
        if (!context.TryGet<int> ("damage", out damage)) {
            SkillContext.LogParameterMissing ("damage");
        }
    }

    public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        // Without a game or enemy builder, nothing is registered.
        if (gameDataBuilder == null || enemyDataBuilder == null) {
            return;
        }

        BlockDamageOptionState state = new BlockDamageOptionState (chance, damage);
        EventManager.instance.AddListener (state, Events.Data_Initialized);
        gameContext.SetValue (STATE_KEY, state);
    }
}

[SerializeAll]
class BlockDamageOptionState : IDeserialized, IEventListener
{
    int block;

    float chance;

    protected BlockDamageOptionState ()
    {
    }

    internal BlockDamageOptionState (float chance, int block)
    {
        this.block = block;
        this.chance = chance;
    }

    public bool HandleEvent (IEvent evt)
    {
        GameContext gameContext = evt.GetData () as GameContext;
        // Predicted damage is skipped, so a block only applies to real hits.
        gameContext.PlayerData.DamageFilters += delegate(ref Damage damage, bool prediction) {
            if (!prediction) {
                // Example: with chance 0.3, block 50 and 40 incoming damage, a roll under 0.3
                // shows the block effect, and 40 - 50 is clamped to 0.
                if (UnityEngine.Random.value < chance) {
                    DefendUp.CreateBlockDamage ();
                    damage -= this.block;
                    if (damage < 0) {
                        damage = 0;
                    }
                }
            }
        };
        return false;
    }

    public void Deserialized ()
    {
        // Event subscriptions are not saved, so a restored state has to subscribe again.
        EventManager.instance.AddListener (this, Events.Data_Initialized);
    }
}
