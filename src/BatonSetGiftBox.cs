/*
 * Gift box for a baton set. It reuses the baton box base unchanged, reports type BATON_SET, and
 * has no item name of its own.
 */
using System;

public class BatonSetGiftBox : BatonBoxGiftBox
{
    protected BatonSetGiftBox() { }

    public BatonSetGiftBox(int id, long createdDate, RewardConfigDetails rewardConfigDetails, RewardDetails rewardDetails, int inAppProductId, InAppProductAdditional inAppProductAdditional, BatonBoxDetails item)
        : base(id, createdDate, rewardConfigDetails, rewardDetails, inAppProductId, inAppProductAdditional, item)
    {
    }

    public override GiftBoxType Type
    {
        get { return GiftBoxType.BATON_SET; }
    }

    /// <summary>
    /// Returns null rather than localized text, so callers that show ItemName must handle null.
    /// </summary>
    public override string ItemName 
    {
        get
        {
            return null;
        }
    }
}
