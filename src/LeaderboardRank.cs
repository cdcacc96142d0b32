/// <summary>
/// One leaderboard entry that pairs a user with a rank and a score; ToString prints all three.
/// </summary>
public class LeaderboardRank
{

	public FriendData User
	{
		get;
		set;
	}

	public int Rank
	{
		get;
		set;
	}

	public int Score
	{
		get;
		set;
	}

	public override string ToString()
	{
		return string.Format ("[LeaderboardRank: User={0}, Rank={1}, Score={2}]", User, Rank, Score);
	}
}
