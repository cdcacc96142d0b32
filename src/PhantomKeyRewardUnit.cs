/// <summary>
/// Phantom key gift-box reward wrapping EnemyDetails with a quantity, named by the enemy details'
/// name.
/// </summary>
public class PhantomKeyRewardUnit : RewardUnit<EnemyDetails>
{
	protected override string ItemName {
		get {
			return item.name;
		}
	}

	public override GiftBoxType GiftBoxType {
		get {
			return GiftBoxType.PHANTOM_KEY;
		}
	}

	public PhantomKeyRewardUnit (
		RewardDetails rewardDetails,
		int number,
		EnemyDetails item
	) : base (rewardDetails, number, item)
	{}
}
