/// <summary>
/// Baton bundle reward shown through an image URL rather than an item.
/// </summary>
public class BatonSetReward : RewardSet {
	public override GiftBoxType GiftBoxType {
		get {
			return GiftBoxType.BATON_SET;
		}
	}

	public BatonSetReward (
		RewardDetails rewardDetails,
		int number,
		string imageUrl
	) : base (rewardDetails, number, imageUrl) {}
}
