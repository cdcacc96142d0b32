/*
 * Supplies stone types for a tutorial board. Each column has a queue of scripted stones that is
 * used up first; once a column's queue is empty, or the column has no queue, requests go to the
 * wrapped random source.
 */
using System.Collections.Generic;

public class TutorialStoneTypeRandom : StoneTypeRandom
{
    private StoneTypeRandom _delegate;                              // Provides fallback strategy
    public Queue<StoneType>[] columnQueues;

    public TutorialStoneTypeRandom(StoneTypeRandom randomer, Queue<StoneType>[] columnQueues)
    {
        _delegate = randomer;
        this.columnQueues = columnQueues;
    }

    public Queue<StoneType>[] ColumnQueues
    {
        get
        {
            return columnQueues;
        }
    }

    /**
     * {@inheritDoc}
     */
    public StoneType Random(int row, int column, HashSet<StoneType> excludeTypes = null)
    {
        // Dequeuing uses each scripted stone only once. Columns at or past the number of queues
        // always use the fallback, and excludeTypes is ignored for scripted stones.
        if (column < columnQueues.Length && columnQueues[column].Count > 0)
        {
            return columnQueues[column].Dequeue();
        }
        else
        {
            return _delegate.Random(row, column, excludeTypes);
        }
    }
}
