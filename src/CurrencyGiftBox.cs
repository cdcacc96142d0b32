/*
 * Shared base for gift boxes that grant an amount of one currency. Each subclass passes the amount
 * and a fixed localization key, and ItemName resolves that key through Localization on every read.
 */
using Ixrovel;

[SerializeAll]
public abstract class CurrencyGiftBox : GiftBox
{
    private int number;
    /// <summary>
    /// Localization key from the subclass, looked up when the name is read.
    /// </summary>
    private string nameKey;

    protected CurrencyGiftBox() { }

    protected CurrencyGiftBox(int id, long createdDate, RewardConfigDetails rewardConfigDetails, RewardDetails rewardDetails, int inAppProductId, InAppProductAdditional inAppProductAdditional, int number, string nameKey)
        : base(id, createdDate, rewardConfigDetails, rewardDetails, inAppProductId, inAppProductAdditional)
    {
        this.number = number;
        this.nameKey = nameKey;
    }

    public int Number
    {
        get { return this.number; }
    }

    public override string ItemName 
    {
        get
        {
            return Localization.Get(this.nameKey);
        }
    }
}
