/// <summary>
/// Leaderboard for world boss fights that adds a damage goal, a speed-clear bonus and the bonus's
/// remaining seconds; ToString prints DamageGoal and Ranks.
/// </summary>
public class WorldBossLeaderboard : Leaderboard {
	public WorldBossLeaderboard() {
	
	}

    public int DamageGoal { get; set; }

    /// <summary>
    /// 获取速通加成
    /// </summary>
    public float Bonus { get; set; }
    public float BonusRemainingSeconds { get; set; }

    public override string ToString() {
        return string.Format("[WorldBossLeaderboard: DamageGoal={0}, Ranks={1}]", DamageGoal, Ranks);
    }
}
