/*
 * Tracks a world boss fight by counting the boss's attacks to raise its attack percent every
 * atkIncreaseTurns attacks, and by adding each hit it takes to the world boss leaderboard score.
 * RegisterEvent subscribes the state to attack and damage events and saves it in the game context
 * under stateKey. After deserialization it listens only for GameStart and registers again there.
 * Events are ignored unless the current enemy is the boss.
 */
using CodeStage.AntiCheat.ObscuredTypes;

[SerializeAll]
public class WorldBossPassiveState : IDeserialized, IEventListener
{
    string stateKey;
    int bossId;
    float atkIncreaseRate = 0;
    int atkIncreaseTurns = 0;
    int turnsCount;

    protected WorldBossPassiveState() {}
    public WorldBossPassiveState(string stateKey, int bossId, int atkIncreaseTurns, float atkIncreaseRate) {
        this.stateKey = stateKey;
        this.bossId = bossId;
        this.atkIncreaseRate = atkIncreaseRate;
        this.atkIncreaseTurns = atkIncreaseTurns;
        this.turnsCount = 0;
    }

    public string StateKey {
        get {
            return this.stateKey;
        }
    }

    public void RegisterEvent(GameContext gameContext) {
        EventManager.instance.AddListener(this, Events.Enemy_Attacked);
        EventManager.instance.AddListener(this, Events.Enemy_TakeDamage);
        gameContext.SetValue(this.stateKey, this);
    }

    public bool HandleEvent(IEvent evt) {
        Events e = EnumHelper.Parse<Events>(evt.GetName());
        EnemyData enemyData = DataInitializer.Instance.GameContext.EnemyData;
        if (enemyData.Enemy.Id == this.bossId) {
            switch (e) {
                case Events.GameStart: {
                        GameContext gameContext = DataInitializer.Instance.GameContext;
                        this.RegisterEvent(gameContext);
                        break;
                    }
                case Events.Enemy_Attacked: {
                        // The counter goes up before the modulo, so with atkIncreaseTurns 3 the
                        // rate is added on the 3rd, 6th and 9th attacks, stacking each time.
                        if (((this.turnsCount += 1) % atkIncreaseTurns) == 0) {
                            enemyData.ExtraAtkPercent += atkIncreaseRate;
                        }
                        break;
                    }
                case Events.Enemy_TakeDamage: {
                        // The event data is treated as the damage dealt and added to the score as
                        // an int.
                        Damage damage = (Damage)evt.GetData();
                        LeaderboardScoreManager.AddWorldBossScore((int)damage);
                        break;
                    }
            }
        }
        return false;
    }

    public void Deserialized() {
        EventManager.instance.AddListener(this, Events.GameStart);
    }

}
