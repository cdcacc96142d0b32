using System;

/// <summary>
/// Reward slot of one rank bracket, with a blinking flag while the player's rank lies inside the
/// bracket; it can be clicked once allowed.
/// </summary>
public class GUILeaderboardDisplayRankRewardSlot : GUILeaderboardDisplayRewardSlot
{
	public TweenAlpha flagAlpher;

	private bool isAllowClick;

	public Action<GUILeaderboardDisplayRankRewardSlot> onClicked;

	private void OnClick()
	{
		if(isAllowClick && onClicked != null) {
			onClicked(this);
		}
	}

	/// <summary>
	/// Brackets run from UpperRank (the best) to LowerRank; with no player rank the flag stays
	/// hidden.
	/// </summary>
	public bool InitCheckPlayerRank(LeaderboardRank _playerRank)
	{
		StopFinishFlag();

		bool isInRank = _playerRank != null && ItemRankReward != null
			&& _playerRank.Rank >= ItemRankReward.UpperRank && _playerRank.Rank <= ItemRankReward.LowerRank;

		if(isInRank) {
			PlayFinishFlag();
		}

		return isInRank;
	}

	public void AllowClick(bool _isAllow) {
		isAllowClick = _isAllow;
	}

	public void PlayFinishFlag()
	{
		// Loop style keeps the flag blinking until StopFinishFlag hides it.
		flagAlpher.style = UITweener.Style.Loop;
		flagAlpher.enabled = true;
		flagAlpher.gameObject.SetActive(true);
	}

	public void StopFinishFlag()
	{
		flagAlpher.gameObject.SetActive(false);
		flagAlpher.ResetToBeginning();
	}
}
