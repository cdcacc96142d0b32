/// <summary>
/// A cell of the board, indexed [row, column] with row 0 at the bottom. A value type, so equal
/// cells are equal keys.
/// </summary>
public struct StonePosition
{
    public int row;
    public int column;

    public StonePosition(int row, int column)
    {
        this.row = row;
        this.column = column;
    }

    public override string ToString()
    {
        return string.Format("({0}, {1})", row, column);
    }
}
