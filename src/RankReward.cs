/// <summary>
/// GlobalReward with UpperRank and LowerRank bounds, both settable after construction.
/// </summary>
public class RankReward : GlobalReward
{
	public RankReward (RewardConfigDetails rewardConfigDetails) : base (rewardConfigDetails) {}

	public int UpperRank { get; set; }
	public int LowerRank { get; set; }
}
