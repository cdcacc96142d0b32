/*
 * Defines leaderboard time spans 0 to 2 and collection types in which FRIENDS is 0 and GLOBAL is
 * 1, the reverse of GPCollectionType's values.
 */
using UnityEngine;

public enum GK_TimeSpan
{
	TODAY = 0,
	WEEK = 1,
	ALL_TIME = 2
}
public enum GK_CollectionType
{
	GLOBAL = 1,
	FRIENDS = 0
}
