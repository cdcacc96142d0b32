/// <summary>
/// Buff that protects the player around a fever break step, in either Immune or WillBack mode. The
/// constructor reads the break step and a duration in seconds. Execute creates a
/// FeverDecreasedBuffAction, registers it for Data_Initialized, three fever events and GameStart,
/// and stores it under the key plus Id, where the action does the actual work. CreateEffect returns
/// a pooled effect object loaded from the path built for EFFECT_PREFAB.
/// </summary>
[SerializeAll]
public class FeverDecreased : BaseBuff {
    public const string STATE_KEY = "feverDecreased";
    public const string EFFECT_PREFAB = "Loop Test";
    /// <summary>
    /// Compared with the recorded fever step + 1 when the action decides whether to fire.
    /// </summary>
    private int feverBrokenStep;
    /// <summary>
    /// Length of the immunity in Immune mode; the action exposes it as its Delay.
    /// </summary>
    private float sec;
    private SkillType skillType;

    public FeverDecreased() {
    }

    /// <summary>
    /// Missing parameters are logged and stay at 0.
    /// </summary>
    public FeverDecreased(int id, string description, SkillContext context, SkillType _skillType = SkillType.Immune) : base(id, description) {
        if (!context.TryGet("feverBrokenStep", out feverBrokenStep)) {
            UnityEngine.Debug.Log("id: " + id + " desc: " + description);
            SkillContext.LogParameterMissing("feverBrokenStep");
        }
        if (!context.TryGet("sec", out sec)) {
            UnityEngine.Debug.Log("id: " + id + " desc: " + description);
            SkillContext.LogParameterMissing("sec");
        }
        skillType = _skillType;
    }

    public override void Execute(GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext) {
        string key = STATE_KEY+ Id;
        var action = new FeverDecreasedBuffAction(feverBrokenStep, sec, skillType);

        EventManager.instance.AddListener(action, Events.Data_Initialized);
        EventManager.instance.AddListener(action, Events.Fever_Increased);
        EventManager.instance.AddListener(action, Events.Fever_Decreased);
        EventManager.instance.AddListener(action, Events.Fever_Willback);
        EventManager.instance.AddListener(action, Events.GameStart);
        gameContext.SetValue(key, action);
    }

    internal static UnityEngine.GameObject CreateEffect() {
        var fxObj = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EFFECT_PREFAB));
        return fxObj;
    }

    public enum SkillType {
        Immune,WillBack
    }
}
