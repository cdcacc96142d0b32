/// <summary>
/// Stamina gift-box reward with the quantity fixed at 1, named by the localized stamina gift box
/// string.
/// </summary>
public class StaminaReward : BaseReward {
	protected override string ItemName {
		get {
			return Localization.Get("stamina_gift_box_name");
		}
	}

	public override GiftBoxType GiftBoxType {
		get {
			return GiftBoxType.STAMINA;
		}
	}

	public StaminaReward (RewardDetails rewardDetails)
	: base (rewardDetails, 1)
	{}
}
