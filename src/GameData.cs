using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

using Ixrovel.SymphonicPuzzle;

using Serialization;


/// <summary>
/// Saved as a whole through SerializeAll, except the listener delegates and the gravity processor,
/// which are marked DoNotSerialize. Through IDeserialized, Deserialized runs after loading and
/// rebuilds the neighbour links and the gravity processor from the restored grid and mGravity.
/// </summary>
[System.Serializable]
[SerializeAll]
public class GameData : IDeserialized
{
    /// <summary>
    /// Ceiling for FeverStep. IncreaseCombo stops counting combos toward fever once this is reached
    /// and forces the field back to this value if it overshoots.
    /// </summary>
    public const int MAX_FEVER_STEP = 4;

    /// <summary>
    /// Combos needed per fever step before ExtraFeverComboStep is added; with ExtraFeverComboStep
    /// 2, ComboPerFever is 10.
    /// </summary>
    public const int DEFAULT_COMBO_PER_FEVER = 8;

    // gravity
    public enum Gravity { Down, Up, Left, Right }
    /// <summary>
    /// Backing field for the gravity property. It is meant to be changed through that property,
    /// which also replaces the gravity processor. An unset value is Down, the first enum member, so
    /// Init builds a GravityDownProcessor.
    /// </summary>
    private Gravity mGravity;

    // last moved
    public enum Movable { Null, Row, Column };

    // events
    public delegate void OnMoveListener(Movable lastMove, int index, int units, GameData gameData);
    public delegate void OnStoneChangeListener(Stone newStone, Stone oldStone, GameData gameData);
    
    /// <summary>
    /// The empty-delegate start values let MoveRow, MoveColumn and DegradedStones invoke these
    /// fields directly without a null check when nobody has subscribed.
    /// </summary>
    [DoNotSerialize]
    private OnMoveListener onMovedListeners = delegate {};
    [DoNotSerialize]
    private OnStoneChangeListener onStoneChangedListener = delegate{};
    
    // combination
    private int feverBrokenStep = int.MaxValue;
    
    /// <summary>
    /// Indexed [row, column]. TryGetBottomNode looks at row - 1 and TryGetTopNode at row + 1, so
    /// row 0 is the bottom edge. Once filled, empty places hold destroyed placeholder stones rather
    /// than null. That matters because IsRowLocked, GetStonePositions, TryCombineAndDestroy, Fill
    /// and the Fit loops read cell properties without a null check.
    /// </summary>
    private Stone[,] stones;
    private int rows;
    private int columns;
    /// <summary>
    /// Fallback threshold returned by GetCombinationNumberFor for types that have no entry in
    /// combinationNumbers; it is compared against Stone.ConnectingsCount.
    /// </summary>
    private int defaultCombinationNumber;

    /// <summary>
    /// Stored as an obscured int and written by the serializer through ObscuredTypeSpecialist; the
    /// implicit conversions let it be compared and assigned like a plain int.
    /// </summary>
    [Specialist(typeof(ObscuredTypeSpecialist))]
    private ObscuredInt combo;
    
    [Specialist(typeof(ObscuredTypeSpecialist))]
    private ObscuredInt highestCombo;
    
    // time
    [Specialist(typeof(ObscuredTypeSpecialist))]
    private ObscuredFloat comboTimeout;
    /// <summary>
    /// Seconds left before the combo times out. Each combo increase refills it to comboTimeout, and
    /// the ComboTimeCountDown setter never lets it go below zero.
    /// </summary>
    private float comboTimeCountDown;

    // fitting
    private Movable lastMoved;
    /// <summary>
    /// Set together with lastMoved by MoveRow or MoveColumn, read by the gravity processors to
    /// choose where a combined stone lands, and cleared by Fill. Between a move and the next Fill,
    /// this is the index of the row or column that was shifted.
    /// </summary>
    private int     lastMovedIndex;
    
    // stone level
    private Dictionary<StoneType, int> combinationNumbers;
    /// <summary>
    /// Per-type stone levels. firstLevels gives the level of each newly generated random stone, and
    /// lastLevels caps how far combining can upgrade a type. currentLevels is only read through
    /// GetCurrentStoneLevel. Init fills all three for every StoneType value.
    /// </summary>
    private Dictionary<StoneType, StoneLevel> firstLevels;
    private Dictionary<StoneType, StoneLevel> lastLevels;
    private Dictionary<StoneType, StoneLevel> currentLevels;
    /// <summary>
    /// Not assigned in this class. Init copies it into firstLevels and currentLevels for every
    /// type, and into lastLevels for Recover, which stops Recover stones from upgrading.
    /// </summary>
    private StoneLevel defaultFirstLevel;
    
    
    // stone generation
    private StoneTypeRandom stoneTypeRandom;
    
    // gravity
    [DoNotSerialize]
    private GravityProcessor gravityProcessor;

    // combo
    private bool preventComboChains = false;
    
    // fever
    private int comboCountForFever;
    /// <summary>
    /// Added to DEFAULT_COMBO_PER_FEVER by ComboPerFever, so raising it makes each fever step need
    /// more combos.
    /// </summary>
    public int ExtraFeverComboStep
    {
    	get;
    	set;
    }
    public float ExtraFeverComboBonus
    {
    	get;
    	set;
    }
    /// <summary>
    /// Combos per fever step. IncreaseCombo's loop assumes it is positive, so ExtraFeverComboStep
    /// must stay above -8.
    /// </summary>
    public int ComboPerFever
    {
    	get
    	{
    		return DEFAULT_COMBO_PER_FEVER + ExtraFeverComboStep;
    	}
    	
    }

    /// <summary>
    /// Fever level, from 0 to MAX_FEVER_STEP. The FeverStep setter floors it at 0, and
    /// IncreaseCombo caps it by writing this field directly.
    /// </summary>
    [Specialist(typeof(ObscuredTypeSpecialist))]
    private ObscuredInt feverStep;

    /// <summary>
    /// Only StunStones and UnStunStones change this flag, and within this class it is only read
    /// back through IsStonesStun.
    /// </summary>
    private bool isStonesStun = false;

    //temporary for event
    private bool isFeverWillBack = false;    

	/// <summary>
	/// Creates the stones used for random fills, combine upgrades and destroyed placeholders. Init
	/// installs a DefaultStoneFactory when none has been set.
	/// </summary>
	private StoneFactory stoneFactory;
	
	/// <summary>
	/// Creates an instance with no grid, sizes, dictionaries or processor. Board methods need those
	/// fields restored and Deserialized run before they work.
	/// </summary>
	protected GameData()
	{
	}
	
	/// <summary>
	/// The order of steps matters. Init must run before ReCreateStones, because filling needs
	/// stoneFactory, firstLevels and the combination numbers. preventComboChains stays true only
	/// during this first fill, so each new stone avoids the types GetExcludeTypes reports. Later
	/// fills may then form chains. For example, rows 5 and columns 6 give a 5x6 grid, and it starts
	/// full of nulls that ReCreateStones replaces.
	/// </summary>
	public GameData(int rows, int columns, StoneTypeRandom stoneTypeRandom, int defaultCombinationNumber, float comboTimeout)
	{
	    this.rows = rows;
	    this.columns = columns;
	    stones = new Stone[rows, columns];
	    this.defaultCombinationNumber = defaultCombinationNumber;
	    this.stoneTypeRandom = stoneTypeRandom;
	    ComboTimeout = comboTimeout;
	    Init();
	    preventComboChains = true;
	    ReCreateStones();
	    preventComboChains = false;
	}
	
	#region interface
	/// <summary>
	/// The public events forward to the private delegate fields, so subscribers join the multicast
	/// delegates that MoveRow, MoveColumn and DegradedStones invoke.
	/// </summary>
	public event OnMoveListener OnMovedListeners
    {
        add	{ onMovedListeners += value; }
        remove { onMovedListeners -= value; }
    }
    public event OnStoneChangeListener OnStoneChangedListener
    {
        add	{ onStoneChangedListener += value; }
        remove { onStoneChangedListener -= value; }
    }
    #endregion
    
    #region model properties
    /// <summary>
    /// Setting gravity replaces gravityProcessor at once, even when the value is unchanged, so the
    /// next Fit and combine-position choice use the new direction.
    /// </summary>
    public Gravity gravity
    {
        get { return mGravity; }
        set
        {
            mGravity = value;
            SelectGravityProcessor();
        }
    }
    /// <summary>
    /// Amount taken off FeverStep when a combo breaks. The default int.MaxValue takes any fever to
    /// 0: for example, 3 - 2147483647 gives -2147483644 without overflowing, and the FeverStep
    /// setter floors that to 0.
    /// </summary>
    public int FeverBrokenStep 
    {
    	get{ return feverBrokenStep;}
    	set{ feverBrokenStep = value;}
    }
    public int HighestCombo
    {
        get { return highestCombo; }
    } 
    /// <summary>
    /// A one-shot guard. While it is true, the next ComboBroken keeps the combo and fever,
    /// refreshes the timer, queues Fever_Willback and then clears the flag.
    /// </summary>
    public bool IsFeverWillBack{
    	get{ return isFeverWillBack;}
    	set{ isFeverWillBack = value;}
    }
    /// <summary>
    /// Write-only switch read by RandomCreateAt. While it is true, Fill and ReCreateStones avoid
    /// generating types that GetExcludeTypes reports.
    /// </summary>
    public bool PreventComboChains
    {
        set { preventComboChains = value; }
    }
    
