/// <summary>
/// Item pack that wraps a reward config. Name gives the config's gift box title, or null when the
/// pack has no config.
/// </summary>
public class GlobalReward : ItemPack
{
    public GlobalReward(RewardConfigDetails rewardConfigDetails)
    {
        this.RewardConfigDetails = rewardConfigDetails;
    }

    public RewardConfigDetails RewardConfigDetails { get; private set; }
    public string Name
    {
        get
        {
            return this.RewardConfigDetails != null ? RewardConfigDetails.GiftBoxTitle : null;
        }
    }
    public string ImageUrl { get; set; }
}
