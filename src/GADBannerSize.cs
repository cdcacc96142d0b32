/// <summary>
/// Numbers ad banner sizes from 1 to 5; no member has the value 0, so a default-initialized value
/// matches no member.
/// </summary>
public enum GADBannerSize
{
	BANNER  = 1,
	SMART_BANNER = 2,
	FULL_BANNER = 3,
	LEADERBOARD = 4,
	MEDIUM_RECTANGLE = 5
}