    public float ExtraComboFadeTime
	{
    	get;
    	set;
	}
	
    /// <summary>
    /// The private setter floors negative results at 0, so subtracting more than the current step
    /// leaves 0. It does not cap the upper end; IncreaseCombo does that.
    /// </summary>
    public int FeverStep
    {
        get { return feverStep; }
        private set
        {
            feverStep = value;
            if( feverStep < 0 )
            {
                feverStep = 0;
            }
        }
    }
    #endregion
    
    #region ability
    
    /// <summary>
    /// Collects live stones that are at the First level, are not Recover and have IsNotNormal
    /// false. Stones in movingRow or movingColumn are skipped, tested by the stone's own RowIndex
    /// and ColumnIndex. For example, movingRow 2 and movingColumn 4 leave out the whole of row 2
    /// and column 4.
    /// </summary>
    public List<Stone> getAllLevel1Stones( int movingRow, int movingColumn)
    {
        List<Stone> stones = new List<Stone>();
        for(int i = 0; i < rows; i++)
        {
            for(int j = 0; j < columns; j++)
            {
                Stone stone;
                if(TryGetStoneAt(i, j, out stone))
                {
                    if(stone.RowIndex != movingRow && 
                        stone.ColumnIndex != movingColumn && 
                        stone.Level == StoneLevel.First &&
                        !(stone.Type == StoneType.Recover) &&
                        stone.IsNotNormal == false)
                        stones.Add(stone);
                }
            }
        }
        return stones;
    }

    /// <summary>
    /// Every live Recover stone with IsNotNormal false becomes a Second-level stone of the given
    /// type. GameController is told the position and type first, and then ReplaceStone swaps the
    /// model stone and relinks its neighbours. Unlike DegradedStones, this does not call
    /// onStoneChangedListener.
    /// </summary>
    public void ChangeAllHeartToLevel2Stone( StoneType stoneType)
    {
        for(int i=0 ; i<rows ; i++)
        {
            for(int j=0 ; j<columns ; j++)
            {
                Stone stone;
                if(TryGetStoneAt(i, j, out stone))
                {
                    if( stone.Type == StoneType.Recover &&
                        stone.IsNotNormal == false)
                    {
                        Stone newStone = new Stone(stoneType, StoneLevel.Second);
                        GameController.Instance.ChangeHeartToLevel2Stone(i, j, stoneType);
                        ReplaceStone(i, j, newStone );
                    }
                }
            }
        }
    }

    /// <summary>
    /// Replaces the cell with no checks on the current occupant, so destroyed placeholders are
    /// overwritten too. ReplaceStone reads the old stone's Connectings, so the cell must not be
    /// null.
    /// </summary>
    public void ChangeSpecificStone( int row, int column, StoneType stoneType, StoneLevel stoneLevel)
    {
        Stone newStone = new Stone(stoneType, stoneLevel);
        ReplaceStone( row, column, newStone );
    }

    /// <summary>
    /// For level 1, a stone drops one level (Third to Second, Second to First). For level 2 or
    /// more, a Second or Third stone drops straight to First. First-level stones and any level
    /// below 1 leave the board unchanged. The stone is located by its own RowIndex and ColumnIndex,
    /// and listeners get the new stone, then the old one, after the swap.
    /// </summary>
    public void DegradedStones( int level, Stone stone)
    {
        if( level == 1 )
        {
            if( stone.Level == StoneLevel.Second)
            {
                Stone newStone = new Stone(stone.Type, StoneLevel.First);
                ReplaceStone(stone.RowIndex, stone.ColumnIndex, newStone);
                onStoneChangedListener(newStone, stone, this);
            }
            else if( stone.Level == StoneLevel.Third)
            {
                Stone newStone = new Stone(stone.Type, StoneLevel.Second);
                ReplaceStone(stone.RowIndex, stone.ColumnIndex, newStone);
                onStoneChangedListener(newStone, stone, this);
            }
        }
        else if( level >= 2 )
        {
            if( stone.Level == StoneLevel.Second || stone.Level == StoneLevel.Third )
            {
                Stone newStone = new Stone(stone.Type, StoneLevel.First);
                ReplaceStone(stone.RowIndex, stone.ColumnIndex, newStone);
                onStoneChangedListener(newStone, stone, this);
            }
        }
    }

