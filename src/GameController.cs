/*
 * Runs a grid puzzle battle as a state machine: it lays out a perspective grid of stone views,
 * lets one finger drag a row or column that wraps round cyclically, snaps the drag to whole cells,
 * commits it to GameData, then loops combine, fit and fill passes until nothing combines. Around
 * that it sequences enemies, stories, a paid revive and GameOver. States change by assigning
 * currentState or through Call and Return, with per-state methods named State_EnterState,
 * State_Update and State_ExitState. Progress is mirrored into a GameControllerState kept in the
 * GameContext, so a reload resumes through SaveDataLoaded.
 */
using Ixrovel;
using Ixrovel.SymphonicPuzzle;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameController : StateMachineBehaviourEx, IEventListener
{
    public enum State
    {
        Initializing = 0,
        Idle,
        NextEnemy,
        SaveDataLoaded,
        EnemyAppearAnimation,
        EnemyDeathAnimation,
        EnemyFleeAnimation,
        CheckAfterEnemyStory,
        Moving,
        Scrolling,
        Fitting,
        Stunning,
        CombineAndDestroy,
        WaitingCombineAndDestroyAnimation,
        FitAndFill,
        WaitingFitAndFillAnimation,
        AskForRevive,
        ReviveNetworkError,
        AnimationPlayAndNoInput,
        GameOver,
        NothingState
    };

    /// <summary>
    /// Key under which HandleEvent reads the GameControllerState from the GameContext, and under
    /// which it stores a new one when none is found.
    /// </summary>
    public const string STATE_KEY = "GameController_State";

    /// <summary>
    /// Set in OnAwake and cleared in OnDestroy, so Instance is null before the component wakes and
    /// after it is destroyed.
    /// </summary>
    private static GameController instance;

    /// <summary>
    /// Starts as an empty delegate so CombineAndDestroy_EnterState can invoke it with no
    /// subscribers; each subscriber receives the combination and may clear the ref flag to hide
    /// that combination's connect effect.
    /// </summary>
    private ConnectFXFilter _showConnectFX = delegate { };
    public event ConnectFXFilter ShowConnectFX
    {
        add
        {
            _showConnectFX += value;
        }
        remove
        {
            _showConnectFX -= value;
        }
    }

    public static GameController Instance
    {
        get
        {
            return instance;
        }
    }

    /// <summary>
    /// Seconds into GameOver before a mouse click may leave the scene; delayBeforeNextAfterGameEnd
    /// is when GameOver_Update leaves without input, and it is only checked once this first delay
    /// has passed.
    /// </summary>
    public float delayBeforeUseCanSkillEndGameAnimation;
    public float delayBeforeNextAfterGameEnd;
    public bool canControl;

    /// <summary>
    /// Connect effect prefabs per stone type, indexed by GameData.FeverStep; only each prefab's
    /// name is read, as the ObjectPool key, so every array needs an entry for each fever step that
    /// can occur.
    /// </summary>
    public GameObject[] stringConnectFxs;
    public GameObject[] percussionConnectFxs;
    public GameObject[] keyboardConnectFxs;
    public GameObject[] windConnectFxs;
    public GameObject[] heartConnectFxs;

    /// <summary>
    /// Resources path of the enemy info panel that NextEnemy_EnterState loads and adds under the UI
    /// root for every enemy.
    /// </summary>
    public string enemyInfoPrefabResource;
    public GameObject defeatedUIPrefab;
    public GameObject victoryUIPrefab;


    public float waitForStartTime;
    /// <summary>
    /// Depth that GetPosition3d uses when mapping a grid cell into Camera.main's world, so 3D
    /// effects sit at a fixed distance from that camera.
    /// </summary>
    public float stone3dDeep;
    /// <summary>
    /// Uniform scale of the bottom row (stoneMaxSize) and of the top row (stoneMinSize);
    /// CreateStones interpolates the rows in between, and Init extends the same slope one step for
    /// stones entering from outside.
    /// </summary>
    public float stoneMaxSize;
    public float stoneMinSize;
    /// <summary>
    /// Snap speed in screen widths per second; Init multiplies it by Screen.width to get
    /// realFittingSpeed in pixels per second.
    /// </summary>
    public float fittingSpeed;
    /// <summary>
    /// Amount taken off the fling velocity on every Scrolling frame; it is not scaled by frame
    /// time.
    /// </summary>
    public float scrollingFriction;
    public float minScrollVelocity;
    /// <summary>
    /// Cap, in screen pixels per second, on the fling velocity that resetAllStones hands to
    /// Scrolling; the sign of the release is kept.
    /// </summary>
    public float maxScrollVelocity;
    /// <summary>
    /// Fraction of one cell a drag must reach before Idle hands over to Moving; it is also the
    /// furthest a locked row or column may shift.
    /// </summary>
    public float movePercentToSelect;
    /// <summary>
    /// Length of the disappear, appear and merge animations started here without an explicit time,
    /// and the countdown of WaitingCombineAndDestroyAnimation.
    /// </summary>
    public float combineAnimationDuration;
    /// <summary>
    /// Length of the slide played in WaitingFitAndFillAnimation_EnterState.
    /// </summary>
    public float fitAnimationDuration;
    public bool limitMoveSpeed;
    public float maxMoveSpeed;

    /// <summary>
    /// When false a released drag never flings; it always goes to Fitting or to
    /// AnimationPlayAndNoInput.
    /// </summary>
    public bool scrollable;

    /// <summary>
    /// World-space corners, as seen by gameCamera, of the trapezoid board; Init derives every cell
    /// centre, unit size and outer position from them, with row 0 along the bottom edge.
    /// </summary>
    public Vector2 topLeft;
    public Vector2 topRight;
    public Vector2 bottomLeft;
    public Vector2 bottomRight;


    /// <summary>
    /// World-space centre of each cell as [row, column], filled by Init; row 0 is the bottom row
    /// and column 0 the left, and ResetPositions puts every view back on these points.
    /// </summary>
    private Vector2[,] positions;

    // The outer positions of each column above the top stone.
    private Vector2[] upperOuterPositions;

    // The outer positions of each column below the bottom stone.
    private Vector2[] lowerOuterPositions;

    // The outer positions of each row left to the left stone.
    private Vector2[] leftOuterPositions;

    // The outer positions of each row right to the right stone.
    private Vector2[] rightOuterPositions;

    /// <summary>
    /// Resting scale for each row, set by CreateStones and reused whenever a single view is
    /// replaced or grown and shrunk back.
    /// </summary>
    private Vector3[] defaultScale;

    /// <summary>
    /// Set by Scrolling_EnterState so the next Fitting rounds the drag up to the next whole cell
    /// instead of to the nearest one; ResetPositions clears it.
    /// </summary>
    private bool fittingForwardOnly;

    /// <summary>
    /// Live view for each cell, moved in step with GameData by Fitting_ExitState and the fit and
    /// fill slide; ResetPositions and the shrink coroutines expect every cell to hold a view.
    /// </summary>
    private StoneBehaviour[,] stones;

    private GameContext gameContext;

    /// <summary>
    /// Screen pixels per cell step: the horizontal one is the bottom edge's screen width over
    /// columns, the vertical one the board's screen height over rows; every drag is divided by
    /// these.
    /// </summary>
    private float screenVerticalMoveUnitSize;
    private float screenHorizontalMoveUnitSize;

    // screen vertical moving unit size in world coordinates
    private float worldVerticalMoveUnitSize;

    /// <summary>
    /// Size of the current drag in cells, as |screenMove| over the moving axis's unit size;
    /// Idle_Update compares it with movePercentToSelect and Fitting_EnterState rounds it to whole
    /// cells.
    /// </summary>
    private float absoluteMovePercent;

    // move length of row/coloumn in screen coordinates.
    private float screenMove;

    // realFittingSpeed = fittingSpeed * screenWidth.
    private float realFittingSpeed;

    // boxWidths[i] means horizontal moving unit of ith row.
    private float[] boxWidths;

    // leftBounds[i] means the left point of ith row.
    private float[] leftBounds;

    /// <summary>
    /// Camera that renders the board; every touch lookup and cell projection goes through it, and
    /// Start must find it before Init runs.
    /// </summary>
    private Camera gameCamera;

    /// <summary>
    /// Clone showing the part of the wrapping stone that re-enters at the opposite edge during a
    /// drag; ResetPositions returns it to the pool.
    /// </summary>
    private StoneBehaviour outerStone;

    /// <summary>
    /// Start scales of new stones that slide in from below and from above in
    /// WaitingFitAndFillAnimation_EnterState.
    /// </summary>
    private float lowerOuterStoneSize;
    private float upperOuterStoneSize;

    // if movingRow is (greater then or equals to) zero,
    // the user is controlling row now.
    // if movingColumn is (greater then or equals to) zero,
    // the user is controlling column now.
    // movingRow and movingColumn never greater then zero at the same time.
    private int movingRow = -1;
    private int movingColumn = -1;

    /// <summary>
    /// Grid size copied from GameData in Init; every array here is sized from these two values.
    /// </summary>
    private int rows;
    private int columns;

    /// <summary>
    /// True from ReCreateStones until the replacement views have been created.
    /// </summary>
    private bool isCreatingStones;

    private CharacterActionFactory characterActionFactory;

    private ImageLoader imageLoader;

    /// <summary>
    /// Battle progress shared with the GameContext: the recorded state, the pending combine,
    /// destroy and fill results, the chain counter and the remaining animation times.
    /// </summary>
    private GameControllerState gcState;

    /// <summary>
    /// Source of frame time for the drag, scroll, fit, wait and GameOver timing, taken from
    /// TimeManager.Timer on Data_Initialized.
    /// </summary>
    private ITimer timer;

    private GameObject uiRoot;
    private GUIEvolutionLoading loadingWindow;
    /// <summary>
    /// Only ever set to true, when a revive is declined or abandoned; from then on
    /// PlayerDeathGoToGameOverState goes straight to GameOver.
    /// </summary>
    private bool giveUp;
    private FieldWalkAnimation fieldWalkAnimation;
    private GameService gameService;

    /// <summary>
    /// Whether the selected stage is the player's current one; the in-stage stories play only when
    /// it is.
    /// </summary>
    private bool isCurrentStage;
    /// <summary>
    /// Whether the press's first frame has been recorded in lastPosition; that first frame sets the
    /// origin and moves nothing.
    /// </summary>
    private bool touchStarted;

    /// <summary>
    /// Reset to true before each combination and passed by ref to the ShowConnectFX subscribers,
    /// who may turn it off.
    /// </summary>
    private bool isShowConnectFX;

    public StoneBehaviour OuterStone
    {
        get { return outerStone; }
    }

    public GameContext GameContext
    {
        get { return gameContext; }
        set { gameContext = value; }
    }

    public float ScreenHorizontalMoveUnitSize
    {
        get { return screenHorizontalMoveUnitSize; }
    }

    public float ScreenVerticalMoveUnitSize
    {
        get { return screenVerticalMoveUnitSize; }
    }

    public FieldWalkAnimation FieldWalkAnimation
    {
        get { return fieldWalkAnimation; }
    }

    public float ScreenMove
    {
        get { return screenMove; }
    }

    /// <summary>
    /// Read by AnimationPlayAndNoInput_Update: when false, the pending drag is cancelled and the
    /// line snaps back to where it started.
    /// </summary>
    public bool DidGumDestroy
    {
        get { return didGumDestroy; }
        set { didGumDestroy = value; }
    }
    private bool didGumDestroy = false;

    /// <summary>
    /// When true, a released drag that does not fling goes to AnimationPlayAndNoInput instead of
    /// Fitting.
    /// </summary>
    public bool IsRowOrColumnSticky
    {
        get { return isRowOrColumnSticky; }
        set { isRowOrColumnSticky = value; }
    }
    private bool isRowOrColumnSticky = false;

    /// <summary>
    /// Set true on entering AnimationPlayAndNoInput and cleared by other code; while true that
    /// state waits, and during Moving it ends the press.
    /// </summary>
    public bool IsGumAnimationPlay
    {
        get { return isGumAnimationPlay; }
        set { isGumAnimationPlay = value; }
    }
    private bool isGumAnimationPlay = false;

    /// <summary>
    /// When set, the locked-line checks in IdleStateProcessTouchInput negate the accumulated move
    /// before adding the new delta.
    /// </summary>
    public bool IsReverse
    {
        get { return isReverse; }
        set { isReverse = value; }
    }
    private bool isReverse = false;

    public int MovingRow
    {
        get { return movingRow; }
    }

    public int MovingColumn
    {
        get { return movingColumn; }
    }

    public bool IsCreatingStones
    {
        get { return isCreatingStones; }
    }

    /// <summary>
    /// Builds the board geometry from the four corners and sizes the view arrays; it runs before
    /// CreateStones, needs gameCamera from Start, and needs at least two rows because row height is
    /// interpolated over rows - 1.
    /// </summary>
    public void Init()
    {
        rows = this.gameContext.GameData.Rows;
        columns = this.gameContext.GameData.Columns;
        this.positions = new Vector2[rows, columns];
        this.realFittingSpeed = this.fittingSpeed * Screen.width;

        // Horizontal steps use the bottom edge's screen width for every row, so one cell of drag
        // is the same number of pixels on all rows: an 800 pixel edge with four columns gives 200.
        this.screenHorizontalMoveUnitSize = (gameCamera.WorldToScreenPoint(this.bottomRight) - gameCamera.WorldToScreenPoint(this.bottomLeft)).magnitude / this.columns;
        this.screenVerticalMoveUnitSize = (gameCamera.WorldToScreenPoint(this.topLeft).y - gameCamera.WorldToScreenPoint(this.bottomLeft).y) / this.rows;

        float topWidth = (this.topRight - this.topLeft).magnitude;
        float bottomWidth = (this.bottomRight - this.bottomLeft).magnitude;
        // Example used below: bottomLeft (-2,-3), bottomRight (2,-3), topLeft (-1.5,2), topRight
        // (1.5,2), five rows and four columns give bottomWidth 4, topWidth 3, height 5, so each
        // row band is 1 world unit tall.
        float height = this.topRight.y - this.bottomRight.y;
        this.worldVerticalMoveUnitSize = height / this.rows;

        boxWidths = new float[rows];
        leftBounds = new float[rows];

        for (int i = 0; i < rows; i++)
        {
            // percent runs from 0 on the bottom row to 1 on the top; in the example row 4 has
            // width 3, box width 0.75 and left bound -2 + (4 - 3) / 2 = -1.5, so the rows stay
            // centred.
            float percent = i / (float)(rows - 1);
            float rowWidth = Mathf.Lerp(bottomWidth, topWidth, percent);
            float boxWidth = rowWidth / columns;
            boxWidths[i] = boxWidth;

            float leftBound = bottomLeft.x + percent * (bottomWidth - topWidth) / 2;
            leftBounds[i] = leftBound;

            // Rows sit in the middle of their bands: row 0 at -3 + 0.5 = -2.5 and row 4 at 1.5 in
            // the example, with cell x values at leftBound + (j + 0.5) * boxWidth.
            float y = bottomLeft.y + (worldVerticalMoveUnitSize * i) + (worldVerticalMoveUnitSize / 2);

            for (int j = 0; j < columns; j++)
            {
                this.positions[i, j] = new Vector2(leftBound + boxWidth * j + (boxWidth / 2), y);
            }
        }

        this.upperOuterPositions = new Vector2[columns];
        this.lowerOuterPositions = new Vector2[columns];

        // Sizes for stones entering from outside extend the per-row scale by (max - min) /
        // columns; with max 1.2, min 0.8 and four columns that is 1.3 below the board and 0.7
        // above it.
        this.lowerOuterStoneSize = stoneMaxSize + Mathf.Lerp(0, stoneMaxSize - stoneMinSize, 1f / columns);
        this.upperOuterStoneSize = stoneMinSize - Mathf.Lerp(0, stoneMaxSize - stoneMinSize, 1f / columns);

        for (int i = 0; i < columns; i++)
        {
            // The outer points continue the slanted line through each column's bottom and top
            // cells one row further, and dir keeps a column that leans right leaning right. In the
            // example column 0 runs from x -1.5 to -1.125 over 4 units, so tan is 0.09375, the
            // upper point is (-1.03125, 2.5) and the lower one (-1.59375, -3.5).
            Vector2 v = this.positions[this.rows - 1, i] - this.positions[0, i];
            float angle = Vector2.Angle(v, Vector2.up);
            float tan = Mathf.Tan(angle * Mathf.Deg2Rad);
            int dir = this.positions[this.rows - 1, i].x > this.positions[0, i].x ? -1 : 1;

            float y = this.positions[this.rows - 1, i].y + this.worldVerticalMoveUnitSize;
            float x = this.positions[this.rows - 1, i].x + dir * (this.positions[this.rows - 1, i].y - y) * tan;
            this.upperOuterPositions[i] = new Vector2(x, y);

            y = this.positions[0, i].y - this.worldVerticalMoveUnitSize;
            // Both x values are measured from the top cell, so the lower point is the top x minus
            // the slant over rows steps, which lands one slope step past the bottom cell.
            x = this.positions[this.rows - 1, i].x + dir * (this.positions[this.rows - 1, i].y - y) * tan;
            this.lowerOuterPositions[i] = new Vector2(x, y);
        }

        this.leftOuterPositions = new Vector2[rows];
        this.rightOuterPositions = new Vector2[rows];

        for (int i = 0; i < rows; i++)
        {
            // Left and right entry points lie one box width past each row's end cells, at the
            // row's own height, so horizontal drags and sideways fills start from them.
            leftOuterPositions[i] = new Vector2(this.positions[i, 0].x - boxWidths[i], this.positions[i, 0].y);
            rightOuterPositions[i] = new Vector2(this.positions[i, columns - 1].x + boxWidths[i], this.positions[i, columns - 1].y);
        }

        this.stones = new StoneBehaviour[rows, columns];
        this.defaultScale = new Vector3[rows];

        // Volume changes are listened for only once a context exists, since HandleEvent applies
        // them to this component's AudioSource.
        EventManager.instance.AddListener(this, Events.SFX_Volume_Change);
    }

    /// <summary>
    /// Spawns a view for every cell that holds a stone in GameData, at its row's scale, after
    /// emptying the pending fit and fill lists in gcState; cells with no data stone keep whatever
    /// the array already held, and gcState must be set before this runs.
    /// </summary>
    public void CreateStones()
    {
        if (gcState.newPositions != null && gcState.newPositions.Count > 0)
        {
            gcState.newPositions.Clear();
        }

        if (gcState.moveds != null && gcState.moveds.Count > 0)
        {
            gcState.moveds.Clear();
        }

        for (int i = 0; i < rows; i++)
        {
            // Scale shrinks from stoneMaxSize on row 0 to stoneMinSize on the top row: with five
            // rows, 1.2 and 0.8, row 2 gets 1.0.
            Vector3 scale = Vector3.one * Mathf.Lerp(this.stoneMaxSize, this.stoneMinSize, i / ((float)rows - 1));
            this.defaultScale[i] = scale;

            for (int j = 0; j < columns; j++)
            {
                Stone stone;
                if (gameContext.GameData.TryGetStoneAt(i, j, out stone))
                {
                    stones[i, j] = StoneBehaviourFactory.Instance.Get(stone.Type, stone.Level, this.positions[i, j], scale, i, j);
                }
            }
        }
    }

    /// <summary>
    /// Fades out every view and rebuilds the whole grid from GameData after
    /// combineAnimationDuration; IsCreatingStones reads true while this runs.
    /// </summary>
    public void ReCreateStones()
    {
        isCreatingStones = true; // set flag
        StartCoroutine(_ReCreateStones());
    }

    /// <summary>
    /// Fades the cell's view and spawns one for the cell's current data stone; when the cell holds
    /// no data stone the fading view stays in the array.
    /// </summary>
    public void ReCreateStoneAt(int row, int column)
    {
        stones[row, column].DisappearAnimation(combineAnimationDuration);

        Stone stone;
        if (gameContext.GameData.TryGetStoneAt(row, column, out stone))
        {
            stones[row, column] = StoneBehaviourFactory.Instance.Get(stone.Type, stone.Level, positions[row, column], defaultScale[row], row, column);
        }
    }

    /// <summary>
    /// Lowers stones in GameData and in the views across the grid: level 1 drops each by one step,
    /// level 2 or more drops Second and Third straight to First, and 0 or below changes nothing.
    /// Each change plays the pooled Degraded effect at the cell's board position.
    /// </summary>
    public void DegradedStones(int level)
    {
        if (level == 1)
        {
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    Stone stone;
                    if (gameContext.GameData.TryGetStoneAt(i, j, out stone))
                    {
                        if (stone.Level == StoneLevel.Second)
                        {
                            // The branch and the new view's level come from stone.Level as read
                            // before GameData.DegradedStones is called.
                            gameContext.GameData.DegradedStones(level, stone);
                            GameObject effect = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath("Degraded"));
                            effect.transform.localPosition = GetPosition(i, j);
                            stones[i, j].DisappearAnimation(combineAnimationDuration);
                            stones[i, j] = StoneBehaviourFactory.Instance.Get(stone.Type, StoneLevel.First, positions[i, j], defaultScale[i], i, j);
                        }
                        else if (stone.Level == StoneLevel.Third)
                        {
                            gameContext.GameData.DegradedStones(level, stone);
                            GameObject effect = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath("Degraded"));
                            effect.transform.localPosition = GetPosition(i, j);
                            stones[i, j].DisappearAnimation(combineAnimationDuration);
                            stones[i, j] = StoneBehaviourFactory.Instance.Get(stone.Type, StoneLevel.Second, positions[i, j], defaultScale[i], i, j);
                        }
                    }
                }
            }
        }
        else if ( level >= 2 )
        {
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    Stone stone;
                    if (gameContext.GameData.TryGetStoneAt(i, j, out stone))
                    {
                        if (stone.Level == StoneLevel.Second || stone.Level == StoneLevel.Third)
                        {
                            gameContext.GameData.DegradedStones(level, stone);
                            GameObject effect = ResourcesObjectPool.GetObjectOnPath(Keys.GetPhantomKeyEffectPrefabPath("Degraded"));
                            effect.transform.localPosition = GetPosition(i, j);
                            stones[i, j].DisappearAnimation(combineAnimationDuration);
                            stones[i, j] = StoneBehaviourFactory.Instance.Get(stone.Type, StoneLevel.First, positions[i, j], defaultScale[i], i, j);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sets the cell's type and level in GameData and swaps its view, fading the old one over the
    /// given time; nothing happens when the cell holds no data stone.
    /// </summary>
    public void ChangeSpecificStone(int row, int column, StoneType stoneType, StoneLevel stoneLevel, float time)
    {
        Stone stone;
        if (gameContext.GameData.TryGetStoneAt(row, column, out stone))
        {
            gameContext.GameData.ChangeSpecificStone(row, column, stoneType, stoneLevel);
            stones[row, column].DisappearAnimation(time);
            stones[row, column] = StoneBehaviourFactory.Instance.Get(stoneType, stoneLevel, positions[row, column], defaultScale[row], row, column);
        }
    }

    /// <summary>
    /// Same as the overload above, with combineAnimationDuration as the fade time.
    /// </summary>
    public void ChangeSpecificStone(int row, int column, StoneType stoneType, StoneLevel stoneLevel)
    {
        Stone stone;
        if (gameContext.GameData.TryGetStoneAt(row, column, out stone))
        {
            gameContext.GameData.ChangeSpecificStone(row, column, stoneType, stoneLevel);
            stones[row, column].DisappearAnimation(combineAnimationDuration);
            stones[row, column] = StoneBehaviourFactory.Instance.Get(stoneType, stoneLevel, positions[row, column], defaultScale[row], row, column);
        }
    }

    /// <summary>
    /// Swaps only the view, for a Second level view of the given type; GameData is not changed
    /// here, so the caller keeps the data in step. The cell must already hold a view.
    /// </summary>
    public void ChangeHeartToLevel2Stone(int row, int column, StoneType stoneType)
    {
        StoneBehaviour stone;
        if (TryGetStone(row, column, out stone))
        {
            stones[row, column].DisappearAnimation(combineAnimationDuration);
            stones[row, column] = StoneBehaviourFactory.Instance.Get(stoneType, StoneLevel.Second, positions[row, column], defaultScale[row], row, column);
        }
    }

    /// <summary>
    /// View-only swap to a Third level view of the passed stone's type; the existing view is only
    /// used to check that the cell is occupied, and GameData is not touched.
    /// </summary>
    public void ChangeLevel1ToLevel3Stone(int row, int column, Stone stone)
    {
        StoneBehaviour level3Stone;
        if (TryGetStone(row, column, out level3Stone))
        {
            stones[row, column].DisappearAnimation(combineAnimationDuration);
            stones[row, column] = StoneBehaviourFactory.Instance.Get(stone.Type, StoneLevel.Third, positions[row, column], defaultScale[row], row, column);
        }
    }

    /// <summary>
    /// View-only swap to a First level Recover view; GameData is left for the caller.
    /// </summary>
    public void ChangeLevel1StoneToHeartStone(int row, int column)
    {
        StoneBehaviour stone;
        if (TryGetStone(row, column, out stone))
        {
            stones[row, column].DisappearAnimation(combineAnimationDuration);
            stones[row, column] = StoneBehaviourFactory.Instance.Get(StoneType.Recover, StoneLevel.First, positions[row, column], defaultScale[row], row, column);
        }
    }

    /// <summary>
    /// Single-cell form of DegradedStones that skips stones flagged IsUnChange and returns true
    /// only when both the view and GameData were lowered; First level stones, empty cells and
    /// levels below 1 return false.
    /// </summary>
    public bool DegradedSpecificStone(int level, int row, int column)
    {
        if (level == 1)
        {
            Stone stone;
            if (gameContext.GameData.TryGetStoneAt(row, column, out stone) && !stone.IsUnChange)
            {
                if (stone.Level == StoneLevel.Second)
                {
                    stones[row, column].DisappearAnimation(combineAnimationDuration);
                    stones[row, column] = StoneBehaviourFactory.Instance.Get(stone.Type, StoneLevel.First, positions[row, column], defaultScale[row], row, column);
                    gameContext.GameData.DegradedStones(level, stone);
                    return true;
                }
                else if (stone.Level == StoneLevel.Third)
                {
                    stones[row, column].DisappearAnimation(combineAnimationDuration);
                    stones[row, column] = StoneBehaviourFactory.Instance.Get(stone.Type, StoneLevel.Second, positions[row, column], defaultScale[row], row, column);
                    gameContext.GameData.DegradedStones(level, stone);
                    return true;
                }
            }
        }
        else
        {
            Stone stone;
            if (level >= 2 && gameContext.GameData.TryGetStoneAt(row, column, out stone) && !stone.IsUnChange)
            {
                if (stone.Level == StoneLevel.Second || stone.Level == StoneLevel.Third)
                {
                    stones[row, column].DisappearAnimation(combineAnimationDuration);
                    stones[row, column] = StoneBehaviourFactory.Instance.Get(stone.Type, StoneLevel.First, positions[row, column], defaultScale[row], row, column);
                    gameContext.GameData.DegradedStones(level, stone);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Every cell must hold a view here. The fade is waited out through TimeManager before
    /// CreateStones replaces the array entries, so the old views finish disappearing first.
    /// </summary>
    private IEnumerator _ReCreateStones()
    {
        float duration = combineAnimationDuration;

        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < columns; j++)
            {
                stones[i, j].DisappearAnimation(duration);
            }
        }

        yield return StartCoroutine(TimeManager.WaitForSeconds(duration + float.Epsilon));

        CreateStones();
        isCreatingStones = false; // turn off flag.
    }

    public Vector3 GetPosition3d(StonePosition pos)
    {
        return GetPosition3d(pos.row, pos.column);
    }

    /// <summary>
    /// Maps a cell centre from the board camera's screen into Camera.main's world at depth
    /// stone3dDeep; combine, critical and character action effects are placed with it.
    /// </summary>
    public Vector3 GetPosition3d(int row, int column)
    {
        var screenPos = this.gameCamera.WorldToScreenPoint(this.positions[row, column]);

        return Camera.main.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y, stone3dDeep));
    }

    /// <summary>
    /// Board-space centre of the cell, widened to a Vector3 with z set to 0.
    /// </summary>
    public Vector3 GetPosition(int row, int column)
    {
        return positions[row, column];
    }

    /// <summary>
    /// Projects a cell into the NGUI camera's world; using minus the camera's z as the depth puts
    /// the point on world z 0 for a camera that looks along +z.
    /// </summary>
    public Vector3 GetUIPosition(StonePosition pos)
    {
        var screenPos = this.gameCamera.WorldToScreenPoint(this.positions[pos.row, pos.column]);

        screenPos.z = -UICamera.mainCamera.transform.position.z;

        return UICamera.mainCamera.ScreenToWorldPoint(screenPos);
    }

    /// <summary>
    /// Switches the music set for a boss when a BossThemeProvider with a theme exists; if music is
    /// playing the switch waits for the fade-out callback, otherwise it happens at once.
    /// CheckAfterEnemyStory_Update clears it after a boss.
    /// </summary>
    private void ChangeToBossThemeIfNeed(EnemyData enemyData)
    {
        if (enemyData.IsBoss)
        {
            Debug.Log("It is boss");

            if (Singleton<BossThemeProvider>.InstanceExists && Singleton<BossThemeProvider>.Instance.HasBossTheme)
            {
                if (Singleton<BgmController>.Instance.isBgmPlaying)
                {
                    Singleton<BgmController>.Instance.FadeOutBgm(delegate
                    {
                        Singleton<BgmController>.Instance.AlternativeBgms = Singleton<BossThemeProvider>.Instance.Bgms;
                    });
                }
                else
                {
                    Singleton<BgmController>.Instance.AlternativeBgms = Singleton<BossThemeProvider>.Instance.Bgms;
                }
            }
        }
    }

    /// <summary>
    /// Publishes the static instance and listens for the events that arrive before any battle data
    /// exists; Data_Initialized then drives the whole setup.
    /// </summary>
    protected override void OnAwake()
    {
        GameController.instance = this;

        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.Active_Featuring_Skill);
        EventManager.instance.AddListener(this, Events.Featuring_Skill_Finished);
    }

    // Use this for initialization
    private void Start()
    {

        Application.targetFrameRate = 60;

        // Looks up the services and scene objects used later; gameCamera in particular must be set
        // before Data_Initialized runs Init.
        gameService = GameServiceFactory.Get();
        characterActionFactory = FindObjectOfInterface<CharacterActionFactory>();

        gameCamera = Keys.FindGameCamera();
        imageLoader = FactoryFactory.Get<ImageLoader>();
        uiRoot = GameObject.FindWithTag("Top_UIRoot");
        fieldWalkAnimation = FindObjectOfType<FieldWalkAnimation>();
        // Turns the hold timer into curve time: with timeToExpandStoneSize 0.25 this is 4, so 0.1
        // seconds of holding reads the curve at 0.4 and the full expansion covers curve time 0 to
        // 1.
        scaleTimerAndCurveTime = 1.0f / timeToExpandStoneSize;
    }

    private void OnDestroy()
    {
        instance = null;
    }

    /// <summary>
    /// Dispatches by event name. Data_Initialized sets up the battle in order: context, volume,
    /// geometry, timer, saved state and start state, then the views, then
    /// GameController_Initialized. It returns false for every event.
    /// </summary>
    public bool HandleEvent(IEvent evt)
    {
        Events eventType = EnumHelper.Parse<Events>(evt.GetName());

        switch (eventType)
        {
            case Events.Data_Initialized:
                this.gameContext = evt.GetData() as GameContext;

                // audio is this component's AudioSource, which also plays the field walk sound in
                // NextEnemy.
                this.audio.volume = SoundSettingManager.SFXVolume;

                Init();

                this.timer = TimeManager.Timer;

                // The stored state decides where to start: none, or a save taken in Initializing
                // or NextEnemy, begins the enemy sequence; any other saved state resumes through
                // SaveDataLoaded.
                this.gcState = this.gameContext.GetValue<GameControllerState>(GameController.STATE_KEY);
                if (this.gcState == null)
                {
                    // The state exists before NextEnemy is entered, since entering reads it.
                    this.gcState = new GameControllerState();
                    this.gameContext.SetValue(GameController.STATE_KEY, gcState);
                    this.currentState = GameController.State.NextEnemy;
                }
                else if (this.gcState.currentState.Equals(GameController.State.Initializing) || this.gcState.currentState.Equals(GameController.State.NextEnemy))
                {
                    this.currentState = GameController.State.NextEnemy;
                }
                else
                {
                    this.currentState = GameController.State.SaveDataLoaded;
                }

                IStage stage = DynamicSingleton<SceneLoader>.Instance.SelectedStage;
                isCurrentStage = stage.IsCurrentStage(Player.Instance.UserProgress);

                // CreateStones runs after gcState is restored because it uses it; it also empties
                // the saved moveds and newPositions lists.
                CreateStones();
                EventManager.instance.QueueEvent(new BaseEvent(Events.GameController_Initialized, this));
                break;

            // Both featuring skill events are forwarded to the current state through
            // SendStateMessage; Idle answers them by putting the stones back and toggling
            // canControl.
            case Events.Active_Featuring_Skill:
                OnActiveFeaturingSkill();
                break;

            case Events.Featuring_Skill_Finished:
                OnFeaturingSkillFinished();
                break;

            case Events.SFX_Volume_Change:
                // The event data must be a boxed float, or this cast throws.
                float vol = (float)evt.GetData();
                this.audio.volume = vol;
                break;
        }

        return false;
    }

    private void OnActiveFeaturingSkill()
    {
        SendStateMessage();
    }

    private void OnFeaturingSkillFinished()
    {
        SendStateMessage();
    }

    /// <summary>
    /// Reports whether the cell holds a view; an index outside the grid throws instead of returning
    /// false.
    /// </summary>
    public bool TryGetStone(int row, int column, out StoneBehaviour stone)
    {
        stone = null;

        if (this.stones[row, column] != null)
        {
            stone = this.stones[row, column];
            return true;
        }

        return false;
    }

    #region NextEnemy State
    /// <summary>
    /// Brings in an enemy: advances EnemyData, saves, shows the info panel, plays the field walk,
    /// the before-enemy story, the appear animation through Call and the before-battle story, then
    /// waits for the panel to close and queues GameStart before Idle. With no next enemy and no
    /// resumed intro it goes straight to Idle.
    /// </summary>
    private IEnumerator NextEnemy_EnterState()
    {
        EnemyData enemyData = gameContext.EnemyData;
        if (gcState.currentState.Equals(GameController.State.NextEnemy) || enemyData.HasNext())
        {
            if (!gcState.currentState.Equals(GameController.State.NextEnemy))
            {
                enemyData.Next();
            }

            gcState.currentState = GameController.State.NextEnemy;

            // Pausing is blocked during the intro and allowed again just before waiting for the
            // info panel to close.
            Singleton<Settings>.Instance.pauseAllowed = false;

            Singleton<DataInitializer>.Instance.SaveGameContext();

            EnemyInfo enemyInfo = null;
            GameObject enemyInfoResource = Resources.Load<GameObject>(enemyInfoPrefabResource);
            GameObject n = NGUITools.AddChild(uiRoot, enemyInfoResource);
            enemyInfo = n.GetComponent<EnemyInfo>();

            // Only enemies after the first get the greeting.
            bool greeting = enemyData.CurrentIndex > 0 ? true : false;
            enemyInfo.Show(enemyData, greeting);

            Singleton<GameMenu>.Instance.isPhantomKeyInfoShow = true;
            ChangeToBossThemeIfNeed(enemyData);
            // Music drops to half during the intro unless a fade is running; it is set back to
            // full, or faded in, once the info panel stops playing.
            if (!Singleton<BgmController>.Instance.IsFading && Singleton<BgmController>.Instance.isBgmPlaying)
                Singleton<BgmController>.Instance.SetBgmVolume(0.5f);

            // The walk's sound is this component's AudioSource, stopped as soon as the walk
            // animation ends.
            if (fieldWalkAnimation)
            {
                fieldWalkAnimation.Play();
                audio.Play();

                while (fieldWalkAnimation.IsPlaying)
                    yield return null;
                audio.Stop();
            }

            IStage stage = DynamicSingleton<SceneLoader>.Instance.SelectedStage;
            if (isCurrentStage)
            {
                bool waitingStory;
                // Stories play only on the player's current stage, looked up by stage, enemy
                // sequence (CurrentIndex + 1, so the first enemy is 1) and story event; the
                // coroutine yields until the panel's onFinished sets waitingStory.
                switch (stage.StageType)
                {
                    case StageType.Normal:
                        {
                            Stage normalStage = (Stage)stage;

                            InStageStoryRepository<Stage> normalInStageStoryRepository = InStageStoryRepositoryFactory.Get();
                            List<StoryConversation> normalStoryConversations = normalInStageStoryRepository.FindByStageAndPhantomKeySequenceAndEvent(normalStage, gameContext.EnemyData.CurrentIndex + 1, StoryEvent.BEFORE_ENEMY);
                            if (normalStoryConversations.Count > 0)
                            {
                                waitingStory = false;

                                StoryPanelNew storyPE = StoryPanelNew.Show(uiRoot, normalStoryConversations, null, null, string.Empty, false, false, 1, false, false);
                                storyPE.onFinished = () =>
                                {
                                    waitingStory = true;
                                };
                                while (!waitingStory) yield return null;
                            }
                            
                            // The repository is closed once the conversation list has been
                            // fetched; the panel works from that list.
                            normalInStageStoryRepository.Close();
                        }
                        break;

                    case StageType.SideStory:
                        {
                            SideStoryStage sideStoryStage = (SideStoryStage)stage;

                            InStageStoryRepository<SideStoryStage> sideStoryInStageStoryRepository = InStageStoryRepositoryFactory.GetSideStory();
                            List<StoryConversation> sideStoryStoryConversations = sideStoryInStageStoryRepository.FindByStageAndPhantomKeySequenceAndEvent(sideStoryStage, gameContext.EnemyData.CurrentIndex + 1, StoryEvent.BEFORE_ENEMY);
                            if (sideStoryStoryConversations.Count > 0)
                            {
                                waitingStory = false;

                                StoryPanelNew storyPE = StoryPanelNew.Show(uiRoot, sideStoryStoryConversations, null, null, string.Empty, false, false, 1, false, false);
                                storyPE.onFinished = () =>
                                {
                                    waitingStory = true;
                                };
                                while (!waitingStory) yield return null;
                            }

                            sideStoryInStageStoryRepository.Close();
                        }
                        break;

                    case StageType.DailyEvent:
                    case StageType.SeasonEvent:
                    case StageType.OneTimeEvent:
                    case StageType.UnlockableEvent:
                        // no story
                        break;

                    default:
                        Debug.LogError(stage.StageType + " - Unexpected Stage Type");
                        break;
                }
            }

            enemyInfo.InitInformation();

            Singleton<EnemyGraphic>.Instance.nextPlayAppearEffect = true;

            // Call enters EnemyAppearAnimation, which ends with Return; the second story lookup
            // then uses BEFORE_BATTLE for the same enemy.
            Call(GameController.State.EnemyAppearAnimation);
            yield return null;

            if (isCurrentStage)
            {
                bool waitingStory;
                switch (stage.StageType)
                {
                    case StageType.Normal:
                        {
                            Stage normalStage = (Stage)stage;

                            InStageStoryRepository<Stage> normalInStageStoryRepository = InStageStoryRepositoryFactory.Get();
                            List<StoryConversation> normalStoryConversations = normalInStageStoryRepository.FindByStageAndPhantomKeySequenceAndEvent(normalStage, gameContext.EnemyData.CurrentIndex + 1, StoryEvent.BEFORE_BATTLE);
                            if (normalStoryConversations.Count > 0)
                            {
                                waitingStory = false;

                                StoryPanelNew storyPE = StoryPanelNew.Show(uiRoot, normalStoryConversations, null, null, string.Empty, false, false, 1, false, false);
                                storyPE.onFinished = () =>
                                {
                                    waitingStory = true;
                                };
                                while (!waitingStory) yield return null;
                            }
                            
                            normalInStageStoryRepository.Close();
                        }
                        break;

                    case StageType.SideStory:
                        {
                            SideStoryStage sideStoryStage = (SideStoryStage)stage;

                            InStageStoryRepository<SideStoryStage> sideStoryInStageStoryRepository = InStageStoryRepositoryFactory.GetSideStory();
                            List<StoryConversation> sideStoryStoryConversations = sideStoryInStageStoryRepository.FindByStageAndPhantomKeySequenceAndEvent(sideStoryStage, gameContext.EnemyData.CurrentIndex + 1, StoryEvent.BEFORE_BATTLE);
                            if (sideStoryStoryConversations.Count > 0)
                            {
                                waitingStory = false;

                                StoryPanelNew storyPE = StoryPanelNew.Show(uiRoot, sideStoryStoryConversations, null, null, string.Empty, false, false, 1, false, false);
                                storyPE.onFinished = () =>
                                {
                                    waitingStory = true;
                                };
                                while (!waitingStory) yield return null;
                            }

                            sideStoryInStageStoryRepository.Close();
                        }
                        break;

                    case StageType.DailyEvent:
                    case StageType.SeasonEvent:
                    case StageType.OneTimeEvent:
                    case StageType.UnlockableEvent:
                        // no story
                        break;

                    default:
                        Debug.LogError(stage.StageType + " - Unexpected Stage Type");
                        break;
                }
            }

            // enemyInfo is a Unity object, so the last loop ends when the panel is destroyed and
            // its comparison with null turns true.
            if (enemyInfo != null)
            {
                while (enemyInfo.IsPlaying)
                    yield return null;

                if (!Singleton<BgmController>.Instance.isBgmPlaying)
                    Singleton<BgmController>.Instance.FadeInBgm();
                else
                    Singleton<BgmController>.Instance.SetBgmVolume(1f);
            
                while (enemyInfo.IsPlaying)
                    yield return null;
            
                enemyInfo.StartInfomationStep();

                Singleton<Settings>.Instance.pauseAllowed = true;
                while (enemyInfo != null)
                    yield return null;

                Resources.UnloadUnusedAssets();
            }

            // GameStart is queued only after the whole intro has finished and the panel is gone.
            EventManager.instance.QueueEvent(new BaseEvent(Events.GameStart, null));
            Singleton<GameMenu>.Instance.isPhantomKeyInfoShow = false;

        }

        // Reached both after a full intro and when there was no enemy to bring in.
        this.currentState = GameController.State.Idle;
    }
    #endregion

    #region SaveDataLoaded State

    /// <summary>
    /// Resumes a battle restored from save. The saved state is read first because
    /// EnemyAppearAnimation_EnterState overwrites gcState.currentState. Example: a save taken in
    /// Stunning replays the appear animation when the enemy is ready, queues GameStart and
    /// re-enters Stunning; a save taken in EnemyAppearAnimation goes to Idle, and one taken in
    /// GameOver skips GameStart.
    /// </summary>
    private IEnumerator SaveDataLoaded_EnterState()
    {
        GameController.State _currentState = gcState.currentState;

        if (gameContext.EnemyData.IsReady)
        {
            ChangeToBossThemeIfNeed(gameContext.EnemyData);
            if (!Singleton<BgmController>.Instance.isBgmPlaying)
                Singleton<BgmController>.Instance.FadeInBgm();
            Call(GameController.State.EnemyAppearAnimation);
            yield return null;
        }

        if (!_currentState.Equals(GameController.State.GameOver))
        {
            EventManager.instance.QueueEvent(new BaseEvent(Events.GameStart, null));
            Singleton<Settings>.Instance.OnClicked();
        }

        if (!_currentState.Equals(GameController.State.EnemyAppearAnimation))
        {
            this.currentState = _currentState;
        }
        else
        {
            this.currentState = GameController.State.Idle;
        }
    }

    #endregion

    #region EnemyAppearAnimation State

    /// <summary>
    /// Records itself in gcState, loads the enemy image through the callback, waits for it and then
    /// for the appear animation, and Returns to the state that called it. A dead enemy goes
    /// straight to Return.
    /// </summary>
    private IEnumerator EnemyAppearAnimation_EnterState()
    {
        gcState.currentState = GameController.State.EnemyAppearAnimation;

        EnemyData enemyData = gameContext.EnemyData;
        if (!enemyData.IsDeath)
        {
            bool imageLoaded = false;
            imageLoader.LoadPhantomKeyMedium(enemyData.Enemy.Details, image =>
            {
                Singleton<EnemyGraphic>.Instance.Sprite = image;
                imageLoaded = true;
            });

            while (!imageLoaded)
            {
                yield return null;
            }

            Singleton<EnemyGraphic>.Instance.StartAppearAnimation();
            while (Singleton<EnemyGraphic>.Instance.IsPlaying)
            {
                yield return null;
            }
        }

        Return();
    }
    #endregion

    #region IntroAnimation State

    private IEnumerator IntroAnimation_EnterState()
    {
        if(Singleton<Intro>.InstanceExists)
        {
            Singleton<Intro>.Instance.StartAnimation();
            while(Singleton<Intro>.Instance.IsPlaying)
            {
                yield return null;
            }
        }

        Return();
    }

    #endregion

    #region EnemyFlee State

    /// <summary>
    /// True while the after-battle story is showing; the flee animation starts from the story's
    /// onFinished, and Update waits on this flag before checking the animation.
    /// </summary>
    private bool isWaitingStoryFlee;
    /// <summary>
    /// Resets the flee state in EnemyData, which Idle_Update checks to enter this state, then plays
    /// the after-battle story if there is one before starting the flee animation; event and debug
    /// stages, and stages other than the current one, start the animation at once.
    /// </summary>
    private void EnemyFleeAnimation_EnterState()
    {
        isWaitingStoryFlee = false;

        gameContext.EnemyData.ResetEnemyFlee();

        IStage stage = DynamicSingleton<SceneLoader>.Instance.SelectedStage;
        if (isCurrentStage)
        {
            switch (stage.StageType)
            {
                case StageType.Normal:
                    {
                        Stage normalStage = (Stage)stage;

                        InStageStoryRepository<Stage> normalInStageStoryRepository = InStageStoryRepositoryFactory.Get();
                        List<StoryConversation> normalStoryConversations = normalInStageStoryRepository.FindByStageAndPhantomKeySequenceAndEvent(normalStage, gameContext.EnemyData.CurrentIndex + 1, StoryEvent.AFTER_BATTLE);
                        if (normalStoryConversations.Count > 0)
                        {
                            isWaitingStoryFlee = true;
                            StoryPanelNew storyPE = StoryPanelNew.Show(uiRoot, normalStoryConversations, null, null, string.Empty, false, false, 1, false, false);
                            storyPE.onFinished = () =>
                            {
                                isWaitingStoryFlee = false;

                                EnemyGraphic enemyGraphic = Singleton<EnemyGraphic>.Instance;
                                enemyGraphic.StartFleeAnimation();
                            };
                        }
                        else
                        {
                            EnemyGraphic enemyGraphic = Singleton<EnemyGraphic>.Instance;
                            enemyGraphic.StartFleeAnimation();
                        }

                        normalInStageStoryRepository.Close();
                    }
                    break;

                case StageType.SideStory:
                    {
                        SideStoryStage sideStoryStage = (SideStoryStage)stage;

                        InStageStoryRepository<SideStoryStage> sideStoryInStageStoryRepository = InStageStoryRepositoryFactory.GetSideStory();
                        List<StoryConversation> sideStoryStoryConversations = sideStoryInStageStoryRepository.FindByStageAndPhantomKeySequenceAndEvent(sideStoryStage, gameContext.EnemyData.CurrentIndex + 1, StoryEvent.AFTER_BATTLE);
                        if (sideStoryStoryConversations.Count > 0)
                        {
                            isWaitingStoryFlee = true;
                            StoryPanelNew storyPE = StoryPanelNew.Show(uiRoot, sideStoryStoryConversations, null, null, string.Empty, false, false, 1, false, false);
                            storyPE.onFinished = () =>
                            {
                                isWaitingStoryFlee = false;
                                EnemyGraphic enemyGraphic = Singleton<EnemyGraphic>.Instance;
                                enemyGraphic.StartFleeAnimation();
                            };
                        }
                        else
                        {
                            EnemyGraphic enemyGraphic = Singleton<EnemyGraphic>.Instance;
                            enemyGraphic.StartFleeAnimation();
                        }

                        sideStoryInStageStoryRepository.Close();
                    }
                    break;

                case StageType.DailyEvent:
                case StageType.SeasonEvent:
                case StageType.OneTimeEvent:
                case StageType.UnlockableEvent:
                case StageType.Debug:
                    {
                        EnemyGraphic enemyGraphic = Singleton<EnemyGraphic>.Instance;
                        enemyGraphic.StartFleeAnimation();
                    }
                    break;

                // For an unknown stage type nothing is started, so Update moves on as soon as
                // EnemyGraphic reports that it is not playing.
                default:
                    Debug.LogError(stage.StageType + " - Unexpected Stage Type");
                    break;
            }
        }
        else
        {
            EnemyGraphic enemyGraphic = Singleton<EnemyGraphic>.Instance;
            enemyGraphic.StartFleeAnimation();
        }
    }

    /// <summary>
    /// Once no story is pending and the flee animation has stopped, the after-enemy story check
    /// follows.
    /// </summary>
    private void EnemyFleeAnimation_Update()
    {
        if (!isWaitingStoryFlee)
        {
            if (!Singleton<EnemyGraphic>.Instance.IsPlaying)
            {
                this.currentState = GameController.State.CheckAfterEnemyStory;
            }
        }
    }
    #endregion

    #region EnemyDeath State

    private bool isWaitingStory;
    /// <summary>
    /// Same flow as the flee state with the death animation; pausing is blocked from here until
    /// NextEnemy_EnterState or the revive flow allows it again.
    /// </summary>
    private void EnemyDeathAnimation_EnterState()
    {
        isWaitingStory = false;

        IStage stage = DynamicSingleton<SceneLoader>.Instance.SelectedStage;
        Singleton<Settings>.Instance.pauseAllowed = false;
        if (isCurrentStage)
        {
            switch (stage.StageType)
            {
                case StageType.Normal:
                    {
                        Stage normalStage = (Stage)stage;

                        InStageStoryRepository<Stage> normalInStageStoryRepository = InStageStoryRepositoryFactory.Get();
                        List<StoryConversation> normalStoryConversations = normalInStageStoryRepository.FindByStageAndPhantomKeySequenceAndEvent(normalStage, gameContext.EnemyData.CurrentIndex + 1, StoryEvent.AFTER_BATTLE);
                        if (normalStoryConversations.Count > 0)
                        {
                            isWaitingStory = true;
                            StoryPanelNew storyPE = StoryPanelNew.Show(uiRoot, normalStoryConversations, null, null, string.Empty, false, false, 1, false, false);
                            storyPE.onFinished = () =>
                            {
                                isWaitingStory = false;

                                EnemyGraphic enemyGraphic = Singleton<EnemyGraphic>.Instance;
                                enemyGraphic.StartDeathAnimation();
                            };
                        }
                        else
                        {
                            EnemyGraphic enemyGraphic = Singleton<EnemyGraphic>.Instance;
                            enemyGraphic.StartDeathAnimation();
                        }

                        normalInStageStoryRepository.Close();
                    }
                    break;

                case StageType.SideStory:
                    {
                        SideStoryStage sideStoryStage = (SideStoryStage)stage;

                        InStageStoryRepository<SideStoryStage> sideStoryInStageStoryRepository = InStageStoryRepositoryFactory.GetSideStory();
                        List<StoryConversation> sideStoryStoryConversations = sideStoryInStageStoryRepository.FindByStageAndPhantomKeySequenceAndEvent(sideStoryStage, gameContext.EnemyData.CurrentIndex + 1, StoryEvent.AFTER_BATTLE);
                        if (sideStoryStoryConversations.Count > 0)
                        {
                            isWaitingStory = true;
                            StoryPanelNew storyPE = StoryPanelNew.Show(uiRoot, sideStoryStoryConversations, null, null, string.Empty, false, false, 1, false, false);
                            storyPE.onFinished = () =>
                            {
                                isWaitingStory = false;
                                EnemyGraphic enemyGraphic = Singleton<EnemyGraphic>.Instance;
                                enemyGraphic.StartDeathAnimation();
                            };
                        }
                        else
                        {
                            EnemyGraphic enemyGraphic = Singleton<EnemyGraphic>.Instance;
                            enemyGraphic.StartDeathAnimation();
                        }

                        sideStoryInStageStoryRepository.Close();
                    }
                    break;

                case StageType.DailyEvent:
                case StageType.SeasonEvent:
                case StageType.OneTimeEvent:
                case StageType.UnlockableEvent:
                case StageType.Debug:
                    {
                        EnemyGraphic enemyGraphic = Singleton<EnemyGraphic>.Instance;
                        enemyGraphic.StartDeathAnimation();
                    }
                    break;

                default:
                    Debug.LogError(stage.StageType + " - Unexpected Stage Type");
                    break;
            }
        }
        else
        {
            EnemyGraphic enemyGraphic = Singleton<EnemyGraphic>.Instance;
            enemyGraphic.StartDeathAnimation();
        }
    }

    /// <summary>
    /// Mirrors EnemyFleeAnimation_Update: waits for the story flag, then for the death animation to
    /// stop.
    /// </summary>
    private void EnemyDeathAnimation_Update()
    {
        if (!isWaitingStory)
        {
            if (!Singleton<EnemyGraphic>.Instance.IsPlaying)
            {
                this.currentState = GameController.State.CheckAfterEnemyStory;
            }
        }
    }
    #endregion

    #region CheckAfterEnemyStory State

    /// <summary>
    /// Turns true when the after-enemy story has finished, or at once when there is none to show;
    /// Update waits for it.
    /// </summary>
    private bool doneWaitingStory;
    /// <summary>
    /// Looks up the AFTER_ENEMY story for the enemy just beaten, using the same stage and sequence
    /// rules as the intro stories.
    /// </summary>
    private void CheckAfterEnemyStory_EnterState()
    {
        doneWaitingStory = false;

        IStage stage = DynamicSingleton<SceneLoader>.Instance.SelectedStage;
        if (isCurrentStage)
        {
            switch (stage.StageType)
            {
                case StageType.Normal:
                    {
                        Stage normalStage = (Stage)stage;

                        InStageStoryRepository<Stage> normalInStageStoryRepository = InStageStoryRepositoryFactory.Get();
                        List<StoryConversation> normalStoryConversations = normalInStageStoryRepository.FindByStageAndPhantomKeySequenceAndEvent(normalStage, gameContext.EnemyData.CurrentIndex + 1, StoryEvent.AFTER_ENEMY);
                        if (normalStoryConversations.Count > 0)
                        {
                            StoryPanelNew storyPE = StoryPanelNew.Show(uiRoot, normalStoryConversations, null, null, string.Empty, false, false, 1, false, false);
                            storyPE.onFinished = () =>
                            {
                                doneWaitingStory = true;
                            };
                        }
                        else
                        {
                            doneWaitingStory = true;
                        }

                        normalInStageStoryRepository.Close();
                    }
                    break;

                case StageType.SideStory:
                    {
                        SideStoryStage sideStoryStage = (SideStoryStage)stage;

                        InStageStoryRepository<SideStoryStage> sideStoryInStageStoryRepository = InStageStoryRepositoryFactory.GetSideStory();
                        List<StoryConversation> sideStoryStoryConversations = sideStoryInStageStoryRepository.FindByStageAndPhantomKeySequenceAndEvent(sideStoryStage, gameContext.EnemyData.CurrentIndex + 1, StoryEvent.AFTER_ENEMY);
                        if (sideStoryStoryConversations.Count > 0)
                        {
                            StoryPanelNew storyPE = StoryPanelNew.Show(uiRoot, sideStoryStoryConversations, null, null, string.Empty, false, false, 1, false, false);
                            storyPE.onFinished = () =>
                            {
                                doneWaitingStory = true;
                            };
                        }
                        else
                        {
                            doneWaitingStory = true;
                        }

                        sideStoryInStageStoryRepository.Close();
                    }
                    break;

                case StageType.DailyEvent:
                case StageType.SeasonEvent:
                case StageType.OneTimeEvent:
                case StageType.UnlockableEvent:
                case StageType.Debug:
                    doneWaitingStory = true;
                    break;

                default:
                    Debug.LogError(stage.StageType + " - Unexpected Stage Type");
                    break;
            }
        }
        else
        {
            doneWaitingStory = true;
        }
    }

    /// <summary>
    /// EnemyData has not advanced yet, so IsBoss still describes the enemy just beaten: after a
    /// boss the alternative music fades out and is cleared before NextEnemy. With no enemy left the
    /// battle ends in GameOver.
    /// </summary>
    private void CheckAfterEnemyStory_Update()
    {
        if (doneWaitingStory)
        {
            if (gameContext.EnemyData.HasNext())
            {
                if (gameContext.EnemyData.IsBoss && Singleton<BgmController>.Instance.AlternativeBgms != null)
                {
                    Singleton<BgmController>.Instance.FadeOutBgm(delegate
                    {
                        Singleton<BgmController>.Instance.AlternativeBgms = null;
                    });
                }
                this.currentState = GameController.State.NextEnemy;
            }
            else
            {
                this.currentState = GameController.State.GameOver;
            }
        }
    }
    #endregion

    #region Idle State

    /// <summary>
    /// Records Idle, snaps every view to its cell and drops any clone or partial drag; the Idle
    /// event is queued only when someone listens for it.
    /// </summary>
    private void Idle_EnterState()
    {
        gcState.currentState = GameController.State.Idle;

        this.ResetPositions();

        if (EventManager.instance.HaveListeners(Events.GameController_Idle))
        {
            EventManager.instance.QueueEvent(new BaseEvent(Events.GameController_Idle, this));
        }
    }

    /// <summary>
    /// Reached through SendStateMessage while Idle: input stops while a featuring skill runs, with
    /// the stones put back first.
    /// </summary>
    private void Idle_OnActiveFeaturingSkill()
    {
        this.ResetPositions();
        this.canControl = false;
    }

    /// <summary>
    /// Input resumes when the featuring skill finishes, again from a clean board.
    /// </summary>
    private void Idle_OnFeaturingSkillFinished()
    {
        this.ResetPositions();
        this.canControl = true;
    }

    /// <summary>
    /// Checks in priority order: enemy death, enemy flee, player death, stunned stones, then touch
    /// input. A drag hands over to Moving once it reaches movePercentToSelect of a cell: with 100
    /// pixel cells and 0.2, a 25 pixel drag gives 0.25 and switches.
    /// </summary>
    private void Idle_Update()
    {
        if (gameContext.EnemyData.IsDeath)
        {
            this.currentState = GameController.State.EnemyDeathAnimation;
            return;
        }
        else if (gameContext.EnemyData.IsFlee)
        {
            this.currentState = GameController.State.EnemyFleeAnimation;
            return;
        }

        if (gameContext.PlayerData.IsDeath)
        {
            PlayerDeathGoToGameOverState();
            return;
        }

        if (gameContext.GameData.IsStonesStun())
        {
            this.currentState = GameController.State.Stunning;
            return;
        }

        if (this.canControl)
        {
            IdleStateProcessMouseInput();
            IdleStateProcessTouchInput();
        }

        if (this.absoluteMovePercent >= this.movePercentToSelect)
        {
            this.currentState = GameController.State.Moving;
        }
    }

    /// <summary>
    /// Handler for ForceGameOver's state message; among the states here only Idle defines one.
    /// </summary>
    private void Idle_ForceGameOver()
    {
        this.currentState = GameController.State.GameOver;
    }

    #endregion

    #region AskForRevive State

    /// <summary>
    /// Called by each state that watches for player death. Call keeps the current state to come
    /// back to after AskForRevive Returns; that state then sees the player alive, or, with giveUp
    /// set, comes back here and goes to GameOver.
    /// </summary>
    private void PlayerDeathGoToGameOverState()
    {
        if (!giveUp)
        {
            Call(GameController.State.AskForRevive);
        }
        else
        {
            this.currentState = GameController.State.GameOver;
        }
    }

    /// <summary>
    /// delay holds off the revive prompt for 0.6 seconds of TimeManager time; first makes the popup
    /// open only once per entry; firstAfterBuyDiamond makes the shop outcome act only once.
    /// </summary>
    private float delay;
    private bool first;
    private bool firstAfterBuyDiamond;
    // Player Die -> Opening Windows -> Buy Diamond -> If Buy Diamond Success -> Calling Server -> Done
    //                           \___ -> Buy Dimaond Not Success -> Giving up___|
    private void AskForRevive_EnterState()
    {
        // Every flag of the revive flow is reset because the state is entered again on each later
        // death after a successful revive.
        this.delay = 0.6f;
        this.first = true;
        this.askForReviveDone = false;
        this.isBuySuccess = false;
        this.isCloseFinished = false;
        firstAfterBuyDiamond = true;
    }

    /// <summary>
    /// isBuySuccess and isCloseFinished are set by the shop's callbacks and polled in Update;
    /// askForReviveDone ends the state after a revive or after giving up.
    /// </summary>
    private bool isBuySuccess;
    private bool isCloseFinished;
    private bool askForReviveDone;
    private void AskForRevive_Update()
    {
        if (delay >= 0)
        {
            delay -= TimeManager.deltaTime;
        }
        else
        {
            if (first)
            {
                first = false;

                // Game time is paused and pausing is disabled while the prompt and the shop are
                // open; both are restored when the state ends.
                TimeManager.Pause = true;
                Singleton<Settings>.Instance.pauseAllowed = false;

                PopupWindow window = PopupWindow.Show(uiRoot, PopupWindow.Layout.OK_CANCEL, true, false, 1, false);
                window.HeaderLabel = Localization.Get("defeated");

                if (Singleton<DataInitializer>.Instance.GameContext.EnemyData.IsWorldBoss)
                {
                    window.DescriptionLabel = Localization.Get("would_you_like_to_continue_WB");
                }
                else
                {
                    window.DescriptionLabel = Localization.Get("would_you_like_to_continue");
                }
                // The buyback price is wrapped in NGUI colour markup and framed by two localized
                // strings.
                window.DescriptionLabel += "\n" + Localization.Get("diamonds_to_revive_front") + " [00C0FF]" + Player.Instance.BuyBackPrice.ToString() + "[-] " + Localization.Get("diamonds_to_revive_back");

                window.onSelected = ok =>
                {
                    if (ok)
                    {
                        // With enough diamonds the loading panel covers the screen and the revive
                        // request goes out once the popup has closed; otherwise the shop opens and
                        // Update takes over from its callbacks.
                        if (Player.Instance.Diamonds >= Player.Instance.BuyBackPrice){
	                        GameObject loadingResource = Resources.Load<GameObject>("GUI/Loading/Prefab/_Evolution Loading Panel");
	                        GameObject loading = NGUITools.AddChild(this.uiRoot, loadingResource);
	                        NGUITools.SetLayer(loading, this.uiRoot.layer);
	
	                        loadingWindow = loading.GetComponent<GUIEvolutionLoading>();
	                        loadingWindow.FadeIn(float.PositiveInfinity, false, null);
	                        window.onClosed = () =>
	                        {
	                            gameService.Revive(ReviveCallback);
	                        };
                        }else{
	                     // diamonds shop here
	                        MelodianStoneShop storeUI = MelodianStoneShop.Show(NGUITools.GetRoot(GameObject.FindWithTag("Top_UIRoot")), false);
	                        storeUI.onBuySuccess = () =>{
		                        isBuySuccess = true;
	                        };
	                        storeUI.onCloseFinished = () => {
		                        isCloseFinished = true;
	                        };
                        }
                    }
                    else
                    {
                        giveUp = true;
                        askForReviveDone = true;
                    }
                };

            }
        }
        
		// Shop outcome: a closed shop after a purchase sends the revive request once, a closed
		// shop without one gives up; firstAfterBuyDiamond keeps either from repeating on later
		// frames.
		if( isCloseFinished ){
			if( isBuySuccess ){
				if( firstAfterBuyDiamond ){
					firstAfterBuyDiamond = false;
					
					GameObject loadingResource = Resources.Load<GameObject>("GUI/Loading/Prefab/_Evolution Loading Panel");
	                GameObject loading = NGUITools.AddChild(this.uiRoot, loadingResource);
	                NGUITools.SetLayer(loading, this.uiRoot.layer);
	
	                loadingWindow = loading.GetComponent<GUIEvolutionLoading>();
	                loadingWindow.FadeIn(float.PositiveInfinity, false, null);
					gameService.Revive(ReviveCallback);
				}
			}else{
				if(firstAfterBuyDiamond){
					firstAfterBuyDiamond = false;
					giveUp = true;
		            askForReviveDone = true;
				}
			}
		}
        // Return goes back to the state that called AskForRevive, which then sees the player alive
        // or, after giving up, moves on to GameOver.
        if (askForReviveDone)
        {
            Singleton<Settings>.Instance.pauseAllowed = true;
            TimeManager.Pause = false;
            Resources.UnloadUnusedAssets();
            Return();
        }
    }

    /// <summary>
    /// A null error means the revive succeeded: health is restored and the diamond count replaced
    /// with the returned one. Otherwise a popup offers to resend the request once it closes, or to
    /// give up.
    /// </summary>
    private void ReviveCallback(string error, int diamonds)
    {
        loadingWindow.FadeOut();

        if (error == null)
        {
            gameContext.PlayerData.FullHp();
            Player.Instance.Diamonds = diamonds;
            askForReviveDone = true;
        }
        else
        {
            PopupWindow errorWindow = PopupWindow.Show(uiRoot, PopupWindow.Layout.OK_CANCEL, true, false, 1, false);
            errorWindow.onSelected = ok =>
            {
                if (ok)
                {
                    // Retry.
                    errorWindow.onClosed = () =>
                    {
                        gameService.Revive(ReviveCallback);
                    };
                }
                else
                {
                    giveUp = true;
                    askForReviveDone = true;
                }
            };
        }
    }
    #endregion

    /// <summary>
    /// Sends a state message that, among the states here, only Idle answers, through
    /// Idle_ForceGameOver.
    /// </summary>
    public void ForceGameOver()
    {
        SendStateMessage();
    }

    #region GameOver State

    /// <summary>
    /// Ends the battle: lifts a running pause and hides the menu, blocks pausing, shows victory
    /// when the player is alive and defeat otherwise, and queues GameOver with that result.
    /// </summary>
    private void GameOver_EnterState()
    {
        gcState.currentState = GameController.State.GameOver;

        if (TimeManager.Pause)
        {
            GameMenu.Hide();
            TimeManager.Pause = false;
        }

        if (Singleton<Settings>.InstanceExists)
        {
            Singleton<Settings>.Instance.pauseAllowed = false;
        }

        isWin = !this.gameContext.PlayerData.IsDeath;

        if (isWin)
        {
            NGUITools.AddChild(this.uiRoot, this.victoryUIPrefab);
        }
        else
        {
            NGUITools.AddChild(this.uiRoot, this.defeatedUIPrefab);
        }

        EventManager.instance.QueueEvent(new BaseEvent(Events.GameOver, isWin));

        this.gameOverTime = 0f;
    }

    private float gameOverTime;
    private bool isWin;
    /// <summary>
    /// Example with delays of 1 and 5 seconds: clicks are ignored for the first second, a click
    /// after that leaves the scene, and at 5 seconds it leaves without input.
    /// </summary>
    private void GameOver_Update()
    {
        this.gameOverTime += this.Timer.deltaTime;

        if (this.gameOverTime >= this.delayBeforeUseCanSkillEndGameAnimation)
        {
            if (Input.GetMouseButtonDown(0))
            {
                LoadNewSceneAfterGameOver();
            }

            if (this.gameOverTime >= this.delayBeforeNextAfterGameEnd)
            {
                LoadNewSceneAfterGameOver();
            }
        }
    }

    /// <summary>
    /// A win leads to the summary scene; a loss leads to the world boss summary for world bosses
    /// and to the main map for every other enemy.
    /// </summary>
    private void LoadNewSceneAfterGameOver()
    {
        if (isWin)
        {
            DynamicSingleton<SceneLoader>.Instance.LoadSummaryScene();
        }
        else
        {
            var enemyData = gameContext.EnemyData;

            if (!enemyData.IsWorldBoss)
            {
                DynamicSingleton<SceneLoader>.Instance.LoadMainMapScene();
            }
            else
            {
                DynamicSingleton<SceneLoader>.Instance.LoadWorldBossSummaryScene();
            }
        }
    }

    #endregion

    /// <summary>
    /// Frame-time source read by the drag, scroll, fit, wait and GameOver states.
    /// </summary>
    public ITimer Timer
    {
        get { return this.timer; }
        set { this.timer = value; }
    }

    /// <summary>
    /// The same object that HandleEvent stored in the GameContext; assigning a new one here changes
    /// only this field, not the context's copy.
    /// </summary>
    public GameControllerState gameControllerState
    {
        get { return this.gcState; }
        set { this.gcState = value; }
    }

    private bool mouseStarted = false;

    /// <summary>
    /// Lets other code snap the current drag to whole cells as if the finger had been released.
    /// </summary>
    public void StartFitting()
    {
        this.currentState = GameController.State.Fitting;
    }

    private bool IsMovingRow()
    {
        return this.movingRow >= 0;
    }

    private bool IsMovingColumn()
    {
        return this.movingColumn >= 0;
    }

    /// <summary>
    /// Copies a row of views so Fitting_ExitState can rewrite that row of the array without reading
    /// entries it has already overwritten.
    /// </summary>
    private StoneBehaviour[] GetRow(int index)
    {
        StoneBehaviour[] stones = new StoneBehaviour[this.columns];

        for (int j = 0; j < columns; j++)
        {
            stones[j] = this.stones[index, j];
        }

        return stones;
    }

    /// <summary>
    /// Column copy for the same reason as GetRow.
    /// </summary>
    private StoneBehaviour[] GetColumn(int index)
    {
        StoneBehaviour[] stones = new StoneBehaviour[this.rows];

        for (int j = 0; j < rows; j++)
        {
            stones[j] = this.stones[j, index];
        }

        return stones;
    }

    /// <summary>
    /// Cancels any drag: clears the touch flags and move counters, puts every view on its cell at
    /// full visibility, pools the clone and queues Stones_ResetPosition when anyone listens. Every
    /// cell must hold a view.
    /// </summary>
    public void ResetPositions()
    {
        touchStarted = false;
        mouseStarted = false;
        this.absoluteMovePercent = 0f;
        this.screenMove = 0;
        this.movingRow = -1;
        this.movingColumn = -1;
        this.moveUnits = 0;
        this.fittingForwardOnly = false;

        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < columns; j++)
            {
                var stone = this.stones[i, j];
                stone.cachedTransfrom.position = this.positions[i, j];
                stone.FullAppear();
            }
        }

        if (this.outerStone != null)
        {
            ObjectPool.instance.PoolObject(this.outerStone.gameObject);
            this.outerStone = null;
        }

        if (EventManager.instance.HaveListeners(Events.Stones_ResetPosition))
        {
            EventManager.instance.QueueEvent(new BaseEvent(Events.Stones_ResetPosition, this));
        }
    }

    /// <summary>
    /// Input filters applied by MoveRow and MoveColumn in ascending key order, each one receiving
    /// the previous one's output.
    /// </summary>
    private SortedList<int, InputManipulation> inputManipulationSkills = new SortedList<int, InputManipulation>();
    public SortedList<int, InputManipulation> InputManipulationSkills
    {
        get { return this.inputManipulationSkills; }
        set { this.inputManipulationSkills = value; }
    }

    // return the row moved absolutely Percent.
    // 1.67 ~= 20 / 12
    // the row moved 1.67 unit to left, or 3.34 unit to right.
    public float MoveRow(int index, float screenLength)
    {
        // Each call adds a screen-pixel delta to screenMove and lays out the whole row for the new
        // total; the filters run first and may replace the delta.
        foreach (var skill in this.inputManipulationSkills.Values)
        {
            screenLength = skill.ManipulateInput(index, screenLength, true, false);
        }

        this.screenMove += screenLength;

        float dir = this.screenMove > 0 ? 1 : -1;

        // A total of exactly zero returns before movingRow is set, so a drag that nets to zero
        // does not claim the row.
        if (this.screenMove == 0)
        {
            return 0;
        }

        this.movingRow = index;

        float abs = Mathf.Abs(this.screenMove);

        // Example with 100 pixel cells and four columns: screenMove +230 gives 2.3 cells,
        // moveUnits 2, a surplus of 30 pixels and appearPercent 0.3.
        absoluteMovePercent = abs / screenHorizontalMoveUnitSize;

        var moveUnits = Mathf.FloorToInt(absoluteMovePercent);

        float surplus = abs - moveUnits * screenHorizontalMoveUnitSize;

        float appearPercent = surplus / screenHorizontalMoveUnitSize;

        // The world step comes from the row's own cell spacing, so narrower upper rows move a
        // shorter world distance per cell.
        var unitLength = this.positions[index, 1].x - this.positions[index, 0].x;
        var surplusLength = unitLength * appearPercent;

        var outerPosition = Vector2.zero;
        StoneBehaviour outerStoneBehaviour = null;

        // The clone shows the stone wrapping round to the trailing edge: moving right it is the
        // one pushed past the right end, in the example stones[index, 4 - (2 + 1)], column 1,
        // placed left of column 0 and moved right by 0.3 of a cell.
        if (dir > 0)
        {
            outerPosition = this.leftOuterPositions[index];
            outerStoneBehaviour = this.stones[index, columns - (moveUnits % columns + 1)];
        }
        else
        {
            outerPosition = this.rightOuterPositions[index];
            outerStoneBehaviour = this.stones[index, moveUnits % columns];
        }

        outerPosition.x += (surplusLength * dir);

        // The clone is kept while it shows the same type and level, and replaced through the pool
        // otherwise.
        if (this.outerStone != null)
        {
            if (this.outerStone.Type == outerStoneBehaviour.Type && this.outerStone.Level == outerStoneBehaviour.Level)
            {
                this.outerStone.cachedTransfrom.position = outerPosition;
            }
            else
            {
                ObjectPool.instance.PoolObject(this.outerStone.gameObject);
                this.outerStone = outerStoneBehaviour.Clone(outerPosition, outerStoneBehaviour.cachedTransfrom.localScale);
            }
        }
        else
        {
            this.outerStone = outerStoneBehaviour.Clone(outerPosition, outerStoneBehaviour.cachedTransfrom.localScale);
        }

        this.outerStone.AppearPercent = appearPercent;

        // Each stone goes to its cell shifted by moveUnits, then on by the surplus; in the example
        // column 0 lands on 2, column 1 on 3, column 2 on 0 and column 3 on 1.
        for (int i = 0; i < columns; i++)
        {
            int newIndex = CalculateNewIndex(i, (int)dir * moveUnits, columns);

            var position = this.positions[index, newIndex];

            position.x += (surplusLength * dir);

            var stone = this.stones[index, i];
            stone.cachedTransfrom.position = position;

            stone.isHead = false;

            // The head is the stone at the leading end, cut off as the clone appears: in the
            // example column 1 is the head with AppearPercent 0.7 and its clone shows 0.3, one
            // cell between them. While Fitting, the leading side follows fittingDirection instead
            // of the sign of screenMove.
            bool dirGreaterThanZero = base.currentState.Equals(GameController.State.Fitting) ? this.fittingDirection > 0 : this.screenMove > 0;

            if (dirGreaterThanZero)
            {
                if (newIndex == columns - 1)
                {
                    stone.isHead = true;
                }
            }
            else
            {
                if (newIndex == 0)
                {
                    stone.isHead = true;
                }
            }

            if (stone.isHead)
            {
                stone.AppearPercent = 1 - appearPercent;
            }
            else
            {
                stone.FullAppear();
            }
        }

        return this.absoluteMovePercent;
    }

    // return the column moved absolutely Percent.
    // 2.12 ~= 63 / 35
    // the column moved 2.12 unit to top, or 0.12 unit to bottom.
    public float MoveColumn(int index, float screenLength)
    {
        // Vertical form of MoveRow: positive screen movement pushes stones up, the top stones wrap
        // round to the bottom and the clone enters from lowerOuterPositions, with
        // worldVerticalMoveUnitSize as the step on every row.
        foreach (var skill in this.inputManipulationSkills.Values)
        {
            screenLength = skill.ManipulateInput(index, screenLength, false, true);
        }

        this.screenMove += screenLength;

        float dir = this.screenMove > 0 ? 1 : -1;

        if (this.screenMove == 0)
        {
            return 0;
        }

        this.movingColumn = index;

        float abs = Mathf.Abs(this.screenMove);

        absoluteMovePercent = abs / screenVerticalMoveUnitSize;

        var moveUnits = Mathf.FloorToInt(absoluteMovePercent);

        float surplus = abs - moveUnits * screenVerticalMoveUnitSize;
        float appearPercent = surplus / screenVerticalMoveUnitSize;

        var unitLength = this.worldVerticalMoveUnitSize;
        var surplusLength = unitLength * appearPercent;

        var outerPosition = Vector2.zero;
        StoneBehaviour outerStoneBehaviour = null;

        if (dir > 0)
        {
            outerPosition = this.lowerOuterPositions[index];
            // Moving up with moveUnits 0 and five rows the clone shows stones[4, index], the top
            // stone; moving down it shows stones[moveUnits % rows, index], starting from the
            // bottom one.
            outerStoneBehaviour = this.stones[rows - (moveUnits % rows + 1), index];
        }
        else
        {
            outerPosition = this.upperOuterPositions[index];
            outerStoneBehaviour = this.stones[moveUnits % rows, index];
        }

        outerPosition.y += (surplusLength * dir);

        if (this.outerStone != null)
        {
            if (this.outerStone.Type == outerStoneBehaviour.Type && this.outerStone.Level == outerStoneBehaviour.Level)
            {
                this.outerStone.cachedTransfrom.position = outerPosition;
            }
            else
            {
                ObjectPool.instance.PoolObject(this.outerStone.gameObject);
                this.outerStone = outerStoneBehaviour.Clone(outerPosition, outerStoneBehaviour.cachedTransfrom.localScale);
            }
        }
        else
        {
            this.outerStone = outerStoneBehaviour.Clone(outerPosition, outerStoneBehaviour.cachedTransfrom.localScale);
        }

        this.outerStone.AppearPercent = appearPercent;

        for (int i = 0; i < rows; i++)
        {
            int newIndex = CalculateNewIndex(i, (int)dir * moveUnits, rows);

            var position = this.positions[newIndex, index];
            position.y += (surplusLength * dir);

            var stone = this.stones[i, index];
            stone.cachedTransfrom.position = position;
            stone.isHead = false;

            bool dirGreaterThanZero = base.currentState.Equals(GameController.State.Fitting) ? this.fittingDirection == 1 : dir > 0;

            if (dirGreaterThanZero)
            {
                if (newIndex == rows - 1)
                {
                    stone.isHead = true;
                }
            }
            else
            {
                if (newIndex == 0)
                {
                    stone.isHead = true;
                }
            }

            if (stone.isHead)
            {
                stone.AppearPercent = 1 - appearPercent;
            }
            else
            {
                stone.FullAppear();
            }
        }

        return this.absoluteMovePercent;
    }

    /// <summary>
    /// The C# remainder keeps the sign of the dividend, so negative results are shifted up: old 1,
    /// moved -3 and total 4 give -2, then 2.
    /// </summary>
    private int CalculateNewIndex(int oldIndex, int movedUnits, int totalUnits)
    {
        int i = (oldIndex + movedUnits) % totalUnits;
        return i >= 0 ? i : i + totalUnits;
    }

    /// <summary>
    /// True only when the screen point is inside the board's vertical band and the row-relative
    /// column lookup succeeds.
    /// </summary>
    bool TouchToBothIndex(Vector3 touchPosition, out int rowIndex, out int columnIndex)
    {
        columnIndex = -1;

        if (TouchToRowIndex(touchPosition, out rowIndex))
        {
            if (TouchToColumnIndex(touchPosition, out columnIndex))
            {
                return true;
            }
        }

        return false;
    }

    void setRowIndex(Vector3 touchPosition, out int rowIndex)
    {
        Vector3 worldPosition = this.gameCamera.ScreenToWorldPoint(touchPosition);
        rowIndex = -1;

        if (worldPosition.y >= this.bottomLeft.y && worldPosition.y <= this.topLeft.y)
        {
            float dist = worldPosition.y - this.bottomLeft.y;

            rowIndex = Mathf.FloorToInt(dist / this.worldVerticalMoveUnitSize);

            if (rowIndex > 5)
            {
                rowIndex = 5;
            }
        }
    }

    /// <summary>
    /// Same lookup as TouchToColumnIndex, leaving -1 when it does not succeed.
    /// </summary>
    void setColumnIndex(Vector3 touchPosition, out int columnIndex)
    {
        columnIndex = -1;
        int rowIndex;
        if (TouchToRowIndex(touchPosition, out rowIndex))
        {
            Vector3 worldPosition = this.gameCamera.ScreenToWorldPoint(touchPosition);

            if (this.boxWidths.Length == rowIndex)
            {
                rowIndex--;
            }

            var boxWidth = this.boxWidths[rowIndex];
            var left = this.leftBounds[rowIndex];

            if (worldPosition.x >= this.bottomLeft.x && worldPosition.x <= this.bottomRight.x)
            {
                float dist = worldPosition.x - left;

                columnIndex = Mathf.FloorToInt(dist / boxWidth);
                columnIndex = columnIndex < columns ? columnIndex < 0 ? 0 : columnIndex : columns - 1;
            }
        }
    }

    /// <summary>
    /// Row bands are equal in world height, counted up from the bottom edge. A point exactly on the
    /// top edge gives rows, one past the last row, which the column lookups step back from.
    /// </summary>
    public bool TouchToRowIndex(Vector3 touchPosition, out int rowIndex)
    {
        Vector3 worldPosition = this.gameCamera.ScreenToWorldPoint(touchPosition);
        rowIndex = -1;

        if (worldPosition.y >= this.bottomLeft.y && worldPosition.y <= this.topLeft.y)
        {
            float dist = worldPosition.y - this.bottomLeft.y;

            rowIndex = Mathf.FloorToInt(dist / this.worldVerticalMoveUnitSize);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Uses the touched row's left bound and box width, so the same x can fall in different columns
    /// on different rows. The x gate spans the bottom edge and the index is clamped to
    /// 0..columns-1: in the Init example, row 4 at x 1.9 gives floor(3.4 / 0.75) = 4, clamped to 3.
    /// </summary>
    public bool TouchToColumnIndex(Vector3 touchPosition, out int columnIndex)
    {
        columnIndex = -1;
        int rowIndex;
        if (TouchToRowIndex(touchPosition, out rowIndex))
        {
            Vector3 worldPosition = this.gameCamera.ScreenToWorldPoint(touchPosition);

            if (this.boxWidths.Length == rowIndex)
            {
                rowIndex--;
            }

            var boxWidth = this.boxWidths[rowIndex];
            var left = this.leftBounds[rowIndex];

            if (worldPosition.x >= this.bottomLeft.x && worldPosition.x <= this.bottomRight.x)
            {
                float dist = worldPosition.x - left;

                columnIndex = Mathf.FloorToInt(dist / boxWidth);
                columnIndex = columnIndex < columns ? columnIndex < 0 ? 0 : columnIndex : columns - 1;

                return true;
            }
        }

        return false;
    }

    #region Scrolling State

    /// <summary>
    /// Fling speed in screen pixels per second, signed like the drag; set when a drag is released
    /// and worn down in Scrolling_Update.
    /// </summary>
    private float scrollVelocity;

    /// <summary>
    /// Scrolling always ends in Fitting, which then rounds up so the line keeps going in its
    /// direction.
    /// </summary>
    private void Scrolling_EnterState()
    {
        this.fittingForwardOnly = true;
    }

    /// <summary>
    /// Any new press takes the drag back to Moving. Otherwise the speed loses scrollingFriction
    /// each frame and drops to zero once within one step: 900 with friction 50 becomes 850, then
    /// 800, and so on. A speed of zero hands over to Fitting.
    /// </summary>
    private void Scrolling_Update()
    {
        if (gameContext.PlayerData.IsDeath)
        {
            PlayerDeathGoToGameOverState();
            return;
        }

        if (TouchInterruptedScrolling())
        {
            this.currentState = GameController.State.Moving;
            return;
        }

        if (MouseInterruptedScrolling())
        {
            this.currentState = GameController.State.Moving;
            return;
        }

        if (this.scrollVelocity != 0)
        {
            if (IsMovingRow())
            {
                if (Mathf.Abs(this.scrollVelocity) > this.scrollingFriction)
                {
                    if (this.scrollVelocity > 0)
                    {
                        this.scrollVelocity -= this.scrollingFriction;
                    }
                    else
                    {
                        this.scrollVelocity += this.scrollingFriction;
                    }
                }
                else
                {
                    this.scrollVelocity = 0;
                }

                MoveRow(this.movingRow, this.scrollVelocity * this.timer.deltaTime);
            }
            else
            {
                if (Mathf.Abs(this.scrollVelocity) > this.scrollingFriction)
                {
                    if (this.scrollVelocity > 0)
                    {
                        this.scrollVelocity -= this.scrollingFriction;
                    }
                    else
                    {
                        this.scrollVelocity += this.scrollingFriction;
                    }
                }
                else
                {
                    this.scrollVelocity = 0;
                }

                MoveColumn(this.movingColumn, this.scrollVelocity * this.timer.deltaTime);
            }
        }
        else
        {
            this.currentState = GameController.State.Fitting;
        }
    }

    #endregion

    #region AnimationPlayAndNoInput State

    /// <summary>
    /// Holds input while another animation plays; code outside this state must clear
    /// IsGumAnimationPlay for it to end.
    /// </summary>
    private void AnimationPlayAndNoInput_EnterState()
    {
        isGumAnimationPlay = true;
        gcState.currentState = GameController.State.AnimationPlayAndNoInput;
    }

    /// <summary>
    /// When the animation destroyed nothing, absoluteMovePercent is zeroed so Fitting rounds to
    /// zero cells and ResetPositions puts the line back where it started.
    /// </summary>
    private void AnimationPlayAndNoInput_Update()
    {
        if (!isGumAnimationPlay)
        {
            if (!didGumDestroy)
            {
                this.absoluteMovePercent = 0f;
            }

            this.currentState = GameController.State.Fitting;
        }
    }

    #endregion

    #region Moving State

    /// <summary>
    /// Moving only follows the finger; Fitting, Scrolling or AnimationPlayAndNoInput follow from
    /// the input handlers when the press ends.
    /// </summary>
    private void Moving_Update()
    {
        if (gameContext.PlayerData.IsDeath)
        {
            PlayerDeathGoToGameOverState();
            return;
        }

        if (gameContext.GameData.IsStonesStun())
        {
            this.currentState = GameController.State.Stunning;
            return;
        }

        if (this.canControl)
        {
            MovingStateProcessMouseInput();
            MovingStateProcessTouchInput();
        }
    }
    #endregion

    /// <summary>
    /// Seconds the current press has grown its row and column; the shrink coroutines start from it
    /// and resetAllStones sets it back to 0.
    /// </summary>
    private float timerStoneExpand;
    public int InitialCIndex
    {
        get { return initialCIndex; }
    }
    public int InitialRIndex
    {
        get { return initialRIndex; }
    }

    /// <summary>
    /// Plays the expansion curve backwards over the pressed row and column: the start time is
    /// min(held, timeToExpandStoneSize) times scaleTimeToShrinkStoneSize, counted down with
    /// Time.deltaTime. Example: 0.4 seconds held with 0.25 and 0.5 starts at 0.125, reading the
    /// curve from about 0.5 down to 0.
    /// </summary>
    IEnumerator SetShrinkStoneToDefaultBoth(float timerStoneExpand, int rowIndex, int columnIndex)
    {
        if (timerStoneExpand > timeToExpandStoneSize)
        {
            timerStoneExpand = timeToExpandStoneSize;
        }
        var shrinkTime = timerStoneExpand * scaleTimeToShrinkStoneSize;
        while (shrinkTime >= 0)
        {
            shrinkTime -= Time.deltaTime;
            var tempScale = animationCurveExpandStones.Evaluate(shrinkTime * scaleTimerAndCurveTime);
            for (int i = 0; i < rows; i++)
            {
                var stone = stones[i, columnIndex];
                var tempExtraSize = expandStoneSize - defaultScale[i];
                stone.cachedTransfrom.localScale = new Vector3(defaultScale[i].x + tempExtraSize.x * tempScale, defaultScale[i].y + tempExtraSize.y * tempScale, defaultScale[i].z + tempExtraSize.z * tempScale);
            }
            for (int i = 0; i < columns; i++)
            {
                var stone = stones[rowIndex, i];
                var tempExtraSize = expandStoneSize - defaultScale[rowIndex];
                stone.cachedTransfrom.localScale = new Vector3(defaultScale[rowIndex].x + tempExtraSize.x * tempScale, defaultScale[rowIndex].y + tempExtraSize.y * tempScale, defaultScale[rowIndex].z + tempExtraSize.z * tempScale);
            }
            yield return null;
        }
    }

    /// <summary>
    /// Shrinks the pressed row except the crossing cell, which stays grown with the column that
    /// keeps moving.
    /// </summary>
    IEnumerator SetShrinkStoneToDefaultRow(float timerStoneExpand, int rowIndex, int columnIndex)
    {
        if (timerStoneExpand > timeToExpandStoneSize)
        {
            timerStoneExpand = timeToExpandStoneSize;
        }
        var shrinkTime = timerStoneExpand * scaleTimeToShrinkStoneSize;
        while (shrinkTime >= 0)
        {
            shrinkTime -= Time.deltaTime;
            var tempScale = animationCurveExpandStones.Evaluate(shrinkTime * scaleTimerAndCurveTime);
            for (int i = 0; i < columns; i++)
            {
                if (i != columnIndex)
                {
                    var stone = stones[rowIndex, i];
                    var tempExtraSize = expandStoneSize - defaultScale[rowIndex];
                    stone.cachedTransfrom.localScale = new Vector3(defaultScale[rowIndex].x + tempExtraSize.x * tempScale, defaultScale[rowIndex].y + tempExtraSize.y * tempScale, defaultScale[rowIndex].z + tempExtraSize.z * tempScale);
                }
            }
            yield return null;
        }
    }

    /// <summary>
    /// Shrinks the pressed column except the crossing cell; MovingStateProcessTouchInput starts it
    /// when a row drag takes over.
    /// </summary>
    IEnumerator SetShrinkStoneToDefaultColumn(float timerStoneExpand, int rowIndex, int columnIndex)
    {
        if (timerStoneExpand > timeToExpandStoneSize)
        {
            timerStoneExpand = timeToExpandStoneSize;
        }
        var shrinkTime = timerStoneExpand * scaleTimeToShrinkStoneSize;
        while (shrinkTime >= 0)
        {
            shrinkTime -= Time.deltaTime;
            var tempScale = animationCurveExpandStones.Evaluate(shrinkTime * scaleTimerAndCurveTime);
            for (int i = 0; i < rows; i++)
            {
                if (i != rowIndex)
                {
                    var stone = stones[i, columnIndex];
                    var tempExtraSize = expandStoneSize - defaultScale[i];
                    stone.cachedTransfrom.localScale = new Vector3(defaultScale[i].x + tempExtraSize.x * tempScale, defaultScale[i].y + tempExtraSize.y * tempScale, defaultScale[i].z + tempExtraSize.z * tempScale);
                }
            }
            yield return null;
        }
    }

    IEnumerator SetShrinkStoneToDefaultAllColumn(float timerStoneExpand, int columnIndex)
    {
        if (timerStoneExpand > timeToExpandStoneSize)
        {
            timerStoneExpand = timeToExpandStoneSize;
        }
        var shrinkTime = timerStoneExpand * scaleTimeToShrinkStoneSize;
        while (shrinkTime >= 0)
        {
            shrinkTime -= Time.deltaTime;
            var tempScale = animationCurveExpandStones.Evaluate(shrinkTime * scaleTimerAndCurveTime);
            for (int i = 0; i < rows; i++)
            {
                var stone = stones[i, columnIndex];
                var tempExtraSize = expandStoneSize - defaultScale[i];
                stone.cachedTransfrom.localScale = new Vector3(defaultScale[i].x + tempExtraSize.x * tempScale, defaultScale[i].y + tempExtraSize.y * tempScale, defaultScale[i].z + tempExtraSize.z * tempScale);
            }
            yield return null;
        }
    }
    IEnumerator SetShrinkStoneToDefaultAllRow(float timerStoneExpand, int rowIndex)
    {
        if (timerStoneExpand > timeToExpandStoneSize)
        {
            timerStoneExpand = timeToExpandStoneSize;
        }
        var shrinkTime = timerStoneExpand * scaleTimeToShrinkStoneSize;
        while (shrinkTime >= 0)
        {
            shrinkTime -= Time.deltaTime;
            var tempScale = animationCurveExpandStones.Evaluate(shrinkTime * scaleTimerAndCurveTime);
            for (int i = 0; i < columns; i++)
            {
                var stone = stones[rowIndex, i];
                var tempExtraSize = expandStoneSize - defaultScale[rowIndex];
                stone.cachedTransfrom.localScale = new Vector3(defaultScale[rowIndex].x + tempExtraSize.x * tempScale, defaultScale[rowIndex].y + tempExtraSize.y * tempScale, defaultScale[rowIndex].z + tempExtraSize.z * tempScale);
            }
            yield return null;
        }
    }

    void setDefaultStoneSizeBoth(int rowIndex, int columnIndex)
    {
        for (int i = 0; i < rows; i++)
        {
            var stone = stones[i, columnIndex];
            stone.cachedTransfrom.localScale = defaultScale[i];
        }
        for (int i = 0; i < columns; i++)
        {
            var stone = stones[rowIndex, i];
            stone.cachedTransfrom.localScale = defaultScale[rowIndex];
        }
    }

    void setDefaultStoneSizeRow(int rowIndex, int columnIndex)
    {
        for (int i = 0; i < columns; i++)
        {
            if (i != columnIndex)
            {
                var stone = stones[rowIndex, i];
                stone.cachedTransfrom.localScale = defaultScale[rowIndex];
            }
        }
    }

    void setDefaultStoneSizeColumn(int columnIndex, int rowIndex)
    {
        for (int i = 0; i < rows; i++)
        {
            if (i != rowIndex)
            {
                var stone = stones[i, columnIndex];
                stone.cachedTransfrom.localScale = defaultScale[i];
            }
        }
    }

    /// <summary>
    /// Scales the pressed row and column between each row's default scale and expandStoneSize by
    /// the curve value at the current hold time; a curve value of 1 reaches expandStoneSize.
    /// </summary>
    void expandStoneSizeBoth(int rowIndex, int columnIndex)
    {
        var tempScale = animationCurveExpandStones.Evaluate(timerStoneExpand * scaleTimerAndCurveTime);
        for (int i = 0; i < rows; i++)
        {
            var tempExtraSize = expandStoneSize - defaultScale[i];
            var stone = stones[i, columnIndex];
            stone.cachedTransfrom.localScale = new Vector3(defaultScale[i].x + tempExtraSize.x * tempScale, defaultScale[i].y + tempExtraSize.y * tempScale, defaultScale[i].z + tempExtraSize.z * tempScale);
        }
        for (int i = 0; i < columns; i++)
        {
            var tempExtraSize = expandStoneSize - defaultScale[rowIndex];
            var stone = stones[rowIndex, i];
            stone.cachedTransfrom.localScale = new Vector3(defaultScale[rowIndex].x + tempExtraSize.x * tempScale, defaultScale[rowIndex].y + tempExtraSize.y * tempScale, defaultScale[rowIndex].z + tempExtraSize.z * tempScale);
        }
    }

    /// <summary>
    /// Row-only growth, used while a row is being dragged.
    /// </summary>
    void expandStoneSizeRow(int rowIndex)
    {
        var tempScale = animationCurveExpandStones.Evaluate(timerStoneExpand * scaleTimerAndCurveTime);
        for (int i = 0; i < columns; i++)
        {
            var tempExtraSize = expandStoneSize - defaultScale[rowIndex];
            var stone = stones[rowIndex, i];
            stone.cachedTransfrom.localScale = new Vector3(defaultScale[rowIndex].x + tempExtraSize.x * tempScale, defaultScale[rowIndex].y + tempExtraSize.y * tempScale, defaultScale[rowIndex].z + tempExtraSize.z * tempScale);
        }
    }

    /// <summary>
    /// Column-only growth, used while a column is being dragged.
    /// </summary>
    void expandStoneSizeColumn(int columnIndex)
    {
        var tempScale = animationCurveExpandStones.Evaluate(timerStoneExpand * scaleTimerAndCurveTime);
        for (int i = 0; i < rows; i++)
        {
            var tempExtraSize = expandStoneSize - defaultScale[i];
            var stone = stones[i, columnIndex];
            stone.cachedTransfrom.localScale = new Vector3(defaultScale[i].x + tempExtraSize.x * tempScale, defaultScale[i].y + tempExtraSize.y * tempScale, defaultScale[i].z + tempExtraSize.z * tempScale);
        }
    }

    /// <summary>
    /// Screen point of the previous input frame; every drag delta is measured against it.
    /// </summary>
    private Vector3 lastPosition;
    /// <summary>
    /// firstUpdateFirstTouch fixes the pressed cell once per press; the two moving flags make the
    /// moving events and the cross-line shrink happen once per drag. resetAllStones sets them back.
    /// </summary>
    private bool firstUpdateFirstTouch = true;
    private bool firstUpdateMovingRow = true;
    private bool firstUpdateMovingColumn = true;
    /// <summary>
    /// Set when the first drag targets a locked line; Moving then ignores any further movement of
    /// that line.
    /// </summary>
    bool isLockStateColumn = false;
    bool isLockStateRow = false;
    /// <summary>
    /// Maps curve time 0..1 to the share of the gap between each row's default scale and
    /// expandStoneSize.
    /// </summary>
    public AnimationCurve animationCurveExpandStones;
    public Vector3 expandStoneSize;
    public float timeToExpandStoneSize;
    public float scaleTimeToShrinkStoneSize;
    float scaleTimerAndCurveTime;
    /// <summary>
    /// Cell under the first frame of the press; the drag always moves this row or column even if
    /// the finger leaves it.
    /// </summary>
    int initialRIndex;
    int initialCIndex;

    /// <summary>
    /// Ends a press. A moving line flings, waits for an animation or snaps; with nothing moving the
    /// board is reset. Touch_State_End carries true for a row, false for a column and null when
    /// nothing moved, and the highlight always shrinks back.
    /// </summary>
    private void resetAllStones()
    {
        if (IsMovingRow() || IsMovingColumn())
        {
            // Input.mousePosition stands in for the finger here, as Unity moves it with the first
            // touch by default; the release speed is the last frame's movement over that frame's
            // time.
            float moveValue = IsMovingRow() ? Input.mousePosition.x - lastPosition.x : Input.mousePosition.y - lastPosition.y;
            float velocity = moveValue / this.timer.deltaTime;
            // A release that moved at least 10 pixels in its last frame flings with its sign kept
            // under the cap: 30 pixels in 0.02 seconds is 1500 per second, cut to a
            // maxScrollVelocity of 1200. The size check also keeps absVelocity from being zero in
            // the division below.
            if (this.scrollable && Mathf.Abs(moveValue) >= 10)
            {
                float absVelocity = Mathf.Abs(velocity);

                scrollVelocity = absVelocity > maxScrollVelocity ? maxScrollVelocity : absVelocity;
                scrollVelocity *= velocity / absVelocity;
                this.currentState = GameController.State.Scrolling;
            }
            else if (isRowOrColumnSticky == true || isGumAnimationPlay == true)
            {
                this.currentState = GameController.State.AnimationPlayAndNoInput;
            }
            else
            {
                this.currentState = GameController.State.Fitting;
            }

            firstUpdateMovingRow = true;
            firstUpdateMovingColumn = true;
            if (IsMovingRow() == true)
            {
                EventManager.instance.TriggerEvent(new BaseEvent(Events.Touch_State_End, true));
            }
            else
            {
                EventManager.instance.TriggerEvent(new BaseEvent(Events.Touch_State_End, false));
            }
        }
        else
        {
            this.ResetPositions();
            EventManager.instance.TriggerEvent(new BaseEvent(Events.Touch_State_End, null));
        }
        // The highlight shrinks back on every release, from however far it had grown.
        StartCoroutine(SetShrinkStoneToDefaultBoth(timerStoneExpand, initialRIndex, initialCIndex));
        timerStoneExpand = 0;
        firstUpdateFirstTouch = true;
        isLockStateRow = false;
        isLockStateColumn = false;

    }

    private void IdleStateProcessMouseInput()
    {
    }

    private void MovingStateProcessMouseInput()
    {
    }

    /// <summary>
    /// A mouse press with no touches also stops a fling, and records the press point as the new
    /// origin.
    /// </summary>
    private bool MouseInterruptedScrolling()
    {
        if (Input.mousePresent)
        {
            if (Input.touches.Length == 0)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    this.lastPosition = Input.mousePosition;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Handles one finger while Idle or Stunned. The first frame only records lastPosition; later
    /// frames grow the pressed row and column, then move the row for mostly horizontal motion or
    /// the column for mostly vertical motion. Lifting the finger, or going to zero or several
    /// touches, ends the press through resetAllStones.
    /// </summary>
    void IdleStateProcessTouchInput()
    {
        if (this.mouseStarted)
        {
            return;
        }

        if (Input.touches.Length == 1)
        {
            var touch = Input.GetTouch(0);

            switch (touch.phase)
            {
                case TouchPhase.Began:
                case TouchPhase.Moved:
                case TouchPhase.Stationary:
                    {

                        if (!touchStarted)
                        {
                            touchStarted = true;
                            this.lastPosition = touch.position;
                        }
                        else
                        {
                            Vector2 touchDelta = touch.position - (Vector2)this.lastPosition;

                            int rowIndex;
                            int columnIndex;

                            // The first frame inside the board fixes the pressed cell and queues
                            // Touch_State at its 3D position; growth stops once the hold passes
                            // timeToExpandStoneSize.
                            if (timerStoneExpand <= timeToExpandStoneSize)
                            {
                                if (TouchToBothIndex(Input.mousePosition, out rowIndex, out columnIndex))
                                {
                                    if (firstUpdateFirstTouch)
                                    {
                                        firstUpdateFirstTouch = false;
                                        setRowIndex(Input.mousePosition, out initialRIndex);
                                        setColumnIndex(Input.mousePosition, out initialCIndex);
                                        EventManager.instance.QueueEvent(new BaseEvent(Events.Touch_State, this.GetPosition3d(initialRIndex, initialCIndex)));
                                    }

                                    if (!gameContext.GameData.IsStonesStun())
                                    {
                                        if (TouchToBothIndex(Input.mousePosition, out rowIndex, out columnIndex))
                                        {
                                            expandStoneSizeBoth(initialRIndex, initialCIndex);
                                            this.timerStoneExpand += Time.deltaTime;
                                        }
                                    }
                                }
                            }

                            if (!gameContext.GameData.IsStonesStun())
                            {
                                if (touchDelta.sqrMagnitude > 0)
                                {
                                    if (Mathf.Abs(touchDelta.x) > Mathf.Abs(touchDelta.y))
                                    {
                                        // Turning from a column drag to a row drag discards the
                                        // column's progress and restarts from this frame;
                                        // ResetPositions clears touchStarted, so it is set again
                                        // here.
                                        if (IsMovingColumn())
                                        {
                                            ResetPositions();
                                            this.touchStarted = true;
                                            this.lastPosition = touch.position;
                                        }

                                        if (TouchToRowIndex(Input.mousePosition, out rowIndex))
                                        {
                                            var valueMove = touchDelta.x;

                                            // A locked row may shift only up to the select
                                            // threshold, so it never reaches Moving: with 100
                                            // pixel cells and 0.3, a screenMove of 25 plus a delta
                                            // of 8 gives 33, and that frame's input becomes 0.
                                            if (gameContext.GameData.IsRowLocked(initialRIndex))
                                            {
                                                this.isLockStateRow = true;

                                                var tempAbsScreen = Mathf.Abs(this.screenMove + touchDelta.x);
                                                if (this.isReverse)
                                                {
                                                    tempAbsScreen = Mathf.Abs(this.screenMove * -1.0f + touchDelta.x);
                                                }
                                                var tempVec = this.screenHorizontalMoveUnitSize * this.movePercentToSelect;
                                                if (tempAbsScreen >= tempVec)
                                                {
                                                    valueMove = 0;
                                                }
                                            }
                                            else
                                            {
                                                this.isLockStateRow = false;
                                            }

                                            // The pressed row moves, not the one under the finger
                                            // now; the row check only requires the finger to stay
                                            // within the board's height.
                                            MoveRow(initialRIndex, valueMove);
                                        }
                                    }
                                    else
                                    {
                                        if (IsMovingRow())
                                        {
                                            ResetPositions();
                                            this.touchStarted = true;
                                            this.lastPosition = touch.position;
                                        }

                                        if (TouchToColumnIndex(touch.position, out columnIndex))
                                        {
                                            var valueMove = touchDelta.y;

                                            if (gameContext.GameData.IsColumnLocked(initialCIndex))
                                            {
                                                this.isLockStateColumn = true;

                                                var tempAbsScreenColumn = Mathf.Abs(this.screenMove + touchDelta.y);
                                                if (this.isReverse)
                                                {
                                                    tempAbsScreenColumn = Mathf.Abs(this.screenMove * -1.0f + touchDelta.y);
                                                }
                                                var tempVecColumn = this.screenVerticalMoveUnitSize * this.movePercentToSelect;
                                                if (tempAbsScreenColumn >= tempVecColumn)
                                                {
                                                    valueMove = 0;
                                                }
                                            }
                                            else
                                            {
                                                this.isLockStateColumn = false;
                                            }

                                            MoveColumn(initialCIndex, valueMove);
                                        }
                                    }
                                }
                                this.lastPosition = touch.position;
                            }
                        }
                    }
                    break;
                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    resetAllStones();
                    break;
            }
        }
        else
        {
            if (touchStarted)
            {
                resetAllStones();
            }
        }
    }

    /// <summary>
    /// Continues the drag on the axis chosen in Idle; movingRow or movingColumn is already set,
    /// since Idle only switches here after MoveRow or MoveColumn has run. On the first moving frame
    /// it queues the row or column moving event and shrinks the crossing line back. With no single
    /// touch left it goes straight to Fitting, without a fling.
    /// </summary>
    void MovingStateProcessTouchInput()
    {
        if (this.mouseStarted)
        {
            return;
        }

        if (Input.touches.Length == 1)
        {
            var touch = Input.GetTouch(0);

            switch (touch.phase)
            {
                case TouchPhase.Began:
                case TouchPhase.Moved:
                case TouchPhase.Stationary:
                    {
                        if (!touchStarted)
                        {
                            touchStarted = true;
                            this.lastPosition = touch.position;
                        }

                        // A gum animation that starts mid-drag ends the press at once.
                        if (!isGumAnimationPlay)
                        {
                            Vector2 touchDelta = touch.position - (Vector2)this.lastPosition;

                            int rowIndex;
                            int columnIndex;

                            if (TouchToBothIndex(Input.mousePosition, out rowIndex, out columnIndex))
                            {
                                if (firstUpdateFirstTouch)
                                {
                                    firstUpdateFirstTouch = false;
                                    setRowIndex(Input.mousePosition, out initialRIndex);
                                    setColumnIndex(Input.mousePosition, out initialCIndex);
                                }
                            }
                            if (IsMovingRow())
                            {
                                // A line found locked in Idle ignores every further movement here.
                                if (!this.isLockStateRow)
                                {
                                    float value = touchDelta.x;

                                    MoveRow(initialRIndex, value);

                                    if (firstUpdateMovingRow)
                                    {
                                        firstUpdateMovingRow = false;
                                        EventManager.instance.QueueEvent(new BaseEvent(Events.Touch_Moving_State_Row, touchDelta.x));
                                        StartCoroutine(SetShrinkStoneToDefaultColumn(timerStoneExpand, initialRIndex, initialCIndex));
                                    }
                                    if (TouchToRowIndex(Input.mousePosition, out rowIndex))
                                    {
                                        if (timerStoneExpand <= timeToExpandStoneSize)
                                        {
                                            expandStoneSizeRow(initialRIndex);
                                        }
                                        this.timerStoneExpand += Time.deltaTime;
                                    }
                                }
                            }
                            else
                            {
                                if (!this.isLockStateColumn)
                                {
                                    float value = touchDelta.y;

                                    MoveColumn(initialCIndex, value);

                                    if (firstUpdateMovingColumn)
                                    {
                                        firstUpdateMovingColumn = false;
                                        EventManager.instance.QueueEvent(new BaseEvent(Events.Touch_Moving_State_Column, touchDelta.y));
                                        StartCoroutine(SetShrinkStoneToDefaultRow(timerStoneExpand, initialRIndex, initialCIndex));
                                    }
                                    if (TouchToColumnIndex(Input.mousePosition, out columnIndex))
                                    {
                                        if (timerStoneExpand <= timeToExpandStoneSize)
                                        {
                                            expandStoneSizeColumn(initialCIndex);
                                        }
                                        this.timerStoneExpand += Time.deltaTime;
                                    }
                                }
                            }
                            this.lastPosition = touch.position;
                        }
                        else
                        {
                            resetAllStones();
                        }
                    }
                    break;
                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    resetAllStones();
                    break;
            }
        }
        else
        {
            this.currentState = GameController.State.Fitting;
        }
    }

    /// <summary>
    /// A fresh single touch stops a fling.
    /// </summary>
    private bool TouchInterruptedScrolling()
    {
        if (Input.touches.Length == 1)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                return true;
            }
        }

        return false;
    }

    #region Fitting State

    /// <summary>
    /// moveUnits is the number of whole cells to commit, fittingDirection is +1 or -1 for the way
    /// the line still has to travel, and fittingDistance is the pixels left to cover.
    /// </summary>
    private int moveUnits;
    private float fittingDirection;
    private float fittingDistance;
    /// <summary>
    /// Chooses the whole-cell target: rounded up after a fling, otherwise to the nearest, where
    /// Mathf.RoundToInt sends .5 to the even number (2.5 to 2). Example 2.3 cells: nearest is 2, so
    /// the line goes back 0.3 of a cell against the drag; after a fling it is 3 and goes on 0.7. An
    /// exact whole number leaves no distance, so Fitting ends on its next frame.
    /// </summary>
    private void Fitting_EnterState()
    {
        float dir = screenMove > 0 ? 1 : -1;

        this.moveUnits = fittingForwardOnly ? Mathf.CeilToInt(absoluteMovePercent) : Mathf.RoundToInt(absoluteMovePercent);

        float dist = this.moveUnits - absoluteMovePercent;

        if (dist > 0)
        {
            this.fittingDirection = dir;
        }
        else
        {
            this.fittingDirection = -dir;
        }

        if (IsMovingRow())
        {
            fittingDistance = Mathf.Abs(dist * this.screenHorizontalMoveUnitSize);
        }
        else
        {
            fittingDistance = Mathf.Abs(dist * this.screenVerticalMoveUnitSize);
        }
    }

    /// <summary>
    /// Moves at realFittingSpeed without overshooting: at 2160 pixels per second and 0.016 seconds
    /// a frame that is about 35 pixels, and a last remainder of 12 pixels is taken as 12. When
    /// done, stunned stones go to Stunning, otherwise the combine pass runs.
    /// </summary>
    private void Fitting_Update()
    {
        if (gameContext.PlayerData.IsDeath)
        {
            PlayerDeathGoToGameOverState();
            return;
        }

        if (this.fittingDistance > 0)
        {
            float dist = this.realFittingSpeed * this.timer.deltaTime;

            dist = dist > this.fittingDistance ? this.fittingDistance : dist;

            if (IsMovingRow())
            {
                MoveRow(this.movingRow, dist * fittingDirection);
            }
            else
            {
                MoveColumn(this.movingColumn, dist * fittingDirection);
            }

            fittingDistance -= dist;
        }
        else
        {
            if (this.gameContext.GameData.IsStonesStun())
            {
                this.currentState = GameController.State.Stunning;
                return;
            }

            this.currentState = GameController.State.CombineAndDestroy;
        }
    }

    /// <summary>
    /// Commits the snapped move: GameData shifts the line by moveUnits in the drag's direction and
    /// the view array is rotated the same way, stone i to (i + units) mod n, so with four columns
    /// and -1 stone 0 goes to 3 and stone 1 to 0. ResetPositions then snaps the views. Nothing is
    /// committed when the player has died.
    /// </summary>
    private void Fitting_ExitState()
    {
        if (gameContext.PlayerData.IsDeath)
            return;

        GameData gameData = this.gameContext.GameData;
        int dir = screenMove > 0 ? 1 : -1;

        int actualMoveUnits = this.moveUnits * dir;

        if (IsMovingRow())
        {
            gameData.MoveRow(this.movingRow, actualMoveUnits);
            var row = GetRow(this.movingRow);

            for (int i = 0; i < columns; i++)
            {
                int newIndex = (i + actualMoveUnits) % this.columns;
                newIndex = newIndex >= 0 ? newIndex : newIndex + this.columns;
                this.stones[this.movingRow, newIndex] = row[i];
            }
        }
        else
        {
            gameData.MoveColumn(this.movingColumn, actualMoveUnits);
            var column = GetColumn(this.movingColumn);

            for (int i = 0; i < rows; i++)
            {
                int row = (i + actualMoveUnits) % this.rows;
                row = row >= 0 ? row : row + this.rows;
                this.stones[row, this.movingColumn] = column[i];
            }
        }

        ResetPositions();
    }

    #endregion

    #region Stuning State
    /// <summary>
    /// Ends any press before recording the state.
    /// </summary>
    private void Stunning_EnterState()
    {
        resetAllStones();
        this.gcState.currentState = GameController.State.Stunning;
    }

    /// <summary>
    /// While stunned only the press highlight runs, since the touch handler skips moves on stunned
    /// stones; when the stun ends a combine pass runs even if nothing moved.
    /// </summary>
    private void Stunning_Update()
    {
        if (!gameContext.GameData.IsStonesStun())
        {
            this.currentState = GameController.State.CombineAndDestroy;
        }
        else
        {
            IdleStateProcessMouseInput();
            IdleStateProcessTouchInput();
        }
    }
    #endregion

    #region CombineAndDestroy State

    /// <summary>
    /// Filter type for ShowConnectFX; a handler sets isShowConnectFX to false to hide one
    /// combination's effect.
    /// </summary>
    public delegate void ConnectFXFilter(CombinationInfo info, ref bool isShowConnectFX);

    /// <summary>
    /// Pool key of the effect for a critical combination; Recover uses its fever-step connect
    /// effect, since Recover combinations never roll criticals.
    /// </summary>
    private string GetCriticalFx(CombinationInfo info)
    {
        var feverStep = this.gameContext.GameData.FeverStep;

        switch (info.stoneGroup.Type)
        {
            case StoneType.Keyboard:
                return "Critical_Fx_Violet";
            case StoneType.Percussion:
                return "Critical_Fx_Green";
            case StoneType.Recover:
                return this.heartConnectFxs[feverStep].name;
            case StoneType.String:
                return "Critical_Fx_Red";
            case StoneType.Wind:
                return "Critical_Fx_Blue";
            default:
                return null;
        }
    }

    /// <summary>
    /// Pool key of the normal connect effect, chosen by stone type and indexed by FeverStep; any
    /// other type gives null.
    /// </summary>
    private string GetConnectFx(CombinationInfo info)
    {
        var feverStep = this.gameContext.GameData.FeverStep;

        switch (info.stoneGroup.Type)
        {
            case StoneType.Keyboard:
                return this.keyboardConnectFxs[feverStep].name;
            case StoneType.Percussion:
                return this.percussionConnectFxs[feverStep].name;
            case StoneType.Recover:
                return this.heartConnectFxs[feverStep].name;
            case StoneType.String:
                return this.stringConnectFxs[feverStep].name;
            case StoneType.Wind:
                return this.windConnectFxs[feverStep].name;
            default:
                return null;
        }
    }

    /// <summary>
    /// One array of critical rolls per non-Recover combination of the last pass, so when Recover
    /// combinations are present its indices do not line up with gcState.combines.
    /// </summary>
    public List<bool[]> criticals;

    /// <summary>
    /// Runs one combine pass on GameData, storing the results in gcState, then animates them:
    /// grouped stones move onto the combine cell, surviving results appear there, destroyed groups
    /// fade out and transformed cells get new views. Nothing runs while stones are stunned.
    /// </summary>
    private void CombineAndDestroy_EnterState()
    {
        if (!gameContext.GameData.IsStonesStun())
        {
            // Pending work already in gcState, such as after a reload, skips a new pass; Update
            // then goes straight to waiting on it.
            if (gcState.AnyCombiningDestroyingTransfroming)
            {
                return;
            }

            gcState.currentState = GameController.State.CombineAndDestroy;

            var gameData = this.gameContext.GameData;

            if (gameData.TryCombineAndDestroy(out gcState.combines, out gcState.destroys, out gcState.transformedPositions))
            {
                // chainsCombo counts passes in a row that found something, and Update sets it back
                // to 0 on the first pass that finds nothing.
                gcState.chainsCombo++;
                if (gcState.combines.Count > 0)
                {
                    EventManager.instance.QueueEvent(new BaseEvent(Events.Stones_Combined, this.gcState.combines));
                }
                if (gcState.destroys.Count > 0)
                {
                    EventManager.instance.QueueEvent(new BaseEvent(Events.Stones_Destroyed, this.gcState.destroys));
                }

                var playerData = Singleton<DataInitializer>.Instance.GameContext.PlayerData;

                this.criticals = new List<bool[]>();

                foreach (var combination in gcState.combines)
                {
                    foreach (var combinePosition in combination.stoneGroup.Positions)
                    {
                        this.stones[combinePosition.row, combinePosition.column].MoveToCombine(this.positions[combination.combinePosition.row, combination.combinePosition.column], combineAnimationDuration);
                    }

                    bool isCritical = false;

                    List<bool> collBool = new List<bool>();

                    if (combination.stoneGroup.Type != StoneType.Recover)
                    {
                        // Each of the player's critical chances for this type is rolled on its own
                        // and recorded; any hit makes the whole combination critical.
                        var critChances = playerData.GetCriticalChances(combination.stoneGroup.Type);

                        if (critChances.Count > 0)
                        {
                            foreach (var c in critChances)
                            {
                                if (NormalAttackCharacterAction.CalculateCritical(c))
                                {
                                    collBool.Add(true);
                                    isCritical = true;
                                    continue;
                                }

                                collBool.Add(false);
                            }
                        }

                        this.criticals.Add(collBool.ToArray());
                    }

                    var stone = gameData.GetStoneAt(combination.combinePosition);
                    // Subscribers see the combination and can veto its effect; a critical
                    // combination shows the critical effect instead of the normal one.
                    this.isShowConnectFX = true;

                    this._showConnectFX(combination, ref this.isShowConnectFX);

                    if(this.isShowConnectFX)
                    {
                        if (isCritical)
                        {
                            ObjectPool.instance.GetObjectForType(this.GetCriticalFx(combination), false, this.GetPosition3d(combination.combinePosition));
                        }
                        else
                        {
                            ObjectPool.instance.GetObjectForType(this.GetConnectFx(combination), false, this.GetPosition3d(combination.combinePosition));
                        }
                    }

                    // The old views were sent to the combine cell above; a fresh view appears
                    // there when the combined stone survives in GameData.
                    if (!stone.IsDestoryed)
                    {
                        var stoneBehaviour = StoneBehaviourFactory.Instance.Get(stone.Type, stone.Level, this.positions[combination.combinePosition.row, combination.combinePosition.column], this.defaultScale[combination.combinePosition.row], combination.combinePosition.row, combination.combinePosition.column);
                        stoneBehaviour.AppearAnimation(combineAnimationDuration);
                        stones[combination.combinePosition.row, combination.combinePosition.column] = stoneBehaviour;
                    }
                }

                foreach (var destroyGroup in gcState.destroys)
                {
                    foreach (var destroyPosition in destroyGroup.Positions)
                    {
                        stones[destroyPosition.row, destroyPosition.column].DisappearAnimation(combineAnimationDuration);
                    }
                }

                foreach (var transformedPosition in gcState.transformedPositions)
                {
                    Stone stone;
                    if (gameData.TryGetStoneAt(transformedPosition, out stone))
                    {
                        var stoneBehaviour = StoneBehaviourFactory.Instance.Get(stone.Type, stone.Level, this.positions[transformedPosition.row, transformedPosition.column], this.defaultScale[transformedPosition.row], transformedPosition.row, transformedPosition.column);
                        stones[transformedPosition.row, transformedPosition.column].DisappearAnimation(combineAnimationDuration);
                        stoneBehaviour.AppearAnimation(combineAnimationDuration);
                        stones[transformedPosition.row, transformedPosition.column] = stoneBehaviour;
                    }
                }

                gcState.remainingCombineAndDestroyAnimationTime = combineAnimationDuration;
            }
        }
    }

    /// <summary>
    /// With nothing pending the chain ends and Idle follows; otherwise the animations are waited
    /// for. CombineAndDestroy, WaitingCombineAndDestroyAnimation, FitAndFill and
    /// WaitingFitAndFillAnimation repeat until a pass finds nothing.
    /// </summary>
    private void CombineAndDestroy_Update()
    {
        if (gameContext.PlayerData.IsDeath)
        {
            PlayerDeathGoToGameOverState();
            return;
        }

        if (gcState.AnyCombiningDestroyingTransfroming)
        {
            this.currentState = GameController.State.WaitingCombineAndDestroyAnimation;
            return;
        }

        gcState.chainsCombo = 0;
        this.currentState = GameController.State.Idle;
    }
    #endregion

    #region WaitingCombineAndDestroyAnimation State

    /// <summary>
    /// Executes the character action for each combination and each destroyed group, removing each
    /// from gcState once executed. The lists are walked as copies because they shrink during the
    /// loop, and a skill action first queues its activation animation and waits for it to finish.
    /// </summary>
    private IEnumerator WaitingCombineAndDestroyAnimation_EnterState()
    {
        gcState.currentState = GameController.State.WaitingCombineAndDestroyAnimation;

        var actions = this.characterActionFactory.Get(gcState.combines.ToArray());

        int index = 0;
        foreach (var combination in gcState.combines.ToArray())
        {
            // Combinations with no action at their index stay in the list until the exit step
            // clears it.
            if (index < actions.Length && actions[index] != null)
            {
                if (actions[index] is SkillCharacterAction)
                {
                    SkillCharacterAction skillAction = (SkillCharacterAction)actions[index];
                    Singleton<SkillActivatedAnimation>.Instance.QueueAnimation(skillAction.Skill);
                    while (Singleton<SkillActivatedAnimation>.Instance.IsPlaying)
                    {
                        yield return null;
                    }
                }

                actions[index].Execute(this.GetPosition3d(combination.combinePosition));
                this.gcState.combines.Remove(combination);
            }
            index++;
        }

        foreach (var removedStones in gcState.destroys.ToArray())
        {
            Vector3[] stonePositions = new Vector3[removedStones.Count];

            for (int i = 0; i < stonePositions.Length; i++)
            {
                stonePositions[i] = this.GetPosition3d(removedStones.Positions[i]);
            }

            var stonesDestroyedAction = characterActionFactory.Get(removedStones);

            stonesDestroyedAction.Execute(stonePositions);

            this.gcState.destroys.Remove(removedStones);
        }
    }

    /// <summary>
    /// The countdown only runs while no skill activation plays: with 0.4 seconds and a 1.5 second
    /// skill animation the state lasts about 1.9 seconds.
    /// </summary>
    private void WaitingCombineAndDestroyAnimation_Update()
    {
        if (gameContext.PlayerData.IsDeath)
        {
            PlayerDeathGoToGameOverState();
            return;
        }

        if (!Singleton<SkillActivatedAnimation>.Instance.IsPlaying)
        {
            gcState.remainingCombineAndDestroyAnimationTime -= this.timer.deltaTime;

            if (gcState.remainingCombineAndDestroyAnimationTime <= 0)
            {
                this.currentState = GameController.State.FitAndFill;
            }
        }
    }

    /// <summary>
    /// Clears the pass results, except after player death, when they stay in gcState.
    /// </summary>
    private void WaitingCombineAndDestroyAnimation_ExitState()
    {
        if (this.gameContext.PlayerData.IsDeath)
            return;

        this.gcState.combines = null;
        this.gcState.destroys = null;
        this.gcState.transformedPositions = null;
    }
    #endregion

    #region FitAndFill State
    /// <summary>
    /// A saved FitAndFill state keeps its stored results, since running Fit and Fill again would
    /// change GameData a second time. Fit gives the moves of surviving stones and Fill the cells
    /// that received new stones.
    /// </summary>
    private void FitAndFill_EnterState()
    {
        if (gcState.currentState.Equals(GameController.State.FitAndFill))
        {
            return;
        }

        gcState.currentState = GameController.State.FitAndFill;
        var gameData = this.gameContext.GameData;

        this.gcState.moveds = gameData.Fit();
        this.gcState.newPositions = gameData.Fill();

        gcState.remainingFitAndFillAnimationTime = this.fitAnimationDuration;
    }

    /// <summary>
    /// Passes straight on to the slide unless the player has died.
    /// </summary>
    private void FitAndFill_Update()
    {
        if (gameContext.PlayerData.IsDeath)
        {
            PlayerDeathGoToGameOverState();
            return;
        }

        this.currentState = GameController.State.WaitingFitAndFillAnimation;
    }
    #endregion

    #region WaitingFitAndFillAnimation State

    /// <summary>
    /// Spawns views for the filled cells off the board, slides them and the moved views into place
    /// over fitAnimationDuration, then moves the views in the array and starts the next combine
    /// pass.
    /// </summary>
    private IEnumerator WaitingFitAndFillAnimation_EnterState()
    {
        gcState.currentState = GameController.State.WaitingFitAndFillAnimation;

        var gameData = this.gameContext.GameData;

        Dictionary<StonePosition, StoneBehaviour> newStones = new Dictionary<StonePosition, StoneBehaviour>(gcState.newPositions.Count);
        Dictionary<StonePosition, Vector2> newStoneStartPositions = new Dictionary<StonePosition, Vector2>(gcState.newPositions.Count);
        Dictionary<StonePosition, Vector3> newStoneStartSizes = new Dictionary<StonePosition, Vector3>(gcState.newPositions.Count);

        if (gameData.IsVerticalGravity)
        {
            // Under vertical gravity new stones start above their column at upperOuterStoneSize
            // when gravity's underlying value is 0, and below it at lowerOuterStoneSize otherwise;
            // under horizontal gravity Right brings them from the left and any other value from
            // the right, at row scale.
            Vector3 newStoneStartSize = Vector3.one * ((int)gameData.gravity == 0 ? upperOuterStoneSize : lowerOuterStoneSize);

            foreach (var position in gcState.newPositions)
            {
                newStoneStartSizes[position] = newStoneStartSize;

                StoneBehaviour newStone;
                Stone stone;
                if (gameData.TryGetStoneAt(position, out stone))
                {
                    Vector3 pos = (int)gameData.gravity == 0 ? this.upperOuterPositions[position.column] : this.lowerOuterPositions[position.column];

                    newStone = StoneBehaviourFactory.Instance.Get(stone.Type, stone.Level, pos, newStoneStartSize, position.row, position.column);

                    newStones[position] = newStone;

                    newStoneStartPositions[position] = pos;
                }
            }
        }
        else
        {
            foreach (var position in gcState.newPositions)
            {
                StoneBehaviour newStone;
                Stone stone;
                if (gameData.TryGetStoneAt(position, out stone))
                {
                    Vector3 pos = gameData.gravity == GameData.Gravity.Right ? this.leftOuterPositions[position.row] : this.rightOuterPositions[position.row];

                    newStone = StoneBehaviourFactory.Instance.Get(stone.Type, stone.Level, pos, defaultScale[position.row], position.row, position.column);

                    newStones[position] = newStone;

                    newStoneStartPositions[position] = pos;
                    newStoneStartSizes[position] = defaultScale[position.row];
                }
            }
        }

        while (gcState.remainingFitAndFillAnimationTime > 0)
        {
            gcState.remainingFitAndFillAnimationTime -= this.timer.deltaTime;

            // Progress example: with 0.3 seconds, after 0.1 seconds percent is about 0.33. The
            // last frame can push the remaining time below zero, which Vector2.Lerp and Mathf.Lerp
            // clamp at 1.
            float percent = 1 - (gcState.remainingFitAndFillAnimationTime / this.fitAnimationDuration);


            foreach (var newPosition in newStones.Keys)
            {
                Vector2 pos = Vector2.Lerp(newStoneStartPositions[newPosition], this.positions[newPosition.row, newPosition.column], percent);
                StoneBehaviour newStone = newStones[newPosition];
                newStone.cachedTransfrom.position = pos;
            }

            foreach (var moved in gcState.moveds)
            {
                int oldRow = moved.oldPosition.row;
                int oldColumn = moved.oldPosition.column;
                var movedStone = this.stones[oldRow, oldColumn];

                // Moved views are read from their old cells, which the array keeps until the slide
                // ends; vertically they slide within their column, horizontally only x changes and
                // y is the destination's.
                if (movedStone != null)
                {
                    movedStone.IsFilling = true;

                    if (gameData.IsVerticalGravity)
                    {
                        int newRow = moved.newPosition.row;
                        Vector2 pos = Vector2.Lerp(this.positions[oldRow, oldColumn], this.positions[newRow, oldColumn], percent);
                        movedStone.cachedTransfrom.position = pos;
                    }
                    else
                    {
                        Vector3 pos = this.positions[moved.newPosition.row, moved.newPosition.column];
                        pos.x = Mathf.Lerp(this.positions[oldRow, oldColumn].x, this.positions[moved.newPosition.row, moved.newPosition.column].x, percent);
                        movedStone.cachedTransfrom.position = pos;
                    }
                }
            }

            yield return null;
        }

        EventManager.instance.TriggerEvent(new BaseEvent(Events.Start_WaitingFitAndFillAnimation_State, null));
        // Views move in the array only after the slide, then the new views fill their cells, so
        // the array matches GameData before the next pass.
        foreach (var moved in gcState.moveds)
        {
            var stone = this.stones[moved.oldPosition.row, moved.oldPosition.column];
            this.stones[moved.newPosition.row, moved.newPosition.column] = stone;
            stone.IsFilling = false;
        }

        foreach (var newPosition in newStones.Keys)
        {
            stones[newPosition.row, newPosition.column] = newStones[newPosition];
        }

        // Each fill leads to another combine pass, which is how chains continue.
        this.currentState = GameController.State.CombineAndDestroy;
    }

    /// <summary>
    /// The coroutine drives this state; Update only watches for player death.
    /// </summary>
    private void WaitingFitAndFillAnimation_Update()
    {
        if (gameContext.PlayerData.IsDeath)
        {
            PlayerDeathGoToGameOverState();
            return;
        }
    }

    /// <summary>
    /// ResetPositions snaps every view onto its cell, which needs every cell filled; the fit and
    /// fill results are cleared unless the player has died.
    /// </summary>
    private void WaitingFitAndFillAnimation_ExitState()
    {
        EventManager.instance.QueueEvent(new BaseEvent(Events.End_WaitingFitAndFillAnimation_State, null));

        if (gameContext.PlayerData.IsDeath)
            return;

        ResetPositions();

        this.gcState.moveds = null;
        this.gcState.newPositions = null;
    }
    #endregion
}
