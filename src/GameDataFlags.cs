/*
 * Marks which game data sections are meant, as bit flags that can be combined.
 */
using System;


/// <summary>
/// Each nonzero member is a distinct power of two, so values OR together: USER with INVENTORY gives
/// 0x0003.
/// </summary>
[Flags]
public enum GameDataFlags {
	NONE					= 0,
	USER					= 0x0001, 
	INVENTORY				= 0x0002, 
	FRIENDS					= 0x0004,
	FRIEND_REQUESTS			= 0x0008, 
	FEATURINGS				= 0x0010, 
	DAILY_REWARD			= 0x0020, 
	/// <summary>
	/// These obsolete members still occupy their bits, and using them raises a compiler warning.
	/// </summary>
	[Obsolete] DAILY_EVENT				= 0x0040,
	[Obsolete] SEASON_EVENTS			= 0x0080,
	[Obsolete] ONE_TIME_EVENTS			= 0x0100,
	STORE_PRICE				= 0x0200,
	[Obsolete] WORLD_BOSS_LEAGUE		= 0x0400,
	WORLD_BOSS_LEADERBOARD	= 0x0800,
	NEW_GIFT_BOXES			= 0x1000,
	ANNOUNCEMENTS			= 0x2000,
	TUTORIAL_STATE			= 0x4000,
}
