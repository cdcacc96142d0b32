/*
 * Raises damage of one genre dealt to the enemy by a percentage. Execute supports only the Atk
 * status: it creates a GenreGameStatusPercentAction, stores it in the game context under a
 * per-option key and subscribes it to Data_Initialized. Any other status is just logged. When the
 * event fires, the action adds a damage filter to the enemy data, and Deserialized subscribes it
 * again after loading.
 */
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class GenreGameStatusPercentOption : BaseBatonOption
{
    public const string STATE_KEY = "genreGameStatusPercentOption";

    GameStatus status;

    Genre genre;

    float percent;

    protected GenreGameStatusPercentOption ()
    {

    }

    public GenreGameStatusPercentOption (int id, int detailsId, string descrition, List<ConfigParameter> configParameters, SkillContext context)
        : base (id, detailsId, descrition, configParameters)
    {
        if (!context.TryGet<GameStatus> ("status", out status)) {
            SkillContext.LogParameterMissing ("status");
        }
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

        // Only GameStatus.Atk has an effect; other values register nothing.
        switch (status) {
        case GameStatus.Atk:
            string state_Key = STATE_KEY + this.id;
            GenreGameStatusPercentAction action = new GenreGameStatusPercentAction (state_Key, status, genre, percent);
            EventManager.instance.AddListener (action, Events.Data_Initialized);
            gameContext.SetValue (state_Key, action);
            break;
        default:
            Debug.Log("status case not match!!");
            break;
        }
    }
}

[SerializeAll]
partial class GenreGameStatusPercentAction : IDeserialized, IEventListener
{
    GameStatus status;

    Genre genre;

    float percent;

    protected GenreGameStatusPercentAction ()
    {

    }

    public GenreGameStatusPercentAction (string _stateKey, GameStatus _status, Genre _genre, float _percent)
    {
        this.status = _status;
        this.genre = _genre;
        this.percent = _percent;
    }

    public bool HandleEvent (IEvent evt)
    {
        // Takes the context from DataInitializer, not from the event data.
        GameContext gameContext = DataInitializer.Instance.GameContext;
        switch (status) {
        case GameStatus.Atk:
            gameContext.EnemyData.DamageFilters += EnemyTakeDamageAction;
            break;
        }
        return false;
    }

    public void Deserialized ()
    {
        EventManager.instance.AddListener (this, Events.Data_Initialized);
    }

    /// <summary>
    /// Damage of the option's genre is raised by percent, floored.
    /// </summary>
    private void EnemyTakeDamageAction (ref Damage damage, bool prediction)
    {
        // The filter runs for predicted damage too. Example: 120 damage of the matching genre with
        // percent 0.25 becomes 120 + 30 = 150; with 0.1 and 15 damage the extra 1.5 floors to 1,
        // giving 16. All other fields are copied unchanged.
        if (damage.Genre == genre) {
            damage = new Damage (damage.Value + Mathf.FloorToInt (damage.Value * percent), damage.Genre, damage.IsCritical, damage.Hit, damage.DirectDamage, damage.StoneType, damage.StoneLevel);
        }
    }
}
