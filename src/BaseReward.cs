/*
 * Base for rewards: it stores the count and optional details, and subclasses supply the item name
 * and the gift box type.
 */
using UnityEngine;

public abstract class BaseReward : IReward
{
	private RewardDetails rewardDetails;

	protected BaseReward(RewardDetails rewardDetails, int number)
	{
		this.rewardDetails = rewardDetails;
		this.number = number;
	}

	public string name
	{
		get 
		{ 
			// A non-empty GiftBoxName in the details overrides the subclass's ItemName; null
			// details fall back to ItemName.
			if (this.rewardDetails != null && !string.IsNullOrEmpty(this.rewardDetails.GiftBoxName))
			{
				return this.rewardDetails.GiftBoxName;
			}
	
			return this.ItemName;
		}
	}
	
	protected abstract string ItemName { get; }
	
	public int number { get; private set; }
	
	public abstract GiftBoxType GiftBoxType { get; }
}
