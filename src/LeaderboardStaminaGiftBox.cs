/*
 * Gift box of type LEADERBOARD_STAMINA that adds nothing to the base fields. Its display name is
 * the localized text of GiftBox's default leaderboard stamina key.
 */
using System;

public class LeaderboardStaminaGiftBox : GiftBox
{
    protected LeaderboardStaminaGiftBox() { }

    public LeaderboardStaminaGiftBox(int id, long createdDate, RewardConfigDetails rewardConfigDetails, RewardDetails rewardDetails, int inAppProductId, InAppProductAdditional inAppProductAdditional)
        : base(id, createdDate, rewardConfigDetails, rewardDetails, inAppProductId, inAppProductAdditional)
    {
    }

    public override GiftBoxType Type
    {
        get { return GiftBoxType.LEADERBOARD_STAMINA; }
    }

    /// <summary>
    /// Looked up through Localization on every read.
    /// </summary>
    public override string ItemName 
    {
        get
        {
            return Localization.Get(GiftBox.DEFAULT_LEADERBOARD_STAMINA_BOX_NAME_KEY);
        }
    }
}
