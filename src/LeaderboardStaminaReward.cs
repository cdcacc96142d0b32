/// <summary>
/// Leaderboard stamina gift with the quantity fixed at 1, named by a localized string rather than
/// an item.
/// </summary>
public class LeaderboardStaminaReward : BaseReward
{
	protected override string ItemName {
		get {
			return Localization.Get("leaderboard_stamina_gift_box_name");
		}
	}

	public override GiftBoxType GiftBoxType {
		get {
			return GiftBoxType.LEADERBOARD_STAMINA;
		}
	}

	public LeaderboardStaminaReward (RewardDetails rewardDetails)
	: base (rewardDetails, 1)
	{}
}
