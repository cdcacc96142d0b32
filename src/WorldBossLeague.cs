/// <summary>
/// Leaderboard season for world bosses carrying an id, name, config resource, cover image URL,
/// current and next level bounds, and a global reward. IsInTime checks StartTime ≤ time ≤ EndTime,
/// both ends inclusive, and defaults to the server's current milliseconds.
/// </summary>
public class WorldBossLeague : LeaderboardSeason {
    public WorldBossLeague() {
    }

    public int SeasonId { get; set; }
    public string Name { get; set; }
    public string ConfigResource { get; set; }
    public string CoverImageUrl { get; set; }
    public int LowerLevel { get; set; }
    public int UpperLevel { get; set; }
    public int NextLowerLevel { get; set; }
    public int NextUpperLevel { get; set; }
    public GlobalReward GlobalReward { get; set; }

    public bool IsInTime(long currentTime) {
        return (currentTime >= this.StartTime && currentTime <= this.EndTime);
    }

    public bool IsInTime() {
        return this.IsInTime(Server.CurrentTimeMillis);
    }
}
