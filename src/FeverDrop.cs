/// <summary>
/// Lowers the fever by stepsDown on every execution. On the first execution while nothing is stored
/// under STATE_KEY, it also shows a pooled effect and stores a FeverDropState that reacts to player
/// damage and enemy death.
/// </summary>
[SerializeAll]
public class FeverDrop : BaseEnemySkill {

    public const string STATE_KEY = "Fever_Down_State";
    public const string EFFECT_PREFAB = "Fever_Down";

    private int stepsDown;

    protected FeverDrop() { }

    public FeverDrop(int id, string name, string description, SkillContext context)
        : base(id, name, description) {
        // A missing stepsDown parameter defaults to one step.
        if (!context.TryGet<int>("stepsDown", out stepsDown)) {
            stepsDown = 1;
        }
    }

    public override string SkillLogo {
        get {
            return "Fever_Break_Down";
        }
    }

    public override void Execute() {
        Singleton<DataInitializer>.Instance.GameContext.GameData.DecreaseFever(stepsDown);

        // The state and its effect are created only while the key is absent; later executions just
        // lower the fever again.
        if (!Singleton<DataInitializer>.Instance.GameContext.ContainsKey(STATE_KEY)) {
            UnityEngine.GameObject effect = CreateEffect();
            FeverDropState state = new FeverDropState(effect);

            EventManagerExtensions.AddListener(EventManager.instance, state, Events.Enemy_Death);
            EventManagerExtensions.AddListener(EventManager.instance, state, Events.Player_TakeDamage);
            Singleton<DataInitializer>.Instance.GameContext.SetValue(STATE_KEY, state);
        }
    }

    internal static UnityEngine.GameObject CreateEffect() {
        UnityEngine.GameObject go = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EFFECT_PREFAB));
        return go;
    }
}
