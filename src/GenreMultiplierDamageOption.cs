/*
 * Scales the damage multiplier of each genre configuration whose winner genre matches the option's
 * genre. The option is its own event listener: Execute stores it in the game context and
 * subscribes it to Data_Initialized. Deserialized rebuilds the description through base and then
 * subscribes again.
 */
using System.Collections.Generic;
using UnityEngine;


[SerializeAll]
public class GenreMultiplierDamageOption : BaseBatonOption, IEventListener
{
    public const string STATE_KEY = "genreMultiplierDamageOption";

    Genre genre;

    float percent;

    protected GenreMultiplierDamageOption ()
    {

    }

    public GenreMultiplierDamageOption (int id, int detailsId, string descrition, List<ConfigParameter> configParameters, SkillContext context)
        : base (id, detailsId, descrition, configParameters)
    {
        if (!context.TryGet<Genre> ("genre", out genre)) {
            SkillContext.LogParameterMissing ("genre");
        }
        if (!context.TryGet<float> ("percent", out percent)) {
            SkillContext.LogParameterMissing ("percent");
        }
    }

    public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        if (gameDataBuilder == null || enemyDataBuilder == null) {
            return;
        }

        string state_Key = STATE_KEY + id;
        gameContext.SetValue (state_Key, this);
        EventManager.instance.AddListener (this, Events.Data_Initialized);
    }

    public bool HandleEvent (IEvent evt)
    {
        foreach (GenreConfiguration gConfig in DataInitializer.Instance.genreConfigurations) {
            if (genre == gConfig.WinnerGenre) {
                // DamageScale grows by percent of itself, so 1.5 with percent 0.2 becomes 1.8.
                // Every matching configuration changes, and each handled event applies the growth
                // again.
                gConfig.DamageScale += gConfig.DamageScale * percent;
            }
        }
        return false;
    }

    public override void Deserialized ()
    {
        base.Deserialized ();
        EventManager.instance.AddListener (this, Events.Data_Initialized);
    }
}
