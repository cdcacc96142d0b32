/// <summary>
/// Stone level; three stones of one level combine into one of the next. Used as a sprite index.
/// </summary>
public enum StoneLevel
{
    First,
    Second,
    Third
}
