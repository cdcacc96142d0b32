/*
 * Changes board gravity at random while one enemy is in play. Each execution creates a
 * GravityReverseState for the current enemy. That state waits for the next GameController_Idle,
 * picks a gravity different from the current one and stops listening for idle. Only the first
 * state, stored under STATE_KEY, also listens for GameStart and ClearAllDebuff. Those events reset
 * gravity to Down when a different enemy starts or when debuffs are cleared.
 */
using System;
using UnityEngine;

[SerializeAll]
public class GravityReverse : BaseEnemySkill {

    public const string STATE_KEY = "Gravity_Reverse";

    protected GravityReverse() { }

    public GravityReverse(int id, string name, string description)
        : base(id, name, description) {
    }

    public override string SkillLogo {
        get {
            return "Gravitation_Inverse";
        }
    }

    public override void Execute() {
        GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;

        // A new state is made on every execution, so each cast queues one gravity change at the
        // next idle if the same enemy is still current.
        GravityReverseState newState = new GravityReverseState(gameContext.EnemyData.Enemy.Id);
        EventManagerExtensions.AddListener(EventManager.instance, newState, Events.GameController_Idle);

        // Reset gravity reverse state when there's a new game start,
        // but first create a new state to keep track of this
        if (!gameContext.ContainsKey(STATE_KEY)) {
            EventManagerExtensions.AddListener(EventManager.instance, newState, Events.GameStart);
            EventManagerExtensions.AddListener(EventManager.instance, newState, Events.ClearAllDebuff);
            gameContext.SetValue(STATE_KEY, newState);
        }
    }
}

// Canh thay doi huong sau moi lan execute
[SerializeAll]
internal class GravityReverseState : IDeserialized, IEventListener {

    /// <summary>
    /// Enemy the state belongs to; idle and ClearAllDebuff act only while the current enemy has
    /// this id.
    /// </summary>
    private int enemyId;

    protected GravityReverseState() { }

    internal GravityReverseState(int enemyId) {
        this.enemyId = enemyId;
    }


    #region ISerializeCallback implementation

    public void Deserialized() {
        EventManagerExtensions.AddListener(EventManager.instance, this, Events.Data_Initialized);
    }
    #endregion

    #region IEventListener implementation

    public bool HandleEvent(IEvent evt) {
        Events eventEnum = EnumHelper.Parse<Events>(evt.GetName());

        GameContext gameContext = null;
        switch (eventEnum) {
            case Events.GameStart:
                gameContext = Singleton<DataInitializer>.Instance.GameContext;
                // A game against the same enemy keeps its state and gravity. A different enemy
                // drops the stored state and restores Down.
                if (enemyId != gameContext.EnemyData.Enemy.Id) {
                    EventManagerExtensions.DetachListener(EventManager.instance, this, Events.GameStart);

                    gameContext.Remove(GravityReverse.STATE_KEY);
                    gameContext.GameData.gravity = GameData.Gravity.Down;
                }
                break;
            case Events.GameController_Idle:
                gameContext = Singleton<DataInitializer>.Instance.GameContext;

                if (gameContext.EnemyData.Enemy.Id == enemyId) {

                    // Lists every Gravity value and removes the current one, so the pick always
                    // changes gravity. Random.Range excludes its upper bound, so any remaining
                    // value can be chosen.
                    var gravities = new System.Collections.Generic.List<GameData.Gravity>((GameData.Gravity[])Enum.GetValues(typeof(GameData.Gravity)));
                    gravities.Remove(gameContext.GameData.gravity);

                    gameContext.GameData.gravity = gravities[UnityEngine.Random.Range(0, gravities.Count)];
                                        
                    EventManagerExtensions.AddListener(EventManager.instance, this, Events.Enemy_Death);
                }

                // Detached for any enemy, so an idle after the enemy has changed discards this
                // state's pending change.
                EventManagerExtensions.DetachListener(EventManager.instance, this, Events.GameController_Idle);
                break;
            case Events.Data_Initialized:
                // After a load this waits for the next idle, and the GameStart reset is
                // listened for.
                EventManagerExtensions.AddListener(EventManager.instance, this, Events.GameController_Idle);
                EventManagerExtensions.AddListener(EventManager.instance, this, Events.GameStart);
                EventManagerExtensions.AddListener(EventManager.instance, this, Events.ClearAllDebuff);
                break;
            case Events.ClearAllDebuff:
                gameContext = Singleton<DataInitializer>.Instance.GameContext;
                if (gameContext.EnemyData.Enemy.Id == enemyId) {
                    // Only the stored state listens for this event, and it resets gravity only
                    // when its own enemy is current.
                    gameContext.GameData.gravity = GameData.Gravity.Down;
                }
                break;

        }

        return false;
    }
    #endregion
}
