/// <summary>
/// Phantom key bundle reward with a quantity and an image URL, with no item name.
/// </summary>
public class PhantomKeySetReward : RewardSet
{
	public override GiftBoxType GiftBoxType {
		get {
			return GiftBoxType.PHANTOM_KEY_SET;
		}
	}
	public PhantomKeySetReward (
		RewardDetails rewardDetails,
		int number,
		string imageUrl
	) : base (rewardDetails, number, imageUrl) {}
}
