/// <summary>
/// Base for bundle rewards that carry an image URL instead of an item; ItemName is always null.
/// </summary>
public abstract class RewardSet : BaseReward
{
	public string imageUrl { get; private set; }

	protected override string ItemName {
		get {
			return null;
		}
	}

	public RewardSet (
		RewardDetails rewardDetails,
		int number,
		string imageUrl
	) : base (rewardDetails, number)
	{
		this.imageUrl = imageUrl;
	}
}
