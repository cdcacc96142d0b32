/// <summary>
/// Mutable holder for a reward's id and gift-box name.
/// </summary>
public class RewardDetails
{
	public int Id { get; set; }
	public string GiftBoxName { get; set; }
}
