/// <summary>
/// Gift-box reward for a quantity of one baton, named by the baton details' name.
/// </summary>
public class BatonRewardUnit : RewardUnit<BatonDetails>
{
	protected override string ItemName {
		get {
			return item.name;
		}
	}

	public override GiftBoxType GiftBoxType {
		get {
			return GiftBoxType.BATON;
		}
	}

	public BatonRewardUnit (
		RewardDetails rewardDetails,
		int number,
		BatonDetails item
	) : base (rewardDetails, number, item)
	{}
}
