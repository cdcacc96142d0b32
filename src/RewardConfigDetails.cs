/// <summary>
/// Mutable holder for a reward configuration's id and gift-box title.
/// </summary>
public class RewardConfigDetails
{
	public int Id { get; set; }
	public string GiftBoxTitle { get; set; }
}
