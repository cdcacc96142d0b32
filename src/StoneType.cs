/// <summary>
/// Kind of stone on the board. Stone.CompareTo subtracts the values, so the order matters.
/// </summary>
public enum StoneType
{
    None,
    String,
    Keyboard,
    Wind,
    Percussion,
    Recover
}
