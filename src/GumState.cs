/*
 * Implements a gum debuff on a stone grid: gums on stones damp the player's row and column swipes,
 * and a long enough pull tears them off. HandleEvent registers the object as an input manipulator
 * once data exists, spawns gums through the CreateGumStones coroutine after gum damage, and drives
 * the jelly shake and stretch effects while a touch lasts. ManipulateInput is the per-drag hook:
 * it scales each swipe by a sticky percent, tracks the damped distance and, past
 * distanceGumDestroy, starts a delayed coroutine that removes that line's gums and then replays
 * the absorbed swipe. When a touch ends without a tear, StonesMoveBack slides the line back. The
 * lists rows, columns, gumStones, gumStoneBehs, effects and effectTweenScales are parallel, so
 * each change must touch all of them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fields marked DoNotSerialize hold scene objects or per-touch data. Data_Initialized rebuilds the
/// gum effects and behaviours, and the moving-state handlers refill the per-touch lists. The other
/// fields, including gum cells, counters and tuning values, are persisted.
/// </summary>
[SerializeAll]
internal class GumState : IDeserialized, InputManipulation, IEventListener
{
    /// <summary>
    /// Key used to add this object to gameController.InputManipulationSkills and to remove it
    /// again.
    /// </summary>
    internal const int priorityOrder = 2;
    /// <summary>
    /// Read and cleared on Player_TakeDamage. When it is true, that damage event spawns new gums
    /// instead of testing whether the debuff should end.
    /// </summary>
    internal bool isDamageFromGum = false;
    /// <summary>
    /// Maximum number of gums placed by one CreateGumStones run. It also sets that run's retry
    /// budget to six times this value.
    /// </summary>
    internal int size;
    /// <summary>
    /// Count of live gums. It rises with each placement, falls with each torn gum, is zeroed by
    /// ClearAllDebuff and is capped by limit.
    /// </summary>
    internal int current;
    /// <summary>
    /// Damped distance the touched row has moved in the current drag. Its sign picks the stretch
    /// rotation, and its magnitude is compared with distanceGumDestroy.
    /// </summary>
    internal float currentDistanceMovedRow;
    internal float currentDistanceMoveColumn;
    /// <summary>
    /// Time the pull has stayed past the tear distance. The BeforeGumDestroy coroutines add to it
    /// each frame and tear once it reaches timeDelayBeforeGumDestroy.
    /// </summary>
    internal float timerBeforeGumDestroy;
    /// <summary>
    /// Elapsed time of the catch-up slide. The row and column AfterGumDestroy coroutines share it.
    /// </summary>
    internal float timerStoneTakeToMoveDestroy;
    /// <summary>
    /// Elapsed time of StonesMoveBack. moveBackReset clears it, and so does touch end after a tear.
    /// </summary>
    internal float timerStoneTakeToMoveBack;
    
    /// <summary>
    /// Maps the number of gums on one line to the fraction of each swipe that is removed. The
    /// getStickyPercent methods index it directly, so every count that can occur needs a key, or
    /// the lookup throws KeyNotFoundException.
    /// </summary>
    internal Dictionary<int, float> stickyPercents = new Dictionary<int, float>();
    /// <summary>
    /// rows[i] and columns[i] give the cell of gumStones[i]. They are refreshed from the stones on
    /// GameController_Idle, because dragged lines move the stones.
    /// </summary>
    internal List<int> rows = new List<int>();
    internal List<int> columns = new List<int>();
    internal List<Stone> gumStones = new List<Stone>();

    [DoNotSerialize]
    internal List<StoneBehaviour> currentPullStoneBehs = new List<StoneBehaviour>();
    [DoNotSerialize]
    internal List<Stone> currentPullStone = new List<Stone>();
    [DoNotSerialize]
    internal List<StoneBehaviour> gumStoneBehs = new List<StoneBehaviour>();
    [DoNotSerialize]
    internal List<FollowStoneSameLayer> effects = new List<FollowStoneSameLayer>();
    [DoNotSerialize]
    internal List<TweenScale> effectTweenScales = new List<TweenScale>();
    [DoNotSerialize]
    internal List<GameObject> stretchEffects = new List<GameObject>();
    [DoNotSerialize]
    internal List<GameObject> stretchEffect2s = new List<GameObject>();

    [DoNotSerialize]
    private GameController gameController = GameController.Instance;

    /// <summary>
    /// Upper bound on current. CreateGumStones stops placing once current reaches it.
    /// </summary>
    internal int limit = 9;
    internal float percent = 0.5f;
    internal float percentStack = 0.05f;
    /// <summary>
    /// Fraction removed from each swipe in place of the sticky percent, once the line has passed
    /// the tear distance.
    /// </summary>
    internal float finalPercent = 0.9f;

    /// <summary>
    /// Damped distance at which a pull can tear the gums. It is also the divisor that maps distance
    /// to stretch scale, so the stretch reaches full length right at this distance.
    /// </summary>
    internal float distanceGumDestroy = 60f;
    /// <summary>
    /// Makes the tear coroutine start only once per crossing. It is re-armed when the distance
    /// falls back under the threshold or when the touch ends.
    /// </summary>
    internal bool firstUpdateReachDisGumDestroyRow = true;
    internal bool firstUpdateReachDisGumDestroyColumn = true;
    /// <summary>
    /// Cleared while the line is beyond the tear distance. The BeforeGumDestroy coroutines stop as
    /// soon as it becomes true again.
    /// </summary>
    internal bool moveBackDistanceNoReachRow = true;
    internal bool moveBackDistanceNoReachColumn = true;

    /// <summary>
    /// Durations in seconds: the hold before tearing, the catch-up slide after a tear, and the
    /// move-back slide.
    /// </summary>
    internal float timeDelayBeforeGumDestroy = 0.5f;
    internal float timeStoneTakeToMoveDestroy = 0.5f;
    internal float timeStoneTakeToMoveBack = 0.2f;

    /// <summary>
    /// False while a move-back or catch-up slide runs. ManipulateInput then returns the swipe
    /// unchanged.
    /// </summary>
    private bool isPlayerInput = true;
    /// <summary>
    /// Compared with the current enemy's Id on Player_TakeDamage to decide whether the debuff
    /// removes itself.
    /// </summary>
    private int enemyId;

    /// <summary>
    /// Scale vectors fed to the jelly TweenScale. Equal from and to values hold the jelly still.
    /// The swapped x and y values of from and to make it wobble between wide and tall.
    /// </summary>
    private Vector3 tweenScaleDefault = new Vector3(250, 250, 250);
    private Vector3 tweenScaleFrom = new Vector3(325, 225, 100);
    private Vector3 tweenScaleTo = new Vector3(225, 325, 100);

    /// <summary>
    /// Stretch sizing: x grows from 0 to 610 as the pull nears distanceGumDestroy, while y shrinks
    /// from 195 and is floored at 90.
    /// </summary>
    private float stretchEffectExpandScaleX = 610;
    private float stretchEffectExpandScaleY = 195;
    private float minimumExpandScaleY = 90;

    /// <summary>
    /// Raw, undamped swipe totals for the current drag. The catch-up slide replays the difference
    /// between these and the damped distance.
    /// </summary>
    private float totalSwipeRow;
    private float totalSwipeColumn;
    /// <summary>
    /// Set when a tear happens during this touch. Touch_State_End reads it before
    /// resetAllPlayerUnTouch clears it.
    /// </summary>
    private bool didGumDestroy;
    /// <summary>
    /// True while the pull is past the tear distance. ManipulateInput then damps with finalPercent
    /// instead of the sticky percent.
    /// </summary>
    private bool beforeGumDestroyState;
    /// <summary>
    /// True from the tear-distance crossing until the touch ends or the tear completes. The
    /// BeforeGumDestroy coroutines stop when it turns false.
    /// </summary>
    private bool isTouchOrMouseInput;
    /// <summary>
    /// Sign of the damped distance on the last sticky update. It picks which stretch rotation is
    /// applied.
    /// </summary>
    private bool isRowPositive;
    private bool isColumnPositive;
    /// <summary>
    /// Each flag lets the stretch rotation for one direction be written once. ManipulateInput
    /// re-arms the opposite direction's flag on every update, so the rotation is rewritten only
    /// when the sign flips.
    /// </summary>
    private bool isFirstUpdateRowPos = true;
    private bool isFirstUpdateRowNeg = true;
    private bool isFirstUpdateColPos = true;
    private bool isFirstUpdateColNeg = true;

    protected GumState()
    {
    }

    internal GumState(int enemyId)
    {
        // Records which enemy applied the gum. The parameterless constructor leaves this at 0.
        this.enemyId = enemyId;
    }

    /// <summary>
    /// Tries the put gum.
    /// </summary>
    /// <returns><c>true</c>, if put gum was tryed, <c>false</c> otherwise.</returns>
    /// <param name="row">Row.</param>
    /// <param name="column">Column.</param>
    public bool TryPutGum(int row, int column)
    {
        // Scans the parallel rows and columns lists for the exact cell. It returns false if any
        // gum already sits there and true otherwise, so an empty gum list always yields true.
        bool success;

        for(int i = 0; i < rows.Count; i++)
        {
            if(rows[i] == row && columns[i] == column)
            {
                success = false;
                return success;
            }
        }
        success = true;
        return success;
    }

    /// <summary>
    /// Calms a jelly over 0.6 seconds by moving the wobble extremes toward each other. For example,
    /// at 0.3 s lowerScale is 37.5, giving from (287.5, 262.5, 250) and to (262.5, 287.5, 250); at
    /// 0.6 s both reach 250.
    /// </summary>
    IEnumerator StopJellyShake(TweenScale tweenScale)
    {
        float maxTime = 0.6f;
        float timer = 0f;
        float lowerScale = 75f * (timer / maxTime);

        while (true)
        {
            // The timer advances before the scale is computed, so the first frame already narrows
            // the wobble.
            timer += TimeManager.deltaTime;
            lowerScale = 75f * (timer / maxTime);
            tweenScale.from = new Vector3(325 - lowerScale, 225 + lowerScale, 250);
            tweenScale.to = new Vector3(225 + lowerScale, 325 - lowerScale, 250);
            if (timer >= maxTime)
            {
                break;
            }
            yield return null;
        }
        // Snaps to the default after the loop, because the last frame can pass maxTime and push
        // lowerScale above 75.
        tweenScale.from = tweenScaleDefault;
        tweenScale.to = tweenScaleDefault;
    }

    private void ShakeJelly(TweenScale tweenScale)
    {
        // The z value here is 100, while the default and StopJellyShake use 250.
        tweenScale.from = tweenScaleFrom;
        tweenScale.to = tweenScaleTo;
    }

    private void SetJellyToDefaultScale(TweenScale tweenScale)
    {
        tweenScale.from = tweenScaleDefault;
        tweenScale.to = tweenScaleDefault;
    }


    /// <summary>
    /// Dispatches on the event name parsed into Events. It always returns false.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {        
        var eventType = EnumHelper.Parse<Events>(evt.GetName());
        int row;
        int column;
        string direction = string.Empty;
        switch (eventType)
        {
            case Events.Data_Initialized:
                {
                    // Registration waits until game data exists. The effects and behaviours are
                    // rebuilt here because they are not serialized.
                    gameController = GameController.Instance;
                    gameController.InputManipulationSkills.Add(priorityOrder, this);
                    Singleton<DataInitializer>.Instance.GameContext.GameData.OnStoneChangedListener += this.OnStoneChange;

                    for (int i = 0; i < gumStones.Count; i++)
                    {
                        effects.Add(Gum.CreateJellyCenterEffect(gumStones[i]));
                        effectTweenScales.Add(effects[i].gameObject.GetComponent<TweenScale>());
                        StoneBehaviour stoneBehaviour;
                        // The behaviour is looked up by the gum's current cell on the board.
                        if (gameController.TryGetStone(gumStones[i].RowIndex, gumStones[i].ColumnIndex, out stoneBehaviour))
                        {
                            gumStoneBehs.Add(stoneBehaviour);
                        }
                    }
                    break;
                }
            case Events.Touch_State:
                {
                    // Shakes the jelly of every gum on the touched row and on the touched column.
                    // A gum on the touched cell matches both loops and gets the same values twice.
                    row = gameController.InitialRIndex;
                    column = gameController.InitialCIndex;

                    for (int i = 0; i < rows.Count; i++)
                    {
                        if (rows[i] == row)
                        {
                            ShakeJelly(effectTweenScales[i]);
                        }
                    }
                    for (int i = 0; i < columns.Count; i++)
                    {
                        if (columns[i] == column)
                        {
                            ShakeJelly(effectTweenScales[i]);
                        }
                    }
                    break;
                }
            case Events.Touch_Moving_State_Column:
                {
                    row = gameController.InitialRIndex;
                    column = gameController.InitialCIndex;
                    // The event data is the signed drag amount. A negative value means Down; zero
                    // or positive means Up.
                    var data = (float)evt.GetData();
                    
                    direction = string.Empty;
                    if (data < 0)
                    {
                        direction = "Down";
                    }
                    else 
                    {
                        direction = "Up";
                    }

                    // A column drag leaves the touched row in place, so gums on that row in other
                    // columns stop shaking.
                    for (int i = 0; i < rows.Count; i++)
                    {
                        if (rows[i] == row && columns[i] != column)
                        {
                            SetJellyToDefaultScale(effectTweenScales[i]);
                        }
                    }

                    for (int i = 0; i < columns.Count; i++)
                    {
                        // Each gum on the dragged column gets both stretch effects and is recorded
                        // as pulled. Nothing here clears these lists; only Touch_State_End does.
                        if (columns[i] == column)
                        {
                            stretchEffect2s.Add(ModifileStretchEffect2(Gum.CreateJellyStretch2Effect(), gumStones[i], gumStoneBehs[i]));
                            stretchEffects.Add(Gum.CreateJellyStretchEffect(gameController.GetPosition(gumStones[i].RowIndex, gumStones[i].ColumnIndex), direction));
                            currentPullStoneBehs.Add(gumStoneBehs[i]);
                            currentPullStone.Add(gumStones[i]);                            
                        }
                    }
                    break;

                }
            case Events.Touch_Moving_State_Row:
                {
                    row = gameController.InitialRIndex;
                    column = gameController.InitialCIndex;
                    var data = (float)evt.GetData();

                    direction = string.Empty;
                    if (data < 0)
                    {
                        // A negative drag amount means Left; zero or positive means Right.
                        direction = "Left";
                    }
                    else
                    {
                        direction = "Right";
                    }

                    for (int i = 0; i < columns.Count; i++)
                    {
                        // A row drag leaves the touched column in place, so gums on that column in
                        // other rows stop shaking.
                        if (columns[i] == column && rows[i] != row)
                        {
                            SetJellyToDefaultScale(effectTweenScales[i]);
                        }
                    }

                    for (int i = 0; i < rows.Count; i++)
                    {
                        // Each gum on the dragged row gets both stretch effects and is recorded as
                        // pulled, in the same order, so index i pairs a stretch effect with its
                        // stone.
                        if (rows[i] == row)
                        {
                            stretchEffect2s.Add(ModifileStretchEffect2(Gum.CreateJellyStretch2Effect(), gumStones[i], gumStoneBehs[i]));
                            stretchEffects.Add(Gum.CreateJellyStretchEffect(gameController.GetPosition(gumStones[i].RowIndex, gumStones[i].ColumnIndex), direction));
                            currentPullStoneBehs.Add(gumStoneBehs[i]);
                            currentPullStone.Add(gumStones[i]);
                        }
                    }
                    break;
                }
            case Events.Touch_State_End:
                {
                    row = gameController.InitialRIndex;
                    column = gameController.InitialCIndex;
                    // Ends the touch, so any BeforeGumDestroy coroutine still waiting stops on its
                    // next frame.
                    isTouchOrMouseInput = false;

                    // Non-null data is a bool: true if a row was dragged, false if a column was.
                    if (evt.GetData() != null)
                    {
                        var isRow = (bool)evt.GetData();

                        if (!didGumDestroy)
                        {
                            // No tear happened. A sticky line slides back by the controller's
                            // ScreenMove, and the catch-up timer and raw swipe totals are reset
                            // for the next drag.
                            gameController.DidGumDestroy = false;
                            if (isRow)
                            {
                                if (isRowSticky(gameController.InitialRIndex))
                                {
                                    EventManager.instance.StartCoroutine(StonesMoveBack(gameController.InitialRIndex, isRow));
                                }
                            }
                            else
                            {
                                if (isColumnSticky(gameController.InitialCIndex))
                                {
                                    EventManager.instance.StartCoroutine(StonesMoveBack(gameController.InitialCIndex, isRow));
                                }
                            }
                            timerStoneTakeToMoveDestroy = 0f;
                            totalSwipeRow = 0f;
                            totalSwipeColumn = 0f;
                        }
                        else
                        {
                            // After a tear, the move-back timer and the damped distances are reset
                            // instead.
                            timerStoneTakeToMoveBack = 0f;
                            currentDistanceMovedRow = 0f;
                            currentDistanceMoveColumn = 0f;
                        }
                    }

                    // This must come after the didGumDestroy check above, because it clears that
                    // flag.
                    resetAllPlayerUnTouch();

                    // Every jelly on the touched row or column eases back to rest instead of
                    // stopping abruptly.
                    for (int i = 0; i < columns.Count; i++)
                    {
                        if (columns[i] == column)
                        {
                            EventManager.instance.StartCoroutine(StopJellyShake(effectTweenScales[i]));
                        }
                    }
                    for (int i = 0; i < rows.Count; i++)
                    {
                        if (rows[i] == row)
                        {
                            EventManager.instance.StartCoroutine(StopJellyShake(effectTweenScales[i]));
                        }
                    }
                    // Hides the stretch effects of this touch and empties the per-touch lists, so
                    // the next drag starts with none.
                    if (stretchEffect2s != null)
                    {                        
                        foreach (var stretchEffect2 in stretchEffect2s)
                        {
                            stretchEffect2.SetActive(false);
                        }
                        stretchEffect2s.Clear();
                    }
                    if (stretchEffects != null)
                    {
                        foreach (var stretchEffect in stretchEffects)
                        {
                            stretchEffect.SetActive(false);
                        }
                        stretchEffects.Clear();
                    }                                        
                    currentPullStoneBehs.Clear();
                    currentPullStone.Clear();

                    break;
                }
            case Events.Stones_Combined:
                {
                    // The followStone flag stays on from a combine until the next
                    // GameController_Idle turns it off.
                    foreach (var effect in effects)
                    {
                        effect.followStone = true;
                    }
                    break;
                }            
            case Events.Player_TakeDamage:
                {
                    // Damage flagged as coming from gum spawns a new batch of gums.
                    if (isDamageFromGum)
                    {
                        isDamageFromGum = false;
                        EventManager.instance.StartCoroutine(CreateGumStones());
                    } 
                    else if (gumStones.Count == 0 && enemyId != Singleton<DataInitializer>.Instance.GameContext.EnemyData.Enemy.Id)
                    {
                        // With no gums left and a different enemy now current, the object removes
                        // itself. It leaves the manipulator list, unsubscribes from stone changes,
                        // detaches from the same ten events Deserialized registers, and removes
                        // its "Gum" entry from the context.
                        gameController.InputManipulationSkills.Remove(priorityOrder);
                        Singleton<DataInitializer>.Instance.GameContext.GameData.OnStoneChangedListener -= this.OnStoneChange;

                        EventManager.instance.DetachListener(this, Events.Data_Initialized);
                        EventManager.instance.DetachListener(this, Events.Touch_State);
                        EventManager.instance.DetachListener(this, Events.Touch_State_End);
                        EventManager.instance.DetachListener(this, Events.Touch_Moving_State_Column);
                        EventManager.instance.DetachListener(this, Events.Touch_Moving_State_Row);
                        EventManager.instance.DetachListener(this, Events.GameController_Idle);
                        EventManager.instance.DetachListener(this, Events.Stones_Combined);
                        EventManager.instance.DetachListener(this, Events.Start_WaitingFitAndFillAnimation_State);
                        EventManager.instance.DetachListener(this, Events.Player_TakeDamage);
                        EventManager.instance.DetachListener(this, Events.ClearAllDebuff);
                        Singleton<DataInitializer>.Instance.GameContext.Remove("Gum");
                    }
                    break;
                }
            case Events.Start_WaitingFitAndFillAnimation_State:
                {
                    // Gums whose stone is filling have their jelly shake eased out.
                    for (int i = 0; i < gumStoneBehs.Count; i++)
                    {
                        if (gumStoneBehs[i].IsFilling)
                        {
                            EventManager.instance.StartCoroutine(StopJellyShake(effectTweenScales[i]));
                        }
                        
                    }
                    break;
                }                       
            case Events.GameController_Idle:
                {
                    // Once the board settles, each gum's cell is re-read from its stone, so later
                    // row and column lookups match where the stones ended up.
                    for (int i = 0; i < gumStones.Count; i++)
                    {
                        rows[i] = gumStones[i].RowIndex;
                        columns[i] = gumStones[i].ColumnIndex;
                        effects[i].followStone = false;
                    }
                    break;
                }            
            case Events.ClearAllDebuff:
                {
                    // Removes every gum at once. ClearGum receives the current list before it is
                    // emptied, then the effects are hidden and all parallel lists and the counter
                    // are reset.
                    rows.Clear();
                    columns.Clear();
                    Singleton<DataInitializer>.Instance.GameContext.GameData.ClearGum(gumStones);
                    gumStones.Clear();
                    gumStoneBehs.Clear();
                    foreach (var effect in effects)
                    {
                        effect.gameObject.SetActive(false);
                    }
                    effects.Clear();
                    effectTweenScales.Clear();
                    current = 0;
                    break;
                }
        }
        return false;
    }

    internal void OnStoneChange(Stone newStone, Stone oldStone, GameData gameData)
    {
        Debug.Log("NOT FINISHED WAITING FOR EFFECT SO HAVEN'T DONE");        
    }

    /// <summary>
    /// Places up to size gums, one attempt per frame, on random cells outside the line being moved.
    /// For example, size 3 allows 18 failed attempts before giving up. The run also stops early
    /// once current reaches limit.
    /// </summary>
    IEnumerator CreateGumStones()
    {
        int currentPerHit = 0;
        int maxPerHit = size;
        int retry = 0;
        int maxRetry = maxPerHit * 6;

        var gameController = GameController.Instance;
        var gameContext = Singleton<DataInitializer>.Instance.GameContext;

        int movingRow = gameController.MovingRow;
        int movingColumn = gameController.MovingColumn;

        // Candidate rows leave out the controller's MovingRow, and candidate columns leave out
        // MovingColumn. The constructor argument only sets the list capacity.
        List<int> posibleRows = new List<int>(gameContext.GameData.Rows);
        for (int i = 0; i < gameContext.GameData.Rows; i++)
        {
            if (i != movingRow)
            {
                posibleRows.Add(i);
            }
        }
        List<int> posibleColumns = new List<int>(gameContext.GameData.Columns);
        for (int i = 0; i < gameContext.GameData.Columns; i++)
        {
            if (i != movingColumn)
            {
                posibleColumns.Add(i);
            }
        }

        while (currentPerHit < maxPerHit && retry < maxRetry)
        {
            // Outside the idle and stunning states, the frame is skipped without counting a
            // retry. Placement waits for the board to settle.
            if (gameController.currentState.Equals(GameController.State.Idle) || gameController.currentState.Equals(GameController.State.Stunning))
            {
                if (current >= limit)
                {
                    break;
                }
                // Random.Range with int bounds excludes the upper bound, so any candidate index
                // can be drawn.
                int row = posibleRows[UnityEngine.Random.Range(0, posibleRows.Count)];
                int column = posibleColumns[UnityEngine.Random.Range(0, posibleColumns.Count)];

                StoneBehaviour gumBehaviour;

                if (gameController.TryGetStone(row, column, out gumBehaviour))
                {
                    Stone gum;
                    // A placement needs both a successful TryCreateGum and a stone that is not
                    // filling. Any other outcome costs one retry.
                    if (gameContext.GameData.TryCreateGum(row, column, out gum, true) && !gumBehaviour.IsFilling)
                    {
                        // The new gum is appended to every parallel list in the same step, keeping
                        // indices aligned. Its shake starts already decaying.
                        effects.Add(Gum.CreateJellyCenterEffect(gum));
                        effectTweenScales.Add(effects[effects.Count - 1].gameObject.GetComponent<TweenScale>());
                        EventManager.instance.StartCoroutine(StopJellyShake(effectTweenScales[effectTweenScales.Count - 1]));
                        rows.Add(row);
                        columns.Add(column);
                        gumStones.Add(gum);
                        gumStoneBehs.Add(gumBehaviour);
                        currentPerHit++;
                        current++;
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
            // Yields every iteration, so at most one gum appears per frame.
            yield return null;
        }
    }

    /// <summary>
    /// Parents the effect to the stone's transform and sizes it by stone level. A first-level
    /// Recover stone gets the same size as a third-level stone. Other levels leave the transform as
    /// it was created.
    /// </summary>
    GameObject ModifileStretchEffect2(GameObject effect, Stone gum, StoneBehaviour gumBehaviour)
    {
        effect.transform.parent = gumBehaviour.cachedTransfrom;
        switch (gum.Level)
        {
            case StoneLevel.First:
                {
                    if (gum.Type == StoneType.Recover)
                    {
                        effect.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                        effect.transform.localPosition = new Vector3(0.032f, 0, 0);
                    }
                    else
                    {
                        effect.transform.localScale = new Vector3(0.3f, 0.3f, 0.3f);
                        effect.transform.localPosition = new Vector3(0.013f, 0, 0);
                    }
                    break;
                }
            case StoneLevel.Second:
                {
                    effect.transform.localScale = new Vector3(0.55f, 0.55f, 0.55f);
                    effect.transform.localPosition = new Vector3(0.026f, 0, 0);
                    break;
                }
            case StoneLevel.Third:
                {
                    effect.transform.localScale = new Vector3(0.8f, 0.8f, 0.8f);
                    effect.transform.localPosition = new Vector3(0.032f, 0, 0);
                    break;
                }
        }
        return effect;
    }

    void moveBackReset()
    {
        // Ends a move-back: input is damped again, and the distances and the move-back timer start
        // from zero.
        gameController.IsGumAnimationPlay = false;
        isPlayerInput = true;
        currentDistanceMovedRow = 0f;
        currentDistanceMoveColumn = 0f;
        timerStoneTakeToMoveBack = 0f;
    }

    /// <summary>
    /// Slides a line back by the controller's ScreenMove over timeStoneTakeToMoveBack. For example,
    /// with ScreenMove 40 and a 0.016 s frame, force is -200 and each step moves -3.2. After 12
    /// steps 1.6 remains, so the next frame moves exactly -1.6, and later frames move nothing.
    /// </summary>
    IEnumerator StonesMoveBack(int index, bool isRow)
    {
        float moveDistancePerRound = 0f;
        // The sign is opposite to ScreenMove, so the final remainder also moves back toward the
        // start.
        float direction = (gameController.ScreenMove > 0f ? -1 : 1);
        float actualMoveBackDistance = Mathf.Abs(gameController.ScreenMove);
        float force = gameController.ScreenMove * (-1f) / timeStoneTakeToMoveBack;
        // Blocks damping for the duration, so ManipulateInput passes the swipe through unchanged.
        isPlayerInput = false;
        bool firstUpdateLastRound = true;

        while (true)
        {
            if (isRow)
            {
                moveDistancePerRound = force * TimeManager.deltaTime;
                if (actualMoveBackDistance < Mathf.Abs(moveDistancePerRound))
                {
                    // The last step moves only the remaining distance. The flag then stops any
                    // further movement while the timer runs out.
                    if (firstUpdateLastRound)
                    {
                        firstUpdateLastRound = false;
                        gameController.MoveRow(index, actualMoveBackDistance * direction); //last round
                    }
                }
                else
                {
                    if (firstUpdateLastRound)
                    {
                        gameController.MoveRow(index, moveDistancePerRound);
                        actualMoveBackDistance -= Mathf.Abs(moveDistancePerRound);
                    }
                }
            }
            else
            {
                moveDistancePerRound = force * TimeManager.deltaTime;
                if (actualMoveBackDistance < Mathf.Abs(moveDistancePerRound))
                {
                    if (firstUpdateLastRound)
                    {
                        firstUpdateLastRound = false;
                        gameController.MoveColumn(index, actualMoveBackDistance * direction);
                    }
                }
                else
                {
                    if (firstUpdateLastRound)
                    {
                        gameController.MoveColumn(index, moveDistancePerRound);
                        actualMoveBackDistance -= Mathf.Abs(moveDistancePerRound);
                    }
                }
            }

            // The duration, not the distance, ends the loop.
            if (timerStoneTakeToMoveBack >= timeStoneTakeToMoveBack)
            {
                moveBackReset();
                break;
            }
            timerStoneTakeToMoveBack += TimeManager.deltaTime;
            yield return null;
        }
    }

    private void resetAllPlayerUnTouch()
    {
        // Readies the tear state for the next touch. It runs on every Touch_State_End.
        beforeGumDestroyState = false;
        didGumDestroy = false;
        firstUpdateReachDisGumDestroyRow = true;
        firstUpdateReachDisGumDestroyColumn = true;
        timerBeforeGumDestroy = 0f;
    }

    /// <summary>
    /// Runs after deserialization. It registers the ten events that HandleEvent handles.
    /// Manipulator registration and stone-change subscription wait for Data_Initialized.
    /// </summary>
    public void Deserialized()
    {
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.Touch_State);
        EventManager.instance.AddListener(this, Events.Touch_State_End);
        EventManager.instance.AddListener(this, Events.Touch_Moving_State_Row);
        EventManager.instance.AddListener(this, Events.Touch_Moving_State_Column);
        EventManager.instance.AddListener(this, Events.GameController_Idle);
        EventManager.instance.AddListener(this, Events.Stones_Combined);
        EventManager.instance.AddListener(this, Events.Start_WaitingFitAndFillAnimation_State);
        EventManager.instance.AddListener(this, Events.Player_TakeDamage);
        EventManager.instance.AddListener(this, Events.ClearAllDebuff);
    }

    /// <summary>
    /// Runs only while the stretch is short: tempScaleX under 450 means a damped distance under
    /// about 44.3 of 60. For each pulled stone, its stretch effect is shown if the stone is not the
    /// head. If it is the head, an extra effect is attached to the controller's OuterStone and the
    /// stretch effect is hidden.
    /// </summary>
    private void CheckIsHead(List<GameObject> effects, float tempScaleX)
    {
        if (tempScaleX < 450f)
        {
            for (int i = 0; i < effects.Count; i++)
            {
                if (currentPullStoneBehs[i].isHead == false)
                {
                    if (effects[i].activeSelf == false)
                    {
                        effects[i].SetActive(true);
                    }
                }
                else
                {
                    if (effects[i].activeSelf == true)
                    {
                        // The extra effect is created only while the stretch effect is still
                        // active, so each hide adds at most one effect.
                        stretchEffect2s.Add(ModifileStretchEffect2(Gum.CreateJellyStretch2Effect(), currentPullStone[i], gameController.OuterStone));
                        effects[i].SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Positive row distance turns the stretch effects to 180 degrees and negative to 0. Each is
    /// written once until the sign flips.
    /// </summary>
    private void changeStretchEffectRotationRow(List<GameObject> effectObjs, bool isRowPositive, float tempScaleX)
    {
        CheckIsHead(effectObjs, tempScaleX);

        if (isRowPositive)
        {
            if (isFirstUpdateRowPos)
            {
                isFirstUpdateRowPos = false;
                for (int i = 0; i < effectObjs.Count; i++)
                {
                    effectObjs[i].transform.rotation = Quaternion.Euler(0f, 0f, 180f);
                }
            }
        }
        else
        {
            if (isFirstUpdateRowNeg)
            {
                isFirstUpdateRowNeg = false;
                for (int i = 0; i < effectObjs.Count; i++)
                {
                    effectObjs[i].transform.rotation = Quaternion.Euler(0f, 0f, 0f);
                }
            }
        }
    }

    /// <summary>
    /// Positive column distance turns the stretch effects to 270 degrees and negative to 90. Each
    /// is written once until the sign flips.
    /// </summary>
    private void changeStretchEffectRotationColumn(List<GameObject> effectObjs, bool isColumnPositive, float tempScaleX)
    {
        CheckIsHead(effectObjs, tempScaleX);

        if (isColumnPositive)
        {
            if (isFirstUpdateColPos)
            {
                isFirstUpdateColPos = false;
                for (int i = 0; i < effectObjs.Count; i++)
                {
                    effectObjs[i].transform.rotation = Quaternion.Euler(0f, 0f, 270f);
                }
            }
        }
        else
        {
            if (isFirstUpdateColNeg)
            {
                isFirstUpdateColNeg = false;
                for (int i = 0; i < effectObjs.Count; i++)
                {
                    effectObjs[i].transform.rotation = Quaternion.Euler(0f, 0f, 90f);
                }
            }
        }
    }

    #region Input Manipulate Interface

    /// <summary>
    /// Called for each swipe step on a line. It returns the damped length to apply. Lines without
    /// gum, and any step while isPlayerInput is false, pass through unchanged.
    /// </summary>
    public float ManipulateInput(int index, float screenLength, bool isRow, bool isColumn)
    {       
        
        if (isPlayerInput)
        {
            if (isRow)
            {
                if (isRowSticky(index))
                {                 
                    // The raw length is added to the total before damping, so the total records
                    // the full swipe.
                    gameController.IsRowOrColumnSticky = true;
                    totalSwipeRow += screenLength;
                    if (!beforeGumDestroyState)
                    {
                        // The removed fraction depends on how many gums sit on the row. For
                        // example, with stickyPercents[1] = 0.5, a 10-unit swipe moves the row 5.
                        screenLength -= screenLength * getStickyPercentRow(index);
                       
                    }
                    else
                    {
                        screenLength -= screenLength * finalPercent;
                    }

                    currentDistanceMovedRow += screenLength;

                    if (stretchEffects != null)
                    {
                        float tempScaleY = 0f;
                        float tempScaleX = 0f;
                        foreach (var stretchEffect in stretchEffects)
                        {
                            // Scale is proportional to the damped distance. For example, at 30 of
                            // 60, x is 305 and y is 195 - 45 = 150. y reaches its floor of 90 at a
                            // distance of 70.
                            tempScaleY = stretchEffectExpandScaleY - (minimumExpandScaleY * Mathf.Abs(currentDistanceMovedRow / distanceGumDestroy));
                            tempScaleX = stretchEffectExpandScaleX * Mathf.Abs(currentDistanceMovedRow / distanceGumDestroy);
                            if (tempScaleY < minimumExpandScaleY)
                            {
                                tempScaleY = minimumExpandScaleY;
                            }
                            stretchEffect.transform.localScale = new Vector2(tempScaleX, tempScaleY);
                        }
                        // Each update re-arms the rotation flag of the opposite direction, so a
                        // later sign change applies the new rotation.
                        if (currentDistanceMovedRow >= 0)
                        {
                            isRowPositive = true;
                            isFirstUpdateRowNeg = true;
                        }
                        else
                        {
                            isRowPositive = false;
                            isFirstUpdateRowPos = true;
                        }
                        changeStretchEffectRotationRow(stretchEffects, isRowPositive, tempScaleX);
                    }
                    
                }
                else
                {
                    gameController.IsRowOrColumnSticky = false;
                }

                // This check runs even when the row has no gum, using the row's stored distance.
                // Crossing the threshold starts the tear wait once. Falling back below it cancels
                // the wait and re-arms the trigger.
                if (currentDistanceMovedRow >= distanceGumDestroy || currentDistanceMovedRow <= -distanceGumDestroy)
                {
                    if (firstUpdateReachDisGumDestroyRow)
                    {
                        firstUpdateReachDisGumDestroyRow = false;
                        moveBackDistanceNoReachRow = false;
                        beforeGumDestroyState = true;
                        isTouchOrMouseInput = true;
                        EventManager.instance.StartCoroutine(BeforeGumDestroyRow(index));
                    }
                }
                else
                {
                    beforeGumDestroyState = false;
                    moveBackDistanceNoReachRow = true;
                    firstUpdateReachDisGumDestroyRow = true;
                }
            }
            else if (isColumn)
            {
                // Mirrors the row branch, using the column's sticky count, distance and effects.
                if (isColumnSticky(index))
                {
                    gameController.IsRowOrColumnSticky = true;
                    totalSwipeColumn += screenLength;
                    if (!beforeGumDestroyState)
                    {
                        // The removed fraction depends on how many gums sit on the column.
                        screenLength -= screenLength * getStickyPercentColumn(index);
                        
                    }
                    else
                    {
                        screenLength -= screenLength * finalPercent;
                    }

                    currentDistanceMoveColumn += screenLength;

                    if (stretchEffects != null)
                    {
                        float tempScaleY = 0f;
                        float tempScaleX = 0f;
                        foreach (var stretchEffect in stretchEffects)
                        {
                            tempScaleY = stretchEffectExpandScaleY - (minimumExpandScaleY * Mathf.Abs(currentDistanceMoveColumn / distanceGumDestroy));
                            tempScaleX = stretchEffectExpandScaleX * Mathf.Abs(currentDistanceMoveColumn / distanceGumDestroy);
                            if (tempScaleY < minimumExpandScaleY)
                            {
                                tempScaleY = minimumExpandScaleY;
                            }
                            stretchEffect.transform.localScale = new Vector2(tempScaleX, tempScaleY);
                        }

                        if (currentDistanceMoveColumn >= 0)
                        {
                            isColumnPositive = true;
                            isFirstUpdateColNeg = true;
                        }
                        else
                        {
                            isColumnPositive = false;
                            isFirstUpdateColPos = true;
                        }
                        changeStretchEffectRotationColumn(stretchEffects, isColumnPositive, tempScaleX);

                    }                    
                }
                else
                {
                    gameController.IsRowOrColumnSticky = false;
                }

                // Crossing the column threshold starts the tear wait once. Falling back below it
                // cancels the wait and re-arms the trigger.
                if (currentDistanceMoveColumn >= distanceGumDestroy || currentDistanceMoveColumn <= -distanceGumDestroy)
                {
                    if (firstUpdateReachDisGumDestroyColumn)
                    {
                        firstUpdateReachDisGumDestroyColumn = false;
                        moveBackDistanceNoReachColumn = false;
                        beforeGumDestroyState = true;
                        isTouchOrMouseInput = true;
                        EventManager.instance.StartCoroutine(BeforeGumDestroyColumn(index));
                    }
                }
                else
                {
                    beforeGumDestroyState = false;
                    moveBackDistanceNoReachColumn = true;
                    firstUpdateReachDisGumDestroyColumn = true;
                }
            }
        }
        // The damped length, or the raw one when no damping applied.
        return screenLength;
    }
    #endregion

    IEnumerator AfterGumDestroyRow(int index)
    {        
        // The swipe the gum absorbed is the raw total minus the damped distance. For example, a
        // raw 100 against a damped 60 leaves 40, replayed at 80 per second over 0.5 s, so the row
        // catches up with the finger.
        totalSwipeRow = totalSwipeRow - currentDistanceMovedRow;
        gameController.IsGumAnimationPlay = true;
        float force = totalSwipeRow / timeStoneTakeToMoveDestroy;
        isPlayerInput = false;
        
        while (true)
        {            
            // The move comes before the timer check, so the frame that ends the slide still moves
            // once.
            gameController.MoveRow(index, force * TimeManager.deltaTime);

            if (timerStoneTakeToMoveDestroy >= timeStoneTakeToMoveDestroy)
            {
                gameController.IsGumAnimationPlay = false;
                isPlayerInput = true;
                totalSwipeRow = 0f;
                totalSwipeColumn = 0f;
                timerStoneTakeToMoveDestroy = 0f;
                break;
            }
            timerStoneTakeToMoveDestroy += TimeManager.deltaTime;
            yield return null;
        }
    }

    IEnumerator AfterGumDestroyColumn(int index)
    {
        // Same catch-up slide as the row version, applied to a column. It clears both swipe totals
        // when it finishes.
        totalSwipeColumn = totalSwipeColumn - currentDistanceMoveColumn;
        gameController.IsGumAnimationPlay = true;
        float force = totalSwipeColumn / timeStoneTakeToMoveDestroy;
        isPlayerInput = false;

        while (true)
        {
            gameController.MoveColumn(index, force * TimeManager.deltaTime);

            if (timerStoneTakeToMoveDestroy >= timeStoneTakeToMoveDestroy)
            {
                gameController.IsGumAnimationPlay = false;
                isPlayerInput = true;
                totalSwipeRow = 0f;
                totalSwipeColumn = 0f;
                timerStoneTakeToMoveDestroy = 0f;
                break;
            }
            timerStoneTakeToMoveDestroy += TimeManager.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Waits timeDelayBeforeGumDestroy while the pull stays past the threshold. It stops without
    /// tearing if the touch ends or the row drops back. Then it removes every gum on the row and
    /// starts the catch-up slide.
    /// </summary>
    IEnumerator BeforeGumDestroyRow(int index)
    {            
        while (true)
        {
            if (!isTouchOrMouseInput || moveBackDistanceNoReachRow)
            {
                break;
            }

            // This timer is cleared only by a completed tear or by touch end, so an aborted wait
            // that is not followed by release resumes from the elapsed time.
            if (timerBeforeGumDestroy >= timeDelayBeforeGumDestroy)
            {
                int totalGumStones = gumStones.Count;
                int numberOfDeletedItem = 0;

                // Subtracting the removed count keeps the index on the next unvisited gum. For
                // example, with rows [2, 5, 2] and index 2, i=0 removes slot 0, i=1 checks slot 0
                // (row 5) and keeps it, and i=2 removes slot 1.
                for (int i = 0; i < totalGumStones; i++)
                {
                    StoneBehaviour stoneBeh;
                    if (gumStones[i - numberOfDeletedItem] != null
                        && gumStones[i - numberOfDeletedItem].RowIndex == index 
                        && gameController.TryGetStone(gumStones[i - numberOfDeletedItem].RowIndex, 
                            gumStones[i - numberOfDeletedItem].ColumnIndex, out stoneBeh))
                    {
                        gumStones[i - numberOfDeletedItem].DestroyGum();
                        effects[i- numberOfDeletedItem].gameObject.SetActive(false);
                        effects.RemoveAt(i - numberOfDeletedItem);
                        effectTweenScales.RemoveAt(i - numberOfDeletedItem);
                        gumStones.RemoveAt(i - numberOfDeletedItem);
                        gumStoneBehs.RemoveAt(i - numberOfDeletedItem);
                        rows.RemoveAt(i - numberOfDeletedItem);
                        columns.RemoveAt(i - numberOfDeletedItem);
                        current--;
                        numberOfDeletedItem++;

                    }
                }

                // Marks the tear as done. Touch_State_End then skips the move-back, and the
                // controller sees DidGumDestroy.
                isTouchOrMouseInput = false;
                EventManager.instance.StartCoroutine(AfterGumDestroyRow(index));
                beforeGumDestroyState = false;
                didGumDestroy = true;
                gameController.DidGumDestroy = true;
                timerBeforeGumDestroy = 0f;
                break;
            }
            timerBeforeGumDestroy += TimeManager.deltaTime;
            yield return null;
        }
    }

    /// <summary>
    /// Same as the row version, but it tears gums by column index and starts the column catch-up
    /// slide.
    /// </summary>
    IEnumerator BeforeGumDestroyColumn(int index)
    {
        while (true)
        {
            if (!isTouchOrMouseInput || moveBackDistanceNoReachColumn)
            {
                break;
            }

            if (timerBeforeGumDestroy >= timeDelayBeforeGumDestroy)
            {
                int totalGumStones = gumStones.Count;
                int numberOfDeletedItem = 0;

                for (int i = 0; i < totalGumStones; i++)
                {
                    StoneBehaviour stoneBeh;
                    // Subtracting the removed count keeps the index on the next unvisited gum
                    // after each removal.
                    if (gumStones[i - numberOfDeletedItem] != null && gumStones[i - numberOfDeletedItem].ColumnIndex == index 
                        && gameController.TryGetStone(gumStones[i - numberOfDeletedItem].RowIndex, gumStones[i - numberOfDeletedItem].ColumnIndex,
                            out stoneBeh))
                    {
                        gumStones[i - numberOfDeletedItem].DestroyGum();
                        effects[i - numberOfDeletedItem].gameObject.SetActive(false);
                        effects.RemoveAt(i - numberOfDeletedItem);
                        effectTweenScales.RemoveAt(i - numberOfDeletedItem);
                        gumStones.RemoveAt(i - numberOfDeletedItem);
                        gumStoneBehs.RemoveAt(i - numberOfDeletedItem);
                        rows.RemoveAt(i - numberOfDeletedItem);
                        columns.RemoveAt(i - numberOfDeletedItem);
                        current--;
                        numberOfDeletedItem++;
                    }
                }

                isTouchOrMouseInput = false;
                EventManager.instance.StartCoroutine(AfterGumDestroyColumn(index));
                beforeGumDestroyState = false;
                didGumDestroy = true;
                gameController.DidGumDestroy = true;
                timerBeforeGumDestroy = 0f;
                break;
            }
            timerBeforeGumDestroy += TimeManager.deltaTime;
            yield return null;
        }
    }

    private bool isRowSticky(int index)
    {

        // True if any gum sits on this row.
        if (rows.Contains(index))
        {
            return true;
        }
        return false;
    }

    private bool isColumnSticky(int index)
    {
        // True if any gum sits on this column.
        if (columns.Contains(index))
        {
            return true;
        }
        return false;
    }

    private float getStickyPercentRow(int index)
    {
        // Counts the gums on the row and uses that count as the stickyPercents key. A row with no
        // gum looks up key 0.
        int numberOfStickyRow = 0;
        foreach (var stickyRow in rows)
        {
            if (index == stickyRow)
            {
                numberOfStickyRow++;
            }
        }
        return stickyPercents[numberOfStickyRow];
    }

    private float getStickyPercentColumn(int index)
    {
        // Counts the gums on the column and uses that count as the stickyPercents key.
        int numberOfStickyColumn = 0;
        foreach (var stickyColumn in columns)
        {
            if (index == stickyColumn)
            {
                numberOfStickyColumn++;
            }

        }
        return stickyPercents[numberOfStickyColumn];
    }
}
