/// <summary>
/// A reward's display name, count and gift box kind, all read-only.
/// </summary>
public interface IReward
{
	string name { get; }

	int number { get; }

	GiftBoxType GiftBoxType { get; }
}