    /// <summary>
    /// Changes nothing. It only hands back a live stone whose IsNotNormal is false; otherwise the
    /// out value is null and the result is false.
    /// </summary>
    public bool TryChangeStone(int row, int column, out Stone stone)
    {
        stone = null;
        if (CheckStoneNotNullAndNotDestroyed(stones[row, column]) && 
            stones[row, column].IsNotNormal == false)
        {
            stone = stones[row, column];
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unlike the other Try methods, this does not require IsNotNormal to be false or check whether
    /// the stone is already masked. Any live stone without IsUnChange gets IsMasked set and counts
    /// as success.
    /// </summary>
    public bool TryMasked(int row, int column, out Stone masked)
    {
        masked = null;
        if( CheckStoneNotNullAndNotDestroyed(stones[row, column]) && 
            !stones[row, column].IsUnChange)
        {
            masked = stones[row, column];
            masked.IsMasked = true;
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Locks only a live stone that is not already locked and has IsNotNormal false; the hard flag
    /// is passed straight to Stone.Lock. On failure the out value stays null.
    /// </summary>
    public bool TryLock(int row, int column, out Stone locked, bool hard = false)
    {
        locked = null;
        if (CheckStoneNotNullAndNotDestroyed(stones[row, column]) && 
            stones[row, column].IsLocked == false && 
            stones[row, column].IsNotNormal == false)
        {
            locked = stones[row, column];
            locked.Lock(hard);
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Same pattern as TryLock: only a live, normal stone without IsUnPass gets createUnPass, and
    /// the out value is null on failure.
    /// </summary>
    public bool TryCreateUnPass(int row, int column, out Stone unpass){
    	unpass = null;
    	if(CheckStoneNotNullAndNotDestroyed(stones[row, column]) && 
            stones[row, column].IsUnPass == false && 
            stones[row, column].IsNotNormal == false){
    		unpass = stones[row, column];
    		unpass.createUnPass();
    		
    		return true;
    	}
    	return false;
    }
    
    /// <summary>
    /// Same pattern as TryLock, checking IsRubbish, with hard passed to Stone.CreateRubbish.
    /// </summary>
    public bool TryCreateRubbish(int row, int column, out Stone rubbish, bool hard = false)
    {
        rubbish = null;
        if (CheckStoneNotNullAndNotDestroyed(stones[row, column]) && 
            stones[row, column].IsRubbish == false && 
            stones[row, column].IsNotNormal == false)
        {
            rubbish = stones[row, column];
            rubbish.CreateRubbish(hard);
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Same pattern as TryLock, checking IsGum, with hard passed to Stone.CreateGum.
    /// </summary>
    public bool TryCreateGum(int row, int column, out Stone gum, bool hard = false)
    {
        gum = null;
        if (CheckStoneNotNullAndNotDestroyed(stones[row, column]) && 
            stones[row, column].IsGum == false && 
            stones[row, column].IsNotNormal == false)
        {
            gum = stones[row, column];
            gum.CreateGum( hard);
            return true;
        }
        return false;
    }
    
     /// <summary>
     /// Any live stone qualifies; there is no check that it currently has gum, so the result is
     /// true for every live cell.
     /// </summary>
     public bool TryDestroyGum(int row, int column, out Stone gum)
    {
        gum = null;
        if (CheckStoneNotNullAndNotDestroyed(stones[row, column]))
        {
            gum = stones[row, column];
            gum.DestroyGum();
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// Each entry is looked up by its stored RowIndex and ColumnIndex, which Set keeps current, so
    /// the list may hold stones captured before later moves. Cells whose current stone is destroyed
    /// are skipped. The others are unlocked and then passed to CrossConnect so their neighbours
    /// link to them again.
    /// </summary>
    public void ClearLocked(List<Stone> lockedStones)
    {
        foreach (Stone lockedStone in lockedStones)
        {
            if (!stones[lockedStone.RowIndex, lockedStone.ColumnIndex].IsDestoryed)
            {
                stones[lockedStone.RowIndex, lockedStone.ColumnIndex].UnLock();
                CrossConnect(lockedStone.RowIndex, lockedStone.ColumnIndex);
            }
        }
    }
    
    /// <summary>
    /// Same flow as ClearLocked, calling DestroyRubbish on the stone now at each recorded position
    /// and then relinking it with CrossConnect.
    /// </summary>
    public void ClearRubbish(List<Stone> rubbishStones)
    {
        foreach (Stone rubbishStone in rubbishStones)
        {
            if (!stones[rubbishStone.RowIndex, rubbishStone.ColumnIndex].IsDestoryed)
            {
                stones[rubbishStone.RowIndex, rubbishStone.ColumnIndex].DestroyRubbish();
                CrossConnect(rubbishStone.RowIndex, rubbishStone.ColumnIndex);
            }
        }
    }
    
    /// <summary>
    /// Same flow as ClearLocked, calling DestroyGum on the stone now at each recorded position and
    /// then relinking it with CrossConnect.
    /// </summary>
    public void ClearGum(List<Stone> gumStones)
    {
        foreach (Stone gumStone in gumStones)
        {
            if (!stones[gumStone.RowIndex, gumStone.ColumnIndex].IsDestoryed)
            {
                stones[gumStone.RowIndex, gumStone.ColumnIndex].DestroyGum();
                CrossConnect(gumStone.RowIndex, gumStone.ColumnIndex);
            }
        }
    }

    public void StunStones()
    {
        isStonesStun = true;
    }

    public void UnStunStones()
    {
        isStonesStun = false;
    }

    public bool IsStonesStun()
    {
        return isStonesStun;
    }

    /// <summary>
    /// True if any cell in the row is locked. Destroyed placeholders are checked as well, because
    /// IsDestoryed is not tested. GetLength(1) is the column count.
    /// </summary>
    public bool IsRowLocked(int row)
    {
        for (int j = 0; j < stones.GetLength(1); j++)
        {
            if (stones[row, j].IsLocked) return true;
        }
        return false;
    }

    /// <summary>
    /// Column counterpart of IsRowLocked, scanning the GetLength(0) rows of the given column.
    /// </summary>
    public bool IsColumnLocked(int column)
    {
        for (int i = 0; i < stones.GetLength(0); i++)
        {
            if (stones[i, column].IsLocked) return true;
        }
        return false;
    }
    
    public int Rows { get { return rows; } }
    public int Columns { get { return columns; } }
    
    public StoneTypeRandom StoneTypeRandom
    {
        get { return stoneTypeRandom; }
        set { stoneTypeRandom = value; }
    }

    public StoneFactory StoneFactory
    {
        get { return stoneFactory; }
        set { stoneFactory = value; }
    }
    
    public int Combo
    {
        get { return combo; }
        private set { combo = value; }
    }
    /// <summary>
    /// Adds to the combo, refills the countdown, updates highestCombo and queues a Combo event.
    /// Below the fever cap, the increase also builds fever progress. For example, with
    /// ComboPerFever 8, progress 6, FeverStep 1 and increase 5, progress becomes 11, one step is
    /// taken so progress is 3, FeverStep becomes 2, and Fever_Increased is queued with 2.
    /// IncreaseCombo(0) still resets the timer and queues the Combo event.
    /// </summary>
    public void IncreaseCombo(int increase)
    {
    	
        this.Combo += increase;
        // Runs on every call, including an increase of 0, so any combo event keeps the combo alive
        // for a full comboTimeout.
        ResetCombTimeCountDown();
        
        
        if( combo > highestCombo )
        {
            highestCombo = combo;
        }
        EventManager.instance.QueueEvent(new BaseEvent(Events.Combo, this.Combo));
        
        if( FeverStep < MAX_FEVER_STEP )
        {
            int oldFeverStep = FeverStep;
            comboCountForFever += increase;
            // A loop rather than a single test, so one large increase can pass several fever steps
            // at once.
            while( comboCountForFever >= ComboPerFever )
            {
                comboCountForFever -= ComboPerFever;
                FeverStep++;
            }

            // Writes the field directly to cap the overshoot and drops leftover progress. For
            // example, FeverStep 3 with progress 7 and increase 10: 17 leads to step 4 with 9
            // left, then step 5 with 1 left, which is capped to 4 with progress 0.
            if( feverStep >= MAX_FEVER_STEP )
            {
                feverStep = MAX_FEVER_STEP;
                comboCountForFever = 0;
            }

            // Fever_Increased is queued only when the step really rose, and always after the Combo
            // event.
            if( oldFeverStep < FeverStep )
            {
                EventManager.instance.QueueEvent(new BaseEvent( Events.Fever_Increased, FeverStep ));
            }
        }
    }
    /// <summary>
    /// The setter floors at 0, so at FeverStep 0 nothing changes, progress is kept and no event
    /// fires. Only an actual drop clears progress toward the next step and queues Fever_Decreased
    /// with the new step.
    /// </summary>
    public void DecreaseFever(int decrease = 1)
    {
    	
        int oldFeverStep = FeverStep;
        
        FeverStep -= decrease;

        if( oldFeverStep > FeverStep )
        {
            comboCountForFever = 0;
            EventManager.instance.QueueEvent(new BaseEvent( Events.Fever_Decreased, FeverStep ));
        }
    }
    /// <summary>
    /// On the will-back path, combo and fever stay as they are; IncreaseCombo(0) only refreshes the
    /// timer and announces the combo again. Otherwise the combo goes to 0 and fever drops by
    /// FeverBrokenStep, floored at 0. If some fever remains, the combo restarts at 1 with progress
    /// 1 and a full timer. For example, with FeverBrokenStep 1 and FeverStep 3, fever becomes 2 and
    /// combo 1. Combo_Broken is queued with 1, followed by Fever_Decreased with 2.
    /// </summary>
    public void ComboBroken( )
    {
    	
    	if( isFeverWillBack){
    		EventManager.instance.QueueEvent(new BaseEvent( Events.Fever_Willback, isFeverWillBack));
    		IncreaseCombo(0);
    		isFeverWillBack = false;
    		return;
    	}
    	
        this.Combo = 0;
        
        int oldFeverStep = FeverStep;
        FeverStep -= FeverBrokenStep;
        
        comboCountForFever = 0;

        if( FeverStep > 0)
        {
            this.Combo = 1;
            comboCountForFever = 1;
            ResetCombTimeCountDown();
        }
        
        EventManager.instance.QueueEvent(new BaseEvent(Events.Combo_Broken, this.Combo));
        if( oldFeverStep > FeverStep )
        {
            EventManager.instance.QueueEvent(new BaseEvent( Events.Fever_Decreased, FeverStep ));
        }
    }

    /// <summary>
    /// The private setter is used only by the constructor and applies no lower bound;
    /// setComboTimeOut applies a floor of 1 second.
    /// </summary>
    public float ComboTimeout {
        get { return comboTimeout; }
        private set { comboTimeout = value;}
    }

    /// <summary>
    /// Values below 1 second become 1; for example, 0.5 gives a timeout of 1.
    /// </summary>
    public void setComboTimeOut(float second)
    {
        comboTimeout = second;
        if(second < 1) {
            comboTimeout = 1;
        }
    }

    /// <summary>
    /// No bound is applied. The new timeout takes effect at the next ResetCombTimeCountDown, and a
    /// running countdown is not changed.
    /// </summary>
    public void addComboTimeOut(float second)
    {
        comboTimeout += second;
    }

    /// <summary>
    /// No floor is applied here, unlike setComboTimeOut. ComboTimePercent divides by this value.
    /// </summary>
    public void minusComboTimeOut(float second)
    {
        comboTimeout -= second;
    }

    public void ResetCombTimeCountDown()
    {
        comboTimeCountDown = comboTimeout;
    }

    /// <summary>
    /// Fraction of the timer left; for example, a countdown of 1.5 with a timeout of 3 gives 0.5.
    /// </summary>
    public float ComboTimePercent
    {
        get { return comboTimeCountDown/comboTimeout; }
    }

    /// <summary>
    /// Negative values are stored as 0, so the countdown and ComboTimePercent never go below zero.
    /// </summary>
    public float ComboTimeCountDown
    {
        get { return comboTimeCountDown; }
        set { comboTimeCountDown = value < 0f ? 0f : value; }
    }
    #endregion

    #region model methods

    /// <summary>
    /// Keeps the stone's RowIndex and ColumnIndex equal to its cell. DegradedStones, the Clear
    /// methods, ReplaceStone and the move results all rely on those indices. Neighbour links are
    /// left alone, so callers follow up with Disconnect or CrossConnect as needed.
    /// </summary>
    private void Set(int row, int column, Stone stone)
    {
        stone.RowIndex = row;
        stone.ColumnIndex = column;
        stones[row, column] = stone;
    }
    
    /// <summary>
    /// Coordinates are not range-checked, so out-of-grid values throw IndexOutOfRangeException. The
    /// out value receives the cell even when the method returns false, so it can be a destroyed
    /// placeholder.
    /// </summary>
    public bool TryGetStoneAt(int row, int column, out Stone stone)
    {
        stone = stones[row, column];
        return CheckStoneNotNullAndNotDestroyed(stone);
    }
    
    public bool TryGetStoneAt(StonePosition position, out Stone stone)
    {
        return TryGetStoneAt(position.row, position.column, out stone);
    }
    
    /// <summary>
    /// Returns whatever occupies the cell, including destroyed placeholders, without the liveness
    /// test that TryGetStoneAt applies.
    /// </summary>
    public Stone GetStoneAt(StonePosition position)
    {
        return stones[position.row, position.column];
    }
    
    /// <summary>
    /// Works in two passes: first every live stone is destroyed, then the grid is refilled in
    /// row-major order. During the second pass, the cells already filled are live and the later
    /// ones are destroyed or null. So each new stone links only to its left neighbour (column - 1)
    /// and its bottom neighbour (row - 1), and the rest link to it when they are created.
    /// </summary>
    public void ReCreateStones()
    {
        
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < columns; j++)
            {
                if (CheckStoneNotNullAndNotDestroyed(stones[i, j]))
                {
                    stones[i, j].Destroy();
                }
            }
        }
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < columns; j++)
            {
                RandomCreateAt(i, j);
            }
        }
    }
    
    /// <summary>
    /// Rebuilds the neighbour links for every live cell and creates the non-serialized gravity
    /// processor. Every cell must be non-null before this runs.
    /// </summary>
    public void Deserialized()
    {
        for (int row = 0; row < rows; row++)
        {
            for (int column = 0; column < columns; column++)
            {
                if (!stones[row, column].IsDestoryed)
                {
                    CrossConnect(row, column);
                }
            }
        }
        
        SelectGravityProcessor();
    }

    /// <summary>
    /// Each processor keeps this GameData and reads its grid and last-move fields directly. The
    /// default branch is reached only by a value outside the enum; it logs the value and keeps the
    /// previous processor.
    /// </summary>
    private void SelectGravityProcessor()
    {
        switch (mGravity)
        {
            case Gravity.Down:
                gravityProcessor = new GravityDownProcessor(this);
                break;
            case Gravity.Up:
                gravityProcessor = new GravityUpProcessor(this);
                break;
            case Gravity.Right:
                gravityProcessor = new GravityRightProcessor(this);
                break;
            case Gravity.Left:
                gravityProcessor = new GravityLeftProcessor(this);
                break;
            default:
                UnityEngine.Debug.LogError("known gravity type: " + mGravity);
                break;
        }
    }

    /// <summary>
    /// A per-type override wins. For example, after SetCombinationNumberFor(StoneType.Recover, 4),
    /// Recover stones need 4, and every other type still uses defaultCombinationNumber.
    /// </summary>
    public int GetCombinationNumberFor(StoneType type)
    {
        if (combinationNumbers.ContainsKey(type))
        {
            return combinationNumbers[type];
        }
        return defaultCombinationNumber;
    }
    
    public void SetCombinationNumberFor(StoneType type, int number)
    {
        combinationNumbers[type] = number;
    }
    
    public bool IsVerticalGravity {
        get { return mGravity == Gravity.Down || mGravity == Gravity.Up; }
    }
    
    /// <summary>
    /// Only live stones that match both the type and the level are included. Every cell must be
    /// non-null, because stones are read without a check.
    /// </summary>
    public HashSet<StonePosition> GetStonePositions(StoneType type, StoneLevel level)
    {
        HashSet<StonePosition> positions = new HashSet<StonePosition>();
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < columns; j++)
            {
                Stone stone = stones[i, j];
                if( !stone.IsDestoryed && stone.Level.Equals(level) && stone.Type.Equals(type))
                {
                    positions.Add(new StonePosition(i, j));
                }
            }
        }
        return positions;
    }
    
    /// <summary>
    /// Throws KeyNotFoundException for a type that is not in currentLevels; Init adds every
    /// StoneType value.
    /// </summary>
    public StoneLevel GetCurrentStoneLevel(StoneType type)
    {
        return currentLevels[type];
    }
    
    /// <summary>
    /// Scans in row-major order. A live stone whose ConnectingsCount reaches its type's threshold
    /// is destroyed together with its connected stones, and its own position is recorded first in
    /// the group. Since those stones are now destroyed, later cells of the same group are skipped,
    /// so each group is reported once. A group that can combine goes into combines; any other group
    /// goes into destroys. The result is true when either list is non-empty.
    /// </summary>
    public bool TryCombineAndDestroy(out List<CombinationInfo> combines, out List<StoneGroup> destroys, out List<StonePosition> transformedPositions)
    {
        combines = new List<CombinationInfo>();
        destroys = new List<StoneGroup>();
        HashSet<Stone> combinedStones = new HashSet<Stone>();
        transformedPositions = new List<StonePosition>();
        
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < columns; j++)
            {
                Stone stone = stones[i, j];
                if (!stone.IsDestoryed && stone.ConnectingsCount >= GetCombinationNumberFor(stone.Type))
                {
                    List<StonePosition> positions = new List<StonePosition>();
                    StoneGroup group = new StoneGroup(stone.Type, stone.Level, positions);
                    positions.Add(new StonePosition(i, j));
                    foreach (var connecting in stone.Connectings)
                    {
                        connecting.Destroy();
                        positions.Add(new StonePosition(connecting.RowIndex, connecting.ColumnIndex));
                    }
                    stone.Destroy();

                    if (stone.CanCombine())
                    {
                        // This is called after the group's stones are destroyed but before the
                        // JustFall reset below. The processor can therefore still see which of the
                        // destroyed cells arrived in the last Fit.
                        StonePosition fitPos = gravityProcessor.ProcessCombinePosition(group);
                        StoneLevel lastLevel = lastLevels[stone.Type];
                        // Enum arithmetic moves up one declared level. For example, First becomes
                        // Second when lastLevel is Third. A stone already at lastLevel, such as
                        // any Recover stone at its capped level, produces no new stone, but its
                        // group is still reported in combines.
                        StoneLevel nextLevel = (stone.Level == lastLevel) ? lastLevel : (stone.Level + 1);
                        if (!stone.Level.Equals(lastLevel))
                        {
                            Stone newStone = stoneFactory.Create(stone.Type, nextLevel);
                            // The upgraded stone is placed with Set only, so it is not linked to
                            // its neighbours here.
                            Set(fitPos.row, fitPos.column, newStone);
                            combinedStones.Add(newStone);
                        }
                        combines.Add(new CombinationInfo(fitPos, group));
                    }
                    else
                    {
                        destroys.Add(group);
                    }
                }
            }
        }

        // Clears JustFall everywhere except on the stones just created by combining, so the flag
        // from the last Fit does not carry into the next scan.
        for(int i = 0; i < rows; i++){
        	for(int j = 0; j < columns; j++){
        		if(!combinedStones.Contains(stones[i,j])){
        			stones[i,j].JustFall = false;
        		}
        	}
        }
        
        return combines.Count + destroys.Count > 0;
    }

    public List<StoneMoved> Fit()
    {
        return gravityProcessor.Fit();
    }
    
    /// <summary>
    /// Creates a random stone in each destroyed cell in row-major order and returns those
    /// positions. Each stone links to the live neighbours around it at that moment. Clearing
    /// lastMoved makes the next ProcessCombinePosition use the JustFall branch, which suits chained
    /// combos after a refill.
    /// </summary>
    public List<StonePosition> Fill()
    {
        List<StonePosition> filledPositions = new List<StonePosition>();
        
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < columns; j++)
            {
                if (stones[i, j].IsDestoryed)
                {
                    RandomCreateAt(i, j);
                    filledPositions.Add(new StonePosition(i, j));
                }
            }
        }
        lastMoved = Movable.Null; // reset
        return filledPositions;
    }
    
