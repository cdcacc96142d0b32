/// <summary>
/// Represents a time span setting on a leaderboard.
/// </summary>

public enum GPBoardTimeSpan
{
    /// <summary>
    /// Same numbering as GK_TimeSpan: today zero, week one, all time two.
    /// </summary>
    TODAY = 0,
    WEEK = 1,
    ALL_TIME = 2
}
