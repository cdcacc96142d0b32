/// <summary>
/// Currency gift box for chips. It passes the fixed key "chips_gift_box_name" to the base, which
/// localizes it for ItemName, and it reports type CHIPS.
/// </summary>
public class ChipGiftBox : CurrencyGiftBox
{
    protected ChipGiftBox() { }

    public ChipGiftBox(int id, long createdDate, RewardConfigDetails rewardConfigDetails, RewardDetails rewardDetails, int inAppProductId, InAppProductAdditional inAppProductAdditional, int number)
        : base(id, createdDate, rewardConfigDetails, rewardDetails, inAppProductId, inAppProductAdditional, number, "chips_gift_box_name")
    {

    }

    public override GiftBoxType Type
    {
        get { return GiftBoxType.CHIPS; }
    }
}
