/// <summary>
/// Buff that stops a lethal hit while the player's HP percent is above `percent`. Execute registers
/// the buff for Data_Initialized and stores it in the game context under its key plus Id. When the
/// event arrives, HandleEvent binds the trigger effect to the current key's details and installs a
/// final damage filter on the player data. The filter cuts a lethal, non-prediction hit down so
/// that 1 HP is left, and plays the effect. Deserialized registers the listener again, so the
/// filter and effect are rebuilt on the next Data_Initialized.
/// </summary>
[SerializeAll]
public class DeathProtection : BaseBuff, IDeserialized, IEventListener {
    public const string STATE_KEY = "deathProtection";
    /// <summary>
    /// Compared directly with PlayerData.HpPercent, so it must use the same scale.
    /// </summary>
    private float percent;
    /// <summary>
    /// Not serialized; it is bound again on every Data_Initialized.
    /// </summary>
    [DoNotSerialize] private TriggerEffectController triggerFX;

    public DeathProtection() {
    }

    public DeathProtection(int id, string description, SkillContext context) : base(id, description) {
        if (!context.TryGet("percent", out percent))
        {
            UnityEngine.Debug.Log("id: "+ id+" desc: "+description);
            SkillContext.LogParameterMissing("percent");
        }
    }

    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext) {
        // The Id suffix lets several instances sit side by side in the context.
        string key = STATE_KEY + Id;
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        gameContext.SetValue(key, this);
    }

    public bool HandleEvent(IEvent evt) {
        // The effect is bound before the filter is installed, because the filter plays it.
        triggerFX = TriggerEffectController.Instance.Set(DataInitializer.Instance.GameContext.PlayerData.PhantomKey.Details);
        EnemyTakeDamage();
        return false;
    }

    private void EnemyTakeDamage() {
        var playerData = DataInitializer.Instance.GameContext.PlayerData;
        // Assigns rather than adds, so this replaces any filter already set in finalDamageFilter.
        playerData.finalDamageFilter = (ref Damage damage,bool prediction) => {
            // With Hp at 50, HpPercent above the threshold and an incoming 80, damage becomes 49
            // and 1 HP is left; prediction passes are never altered.
            if (!prediction && playerData.HpPercent > percent && damage >= playerData.Hp) {
                damage = playerData.Hp - 1;
                triggerFX.Play();
            }
        };
    }

    public void Deserialized() {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
    }
}
