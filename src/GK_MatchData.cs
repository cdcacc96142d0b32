/// <summary>
/// Groups the enums for match data: match type, turn-based outcomes, match and participant
/// statuses, send modes, photo sizes and connection states.
/// </summary>
public enum GK_MatchType
{
	TurnBased,
	RealTime
}
/// <summary>
/// Outcome values are explicit, from None at 0 to Fourth at 9, with the placings First to Fourth at
/// 6 to 9.
/// </summary>
public enum GK_TurnBasedMatchOutcome
{
	None = 0,
	Quit = 1,
	Won = 2,
	Lost = 3,
	Tied = 4,
	TimeExpired = 5,
	First = 6,
	Second = 7,
	Third = 8,
	Fourth = 9
}
public enum GK_TurnBasedMatchStatus
{
	Unknown,
	Open,
	Ended,
	Matching
}
public enum GK_TurnBasedParticipantStatus
{
	Unknown,
	Invited,
	Declined,
	Matching,
	Active,
	Done
}
public enum GK_MatchSendDataMode
{
	RELIABLE,
	UNRELIABLE
}
public enum GK_PhotoSize
{
	GKPhotoSizeSmall,
	GKPhotoSizeNormal
}
public enum GK_PlayerConnectionState
{
	Unknown,
	Connected,
	Disconnected
}
