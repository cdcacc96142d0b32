using System;

/// <summary>
/// Serializable counterpart of StonePosition, for inspector-set moves.
/// </summary>
[Serializable]
public class StonePositionConfig
{
    public int row;
    public int column;

    public StonePosition ToStonePosition()
    {
        return new StonePosition(row, column);
    }

    public override string ToString()
    {
        return ToStonePosition().ToString();
    }
}
