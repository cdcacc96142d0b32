/// <summary>
/// Represents a collection of values for a leaderboard.
/// </summary>

public enum GPCollectionType
{
    /// <summary>
    /// GLOBAL is zero here but one in GK_CollectionType; don't cast between them.
    /// </summary>
    GLOBAL = 0,
    FRIENDS = 1
}
