/// <summary>
/// Marks an achievement type as standard at 0 or incremental at 1.
/// </summary>
public enum GPAchievementType
{
    TYPE_STANDARD = 0,
    TYPE_INCREMENTAL = 1
}
