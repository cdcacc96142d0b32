/// <summary>
/// Base for rewards wrapping one typed item and a quantity.
/// </summary>
public abstract class RewardUnit<T> : BaseReward
{
	public T item { get; private set; }

	protected RewardUnit (
		RewardDetails rewardDetails,
		int number,
		T item
	) : base (rewardDetails, number)
	{
		this.item = item;
	}
}
