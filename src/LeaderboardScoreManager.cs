/*
 * Keeps a running world boss damage total in ObscuredPrefs and reports the leaderboard score as
 * that total divided by 1000, rounded down.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

public static class LeaderboardScoreManager
{
	public static void ClearWorldBossScore()
	{
		ObscuredPrefs.DeleteKey(Keys.WorldBossLeaderboardScoreKey);
	}

	public static int GetWorldBossScore()
	{
		// For example, a total of 2499 damage gives a score of 2.
		return Mathf.FloorToInt((float)LeaderboardScoreManager.GetTotalDamage() / 1000f);
	}

	public static int GetTotalDamage()
	{
		return ObscuredPrefs.GetInt(Keys.WorldBossLeaderboardScoreKey, 0);
	}

	public static void AddWorldBossScore(int add)
	{
		int totalDamage = LeaderboardScoreManager.GetTotalDamage();
		ObscuredPrefs.SetInt(Keys.WorldBossLeaderboardScoreKey, add + totalDamage);
	}
}
