/*
 * Describes a leaderboard reward tier with a damage goal, rank bounds, a reward list and a reward
 * level that defaults to Stone.
 */
using System.Collections.Generic;

public class LeaderboardRewarded
{
	public int damageGoal;

	public int rank;

	public int upperRank;

	public int lowerRank;

	public List<IReward> rewards;

	public RewardLevel rewardLevel = RewardLevel.Stone;

	public bool IsGotReward
	{
		get
		{
			// True only when the list exists and holds at least one reward.
			return rewards != null && this.rewards.Count > 0;
		}
	}
}
