/*
 * Builds tutorial board data from inspector settings. Stone chances come from the stoneChanges
 * array. When columns have fixed stone sequences, the random source is wrapped so each column
 * first hands out its scripted stones in order, then falls back to the chance table.
 */
using System.Collections.Generic;

public class TutorialGameDataBuilder : BaseMonoBehaviour, GameDataBuilder
{
    public int rows;
    public int columns;

    public int defaultCombinationNumber;
    public float comboTimeout = 3.5f;
    public StoneTypeChange[] stoneChanges;
    public ColumnFixedStoneMapping[] fixedStones;

    public float ComboTimeout
    {
        get
        {
            return comboTimeout;
        }
        set
        {
            comboTimeout = value;
        }
    }

    public int ExtraFeverComboStep { get; set; }
    public int FeverBrokenStep { get; set; }
    public float ExtraFeverComboBonus { get; set; }
    public float ExtraComboFadeTime { get; set; }

    private Dictionary<StoneType, float> changes;

    public Dictionary<StoneType, float> Chances
    {
        get
        {
            if (changes == null)
            {
                // Built once; if a stone type appears twice, the later entry wins because the
                // indexer overwrites it.
                changes = new Dictionary<StoneType, float>(stoneChanges.Length);
                foreach (StoneTypeChange change in stoneChanges)
                {
                    changes[change.type] = change.change;
                }
            }
            return changes;
        }
        set
        {
            // The chance table can be set only through stoneChanges in the inspector.
            throw new System.NotSupportedException();
        }
    }

    public GameData Build()
    {
        StoneTypeRandom random = new FixedStoneTypeRandom(Chances);
        // New queues are made on each Build, so each game starts its scripted columns from the
        // first stone.
        if (fixedStones.Length > 0)
        {
            Queue<StoneType>[] columnQueues = new Queue<StoneType>[fixedStones.Length];
            for (int i = 0; i < fixedStones.Length; i++)
            {
                // Queue i feeds board column i.
                columnQueues[i] = fixedStones[i].CreateQueue();
            }
            random = new TutorialStoneTypeRandom(random, columnQueues);
        }
        GameData gameData = new GameData(rows, columns, random, defaultCombinationNumber, comboTimeout);
        return gameData;
    }
}

[System.Serializable]
public class ColumnFixedStoneMapping
{
    public StoneType[] stones;

    public Queue<StoneType> CreateQueue()
    {
        // Copies the array in order, so dequeuing does not change the serialized stones.
        return new Queue<StoneType>(stones);
    }
}

[System.Serializable]
public class StoneTypeChange
{
    public StoneType type;
    public float change;
}
