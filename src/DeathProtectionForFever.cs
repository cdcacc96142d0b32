/// <summary>
/// Buff that blocks one lethal hit at a chosen fever step. Execute creates a
/// DeathProtectionForFeverAction, registers it for Data_Initialized and stores it under the key
/// plus Id. On that event the action binds the trigger effect and installs a final damage filter.
/// When a lethal, non-prediction hit arrives while FeverStep + 1 equals `fever`, the filter cancels
/// the hit, refills HP, plays the effect and removes itself.
/// </summary>
[SerializeAll]
public class DeathProtectionForFever : BaseBuff {
    public const string STATE_KEY = "deathProtectionForFever";
    private int fever;

    public DeathProtectionForFever() {
    }

    public DeathProtectionForFever(int id, string description, SkillContext context) : base(id, description) {
        // A missing value is logged and fever stays 0.
        if (!context.TryGet("fever", out fever)) {
            UnityEngine.Debug.Log("id: " + id + " desc: " + description);
            SkillContext.LogParameterMissing("fever");
        }
    }

    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext) {
        string key = STATE_KEY+ Id;
        var action = new DeathProtectionForFeverAction(fever);

        EventManager.instance.AddListener(action, Events.Data_Initialized);
        gameContext.SetValue(key, action);
    }

    
}

[SerializeAll]
class DeathProtectionForFeverAction : IDeserialized, IEventListener {
    /// <summary>
    /// Compared with FeverStep + 1, so a value of 3 fires while FeverStep is 2.
    /// </summary>
    private int fever;
    [DoNotSerialize] private TriggerEffectController triggerFX;

    public DeathProtectionForFeverAction(int _fever) {
        fever = _fever;
    }

    protected DeathProtectionForFeverAction() {
    }

    public bool HandleEvent(IEvent evt) {
        // Bound before the filter is set, because the filter plays this effect.
        triggerFX = TriggerEffectController.Instance.Set(DataInitializer.Instance.GameContext.PlayerData.PhantomKey.Details);
        BuffAction();
        return false;
    }

    private void BuffAction() {
        GameContext _gameContext = DataInitializer.Instance.GameContext;
        LethalDamageFullHPForFever(_gameContext);
    }
    
    /// <summary>
    /// 當期力竭且該次致死傷害發生時抵擋傷害,可以觸發回復
    /// </summary>
    private void LethalDamageFullHPForFever(GameContext _gameContext) {

        // Assigning replaces any existing final damage filter instead of chaining to it.
        _gameContext.PlayerData.finalDamageFilter = ((ref Damage damage, bool prediction )=> {
            // With fever 3, FeverStep 2, Hp 40 and an incoming 60, damage becomes 0 and HP is
            // refilled.
            if (!prediction && damage >= _gameContext.PlayerData.Hp && _gameContext.GameData.FeverStep + 1 == fever) {
                damage = 0;
                _gameContext.PlayerData.FullHp();
                triggerFX.Play();
                // Clearing the filter makes the protection single-use until the next
                // Data_Initialized installs it again.
                _gameContext.PlayerData.finalDamageFilter = null;
            }
        });
    }

    public void Deserialized() {
        // Registered again after loading, so the filter is rebuilt on the next Data_Initialized.
        EventManager.instance.AddListener(this, Events.Data_Initialized);
    }

}