    /// <summary>
    /// Each null guard keeps values that are already present. levels and types list every declared
    /// StoneLevel and StoneType value. All types get defaultFirstLevel as their first and current
    /// level, and the last declared StoneLevel as their cap; Recover alone is capped at
    /// defaultFirstLevel. SelectGravityProcessor runs last, because the processor must exist before
    /// any Fit or combine.
    /// </summary>
    private void Init()
    {
        if (combinationNumbers == null)
        {
            combinationNumbers = new Dictionary<StoneType, int>(4);
        }

        if (stoneFactory == null)
        {
            stoneFactory = new DefaultStoneFactory();
        }
        
        StoneLevel[] levels = (StoneLevel[]) Enum.GetValues(typeof(StoneLevel));
        StoneType[] types = (StoneType[]) Enum.GetValues(typeof(StoneType));
        if (firstLevels == null)
        {
            firstLevels = new Dictionary<StoneType, StoneLevel>(levels.Length);
            currentLevels = new Dictionary<StoneType, StoneLevel>(types.Length);
            lastLevels = new Dictionary<StoneType, StoneLevel>(types.Length);

            StoneLevel lastLevel = levels[levels.Length - 1];
            for (int i = 0; i < types.Length; i++ )
            {
                firstLevels.Add(types[i], defaultFirstLevel);
                currentLevels.Add(types[i], defaultFirstLevel);
                lastLevels.Add(types[i], lastLevel);
            }
            lastLevels[StoneType.Recover] = defaultFirstLevel;
        }

        if (lastLevels == null)
        {
            for (int i = 0; i < types.Length; i++ )
            {
                firstLevels.Add(types[i], defaultFirstLevel);
                currentLevels.Add(types[i], defaultFirstLevel);
            }
        }
        
        SelectGravityProcessor();
    }

