/*
 * Builds and runs the daily reward popup. InitSet collects which of four reward kinds are pending,
 * creates one description blog per kind under a table, and lays the table out a frame later,
 * calling the InitSet callback once layout ends. FadeIn then waits briefly and plays a scale tween
 * and an alpha tween together, and the end of the scale tween enables the OK button. Clicking OK
 * pulses the button, plays the fade-out tweens and destroys the panel when the scale tween ends.
 * Update tracks scroll momentum so OK presses are ignored while the list is moving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIDailyRewardPanel : GUIBaseFadePanel
{
	/// <summary>
	/// Kinds of pending reward. SetValueOnStart adds them in this declared order, so this is also
	/// the order of the blogs in the table.
	/// </summary>
	public enum Rewards
	{
		Login,
		Chip,
		Featuring,
		FriendRequest
	}

	public TweenScale mainScaler;

	public TweenAlpha mainAlpher;

	public GUIScaleValue mainScaleVal;

	public GUIAlphaValue mainAlphaVal;

	public UITable mTable;

	private UIScrollView mScrollView;

	public GUIOnMouse2dArea btnOk;

	private TweenScale btnOkScaler;

	public GameObject rewardDescriptionBlogPrefab;

	[HideInInspector]
	private GUIDailyRewardDescriptionBlog[] itemBlogs;

	/// <summary>
	/// Set each frame by Update. While it is true, the OK button's press, release and click
	/// handlers return early, so a touch that scrolls the list cannot trigger OK.
	/// </summary>
	private bool isDragingScroll;

	/// <summary>
	/// Caller's callback from InitSet. OnTableRepositionFinished raises it once and then clears it.
	/// </summary>
	private Action onSettingFinished;

	private void Update()
	{
		if (this.mScrollView != null)
		{
			// Any vertical momentum, positive or negative, counts as dragging. The flag drops only
			// when momentum is exactly zero.
			if (Mathf.Abs(this.mScrollView.currentMomentum.y) > 0f)
			{
				this.isDragingScroll = true;
			}
			else
			{
				this.isDragingScroll = false;
			}
		}
	}

	/// <summary>
	/// Must run before FadeIn, because it creates the blogs and looks up the scroll view that
	/// FFPS_Finished uses.
	/// </summary>
	public void InitSet(Action _setFinished)
	{
		this.onSettingFinished = _setFinished;
		this.SetValueOnStart();
	}

	public void FadeIn()
	{
		// The short wait delays the tweens. The protected FadeIn(string) overload is what actually
		// starts them.
		base.StartCoroutine(this.WaitForDataStreaming(0.135f));
	}

	public void FadeOut()
	{
		this.AllowClick(false);
		this.PlayOnTween(false);
		// headTitle is inherited and is destroyed at once. The panel itself is destroyed only when
		// the fade-out scale tween ends.
		if (this.headTitle != null)
		{
			UnityEngine.Object.Destroy(this.headTitle.gameObject);
		}
	}

	protected override string FadeIn(string _msg)
	{
		this.PlayOnTween(true);
		return _msg;
	}

	protected override void OnHeadDiscButtonClick()
	{
	}

	protected override void OnMainmapButtonClick()
	{
	}

	public override void AllowClick(bool _isAllow)
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, so this
		// ignores calls that arrive after the panel is destroyed.
		if (this == null)
		{
			return;
		}
		this.btnOk.AllowClick(_isAllow);
	}

	protected override void SetValueOnStart()
	{
		this.myManager = Singleton<GUIServiceBackgroundManager>.Instance;
		this.mySound = Singleton<GUIMainSound>.Instance;
		// Disabled so the table does not lay out while blogs are still being added. AdjustAnchor
		// repositions it explicitly afterwards.
		this.mTable.enabled = false;
		this.SetOkButton();
		this.mScrollView = NGUITools.FindInParents<UIScrollView>(this.mTable.gameObject);
		// index grows only when a reward is added, so keys stay 0..Count-1 with no gaps and
		// pendingRewards[i] below always finds its key. For example, only chips and a friend
		// request give {0: Chip, 1: FriendRequest}.
		int index = 0;
		DataManager instance = DynamicSingleton<DataManager>.Instance;
		Dictionary<int, GUIDailyRewardPanel.Rewards> pendingRewards = new Dictionary<int, GUIDailyRewardPanel.Rewards>();
		if (instance.LoginDaysCount > 0)
		{
			pendingRewards.Add(index, GUIDailyRewardPanel.Rewards.Login);
			index++;
		}
		if (instance.HaveChipsReward)
		{
			pendingRewards.Add(index, GUIDailyRewardPanel.Rewards.Chip);
			index++;
		}
		if (instance.HaveFeaturingPoint)
		{
			pendingRewards.Add(index, GUIDailyRewardPanel.Rewards.Featuring);
			index++;
		}
		if (Player.Instance.FriendRequestsCount > 0)
		{
			pendingRewards.Add(index, GUIDailyRewardPanel.Rewards.FriendRequest);
			index++;
		}
		Debug.Log("Reward Data Count :" + pendingRewards.Count);
		// With no pending rewards the array is empty and no blogs are made, but the table is still
		// repositioned and the setting callback still fires.
		this.itemBlogs = new GUIDailyRewardDescriptionBlog[pendingRewards.Count];
		for (int i = 0; i < this.itemBlogs.Length; i++)
		{
			this.itemBlogs[i] = FunctionBeta.CreatePrefab<GUIDailyRewardDescriptionBlog>(this.rewardDescriptionBlogPrefab, this.mTable.transform);
			this.itemBlogs[i].name = i + 1 + "_Daily Reward Blog";
			this.itemBlogs[i].SetValueOnRewardBlog(pendingRewards[i]);
			// Only the last blog closes its gold bar; every earlier blog shows it.
			if (i >= this.itemBlogs.Length - 1)
			{
				this.itemBlogs[i].CloseGoldBar();
			}
			else
			{
				this.itemBlogs[i].ShowGoldBar();
			}
		}
		// Parks the panel off to the side and fully transparent until OnTableRepositionFinished
		// brings it back to the origin.
		this.mainScaler.transform.localPosition = new Vector3(850f, 0f, 0f);
		this.mainAlpher.cachedRect.alpha = 0f;
		base.transform.gameObject.SetActive(true);
		base.StartCoroutine(this.AdjustAnchor());
	}

	private IEnumerator AdjustAnchor()
	{
		// Waiting to the end of the frame lets the newly created blogs finish their setup before
		// the table measures them.
		yield return new WaitForEndOfFrame();
		// The callback is attached before Reposition so that this layout pass triggers it.
		this.mTable.onReposition = new UITable.OnReposition(this.OnTableRepositionFinished);
		this.mTable.repositionNow = true;
		this.mTable.Reposition();
		yield break;
	}

	protected override IEnumerator WaitForDataStreaming(float _time)
	{
		yield return new WaitForSeconds(_time);
		this.FadeIn("daily reward (daily event)...03/06/58");
		yield break;
	}

	private void OnTableRepositionFinished()
	{
		// Reset after layout so the scroll view works from the final content bounds.
		this.mScrollView.ResetPosition();
		// Scale is set to the fade-in start value so the later scale tween begins from where the
		// panel already is.
		this.mainScaler.transform.localScale = this.mainScaleVal.start;
		this.mainScaler.transform.localPosition = new Vector3(0f, 0f, 0f);
		// After the first run with a callback, both the callback and the reposition hook are
		// cleared, so later repositions do not call it again.
		if (this.onSettingFinished != null)
		{
			this.onSettingFinished();
			this.mTable.onReposition = null;
			this.onSettingFinished = null;
		}
		Debug.Log("On Reward Table Reposition!!");
	}

	private void SetOkButton()
	{
		// Pressing inside greys the button, and pressing outside or releasing restores white. Only
		// a release inside counts as a click, and every handler does nothing while the list is
		// scrolling.
		UIWidget btnOkWidget = this.btnOk.GetComponent<UIWidget>();
		this.btnOk.onMouseDownInArea = delegate
		{
			if (this.isDragingScroll)
			{
				return;
			}
			btnOkWidget.color = Color.gray;
		};
		this.btnOk.onMouseDownOutSideArea = delegate
		{
			if (this.isDragingScroll)
			{
				return;
			}
			btnOkWidget.color = Color.white;
		};
		this.btnOk.onMouseUp = delegate
		{
			if (this.isDragingScroll)
			{
				return;
			}
			btnOkWidget.color = Color.white;
		};
		this.btnOk.onMouseUpInArea = delegate
		{
			if (this.isDragingScroll)
			{
				return;
			}
			this.OnOKButtonClick();
		};
	}

	protected override void PlayOnTween(bool _isFadeIn)
	{
		// Only the scale tween carries a completion callback. The alpha tween runs alongside it
		// without one, so the alpha tween's timing gates nothing.
		if (_isFadeIn)
		{
			this.PlayMainScaleOnTween(true, new Action(this.OnStartFinished));
			this.PlayMainAlphaOnTween(true, null);
		}
		else
		{
			this.PlayMainScaleOnTween(false, new Action(this.OnCloseFinished));
			this.PlayMainAlphaOnTween(false, null);
		}
	}

	private void PlayMainScaleOnTween(bool _isFadeIn, Action _callback = null)
	{
		// Earlier callbacks are removed first. Otherwise a callback set for the previous direction
		// would also fire when this tween ends.
		if (this.mainScaler.onFinished.Count > 0)
		{
			this.mainScaler.onFinished.Clear();
		}
		EventDelegate.Callback callback = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		// Fading in grows from mainScaleVal.start to unit scale, and fading out shrinks from unit
		// scale to mainScaleVal.end, each with its own duration, delay and curve. ResetToBeginning
		// restarts the tween from the new from value.
		if (_isFadeIn)
		{
			this.mainScaler.enabled = true;
			this.mainScaler.duration = this.mainScaleVal.durationIn;
			this.mainScaler.delay = this.mainScaleVal.delayIn;
			this.mainScaler.animationCurve = this.mainScaleVal.curveIn;
			this.mainScaler.from = this.mainScaleVal.start;
			this.mainScaler.to = Vector3.one;
			this.mainScaler.ResetToBeginning();
		}
		else
		{
			this.mainScaler.enabled = true;
			this.mainScaler.duration = this.mainScaleVal.durationOut;
			this.mainScaler.delay = this.mainScaleVal.delayOut;
			this.mainScaler.animationCurve = this.mainScaleVal.curveOut;
			this.mainScaler.from = Vector3.one;
			this.mainScaler.to = this.mainScaleVal.end;
			this.mainScaler.ResetToBeginning();
		}
		this.mainScaler.AddOnFinished(callback);
	}

	private void PlayMainAlphaOnTween(bool _isFadeIn, Action _callback = null)
	{
		if (this.mainAlpher.onFinished.Count > 0)
		{
			this.mainAlpher.onFinished.Clear();
		}
		EventDelegate.Callback callback = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		// Alpha goes from mainAlphaVal.start to 1 when fading in, and from 1 to mainAlphaVal.end
		// when fading out.
		if (_isFadeIn)
		{
			this.mainAlpher.enabled = true;
			this.mainAlpher.duration = this.mainAlphaVal.durationIn;
			this.mainAlpher.delay = this.mainAlphaVal.delayIn;
			this.mainAlpher.animationCurve = this.mainAlphaVal.curveIn;
			this.mainAlpher.from = this.mainAlphaVal.start;
			this.mainAlpher.to = 1f;
			this.mainAlpher.ResetToBeginning();
		}
		else
		{
			this.mainAlpher.enabled = true;
			this.mainAlpher.duration = this.mainAlphaVal.durationOut;
			this.mainAlpher.delay = this.mainAlphaVal.delayOut;
			this.mainAlpher.animationCurve = this.mainAlphaVal.curveOut;
			this.mainAlpher.from = 1f;
			this.mainAlpher.to = this.mainAlphaVal.end;
			this.mainAlpher.ResetToBeginning();
		}
		this.mainAlpher.AddOnFinished(callback);
	}

	protected override void OnStartFinished()
	{
		base.StartCoroutine(this.FFPS_Finished());
	}

	protected override IEnumerator FFPS_Finished()
	{
		// Waits to the end of the frame, then refreshes the scrollbars, notifies the listener, and
		// only after that enables OK.
		yield return new WaitForEndOfFrame();
		this.mScrollView.UpdateScrollbars(true);
		if (this.onStartFinished != null)
		{
			this.onStartFinished();
		}
		this.AllowClick(true);
		yield break;
	}

	protected override void OnCloseFinished()
	{
		// Both listeners are told before the object is destroyed.
		if (this.onCloseFinished != null)
		{
			this.onCloseFinished();
		}
		if (this.onInsideCloseFinished != null)
		{
			this.onInsideCloseFinished();
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void OnOKButtonClick()
	{
		// Clicks are disabled first so a second tap cannot restart the sequence while the button
		// tween runs.
		this.AllowClick(false);
		this.mySound.OkPlaySound(true);
		this.PlayOKButtonScaleOnTween(delegate
		{
			this.FadeOut();
		});
	}

	private void PlayOKButtonScaleOnTween(Action _callback = null)
	{
		// The button's TweenScale is fetched on first use and then cached.
		if (this.btnOkScaler == null)
		{
			this.btnOkScaler = this.btnOk.GetComponent<TweenScale>();
		}
		if (this.btnOkScaler.onFinished.Count > 0)
		{
			this.btnOkScaler.onFinished.Clear();
		}
		EventDelegate.Callback callback = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		this.btnOkScaler.enabled = true;
		this.btnOkScaler.ResetToBeginning();
		this.btnOkScaler.AddOnFinished(callback);
	}
}
