/*
 * Currency gift box for coins. The amount and the key "coins_gift_box_name" go to the base, and
 * Type reports COINS.
 */
using System;

public class CoinGiftBox : CurrencyGiftBox
{
    protected CoinGiftBox() { }

    /// <summary>
    /// The amount is kept by the base as Number.
    /// </summary>
    public CoinGiftBox(int id, long createdDate, RewardConfigDetails rewardConfigDetails, RewardDetails rewardDetails, int inAppProductId, InAppProductAdditional inAppProductAdditional, int number)
        : base(id, createdDate, rewardConfigDetails, rewardDetails, inAppProductId, inAppProductAdditional, number, "coins_gift_box_name")
    {

    }

    public override GiftBoxType Type
    {
        get { return GiftBoxType.COINS; }
    }
}
