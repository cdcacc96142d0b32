/*
 * Places gooey stones on random board cells, and each stone slows drags along its row or column.
 * Each Gooey execution finds or creates one GooeyState shared through the game context under
 * STATE_KEY. It registers that state for input manipulation at priority 1 with a per-level sticky
 * table, then adds up to Size new cells. GooeyState records cells as parallel row and column lists
 * and scales drag length by the percent for how many cells share that line. It clears its cells on
 * ClearAllDebuff and leaves input handling and the context when the enemy dies.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class Gooey : BaseEnemySkill {
    public const string EFFECT_PREFAB = "Gooey";
    public const string STATE_KEY = "Gooey";

    /// <summary>
    /// Lets a caller adjust the configured size in place before it is used.
    /// </summary>
    public delegate void Filter(ref int val);

    /// <summary>
    /// Most gooey stones the shared state may hold at once.
    /// </summary>
    private int limit;
    private int size;
    private float percent;//sticky percent
    private float percentStack;//sticky percent add every clicked a gooey stone

    [DoNotSerialize]
    private GooeyState state;
    [DoNotSerialize]
    public Filter randomSizeFilter;

    protected Gooey() { }

    public Gooey(int id, string name, string description, SkillContext context)
        : base(id, name, description) {
        // Each missing parameter is logged and left at zero.
        if (!context.TryGet<int>("limit", out limit)) {
            SkillContext.LogParameterMissing("limit");
        }
        if (!context.TryGet<int>("size", out size)) {
            SkillContext.LogParameterMissing("size");
        }
        if (!context.TryGet<float>("percent", out percent)) {
            SkillContext.LogParameterMissing("percent");
        }
        if (!context.TryGet<float>("percentStack", out percentStack)) {
            SkillContext.LogParameterMissing("percentStack");
        }
    }

    /// <summary>
    /// Each read starts from the stored size and passes it through randomSizeFilter when one is
    /// set, so two reads can differ. The setter changes only the stored size.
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
            return "Gooey";
        }
    }

    public override void Execute() {
        GameContext gameContext = Singleton<DataInitializer>.Instance.GameContext;

        // The cached field is not serialized, so after a load the state is fetched from the
        // context. A new state is created and subscribed only when neither exists.
        if (state == null && !gameContext.TryGetValue<GooeyState>(STATE_KEY, out state)) {
            state = new GooeyState(limit);
            gameContext.SetValue(STATE_KEY, state);
            EventManagerExtensions.AddListener(EventManager.instance, state, Events.Data_Initialized);
            EventManagerExtensions.AddListener(EventManager.instance, state, Events.Enemy_Death);
            EventManagerExtensions.AddListener(EventManager.instance, state, Events.ClearAllDebuff);
        }
        int counter = 0;
        int gooeySize = this.Size;
        GameController gameController = GameController.Instance;
        // An empty table marks a state not yet registered for input. Example: percent 0.1 and
        // percentStack 0.05 on a 6 by 5 board fill levels 1 to 6 with 0.1, 0.15, 0.2, 0.25, 0.3
        // and 0.35.
        if (state.stickyPercents.Count == 0) {
            gameController.InputManipulationSkills.Add(GooeyState.priorityOrder, state);
            for (int i = 1; i <= Math.Max(gameContext.GameData.Rows, gameContext.GameData.Columns); ++i) {
                state.stickyPercents.Add(i, percent + percentStack * (i - 1));
            }
        }

        // Random cells are drawn until gooeySize new ones are placed, the state's limit is reached
        // or the enemy has died. An occupied cell is simply drawn again.
        while (counter < gooeySize) {
            if (state.CurrentGooeyStones >= state.LimitGooeyStones) {
                break;
            }
            if (state.enemyDeath) {
                break;
            }
            // Random.Range with int bounds excludes the upper bound, so indices stay within the
            // board.
            int row = UnityEngine.Random.Range(0, gameContext.GameData.Rows);
            int column = UnityEngine.Random.Range(0, gameContext.GameData.Columns);
            if (state.TryPutGooey(row, column)) {
                // Each placed cell gets an effect at its board position and is recorded at the
                // same index in rows and columns.
                state.effects.Add(CreateEffect(gameController.GetPosition3d(row, column)));
                state.rows.Add(row);
                state.columns.Add(column);
                ++counter;
                state.addCurrentGooeyStones();
            }
        }
    }

    internal static UnityEngine.GameObject CreateEffect(UnityEngine.Vector3 pos) {
        UnityEngine.GameObject gameObject = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EFFECT_PREFAB));
        gameObject.transform.position = pos;
        return gameObject;
    }

}

[SerializeAll]
internal class GooeyState : IDeserialized, InputManipulation, IEventListener {
    internal const int priorityOrder = 1;

    /// <summary>
    /// Set on enemy death so that a skill still holding this state places no more stones.
    /// </summary>
    internal bool enemyDeath;
    private int limitGooeyStones;
    private int currentGooeyStones;
    /// <summary>
    /// Maps the number of gooey stones on one line to the fraction of the drag that is removed.
    /// </summary>
    internal Dictionary<int, float> stickyPercents = new Dictionary<int, float>();
    /// <summary>
    /// rows[i] and columns[i] together give the i-th gooey cell, so the two lists must be changed
    /// in step.
    /// </summary>
    internal List<int> rows = new List<int>();
    internal List<int> columns = new List<int>();
    [DoNotSerialize]
    internal List<UnityEngine.GameObject> effects = new List<UnityEngine.GameObject>();

    protected GooeyState() { }

    internal GooeyState(int limitGooeyStones) {
        this.limitGooeyStones = limitGooeyStones;
    }

    /// <summary>
    /// Returns true only when no recorded cell has this row and column. It does not record the
    /// cell.
    /// </summary>
    public bool TryPutGooey(int row, int column) {
        for (int i = 0; i < rows.Count; ++i) {
            if (rows[i] == row && columns[i] == column) {
                return false;
            }
        }
        return true;
    }

    public int LimitGooeyStones {
        get { return limitGooeyStones; }
    }

    public int CurrentGooeyStones {
        get { return currentGooeyStones; }
    }

    public void addCurrentGooeyStones() {
        currentGooeyStones++;
    }

    public void subtractCurrentGooeyStones() {
        currentGooeyStones--;
    }

    /// <summary>
    /// Hides every effect and forgets all cells, but keeps the sticky table and the input
    /// registration, so ManipulateInput finds no sticky line.
    /// </summary>
    private void clearAllGooeyStones() {
        rows.Clear();
        columns.Clear();

        foreach (UnityEngine.GameObject effect in effects) {
            effect.SetActive(false);
        }
        effects.Clear();
        currentGooeyStones = 0;
    }

    #region IEventListener implementation
    public bool HandleEvent(IEvent evt) {
        Events eventEnum = EnumHelper.Parse<Events>(evt.GetName());
        GameController gameController = GameController.Instance;

        switch (eventEnum) {
            case Events.Data_Initialized:
                // Effects are not serialized, so after a load one is recreated for each saved cell
                // and the state registers for input again.
                for (int i = 0; i < rows.Count; ++i) {
                    effects.Add(Gooey.CreateEffect(gameController.GetPosition3d(rows[i], columns[i])));
                }
                gameController.InputManipulationSkills.Add(priorityOrder, this);
                break;
            case Events.Enemy_Death:
                // The flag is set first so a cached reference stops placing stones. Input
                // handling, the cells, the listeners and the context entry are then released.
                enemyDeath = true;
                gameController.InputManipulationSkills.Remove(priorityOrder);
                clearAllGooeyStones();
                
                
                EventManagerExtensions.DetachListener(EventManager.instance, this, Events.Data_Initialized);
                EventManagerExtensions.DetachListener(EventManager.instance, this, Events.Enemy_Death);
                EventManagerExtensions.DetachListener(EventManager.instance, this, Events.ClearAllDebuff);
                Singleton<DataInitializer>.Instance.GameContext.Remove(Gooey.STATE_KEY);
                break;
            case Events.ClearAllDebuff:
                clearAllGooeyStones();
                break;
        }

        return false;
    }
    #endregion

    #region ISerializedCallback implementation
    public void Deserialized() {
        EventManagerExtensions.AddListener(EventManager.instance, this, Events.Data_Initialized);
        EventManagerExtensions.AddListener(EventManager.instance, this, Events.Enemy_Death);
        EventManagerExtensions.AddListener(EventManager.instance, this, Events.ClearAllDebuff);
    }
    #endregion

    #region InputManipulation implementation
    public float ManipulateInput(int index, float screenLength, bool isRow, bool isColumn) {
        // Row drags are checked first, so when both flags are set only the row applies. Example: a
        // row holding 2 gooey stones, with stickyPercents[2] of 0.15, turns a drag of 100 into 85.
        if (isRow) {
            if (isRowSticky(index)) {
                screenLength -= screenLength * getStickyPercentRow(index);
            }
        } else if (isColumn) {
            if (isColumnSticky(index)) {
                screenLength -= screenLength * getStickyPercentColumn(index);
            }
        }

        return screenLength;
    }

    /// <summary>
    /// The index is compared only with recorded row indices.
    /// </summary>
    private bool isRowSticky(int index) {
        if (rows.Contains(index)) {
            return true;
        } else {
            return false;
        }
    }

    private bool isColumnSticky(int index) {
        if (columns.Contains(index)) {
            return true;
        } else {
            return false;
        }
    }

    /// <summary>
    /// Counts how many recorded cells lie on this row. Callers reach here only after isRowSticky,
    /// so the count is at least 1.
    /// </summary>
    private float getStickyPercentRow(int index) {
        int level = 0;
        foreach (int row in rows) {
            if (index == row) {
                level++;
            }
        }
        // Level is the number of gooey stones on this line; stickyPercents holds levels 1 to the larger of Rows and Columns.
        return stickyPercents[level];
    }

    /// <summary>
    /// Same count as getStickyPercentRow, taken over the recorded column indices.
    /// </summary>
    private float getStickyPercentColumn(int index) {
        int level = 0;
        foreach (int column in columns) {
            if (index == column) {
                level++;
            }
        }
        return stickyPercents[level];
    }

    #endregion
}
