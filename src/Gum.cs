/*
 * Configures the jelly skill and supplies helpers that take its effects from the object pool.
 * Execute finds or creates one GumState shared through the game context under STATE_KEY. It hooks
 * that state to stone changes and ten game events, updates its size and damage flag, and registers
 * it for input manipulation with a sticky table when the table is empty. The static helpers put
 * the center effect on a stone and position, scale and turn the stretch effects.
 */
using UnityEngine;

[SerializeAll]
public class Gum : BaseEnemySkill {
    public delegate void Filter(ref int val);

    public const string BASE_GUM_EFFECT_PREFAB = "GumEffectTest";
    public const string JELLY_CENTER_EFFECT_PREFAB = "Jelly_Center";
    public const string JELLY_STRETCH_EFFECT_PREFAB = "Jelly_Stretch";
    public const string JELLY_STRETCH_2_EFFECT_PREFAB = "Jelly_Stretch_2";
    public const string STATE_KEY = "Gum";

    [DoNotSerialize]
    public Filter randomSizeFilter;

    private int size;

    [DoNotSerialize]
    private GumState state;

    protected Gum() { }

    public Gum(int id, string name, string description, SkillContext context)
        : base(id, name, description) {
        // A missing size is logged and left at zero.
        if (!context.TryGet<int>("size", out size)) {
            SkillContext.LogParameterMissing("size");
        }
    }

    /// <summary>
    /// Each read passes the stored size through randomSizeFilter when one is set. The setter
    /// changes only the stored size.
    /// </summary>
    public int Size {
        get {
            int value = size;
            if (randomSizeFilter != null) {
                randomSizeFilter(ref value);
            }
            return value;
        }
        set { size = value; }
    }

    public override string SkillLogo {
        get {
            return "Jelly";
        }
    }

    public override void Execute() {
        GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;

        // The cached state is not serialized, so after a load it comes from the context.
        // Subscriptions are made only when a new state is created.
        if (state == null && !gameContext.TryGetValue<GumState>(STATE_KEY, out state)) {
            state = new GumState(this.Enemy.Id);
            gameContext.SetValue(STATE_KEY, state);
            gameContext.GameData.OnStoneChangedListener += state.OnStoneChange;

            EventManagerExtensions.AddListener(EventManager.instance, state, Events.Data_Initialized);
            EventManagerExtensions.AddListener(EventManager.instance, state, Events.Touch_State);
            EventManagerExtensions.AddListener(EventManager.instance, state, Events.Touch_State_End);
            EventManagerExtensions.AddListener(EventManager.instance, state, Events.Touch_Moving_State_Column);
            EventManagerExtensions.AddListener(EventManager.instance, state, Events.Touch_Moving_State_Row);
            EventManagerExtensions.AddListener(EventManager.instance, state, Events.GameController_Idle);
            EventManagerExtensions.AddListener(EventManager.instance, state, Events.Stones_Combined);
            EventManagerExtensions.AddListener(EventManager.instance, state, Events.Start_WaitingFitAndFillAnimation_State);
            EventManagerExtensions.AddListener(EventManager.instance, state, Events.Player_TakeDamage);
            EventManagerExtensions.AddListener(EventManager.instance, state, Events.ClearAllDebuff);

        }
        // Every execution overwrites the state's size with a freshly filtered value and sets its
        // isDamageFromGum flag.
        state.size = Size;
        state.isDamageFromGum = true;
        GameController gameController = GameController.Instance;
        if (state.stickyPercents.Count == 0) {
            gameController.InputManipulationSkills.Add(GumState.priorityOrder, state);
            // Levels run from 1 to Rows - 1 and are built from the state's own percent and
            // percentStack. Example: with 0.1 and 0.05 on 6 rows, levels 1 to 5 get 0.1, 0.15,
            // 0.2, 0.25 and 0.3.
            for (int i = 1; i < gameContext.GameData.Rows; ++i) {
                state.stickyPercents.Add(i, state.percent + state.percentStack * (i - 1));
            }
        }

    }

    /// <summary>
    /// Attaches the pooled center effect to the given stone through its FollowStoneSameLayer
    /// component and returns that component.
    /// </summary>
    internal static FollowStoneSameLayer CreateJellyCenterEffect(Stone lockedStone) {
        GameObject gameObject = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(JELLY_CENTER_EFFECT_PREFAB));
        FollowStoneSameLayer effect = gameObject.GetComponent<FollowStoneSameLayer>();
        effect.LockedStone = lockedStone;
        return effect;
    }

    internal static GameObject CreateJellyStretchEffect(Vector2 pos, string direction) {
        GameObject go = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(JELLY_STRETCH_EFFECT_PREFAB));
        // Sets localPosition to the given point plus a fixed offset; assigning a Vector2 sets z to
        // 0. Example: pos (10, 20) gives (17.84, 16.25, 0).
        go.transform.localPosition = new Vector2(pos.x + 7.84f, pos.y - 3.75f);
        go.transform.localScale = new Vector3(195, 195, 195);
        // Left keeps rotation 0, while Right, Up and Down turn 180, 270 and 90 degrees about z.
        // Any other string leaves the pooled object's rotation as it was.
        switch (direction) {
            case "Left":
                go.transform.rotation = Quaternion.Euler(0, 0, 0);
                break;
            case "Right":
                go.transform.rotation = Quaternion.Euler(0, 0, 180);
                break;
            case "Up":
                go.transform.rotation = Quaternion.Euler(0, 0, 270);
                break;
            case "Down":
                go.transform.rotation = Quaternion.Euler(0, 0, 90);
                break;
        }
        return go;
    }

    internal static GameObject CreateJellyStretch2Effect() {
        GameObject go = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(JELLY_STRETCH_2_EFFECT_PREFAB));
        return go;
    }
}
