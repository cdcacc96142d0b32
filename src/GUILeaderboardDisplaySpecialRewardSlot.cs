/*
 * Adds to the reward slot a looping flag tween that marks the damage goal as reached, and a click
 * event that fires only after AllowClick(true).
 */
using System;

using UnityEngine;

public class GUILeaderboardDisplaySpecialRewardSlot : GUILeaderboardDisplayRewardSlot 
{
	public TweenAlpha flagAlpher;
	
	private bool isAllowClick;
	
	public Action<GUILeaderboardDisplaySpecialRewardSlot> onClicked;

	private void OnClick()
	{
		if(isAllowClick) { 
			if( onClicked != null) {
				onClicked(this);
			}
		}
	}


	/// <summary>
	/// The flag is hidden first; it plays, and true is returned, only for a non-null player rank on
	/// a leaderboard whose DamageGoal is zero or less.
	/// </summary>
	public bool InitCheckDamageGoal(LeaderboardRank _playerRank, WorldBossLeaderboard _leaderboard)
	{   
		StopFinishFlag();

		bool isDamageGoalArrive = false;

		if (_playerRank == null)
		{ 
			StopFinishFlag();
			isDamageGoalArrive = false;
		}
		else { 
			// 如果DamageGoal設置為0,則預設為有顯示
			if(_leaderboard.DamageGoal <= 0) {
				PlayFinishFlag();
				isDamageGoalArrive = true;
			}
		}

		return isDamageGoalArrive;
	}

	public void AllowClick(bool _isAllow) {
		isAllowClick = _isAllow;
	}

	public void PlayFinishFlag() 
	{
		PlayFlagAlphaOnTween();
	}
	
	public void StopFinishFlag() 
	{
		// Resetting the tween as it is hidden makes the next play start from the beginning.
		flagAlpher.gameObject.SetActive(false);
		flagAlpher.ResetToBeginning();
	}
	
	private void PlayFlagAlphaOnTween()
	{ 
		flagAlpher.style = UITweener.Style.Loop;
		flagAlpher.enabled = true;
		flagAlpher.gameObject.SetActive(true);
	}

}
