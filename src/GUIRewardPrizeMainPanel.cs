/*
 * Shows the stage rewards one popup at a time. It drops rewards with a zero quantity, closes at
 * once if none remain, and otherwise asks the sprite provider for their images. In that callback
 * it creates and initializes one display panel per reward. Initializing the last panel starts the
 * sequence, and each panel's close opens the next one until the final close shuts this panel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUIRewardPrizeMainPanel : MonoBehaviour, GUIIFadeMainPanel
{
	public Transform widgetPanels;

	public GameObject rewardDisplayPrefab;

	private GUIRewardPrizeDisplayPanel[] rewardPrizeDisplays;

	/// <summary>
	/// Index of the display panel currently showing; it only ever increases.
	/// </summary>
	private int mStartCount;

	public GUIRewardPrizeDisplayPanel[] RewardPrizeDisplays
	{
		get
		{
			return this.rewardPrizeDisplays;
		}
	}

	public Action onStartFinished
	{
		get;
		set;
	}

	public Action<bool> onCloseFinished
	{
		get;
		set;
	}

	public void FadeIn()
	{
		this.SetValueOnStart();
	}

	public void FadeOut()
	{
		this.OnCloseFinished(true);
	}

	private void SetValueOnStart()
	{
		List<IReward> mRewards = DynamicSingleton<DataManager>.Instance.StageRewards;
		for (int i = 0; i < mRewards.Count; i++)
		{
			// Stepping i back after RemoveAt rechecks the element that slid into slot i. With
			// numbers [0, 0, 5], both zeros are removed and 5 stays.
			if (mRewards[i].number == 0)
			{
				mRewards.RemoveAt(i);
				i--;
			}
		}
		Debug.Log("stage rewards: " + mRewards.Count);
		if (mRewards.Count == 0)
		{
			this.OnCloseFinished(true);
			return;
		}
		this.rewardPrizeDisplays = new GUIRewardPrizeDisplayPanel[mRewards.Count];
		SpriteProviderFactory.Instance.GetSpriteProvider(mRewards, delegate(RewardSpriteProvider images)
		{
			for (int j = 0; j < this.rewardPrizeDisplays.Length; j++)
			{
				this.rewardPrizeDisplays[j] = FunctionBeta.CreatePrefab<GUIRewardPrizeDisplayPanel>(this.rewardDisplayPrefab, this.widgetPanels);
				NGUITools.SetLayer(this.rewardPrizeDisplays[j].gameObject, base.gameObject.layer);
				this.rewardPrizeDisplays[j].name = j + 1 + "_Reward Prize Display Panel";
				// onInitialized is set only on the last panel, and before its InitSet, which
				// raises it synchronously. So the sequence starts only after every panel exists.
				if (j >= this.rewardPrizeDisplays.Length - 1)
				{
					base.transform.gameObject.SetActive(true);
					this.rewardPrizeDisplays[j].onInitialized = new Action(this.OpenRewardDisplayPanel);
				}
				this.rewardPrizeDisplays[j].InitSet(mRewards[j], images.GetSprite(mRewards[j]), false, false);
			}
		});
	}

	private void OpenRewardDisplayPanel()
	{
		this.rewardPrizeDisplays[this.mStartCount].FadeIn();
		// Callbacks are attached right after FadeIn. Its short delay means they are in place
		// before the tweens finish.
		this.rewardPrizeDisplays[this.mStartCount].onStartFinished = new Action(this.OnStartFinished);
		this.rewardPrizeDisplays[this.mStartCount].onCloseFinished = delegate
		{
			if (++this.mStartCount >= this.rewardPrizeDisplays.Length)
			{
				this.OnCloseFinished(true);
			}
			else
			{
				this.OpenRewardDisplayPanel();
			}
		};
	}

	public void OnStartFinished()
	{
		if (this.onStartFinished != null)
		{
			this.onStartFinished();
		}
	}

	public void OnCloseFinished(bool _isTomainmap)
	{
		// The listener runs after Destroy is requested but before the destroy takes effect at the
		// end of the frame.
		UnityEngine.Object.Destroy(base.gameObject);
		if (this.onCloseFinished != null)
		{
			this.onCloseFinished(_isTomainmap);
		}
	}
}
