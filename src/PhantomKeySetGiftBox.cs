/*
 * Gift box of type PHANTOM_KEY_SET built from the base fields alone.
 */
using System;

public class PhantomKeySetGiftBox : GiftBox
{
    protected PhantomKeySetGiftBox() { }

    public PhantomKeySetGiftBox(int id, long createdDate, RewardConfigDetails rewardConfigDetails, RewardDetails rewardDetails, int inAppProductId, InAppProductAdditional inAppProductAdditional)
        : base(id, createdDate, rewardConfigDetails, rewardDetails, inAppProductId, inAppProductAdditional)
    {
    }

    public override GiftBoxType Type
    {
        get { return GiftBoxType.PHANTOM_KEY_SET; }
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
