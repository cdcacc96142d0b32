/*
 * Holds a season's start and end times as longs, plus its list of rank rewards.
 */
using System.Collections.Generic;

public class LeaderboardSeason
{
	public long StartTime
	{
		get;
		set;
	}

	public long EndTime
	{
		get;
		set;
	}

	public List<RankReward> RankRewards
	{
		get;
		set;
	}
}
