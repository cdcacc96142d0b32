/*
 * An active enemy skill that locks random board stones as unpass stones and limits how far a
 * dragged row or column can move past them. Execute finds or creates one shared TheUnpassState
 * under STATE_KEY. It then starts a coroutine that, frame by frame while the board is idle or
 * stunned, tries random cells. The coroutine stops once Size new locks are placed, the retry cap
 * is reached or the state's total hits its limit. The state keeps locks and their effects in
 * matching lists, follows stones that change and releases locks that are combined or cleared. It
 * also clamps drag input, and it removes itself once its enemy is gone and no locks remain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class TheUnpass : BaseEnemySkill
{
    public const string EFFECT_PREFAB = "the_unpass_field";

    public const string EXPLODE_EFFECT_PREFAB = "the_unpass_Explode";

    public const string STATE_KEY = "TheUnpass";

    /// <summary>
    /// Locks per cast as configured. It is read through Size so that decreaseSizeFilter can lower
    /// it.
    /// </summary>
    private int size;
    [DoNotSerialize]
    public Filter decreaseSizeFilter;
    [DoNotSerialize]
    private TheUnpassState state;

    public delegate void Filter(ref int val);

    protected TheUnpass()
    {
    }

    public TheUnpass(int id, string name, string description, SkillContext context)
        : base(id, name, description)
    {
        if (!context.TryGet("size", out size))
        {
			SkillContext.LogParameterMissing("size");
        }
    }

    public int Size
    {
        get
        {
            int result = size;
            if (decreaseSizeFilter != null)
            {
                decreaseSizeFilter(ref result);
            }
            return result;
        }
    }

    public override string SkillLogo
    {
        get
        {
            return "The_Unpass";
        }
    }

    public override void Execute()
    {
        GameContext gameContext = DataInitializer.Instance.GameContext;
        if (state == null)
        {
            // Find previous value
            if (!gameContext.TryGetValue<TheUnpassState>(STATE_KEY, out state))
            {
                // A new state registers for events, takes slot priorityOrder among the input
                // manipulation skills and watches stone changes. This setup happens once for as
                // long as the state stays in the context.
                state = new TheUnpassState(Enemy.Id);
                gameContext.SetValue(STATE_KEY, state);
                EventManager.instance.AddListener(state, Events.Stones_Combined);
                EventManager.instance.AddListener(state, Events.Player_TakeDamage);
                EventManager.instance.AddListener(state, Events.Data_Initialized);
                EventManager.instance.AddListener(state, Events.ClearAllDebuff);
                EventManager.instance.AddListener(state, Events.Enemy_Death);
                GameController gameController = GameController.Instance;

                gameController.InputManipulationSkills.Add(TheUnpassState.priorityOrder, state);

                gameContext.GameData.OnStoneChangedListener += state.OnStoneChange;
            }
            else
            {
                // A found state is handed to the current enemy, which postpones its teardown until
                // that enemy is no longer current.
                state.enemyId = gameContext.EnemyData.Enemy.Id;
            }
        }

        int currentUnPassStonesPerHit = 0;
        int maxUnPassStonesPerHit = Size;

        int retry = 0;
        // Each lock allows six failed tries, so Size 3 gives up after 18 misses.
        int maxRetry = maxUnPassStonesPerHit * 6;
        // Runs as a coroutine on EventManager, so placement can wait out frames while the board is
        // busy.
        EventManager.instance.StartCoroutine(WaitToCreateEffect(currentUnPassStonesPerHit, maxUnPassStonesPerHit, retry, maxRetry, gameContext));
    }

    IEnumerator WaitToCreateEffect(int currentUnPassStonesPerHit, int maxUnPassStonesPerHit, int retry, int maxRetry, GameContext gameContext)
    {
        GameController gameController = GameController.Instance;

        int movingRow = gameController.MovingRow;
        int movingColumn = gameController.MovingColumn;
        // Candidates leave out the row and column currently being moved. The constructor argument
        // only sets capacity, so each list starts empty.
        List<int> posibleRows = new List<int>(gameContext.GameData.Rows);
        for (int i = 0; i < gameContext.GameData.Rows; ++i)
        {
            if (i != movingRow)
            {
                posibleRows.Add(i);
            }
        }
        List<int> posibleColumns = new List<int>(gameContext.GameData.Columns);
        for (int i = 0; i < gameContext.GameData.Columns; ++i)
        {
            if (i != movingColumn)
            {
                posibleColumns.Add(i);
            }
        }

        while (currentUnPassStonesPerHit < maxUnPassStonesPerHit && retry < maxRetry)
        {
            // The shared total across all casts is capped at LimitTotalUnpass, which is 6, so a
            // cast can place fewer than Size locks.
            if (state.CurrentUnPassStones >= state.LimitTotalUnpass)
            {
                break;
            }

            // Picks only while the board is idle or stunned. In any other state it
            // waits a frame without using a retry, so the coroutine can last a long time.
            if (gameController.currentState.Equals(GameController.State.Idle) ||
                gameController.currentState.Equals(GameController.State.Stunning))
            {
                // Random.Range with int bounds excludes the upper bound, so any index in the list
                // can be picked.
                int row = posibleRows[UnityEngine.Random.Range(0, posibleRows.Count)];
                int column = posibleColumns[UnityEngine.Random.Range(0, posibleColumns.Count)];
                StoneBehaviour stoneBeh;
                if (gameController.TryGetStone(row, column, out stoneBeh))
                {
                    Stone unpass;
                    // A stone that is still filling, or a cell where no lock can be created, costs
                    // one retry.
                    if (!stoneBeh.IsFilling && gameContext.GameData.TryCreateUnPass(row, column, out unpass))
                    {
                        // The lock, its effect, the per-cast count and the shared total all
                        // advance together.
                        state.unpassStones.Add(unpass);
                        state.effects.Add(CreateEffect(stoneBeh.gameObject));
                        currentUnPassStonesPerHit++;
                        state.addCurrentUnPassStones();
                    }
                    else
                    {
                        retry++;
                    }
                }
                else
                {
                    retry++;
                }

            }
            // At most one attempt per frame, busy or not.
            yield return null;
        }
    }

    internal static void CreateExplodeEffect(Vector2 pos)
    {
        GameObject go = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EXPLODE_EFFECT_PREFAB));
        // The explosion is placed by local position and not kept; nothing here hides it.
        go.transform.localPosition = pos;
    }

    internal static GameObject CreateEffect(GameObject parent)
    {
        GameObject go = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EFFECT_PREFAB));
        // Parented to the stone with a small fixed offset, so the effect moves with the stone.
        go.transform.parent = parent.transform;
        go.transform.localPosition = new Vector2(0.015f, -0.01f);
        return go;
    }
}

[SerializeAll]
class TheUnpassState : IDeserialized, InputManipulation, IEventListener
{
    /// <summary>
    /// Key for this state in InputManipulationSkills; the add and every removal use it.
    /// </summary>
    internal const int priorityOrder = 4;
    /// <summary>
    /// Locks placed by all casts, minus those combined or cleared; the coroutine compares it with
    /// limitTotalUnpass.
    /// </summary>
    private int currentUnPassStones = 0;
    internal int enemyId;
    /// <summary>
    /// Set on any Enemy_Death, whichever enemy died. The teardown checks below use enemyId instead.
    /// </summary>
    internal bool enemyDeath = false;
    /// <summary>
    /// Effects are not saved; Data_Initialized rebuilds them from unpassStones after a load.
    /// </summary>
    [DoNotSerialize]
    internal List<UnityEngine.GameObject> effects = new List<UnityEngine.GameObject>();
    [DoNotSerialize]
    private GameController gameController = GameController.Instance;
    /// <summary>
    /// Parallel to effects: index i of each list belongs to the same cell, so every add and removal
    /// touches both lists at the same index.
    /// </summary>
    internal List<Stone> unpassStones = new List<Stone>();
    private int limitTotalUnpass = 6;

    protected TheUnpassState()
    {
    }

    internal TheUnpassState(int enemyId)
    {
        this.enemyId = enemyId;
    }

    public int LimitTotalUnpass
    {
        get
        {
            return limitTotalUnpass;
        }
    }

    public int CurrentUnPassStones
    {
        get
        {
            return currentUnPassStones;
        }
    }

    public void addCurrentUnPassStones()
    {
        currentUnPassStones++;
    }
    public void subtractCurrentUnPassStones()
    {
        currentUnPassStones--;
    }

    internal void OnStoneChange(Stone newStone, Stone oldStone, GameData gameData)
    {
        // When a locked stone is replaced, the tracked lock and effect at that cell are released
        // and a new lock is made on the replacement. The lock therefore stays on that cell, and
        // the total is left unchanged.
        if (oldStone.IsUnPass)
        {
            for (int i = 0; i < unpassStones.Count; ++i)
            {
                if (unpassStones[i] != null && unpassStones[i].RowIndex == oldStone.RowIndex && unpassStones[i].ColumnIndex == oldStone.ColumnIndex)
                {
                    unpassStones[i].destroyUnPass();
                    unpassStones.RemoveAt(i);
                    effects[i].gameObject.SetActive(false);
                    effects.RemoveAt(i);
                }
            }

            StoneBehaviour stoneBeh;
            if (gameController.TryGetStone(newStone.RowIndex, newStone.ColumnIndex, out stoneBeh) &&
                gameData.TryCreateUnPass(newStone.RowIndex, newStone.ColumnIndex, out newStone))
            {
                unpassStones.Add(newStone);
                effects.Add(TheUnpass.CreateEffect(stoneBeh.gameObject));
            }
        }
    }

    public void Deserialized()
    {
        // A restored state waits for Data_Initialized before hooking input and stone changes,
        // which need the live controller and game data.
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.Stones_Combined);
        EventManager.instance.AddListener(this, Events.ClearAllDebuff);
        EventManager.instance.AddListener(this, Events.Enemy_Death);
    }

    public bool HandleEvent(IEvent evt)
    {
        Events eventType = EnumHelper.Parse<Events>(evt.GetName());
        switch (eventType)
        {
            case Events.Data_Initialized:
                // Reattaches the input slot and the stone listener, then puts an effect back on
                // each tracked lock whose stone can be found.
                gameController.InputManipulationSkills.Add(priorityOrder, this);
                DataInitializer.Instance.GameContext.GameData.OnStoneChangedListener += OnStoneChange;
                for (int i = 0; i < unpassStones.Count; ++i)
                {
                    StoneBehaviour stoneBeh;
                    if (gameController.TryGetStone(unpassStones[i].RowIndex, unpassStones[i].ColumnIndex, out stoneBeh))
                    {
                        effects.Add(TheUnpass.CreateEffect(stoneBeh.gameObject));
                    }
                }
                break;
            case Events.Stones_Combined:
                GameContext gameContext = DataInitializer.Instance.GameContext;
                // For each combined group, any lock on one of its cells explodes at its board
                // position, is released, leaves both lists and lowers the total by one.
                List<CombinationInfo> combinationInfo = (List<CombinationInfo>)evt.GetData();
                foreach (CombinationInfo info in combinationInfo)
                {
                    foreach (StonePosition position in info.stoneGroup.Positions)
                    {
                        for (int i = 0; i < unpassStones.Count; ++i)
                        {
                            if (unpassStones[i] != null && unpassStones[i].RowIndex == position.row && unpassStones[i].ColumnIndex == position.column)
                            {
                                TheUnpass.CreateExplodeEffect(gameController.GetPosition(unpassStones[i].RowIndex, unpassStones[i].ColumnIndex));
                                unpassStones[i].destroyUnPass();
                                unpassStones.RemoveAt(i);
                                effects[i].gameObject.SetActive(false);
                                effects.RemoveAt(i);
                                subtractCurrentUnPassStones();
                            }
                        }
                    }
                }
                // Teardown needs both a different current enemy and no locks left. It drops the
                // input slot, the stone listener, the events and the "TheUnpass" key, which equals
                // STATE_KEY.
                if (gameContext.EnemyData.Enemy.Id != enemyId && unpassStones.Count == 0)
                {
                    gameController.InputManipulationSkills.Remove(priorityOrder);
                    gameContext.GameData.OnStoneChangedListener -= OnStoneChange;
					EventManager.instance.DetachListener(this, Events.Data_Initialized);
					EventManager.instance.DetachListener(this, Events.Stones_Combined);
					EventManager.instance.DetachListener(this, Events.ClearAllDebuff);
					EventManager.instance.DetachListener(this, Events.Enemy_Death);
					DataInitializer.Instance.GameContext.Remove("TheUnpass");
                }
                break;
            case Events.ClearAllDebuff:
                gameContext = DataInitializer.Instance.GameContext;
                // Every lock is released and unpassStones emptied, and the count drops once per
                // effect object rather than once per lock.
                foreach (Stone stone in unpassStones)
                {
                    if (stone != null)
                    {
                        stone.destroyUnPass();
                    }
                }
                unpassStones.Clear();
                foreach (GameObject go in effects)
                {
                    go.gameObject.SetActive(false);
                    subtractCurrentUnPassStones();
                }
                effects.Clear();
                // unpassStones was just cleared, so here only the enemy check decides teardown.
                if (gameContext.EnemyData.Enemy.Id != enemyId && unpassStones.Count == 0)
                {
                    gameController.InputManipulationSkills.Remove(priorityOrder);
                    gameContext.GameData.OnStoneChangedListener -= OnStoneChange;
                    EventManager.instance.DetachListener(this, Events.Data_Initialized);
                    EventManager.instance.DetachListener(this, Events.Stones_Combined);
                    EventManager.instance.DetachListener(this, Events.ClearAllDebuff);
                    EventManager.instance.DetachListener(this, Events.Enemy_Death);
					DataInitializer.Instance.GameContext.Remove("TheUnpass");
                }
                break;
            case Events.Enemy_Death:
                enemyDeath = true;
                break;
        }

        return false;
    }


    #region InputManipulation implementation
	public float ManipulateInput (int index, float screenLength, bool isRow, bool isColumn)
    {
        // Row drags take precedence over column drags. A line with no locks returns screenLength
        // unchanged.
        if (isRow)
        {
            //85 is the leftest position of stone
            //545 is the rightest position of stone
            float lft = 0;
            float rft = 0;

            if (unpassStones.Count > 0)
            {
                StoneBehaviour s;
                foreach (Stone stone in unpassStones)
                {
                    if (index == stone.RowIndex && gameController.TryGetStone(stone.RowIndex, stone.ColumnIndex, out s))
                    {
                        // A stone at x 200 allows -115 to 345, so a drag of 400 becomes 345 and
                        // one of -150 becomes -115. Each lock in the row applies its range in
                        // turn.
                        lft = 85f - s.cachedTransfrom.position.x;
                        rft = 545f - s.cachedTransfrom.position.x;

                        if (screenLength < lft)
                        {
                            screenLength = lft;
                        }
                        else if (screenLength > rft)
                        {
                            screenLength = rft;
                        }

                        // The whole drag becomes zero when the stone already sits past the edge in
                        // that direction.
                        if (screenLength > 0)
                        {
                            if (!isMoveAbleRight(s, screenLength))
                            {
                                screenLength = 0;
                            }
                        }
                        else
                        {
                            if (!isMoveAbleLeft(s, screenLength))
                            {
                                screenLength = 0;
                            }
                        }
                    }
                }
            }
        }
        else if (isColumn)
        {
            float btm = 0;
            float top = 0;

            if (unpassStones.Count > 0)
            {
                StoneBehaviour s;
                foreach (Stone stone in unpassStones)
                {
                    if (index == stone.ColumnIndex && gameController.TryGetStone(stone.RowIndex, stone.ColumnIndex, out s))
                    {
                        // Columns use the same scheme on y between 120 and 585: a stone at y 300
                        // allows -180 to 285.
                        top = 120f - s.cachedTransfrom.position.y;

                        btm = 585f - s.cachedTransfrom.position.y;

                        if (screenLength < top)
                        {
                            screenLength = top;
                        }
                        else if (screenLength > btm)
                        {
                            screenLength = btm;
                        }

                        // Positive column drags require y at most 585, and negative ones require y
                        // at least 120.
                        if (screenLength > 0)
                        {
                            if (!isMoveAbleUp(s))
                            {
                                screenLength = 0;
                            }
                        }
                        else
                        {
                            if (!isMoveAbleDown(s))
                            {
                                screenLength = 0;
                            }
                        }
                    }
                }
            }
        }

        return screenLength;
    }

    /// <summary>
    /// True while the stone's local x is at least the left bound of 85. The companion checks below
    /// test 545 on x and 585 and 120 on local y.
    /// </summary>
    bool isMoveAbleLeft(StoneBehaviour stoneBeh, float move)
    {
        if (stoneBeh.cachedTransfrom.localPosition.x >= (85f))
            return true;

        return false;
    }

    bool isMoveAbleRight(StoneBehaviour stoneBeh, float move)
    {
        if (stoneBeh.cachedTransfrom.localPosition.x <= (545f))
            return true;

        return false;
    }

    bool isMoveAbleUp(StoneBehaviour stoneBeh)
    {
        if (stoneBeh.cachedTransfrom.localPosition.y <= (585f))
            return true;

        return false;
    }

    bool isMoveAbleDown(StoneBehaviour stoneBeh)
    {
        if (stoneBeh.cachedTransfrom.localPosition.y >= (120))
            return true;

        return false;
    }

    #endregion
}
