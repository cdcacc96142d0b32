/// <summary>
/// 現金 除了鑽石、金幣、吉他幣，仍有可能往後有其他物品也是以現金方式給予
/// </summary>
public abstract class CurrencyReward : BaseReward
{
	/// <summary>
	/// A localization key, resolved again on every ItemName read rather than stored as text.
	/// </summary>
	private string nameKey;
	
	protected CurrencyReward(RewardDetails rewardDetails, int number, string nameKey)
		: base(rewardDetails, number) {
		this.nameKey = nameKey;
	}

	/// <summary>
	/// Looks up nameKey through Localization.Get on each access instead of caching the result.
	/// </summary>
	protected override string ItemName {
		get {
			return Localization.Get(nameKey);
		}
	}
}

/// <summary>
/// Each currency subclass supplies only its own localization key and GiftBoxType. The amount is
/// passed through unchanged to BaseReward.
/// </summary>
public class DiamondReward : CurrencyReward {

	public DiamondReward(RewardDetails rewardDetails, int number)
		: base(rewardDetails, number, "diamonds_gift_box_name") {
	}

	public override GiftBoxType GiftBoxType {
		get {
			return GiftBoxType.DIAMONDS;
		}
	}
}

public class CoinReward : CurrencyReward {

	public CoinReward(RewardDetails rewardDetails, int number)
		: base(rewardDetails, number, "coins_gift_box_name") {
	}

	public override GiftBoxType GiftBoxType {
		get {
			return GiftBoxType.COINS;
		}
	}
}

public class ChipReward : CurrencyReward {

	public ChipReward(RewardDetails rewardDetails, int number)
		: base(rewardDetails, number, "chips_gift_box_name") {
	}

	public override GiftBoxType GiftBoxType {
		get {
			return GiftBoxType.CHIPS;
		}
	}
}
