/// <summary>
/// Scales up the damage of every genre configuration by a percentage. Execute adds the skill's
/// percent into one GenreBonusDamageState kept in the game context under a fixed key, so several
/// such buffs sum into one rate, and registers that state for Data_Initialized. On that event each
/// DamageScale is multiplied by one plus the summed percent, e.g. 2.0 with percent 0.1 becomes 2.2.
/// The player builder's display total grows by the same amount, and the state registers itself
/// again after deserialization.
/// </summary>
public class GenreBonusDamage : BaseBuff {
    float percent;

    public GenreBonusDamage(int id, string description, SkillContext context) : base(id, description) {
        context.TryGet("percent", out percent);
    }

    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext) {
        GenreBonusDamageState genreBonusDamageState = GenreBonusDamageState.UpdateState(gameContext, percent);
        EventManager.instance.AddListener(genreBonusDamageState, Events.Data_Initialized);
        playerDataBuilder.ExtraGenreDamagePercentDisplay += percent;
    }
}

[SerializeAll]
class GenreBonusDamageState : IDeserialized, IEventListener {
    internal float percent;

    public GenreBonusDamageState() {

    }

    public static GenreBonusDamageState UpdateState(GameContext gameContext, float percent) {
        GenreBonusDamageState state;
        if (!gameContext.TryGetValue("GenreBonusDamageState", out state)) {
            state = new GenreBonusDamageState();
        }

        state.percent += percent;
        gameContext.SetValue("GenreBonusDamageState", state);
        return state;
    }

    public void Deserialized() {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
    }

    public bool HandleEvent(IEvent evt) {
        for (int i = 0; i < DataInitializer.Instance.genreConfigurations.Length; ++i) {
            GenreConfiguration genreConfiguration = DataInitializer.Instance.genreConfigurations[i];
            genreConfiguration.DamageScale = (float)genreConfiguration.DamageScale + ((float)genreConfiguration.DamageScale) * percent;
        }
        return false;
    }
}