    /// <summary>
    /// Collects the live orthogonal neighbours, and when preventComboChains is set, passes the
    /// types to avoid to stoneTypeRandom; otherwise it passes null. The new stone starts at its
    /// type's firstLevels entry. Each neighbour is connected before Set records the stone's own row
    /// and column.
    /// </summary>
    private void RandomCreateAt(int row, int column)
    {
        Stone left;
        Stone right;
        Stone top;
        Stone bottom;

        List<Stone> connectingNodes = new List<Stone>(4); // left, right, top, down
        if (TryGetLeftNode(row, column, out left))
        {
            connectingNodes.Add(left);
        }
        if (TryGetRightNode(row, column, out right))
        {
            connectingNodes.Add(right);
        }
        if (TryGetTopNode(row, column, out top))
        {
            connectingNodes.Add(top);
        }
        if (TryGetBottomNode(row, column, out bottom))
        {
            connectingNodes.Add(bottom);
        }

        HashSet<StoneType> excludeTypes = null;
        if (preventComboChains)
        {
            excludeTypes = GetExcludeTypes(connectingNodes);
        }
        StoneType type = stoneTypeRandom.Random(row, column, excludeTypes);
        Stone stone = stoneFactory.Create(type, firstLevels[type]);
        foreach (var connectingNode in connectingNodes)
        {
            connectingNode.Connect(stone);
        }
        Set(row, column, stone);
    }

