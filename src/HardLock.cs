/*
 * An enemy skill that locks a random set of board stones and shows an ice effect on each, until
 * the enemy dies or debuffs are cleared. Execute finds or creates one shared HardLockState in the
 * game context under STATE_KEY. It then clears whatever that state locked before and picks random
 * cells until enough stones are locked or too many picks fail. HardLockState keeps the locked
 * stones and their effects and listens for enemy death and debuff clearing to release them. After
 * deserialization it rebuilds the effects, which are not serialized.
 */
using System.Collections.Generic;
using UnityEngine;

[SerializeAll]
public class HardLock : BaseEnemySkill
{
    #region constant
    public const string EFFECT_PREFAB = "Iceberg";
    public const string EXPLODE_EFFECT_PREFAB = "Iceberg_Explode";
    public const string STATE_KEY = "HardLock";
    #endregion

    #region fields
    /// <summary>
    /// Configured count from the skill context; it is read through LockNumber so the filter can
    /// lower it.
    /// </summary>
    int locksNumber;

    [DoNotSerialize]
    public Filter randomLocksNumberFilter;

    [DoNotSerialize]
    HardLockState state;
    #endregion

    public delegate void Filter(ref int val);

    protected HardLock() { }

    public HardLock(int id, string name, string description, SkillContext context) : base(id, name, description)
    {
        if (!context.TryGet<int>("locksNumber", out locksNumber))
            SkillContext.LogParameterMissing("locksNumber");
    }

    /// <summary>
    /// Effective count: locksNumber minus the filter's reduction, floored at zero. With locksNumber
    /// 5 and a reduction of 2 it returns 3; a reduction of 7 gives 0.
    /// </summary>
    public int LockNumber
    {
        get
        {
            int reduction = 0;
            if (randomLocksNumberFilter != null)
                randomLocksNumberFilter(ref reduction);

            int number = locksNumber - reduction;
            if (number < 0)
                number = 0;
            return number;
        }
        private set
        {
            locksNumber = value < 0 ? 0 : value;
        }
    }

    #region Overrides of ICharacterSkill

    public override string SkillLogo
    {
        get
        {
            return EFFECT_PREFAB;
        }
    }

    #endregion

    public override void Execute()
    {
        GameContext gameContext = DataInitializer.Instance.GameContext;

        // The state is shared by every cast, and listeners are added only when it is first
        // created, so a repeat cast does not register them twice.
        if (!gameContext.TryGetValue<HardLockState>(STATE_KEY, out state))
        {
            state = new HardLockState();
            gameContext.SetValue(STATE_KEY, state);
            EventManager.instance.AddListener(state, Events.Enemy_Death);
            EventManager.instance.AddListener(state, Events.ClearAllDebuff);
        }

        int lockNumber = LockNumber;
        // Bounds the random search: with 3 locks, at most 9 failed picks are tried before the loop
        // gives up with fewer stones locked.
        int maxFailures = lockNumber * 3;
        int failures = 0;

        // Releases the previous cast's locks and effects first, so each cast replaces the locked
        // set rather than adding to it.
        state.ClearAllLocked();

        GameController gameController = GameController.Instance;
        int movingRow = gameController.MovingRow;
        int movingColumn = gameController.MovingColumn;

        // Candidate rows and columns leave out the row and column the player is moving. Rows and
        // columns are drawn independently, so no locked cell lies in either.
        List<int> rows = new List<int>(gameContext.GameData.Rows);
        for (int row = 0; row < gameContext.GameData.Rows; row++)
        {
            if (row != movingRow)
                rows.Add(row);
        }

        List<int> columns = new List<int>(gameContext.GameData.Columns);
        for (int column = 0; column < gameContext.GameData.Columns; column++)
        {
            if (column != movingColumn)
                columns.Add(column);
        }

        while (state.lockedStones.Count < lockNumber && failures < maxFailures)
        {
            Stone stone;
            StoneBehaviour stoneBehaviour;
            int row = rows[Random.Range(0, rows.Count)];
            int column = columns[Random.Range(0, columns.Count)];

            // A pick counts as a failure when no stone exists there, the stone is still filling,
            // or TryLock refuses it.
            if (!gameController.TryGetStone(row, column, out stoneBehaviour))
            {
                failures++;
            }
            else if (!stoneBehaviour.IsFilling && gameContext.GameData.TryLock(row, column, out stone, true))
            {
                state.lockedStones.Add(stone);
                state.effects.Add(CreateEffect(stone));
            }
            else
            {
                failures++;
            }
        }
    }

    /// <summary>
    /// Takes a pooled ice effect and ties it to the stone through FollowStone; also used when
    /// effects are rebuilt after loading.
    /// </summary>
    internal static FollowStone CreateEffect(Stone lockedStone)
    {
        GameObject go = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(EFFECT_PREFAB));
        FollowStone followStone = go.GetComponent<FollowStone>();
        followStone.LockedStone = lockedStone;
        return followStone;
    }
}

[SerializeAll]
internal class HardLockState : IDeserialized, IEventListener
{
    /// <summary>
    /// Serialized so locks survive a save; the effects list beside it is not serialized and is
    /// recreated on Data_Initialized.
    /// </summary>
    internal List<Stone> lockedStones = new List<Stone>();

    [DoNotSerialize]
    internal List<FollowStone> effects = new List<FollowStone>();

    public HardLockState() { }

    /// <summary>
    /// Unlocks the stones in the game data, then hides each ice effect and spawns an explode effect
    /// at its position before emptying both lists.
    /// </summary>
    internal void ClearAllLocked()
    {
        DataInitializer.Instance.GameContext.GameData.ClearLocked(lockedStones);
        lockedStones.Clear();

        for (int i = 0; i < effects.Count; i++)
        {
            effects[i].gameObject.SetActive(false);
            ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath(HardLock.EXPLODE_EFFECT_PREFAB), effects[i].transform.position);
        }
        effects.Clear();
    }

    #region event
    public bool HandleEvent(IEvent evt)
    {
        Events extType = EnumHelper.Parse<Events>(evt.GetName());
        GameController gameController = null;

        switch (extType)
        {
            // After loading, recreates an effect for each saved stone the controller can still
            // find.
            case Events.Data_Initialized:
                gameController = GameController.Instance;
                for (int i = 0; i < lockedStones.Count; i++)
                {
                    StoneBehaviour stoneBehaviour;
                    if (gameController.TryGetStone(lockedStones[i].RowIndex, lockedStones[i].ColumnIndex, out stoneBehaviour))
                        effects.Add(HardLock.CreateEffect(lockedStones[i]));
                }
                break;
            // Enemy death ends the skill: locks are released, this listener is detached and the
            // state is removed, so the next cast starts with a new state.
            case Events.Enemy_Death:
                ClearAllLocked();
                EventManager.instance.DetachListener(this, Events.Enemy_Death);
                EventManager.instance.DetachListener(this, Events.ClearAllDebuff);
                DataInitializer.Instance.GameContext.Remove(HardLock.STATE_KEY);
                break;
            case Events.ClearAllDebuff:
                ClearAllLocked();
                break;
        }

        return false;
    }

    /// <summary>
    /// Called after deserialization to re-register events, including Data_Initialized, which
    /// Execute never registers.
    /// </summary>
    public void Deserialized()
    {
        EventManager.instance.AddListener(this, Events.Enemy_Death);
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.ClearAllDebuff);
    }
    #endregion
}
