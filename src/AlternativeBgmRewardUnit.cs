/// <summary>
/// Wraps one AlternativeBgm as a gift-box reward, with the quantity fixed at 1 and the name taken
/// from the item.
/// </summary>
public class AlternativeBgmRewardUnit : RewardUnit<AlternativeBgm>
{
	protected override string ItemName {
		get {
			return item.Name;
		}
	}

	public override GiftBoxType GiftBoxType {
		get {
			return GiftBoxType.ALTERNATIVE_BGM;
		}
	}

	public AlternativeBgmRewardUnit (
		RewardDetails rewardDetails,
		AlternativeBgm item
	) : base (rewardDetails, 1, item)
	{} 
}