    /// <summary>
    /// Every cell is disconnected before Deserialized relinks the live ones, so no old links
    /// survive. Every cell must be non-null.
    /// </summary>
    public void ResetData()
    {
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < columns; j++)
            {
                stones[i, j].Disconnect();
            }
        }
        Deserialized();
    }

    /// <summary>
    /// The old stone's links are captured before it is destroyed. The new stone is placed and
    /// linked, and then each former neighbour is disconnected and relinked. This recomputes their
    /// links without the old stone, so the previous occupant's connections do not linger. The cell
    /// must not be null.
    /// </summary>
    public void ReplaceStone(int row, int column, Stone stone)
    {
        Stone[] oldNodes = stones[row, column].Connectings;
        stones[row, column].Destroy();
        Set(row, column, stone);
        CrossConnect(row, column);
        for (int i = 0; i < oldNodes.Length; i++)
        {
            oldNodes[i].Disconnect();
        }
        for (int i = 0; i < oldNodes.Length; i++)
        {
            CrossConnect(oldNodes[i].RowIndex, oldNodes[i].ColumnIndex);
        }
    }

    private bool CheckStoneNotNullAndNotDestroyed(Stone stone)
    {
        return stone != null && !stone.IsDestoryed;
    }

    /// <summary>
    /// Neighbour lookups stop at the edges and do not wrap. Column 0 has no left neighbour, even
    /// though MoveRow wraps stones around.
    /// </summary>
    private bool TryGetLeftNode(int row, int column, out Stone left)
    {
        left = null;
        if (column > 0)
        {
            left = stones[row, column - 1];
        }
        return CheckStoneNotNullAndNotDestroyed(left);
    }

    private bool TryGetRightNode(int row, int column, out Stone right)
    {
        right = null;
        if (column + 1 < columns)
        {
            right = stones[row, column + 1];
        }
        return CheckStoneNotNullAndNotDestroyed(right);
    }
    
    /// <summary>
    /// The bottom is row - 1, which makes row 0 the floor for Down gravity.
    /// </summary>
    private bool TryGetBottomNode(int row, int column, out Stone bottom)
    {
        bottom = null;
        if (row > 0)
        {
            bottom = stones[row - 1, column];
        }
        return CheckStoneNotNullAndNotDestroyed(bottom);
    }

    private bool TryGetTopNode(int row, int column, out Stone top)
    {
        top = null;
        if (row + 1 < rows)
        {
            top = stones[row + 1, column];
        }
        return CheckStoneNotNullAndNotDestroyed(top);
    }

    
    /// <summary>
    /// Applies two exclusion rules. A neighbour whose ConnectingsCount is one short of its type's
    /// threshold excludes its type. A type also counts as excluded when the number of neighbours of
    /// that type, plus the new stone, reaches the threshold. For example, with a threshold of 3,
    /// two neighbours of one type give 2 + 1 = 3, which excludes it. A single neighbour of another
    /// type with ConnectingsCount 0 gives 1 + 1 = 2, and its type stays allowed.
    /// </summary>
    private HashSet<StoneType> GetExcludeTypes(List<Stone> crossNodes)
    {
        Dictionary<StoneType, int> numberOfTypes = new Dictionary<StoneType,int>(crossNodes.Count);
        HashSet<StoneType> excludeTypes = new HashSet<StoneType>();
        // counting
        foreach (var node in crossNodes)
        {
            if (!numberOfTypes.ContainsKey(node.Type))
            {
                numberOfTypes[node.Type] = 0;
            }
            numberOfTypes[node.Type]++;
            if (node.ConnectingsCount == GetCombinationNumberFor(node.Type) - 1)
            {
                excludeTypes.Add(node.Type);
            }
        }
        
        // excluding
        foreach (var type in numberOfTypes)
        {
            if ((type.Value + 1) >= GetCombinationNumberFor(type.Key))
            {
                excludeTypes.Add(type.Key);
            }
        }
        return excludeTypes;
    }
    
    /// <summary>
    /// A shift of 0 returns before the move is recorded. Otherwise each stone moves units cells and
    /// wraps around. The row is first copied with GetRow so that Set can overwrite cells without
    /// losing stones. All of the row is then disconnected and relinked with CrossConnect, which
    /// also relinks it to the live stones in the rows above and below.
    /// </summary>
    public void MoveRow(int index, int units)
    {
        if (units == 0)
        {
            return;
        }
        lastMoved = Movable.Row;
        lastMovedIndex = index;
        
        Stone[] row = GetRow(index);
        for (int i = 0; i < columns; i++)
        {
        	// The C# % operator keeps the sign of the dividend, so negative results need the
        	// correction below. For example, with 6 columns: i 4 and units 3 give 7 % 6 = 1, and i
        	// 1 and units -2 give -1, corrected to 5.
        	int Index = (i + units) % columns;
        	Index = (Index >= 0) ? Index : (Index + columns);
            Set(index, Index, row[i]);
        }
        for (int i = 0; i < columns; i++)
        {
            stones[index, i].Disconnect();
        }
        for (int i = 0; i < columns; i++)
        {
            CrossConnect(index, i);
        }

        // A shift by a whole multiple of columns, such as 6 on a 6-column row, is still recorded
        // in lastMoved and relinked, but listeners are not told.
        int absUnits = Mathf.Abs(units);
        if (absUnits % columns > 0)
        {
            onMovedListeners(Movable.Row, index, absUnits, this);
        }
    }

    /// <summary>
    /// Column counterpart of MoveRow, wrapping by rows. For example, with 5 rows, i 0 and units -7
    /// give -7 % 5 = -2, corrected to 3.
    /// </summary>
    public void MoveColumn(int index, int units)
    {
        if (units == 0)
        {
            return;
        }
        lastMoved = Movable.Column;
        lastMovedIndex = index;
        
        Stone[] column = GetColumn(index);
        for (int i = 0; i < rows; i++)
        {
        	int Index = (i + units) % rows;
        	Index = (Index >= 0) ? Index : (Index +rows);
            Set(Index, index, column[i]);
        }
        for (int i = 0; i < rows; i++)
        {
            stones[i, index].Disconnect();
        }
        for (int i = 0; i < rows; i++)
        {
            CrossConnect(i, index);
        }

        int absUnits = Mathf.Abs(units);
        if (absUnits % rows > 0)
        {
            onMovedListeners(Movable.Column, index, absUnits, this);
        }
    }

    /// <summary>
    /// A null cell is ignored. Otherwise each live neighbour is connected to the stone. The stone's
    /// own liveness is not checked here, so callers skip destroyed cells themselves.
    /// </summary>
    private void CrossConnect(int row, int column)
    {
        Stone stone = stones[row, column];
        if (stone == null)
        {
            return;
        }
        Stone left, right, top, bottom;
        List<Stone> crossNodes = new List<Stone>(4); // left, right, top, down
        if (TryGetLeftNode(row, column, out left))
        {
            crossNodes.Add(left);
        }
        if (TryGetRightNode(row, column, out right))
        {
            crossNodes.Add(right);
        }
        if (TryGetTopNode(row, column, out top))
        {
            crossNodes.Add(top);
        }
        if (TryGetBottomNode(row, column, out bottom))
        {
            crossNodes.Add(bottom);
        }
        
        foreach (var node in crossNodes)
        {
            node.Connect(stone);
        }
    }

    /// <summary>
    /// Returns a copy of the references in the row, so later Set calls on the grid do not change
    /// the array.
    /// </summary>
    private Stone[] GetRow(int index)
    {
        Stone[] row = new Stone[columns];
        for (int i = 0; i < columns; i++)
        {
            row[i] = stones[index, i];
        }
        return row;
    }

    private Stone[] GetColumn(int index)
    {
        Stone[] column = new Stone[rows];
        for (int i = 0; i < rows; i++)
        {
            column[i] = stones[i, index];
        }
        return column;
    }
    
    /// <summary>
    /// Logs the top row (rows - 1) first, so the output reads like the board with row 0 at the
    /// bottom. The row array fills the six format slots, so the board needs at least six columns,
    /// and only the first six stones are shown.
    /// </summary>
    public void PrintDebug()
    {
        for (int row = rows - 1; row >= 0; row--)
        {
            UnityEngine.Debug.Log(string.Format("{0:d} {1:d} {2:d} {3:d} {4:d} {5:d}", GetRow(row)));
        }
    }
    #endregion

    #region private methods
    
    /// <summary>
    /// A placeholder that is already destroyed, of type None and level First. Fit writes it into
    /// vacated cells so the grid keeps no nulls, and Fill finds these cells through IsDestoryed.
    /// </summary>
    private Stone CreateDestroyedStone()
    {
        Stone stone = stoneFactory.Create(StoneType.None, StoneLevel.First);
        stone.Destroy();
        return stone;
    }
    #endregion

    #region GravityProcessors
    /// <summary>
    /// Down gravity uses floorRow 0 and walkDirection +1, so stones slide toward row 0.
    /// GravityUpProcessor reuses Fit with both values reversed.
    /// </summary>
    internal class GravityDownProcessor : GravityProcessor
    {
        protected GameData gameData;
        protected int floorRow;
        protected int walkDirection = +1;

        internal GravityDownProcessor(GameData gameData)
        {
            this.gameData = gameData;
        }

        /// <summary>
        /// Chooses the cell where an upgraded stone appears. After a row move, it prefers cells in
        /// the moved row that share a column with group cells outside that row, taking the lowest
        /// column index. After a column move, the same idea uses the highest row index. With no
        /// recorded move, it takes the top-left cell, restricted to cells that just fell if any
        /// did. For example, with row 2 moved and group {(2,1),(2,2),(2,3),(3,3)}, the set of
        /// columns outside row 2 is {3}, so the pick is (2,3).
        /// </summary>
        public virtual StonePosition ProcessCombinePosition(StoneGroup stoneGroup)
        {
            StonePosition fitPos = new StonePosition();

            // on moved row/column
            if (gameData.lastMoved.Equals(GameData.Movable.Row))
            {
                int leftIndex = gameData.columns;

                HashSet<int> columns = new HashSet<int>();
                // find column in old group positions
                foreach (StonePosition position in stoneGroup.Positions)
                {
                    if (position.row != gameData.lastMovedIndex)
                    {
                        columns.Add(position.column);
                    }
                }

                // find left-most position in combine group in old position
                bool found = false;
                foreach (StonePosition position in stoneGroup.Positions)
                {
                    if (position.row == gameData.lastMovedIndex && columns.Contains(position.column) &&
                        position.column < leftIndex)
                    {
                        leftIndex = position.column;
                        fitPos = position;
                        found = true;
                    }
                }
                // Used when every group cell is in the moved row, so the set of columns outside it
                // is empty; the lowest column index in the moved row is used. For example,
                // {(2,1),(2,2),(2,3)} gives (2,1).
                if (!found)
                {
                    // find left-most position in combine group in current position
                    foreach (StonePosition position in stoneGroup.Positions)
                    {
                        if (position.row == gameData.lastMovedIndex && position.column < leftIndex)
                        {
                            leftIndex = position.column;
                            fitPos = position;
                            found = true;
                        }
                    }
                }

                // Used when no group cell lies in the moved row at all.
                if( !found)
                {
                    fitPos = GetTopLeft(stoneGroup.Positions);
                }
            }
            else if (gameData.lastMoved.Equals(GameData.Movable.Column))
            {
                int bottom = -1;

                HashSet<int> rows = new HashSet<int>();
                // find row in old group positions
                foreach (StonePosition position in stoneGroup.Positions)
                {
                    if (position.column != gameData.lastMovedIndex)
                    {
                        rows.Add(position.row);
                    }
                }

                // find bottom-most position in combine group in old position
                bool found = false;
                foreach (StonePosition position in stoneGroup.Positions)
                {
                    if (position.column == gameData.lastMovedIndex && rows.Contains(position.row) &&
                        position.row > bottom)
                    {
                        bottom = position.row;
                        fitPos = position;
                        found = true;
                    }
                }
                if (!found)
                {
                    // find bottom-most position in combine group in current position
                    foreach (StonePosition position in stoneGroup.Positions)
                    {
                        if (position.column == gameData.lastMovedIndex && position.row > bottom)
                        {
                            bottom = position.row;
                            fitPos = position;
                            found = true;
                        }
                    }
                }
                
                if( !found )
                {
                    fitPos = GetTopLeft(stoneGroup.Positions);
                }
            } else
            {
                // A flag is set when any cell of the group landed in the last Fit. The filter
                // below then keeps only those cells; when no cell landed, it keeps every cell.
                bool found = false;
                for( int i=0 ; i<stoneGroup.Positions.Count ; i++ )
                {
                    if( gameData.stones[stoneGroup.Positions[i].row, stoneGroup.Positions[i].column].JustFall )
                    {
                        found = true;
                        break;
                    }
                }

                fitPos = GetTopLeft(stoneGroup.Positions, pos =>
                    {
                        return !found || gameData.stones[pos.row, pos.column].JustFall;
                    });
            }
            return fitPos;
        }

        /// <summary>
        /// Starts from the sentinel (-1, columns). A position replaces the current pick only when
        /// it is at least as high and strictly further left, so one pass can depend on list order.
        /// For example, [(1,2),(3,4)] picks (1,2), because (3,4) is not further left. If nothing
        /// passes the filter, the error is logged and the sentinel is returned.
        /// </summary>
        private StonePosition GetTopLeft(List<StonePosition> positions, Func<StonePosition, bool> extraCriteria = null)
        {
            StonePosition fit = new StonePosition(-1, gameData.columns);
            bool found = false;
            foreach (StonePosition position in positions)
            {
                if (extraCriteria == null || extraCriteria(position))
                {
                    if (position.row >= fit.row && position.column < fit.column)
                    {
                        fit = position;
                        found = true;
                    }
                }
            }
            if (!found)
            {
                Debug.LogError("Top Left not found");
            }
            return fit;
        }

        /// <summary>
        /// Handles each column from the floor outward. referenceRow is the next cell to settle, and
        /// walkUnitsLeft is how many cells remain, counting that one. For example, with rows 0 to 3
        /// holding [X, A, X, B] (X destroyed), the first pass shifts everything down to give [A, X,
        /// B, X']. Then B shifts again to give [A, B, X, X']. A moves 1 unit from row 1, and B
        /// moves 2 units from row 3.
        /// </summary>
        public List<StoneMoved> Fit()
        {
            Dictionary<Stone, int[]> movedStones = new Dictionary<Stone, int[]>(); //<fromRow,fromCol,units>
            for (int column = 0; column < gameData.columns; column++)
            {
                int referenceRow = floorRow;
                int walkUnitsLeft = gameData.rows;

                for (int row = 0; row < gameData.rows; row++)
                {
                    Stone stone = gameData.stones[referenceRow, column];
                    if (stone.IsDestoryed)
                    {
                        /* shift up and create new node at the end */
                        if (walkUnitsLeft > 1)
                        {
                            // Moves every cell beyond referenceRow one step toward the floor,
                            // placeholders included. Each live stone that moves is disconnected,
                            // its first origin is recorded, and its unit count goes up by one.
                            for (int i = 1; i < walkUnitsLeft; i++)
                            {
                                int fromRow = referenceRow + (i * walkDirection);
                                Stone upper = gameData.stones[fromRow, column];
                                if (!upper.IsDestoryed)
                                {
                                    upper.Disconnect();
                                    if (!movedStones.ContainsKey(upper))
                                    {
                                        movedStones.Add(upper, new int[] {fromRow, column, 0});
                                    }
                                    movedStones[upper][2]++;
                                }
                                gameData.Set(fromRow - walkDirection, column, upper);
                            }
                            
                            // This is the far end of the cells still unsettled, which is left
                            // empty after the shift.
                            int destroyRow = referenceRow + walkDirection * (walkUnitsLeft - 1);
                            gameData.Set(destroyRow, column, gameData.CreateDestroyedStone());

                        }
                        else
                        {
                            gameData.Set(referenceRow, column, gameData.CreateDestroyedStone());
                        }
                    }
                    else
                    {
                        // referenceRow advances only past a live stone. After a shift the same
                        // cell is examined again, because a placeholder may have just moved into
                        // it.
                        referenceRow += this.walkDirection;
                    }
                    walkUnitsLeft--;
                }
                
              // Links are rebuilt only after the whole column has settled, so stones link to their
              // final neighbours.
              for (int row = 0; row < gameData.rows; row++)
                {
                    if (!gameData.stones[row, column].IsDestoryed)
                    {
                        gameData.CrossConnect(row, column);
                    }
                }
            }

           List<StoneMoved> moveds = new List<StoneMoved>();
            foreach (var moveInfo in movedStones)
            {
                int fromRow = moveInfo.Value[0];
                int fromCol = moveInfo.Value[1];
                int units = moveInfo.Value[2];
                // Reverses the recorded shift; for example, origin row 3 with 2 units and
                // walkDirection +1 gives row 1. JustFall marks that stone for the next
                // combine-position choice.
                int toRow = fromRow - (walkDirection*units);
                int toCol = fromCol;
                if (units > 0)
                {
                    gameData.stones[toRow, toCol].JustFall = true;
                }

                StoneMoved moved = new StoneMoved(new StonePosition(fromRow, fromCol), new StonePosition(toRow, toCol));
                moveds.Add(moved);
            }


            return moveds;
        }
    }
    /// <summary>
    /// Uses floorRow rows - 1 and walkDirection -1, so the inherited Fit slides stones toward the
    /// highest row index.
    /// </summary>
    internal class GravityUpProcessor : GameData.GravityDownProcessor
    {
        internal GravityUpProcessor(GameData gameData)
            : base(gameData)
        {
            walkDirection = -1;
            floorRow = (gameData.rows - 1);
        }
        
        /// <summary>
        /// Mirror of the Down choice. After a row move it picks the highest column index, after a
        /// column move the lowest row index, and otherwise GetBottomRight.
        /// </summary>
        public override StonePosition ProcessCombinePosition(StoneGroup stoneGroup)
        {
            StonePosition fitPos = new StonePosition();

            if (gameData.lastMoved.Equals(GameData.Movable.Row))
            {
                int rightIndex = -1;

                HashSet<int> columns = new HashSet<int>();
                // find column in old group positions
                foreach (StonePosition position in stoneGroup.Positions)
                {
                    if (position.row != gameData.lastMovedIndex)
                    {
                        columns.Add(position.column);
                    }
                }

                // find right-most position in combine group in old position
                bool found = false;
                foreach (StonePosition position in stoneGroup.Positions)
                {
                    if (position.row == gameData.lastMovedIndex && columns.Contains(position.column) &&
                        position.column > rightIndex)
                    {
                        rightIndex = position.column;
                        fitPos = position;
                        found = true;
                    }
                }
                if (!found)
                {
                    // find right-most position in combine group in current position
                    foreach (StonePosition position in stoneGroup.Positions)
                    {
                        if (position.row == gameData.lastMovedIndex && position.column > rightIndex)
                        {
                            rightIndex = position.column;
                            fitPos = position;
                            found = true;
                        }
                    }
                }

                if( !found )
                {
                    fitPos = GetBottomRight(stoneGroup.Positions);
                }
            }
            else if (gameData.lastMoved.Equals(GameData.Movable.Column))
            {
                // Starts above every row index, so the smallest row index among the group cells in
                // the moved column wins.
                int top = gameData.rows;
                HashSet<int> rows = new HashSet<int>();
                // find row in old group positions
                foreach (StonePosition position in stoneGroup.Positions)
                {
                    if (position.column != gameData.lastMovedIndex)
                    {
                        rows.Add(position.row);
                    }
                }

                // find bottom-most position in combine group in old position
                bool found = false;
                foreach (StonePosition position in stoneGroup.Positions)
                {
                    if (position.column == gameData.lastMovedIndex && rows.Contains(position.row) &&
                        position.row < top)
                    {
                        top = position.row;
                        fitPos = position;
                        found = true;
                    }
                }
                if (!found)
                {
                    // find bottom-most position in combine group in current position
                    foreach (StonePosition position in stoneGroup.Positions)
                    {
                        if (position.column == gameData.lastMovedIndex && position.row < top)
                        {
                            top = position.row;
                            fitPos = position;
                            found = true;
                        }
                    }
                }

                if( !found )
                {
                    fitPos = GetBottomRight(stoneGroup.Positions);
                }
            } else
            {
                bool found = false;
                for( int i=0 ; i<stoneGroup.Positions.Count ; i++ )
                {
                    if( gameData.stones[stoneGroup.Positions[i].row, stoneGroup.Positions[i].column].JustFall )
                    {
                        found = true;
                        break;
                    }
                }

                fitPos = GetBottomRight(stoneGroup.Positions, pos =>
                    {
                        return !found || gameData.stones[pos.row, pos.column].JustFall;
                    });
            }
            return fitPos;

        }

        /// <summary>
        /// Starts from the sentinel (rows, -1) and accepts a position only when it is no higher and
        /// strictly further right. Unlike GetTopLeft, it logs nothing when nothing qualifies and
        /// returns the sentinel.
        /// </summary>
        private StonePosition GetBottomRight(List<StonePosition> positions, Func<StonePosition, bool> extraCriteria = null)
        {
            StonePosition fit = new StonePosition(gameData.rows, -1);
            foreach (StonePosition position in positions)
            {
                if( extraCriteria == null || extraCriteria(position) )
                {
                    if (position.row <= fit.row && position.column > fit.column)
                    {
                        fit = position;
                    }
                }
            }
            return fit;
        }
    }
    /// <summary>
    /// Horizontal gravity works on rows instead of columns. walkDirection -1 and floorColumn
    /// columns - 1 make stones slide toward the highest column index. GravityLeftProcessor reverses
    /// both values.
    /// </summary>
    internal class GravityRightProcessor : GravityProcessor
    {
        protected GameData gameData;
        protected int walkDirection;
        protected int floorColumn;

        internal GravityRightProcessor(GameData gameData)
        {
            this.gameData = gameData;
            walkDirection = -1;
            floorColumn = (gameData.columns - 1);
        }
        
        /// <summary>
        /// After a row move it picks the lowest column index in the moved row, after a column move
        /// the lowest row index, and otherwise GetBottomLeft.
        /// </summary>
        public virtual StonePosition ProcessCombinePosition(StoneGroup stoneGroup)
        {
            StonePosition fitPos = new StonePosition();

            // on moved row/column
            if (gameData.lastMoved.Equals(GameData.Movable.Row))
            {
                int leftIndex = gameData.columns;

                HashSet<int> columns = new HashSet<int>();
                // find column in old group positions
                foreach (StonePosition position in stoneGroup.Positions)
                {
                    if (position.row != gameData.lastMovedIndex)
                    {
                        columns.Add(position.column);
                    }
                }

                // find left-most position in combine group in old position
                bool found = false;
                foreach (StonePosition position in stoneGroup.Positions)
                {
                    if (position.row == gameData.lastMovedIndex && columns.Contains(position.column) &&
                        position.column < leftIndex)
                    {
                        leftIndex = position.column;
                        fitPos = position;
                        found = true;
                    }
                }
                if (!found)
                {
                    // find left-most position in combine group in current position
                    foreach (StonePosition position in stoneGroup.Positions)
                    {
                        if (position.row == gameData.lastMovedIndex && position.column < leftIndex)
                        {
                            leftIndex = position.column;
                            fitPos = position;
                            found = true;
                        }
                    }
                }
                if( !found )
                {
                    fitPos = GetBottomLeft(stoneGroup.Positions);
                }
            }
            else if (gameData.lastMoved.Equals(GameData.Movable.Column))
            {
                int top = gameData.rows;

                HashSet<int> rows = new HashSet<int>();
                // find row in old group positions
                foreach (StonePosition position in stoneGroup.Positions)
                {
                    if (position.column != gameData.lastMovedIndex)
                    {
                        rows.Add(position.row);
                    }
                }

                // find bottom-most position in combine group in old position
                bool found = false;
                foreach (StonePosition position in stoneGroup.Positions)
                {
                    if (position.column == gameData.lastMovedIndex && rows.Contains(position.row) &&
                        position.row < top)
                    {
                        top = position.row;
                        fitPos = position;
                        found = true;
                    }
                }
                if (!found)
                {
                    // find bottom-most position in combine group in current position
                    foreach (StonePosition position in stoneGroup.Positions)
                    {
                        if (position.column == gameData.lastMovedIndex && position.row < top)
                        {
                            top = position.row;
                            fitPos = position;
                            found = true;
                        }
                    }
                }
                if( !found )
                {
                    fitPos = GetBottomLeft(stoneGroup.Positions);
                }
            } 
            else
            {
                bool found = false;
                for( int i=0 ; i<stoneGroup.Positions.Count ; i++ )
                {
                    if( gameData.stones[stoneGroup.Positions[i].row, stoneGroup.Positions[i].column].JustFall )
                    {
                        found = true;
                        break;
                    }
                }

                fitPos = GetBottomLeft(stoneGroup.Positions, pos =>
                    {
                        return !found || gameData.stones[pos.row, pos.column].JustFall;
                    });
            }
            return fitPos;
        }

        /// <summary>
        /// Starts from the sentinel (rows, columns) and accepts a position only when it is no
        /// higher and strictly further left.
        /// </summary>
        private StonePosition GetBottomLeft(List<StonePosition> positions, Func<StonePosition, bool> extraCriteria = null)
        {
            StonePosition fit = new StonePosition(gameData.rows, gameData.columns);
            foreach (StonePosition position in positions)
            {
                if( extraCriteria == null || extraCriteria(position))
                {
                    if (position.row <= fit.row && position.column < fit.column)
                    {
                        fit = position;
                    }
                }
            }
            return fit;
        }

        /// <summary>
        /// Same settling walk as the vertical Fit, applied along each row. For example, a 2-column
        /// row [A, X] with floorColumn 1: X at column 1 makes A shift to column 1 with 1 unit, and
        /// a placeholder fills column 0. toCol is then 0 - (-1 * 1) = 1.
        /// </summary>
        public List<StoneMoved> Fit()
        {
            Dictionary<Stone, int[]> movedStones = new Dictionary<Stone, int[]>(); //<fromRow,fromCol,units>
            for (int row = 0; row < gameData.rows; row++)
            {
                int referenceColumn = floorColumn;
                int walkUnitsLeft = gameData.columns;

                for (int column = 0; column < gameData.columns; column++)
                {
                    Stone stone = gameData.stones[row, referenceColumn];
                    if (stone.IsDestoryed)
                    {
                        /* shift up and create new node at the end */
                        if (walkUnitsLeft > 1)
                        {
                            for (int i = 1; i < walkUnitsLeft; i++)
                            {
                                int fromColumn = referenceColumn + (i * walkDirection);
                                Stone upper = gameData.stones[row, fromColumn];
                                if (!upper.IsDestoryed)
                                {
                                    upper.Disconnect();
                                    if (!movedStones.ContainsKey(upper))
                                    {
                                        movedStones.Add(upper, new int[] {row, fromColumn, 0});
                                    }
                                    movedStones[upper][2]++;
                                }
                                // fromColumn - walkDirection is one cell closer to floorColumn;
                                // for walkDirection -1 that is fromColumn + 1.
                                gameData.Set(row, fromColumn - walkDirection, upper);
                            }
                            
                            int destroyColumn = referenceColumn + walkDirection * (walkUnitsLeft-1);
                            gameData.Set(row, destroyColumn, gameData.CreateDestroyedStone());
                        }
                        else
                        {
                            gameData.Set(row, referenceColumn, gameData.CreateDestroyedStone());
                        }
                    }
                    else
                    {
                        referenceColumn += this.walkDirection;
                    }
                    walkUnitsLeft--;
                }
                
                for (int column = 0; column < gameData.columns; column++)
                {
                    if (!gameData.stones[row, column].IsDestoryed)
                    {
                        gameData.CrossConnect(row, column);
                    }
                }
            }
            
            List<StoneMoved> moveds = new List<StoneMoved>();
            foreach (var moveInfo in movedStones)
            {
                int fromRow = moveInfo.Value[0];
                int fromCol = moveInfo.Value[1];
                int units = moveInfo.Value[2];
                int toRow = fromRow;
                int toCol = fromCol - (walkDirection*units);
                if (units > 0)
                {
                    gameData.stones[toRow, toCol].JustFall = true;
                }

                StoneMoved moved = new StoneMoved(new StonePosition(fromRow, fromCol), new StonePosition(toRow, toCol));
                moveds.Add(moved);
            }
            return moveds;
        }
        
    }
    /// <summary>
    /// walkDirection +1 and floorColumn 0 make the inherited Fit slide stones toward column 0.
    /// </summary>
    internal class GravityLeftProcessor : GameData.GravityRightProcessor
    {
        internal GravityLeftProcessor(GameData gameData)
            : base(gameData)
        {
            walkDirection = +1;
            floorColumn = 0;
        }

        /// <summary>
        /// After a row move it picks the highest column index in the moved row, after a column move
        /// the highest row index, and otherwise GetTopRight.
        /// </summary>
        public override StonePosition ProcessCombinePosition(StoneGroup stoneGroup)
        {
            StonePosition fitPos = new StonePosition();

            // on moved row/column
            if (gameData.lastMoved.Equals(GameData.Movable.Row))
            {
                int rightIndex = -1;

                HashSet<int> columns = new HashSet<int>();
                // find column in old group positions
                foreach (StonePosition position in stoneGroup.Positions)
                {
                    if (position.row != gameData.lastMovedIndex)
                    {
                        columns.Add(position.column);
                    }
                }

                // find right-most position in combine group in old position
                bool found = false;
                foreach (StonePosition position in stoneGroup.Positions)
                {
                    if (position.row == gameData.lastMovedIndex && columns.Contains(position.column) &&
                        position.column > rightIndex)
                    {
                        rightIndex = position.column;
                        fitPos = position;
                        found = true;
                    }
                }
                if (!found)
                {
                    // find right-most position in combine group in current position
                    foreach (StonePosition position in stoneGroup.Positions)
                    {
                        if (position.row == gameData.lastMovedIndex && position.column > rightIndex)
                        {
                            rightIndex = position.column;
                            fitPos = position;
                            found = true;
                        }
                    }
                }
                if( !found )
                {
                    fitPos = GetTopRight(stoneGroup.Positions);
                }
            }
            else if (gameData.lastMoved.Equals(GameData.Movable.Column) )
            {
                int bottom = -1;
                HashSet<int> rows = new HashSet<int>();
                // find row in old group positions
                foreach (StonePosition position in stoneGroup.Positions)
                {
                    if (position.column != gameData.lastMovedIndex)
                    {
                        rows.Add(position.row);
                    }
                }

                // find bottom-most position in combine group in old position
                bool found = false;
                foreach (StonePosition position in stoneGroup.Positions)
                {
                    if (position.column == gameData.lastMovedIndex && rows.Contains(position.row) &&
                        position.row > bottom)
                    {
                        bottom = position.row;
                        fitPos = position;
                        found = true;
                    }
                }
                if (!found)
                {
                    // find bottom-most position in combine group in current position
                    foreach (StonePosition position in stoneGroup.Positions)
                    {
                        if (position.column == gameData.lastMovedIndex && position.row > bottom)
                        {
                            bottom = position.row;
                            fitPos = position;
                            found = true;
                        }
                    }
                }

                if( !found )
                {
                    fitPos = GetTopRight(stoneGroup.Positions);
                }
            }  else
            {
                bool found = false;
                for( int i=0 ; i<stoneGroup.Positions.Count ; i++ )
                {
                    if( gameData.stones[stoneGroup.Positions[i].row, stoneGroup.Positions[i].column].JustFall )
                    {
                        found = true;
                        break;
                    }
                }

                fitPos = GetTopRight(stoneGroup.Positions, pos =>
                    {
                        return !found || gameData.stones[pos.row, pos.column].JustFall;
                    });
            }
            return fitPos;
        }
        
        /// <summary>
        /// Starts from the sentinel (-1, -1) and accepts a position only when it is at least as
        /// high and strictly further right; the sentinel is returned when nothing qualifies.
        /// </summary>
        private StonePosition GetTopRight(List<StonePosition> positions, Func<StonePosition, bool> extraCriteria = null)
        {
            StonePosition fit = new StonePosition(-1, -1);
            foreach (StonePosition position in positions)
            {
                if( extraCriteria == null || extraCriteria(position))
                {
                    if (position.row >= fit.row && position.column > fit.column)
                    {
                        fit = position;
                    }
                }
            }
            return fit;
        }
    }
    #endregion
}
