/*
 * Gift box of type STAMINA that adds nothing to the base fields. Its name is the localized text of
 * GiftBox's default stamina key.
 */
using System;

public class StaminaGiftBox : GiftBox
{
    protected StaminaGiftBox() { }

    public StaminaGiftBox(int id, long createdDate, RewardConfigDetails rewardConfigDetails, RewardDetails rewardDetails, int inAppProductId, InAppProductAdditional inAppProductAdditional)
        : base(id, createdDate, rewardConfigDetails, rewardDetails, inAppProductId, inAppProductAdditional)
    {
    }

    public override GiftBoxType Type
    {
        get { return GiftBoxType.STAMINA; }
    }

    /// <summary>
    /// Looked up through Localization each time it is read.
    /// </summary>
    public override string ItemName 
    {
        get
        {
            return Localization.Get(GiftBox.DEFAULT_STAMINA_BOX_NAME_KEY);
        }
    }
}
