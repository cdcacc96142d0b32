/// <summary>
/// Character bundle reward carrying a quantity and an image URL, with no item name.
/// </summary>
public class CharacterSetReward : RewardSet
{
	public override GiftBoxType GiftBoxType {
		get {
			return GiftBoxType.CHARACTER_SET;
		}
	}
	public CharacterSetReward (
		RewardDetails rewardDetails,
		int number,
		string imageUrl
	) : base (rewardDetails, number, imageUrl) {}
}
