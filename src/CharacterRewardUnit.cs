/// <summary>
/// Gift-box reward for a quantity of one character, named by the character details' name.
/// </summary>
public class CharacterRewardUnit : RewardUnit<CharacterDetails>
{
	protected override string ItemName {
		get {
			return item.name;
		}
	}

	public override GiftBoxType GiftBoxType {
		get {
			return GiftBoxType.CHARACTER;
		}
	}

	public CharacterRewardUnit (
		RewardDetails rewardDetails,
		int number,
		CharacterDetails item
	) : base (rewardDetails, number, item)
	{}
}
