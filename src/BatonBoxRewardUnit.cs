/// <summary>
/// Gift-box reward holding a quantity of one baton box, named after the box's Name.
/// </summary>
public class BatonBoxRewardUnit : RewardUnit<BatonBoxDetails>
{
	protected override string ItemName {
		get {
			return item.Name;
		}
	}

	public override GiftBoxType GiftBoxType {
		get {
			return GiftBoxType.BATON_BOX;
		}
	}

	public BatonBoxRewardUnit (
		RewardDetails rewardDetails,
		int number,
		BatonBoxDetails item
	) : base (rewardDetails, number, item)
	{}
}
