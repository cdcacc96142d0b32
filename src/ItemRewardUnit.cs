/// <summary>
/// Gift-box reward for a quantity of one item, named by the item details' name.
/// </summary>
public class ItemRewardUnit : RewardUnit<ItemDetails>
{
	protected override string ItemName {
		get {
			return item.name;
		}
	}

	public override GiftBoxType GiftBoxType {
		get {
			return GiftBoxType.ITEM;
		}
	}

	public ItemRewardUnit (
		RewardDetails rewardDetails,
		int number,
		ItemDetails item
	) : base (rewardDetails, number, item)
	{}
}
