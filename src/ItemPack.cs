/*
 * Carries a list of rewards as a settable property that stays null until it is assigned.
 */
using System.Collections.Generic;

public class ItemPack
{
	public List<IReward> rewards
	{
		get;
		set;
	}
}
