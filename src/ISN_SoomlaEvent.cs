/// <summary>
/// Lifecycle of a social action numbered 1 to 4, so zero matches no member.
/// </summary>
public enum ISN_SoomlaEvent
{
	STARTED = 1,
	FINISHED = 2,
	CANCELLED = 3,
	FAILED = 4
}
