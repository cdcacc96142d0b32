/*
 * Holds a leaderboard as a settable list of ranked entries that stays null until it is assigned.
 */
using System.Collections.Generic;

public class Leaderboard
{
	public List<LeaderboardRank> Ranks
	{
		get;
		set;
	}
}
