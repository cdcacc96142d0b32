/*
 * Currency gift box for diamonds. The base stores the amount and resolves "diamonds_gift_box_name"
 * for ItemName, and Type reports DIAMONDS.
 */
using System;

public class DiamondGiftBox : CurrencyGiftBox
{
    protected DiamondGiftBox() { }

    public DiamondGiftBox(int id, long createdDate, RewardConfigDetails rewardConfigDetails, RewardDetails rewardDetails, int inAppProductId, InAppProductAdditional inAppProductAdditional, int number)
        : base(id, createdDate, rewardConfigDetails, rewardDetails, inAppProductId, inAppProductAdditional, number, "diamonds_gift_box_name")
    {
    }

    public override GiftBoxType Type
    {
        get { return GiftBoxType.DIAMONDS; }
    }
}
