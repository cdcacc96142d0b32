/*
 * Shows a world-boss result panel with the damage total and either a reward list or a no-reward
 * layout, animated in and out with NGUI tweens. Calling the public FadeIn sets every animated part
 * to its start pose and fills the labels from the data manager's world-boss reward record. After a
 * 0.135 second coroutine wait it plays the fade-in chain, and the last tween in that chain enables
 * the OK button. Pressing OK disables clicks, plays the button's scale tween and then the fade-out
 * tweens. When the top content tween finishes, the panel destroys its own GameObject and raises
 * the close callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIWorldbossDamagePrizePanel : GUIBaseFadePanel
{
	/// <summary>
	/// Number of reward lines the layout is built around; reward counts below it shift the title
	/// down and counts above it shift it up.
	/// </summary>
	private const int MAX_REWARDS_LINE = 3;

	public TweenScale swordPanelScaler;

	public TweenRotation leftSwordRotater;

	public TweenRotation rightSwordRotater;

	public TweenScale damageBarScaler;

	public TweenScale topContentScaler;

	public TweenScale bottomContentScaler;

	public TweenAlpha auraBackgroundAlpher;

	public Transform auraBackgroundRotater;

	public TweenAlpha mainAlpher;

	public GUIScaleValue swordPanelScaleVal;

	public GUIRotateValue leftSwordRotateVal;

	public GUIRotateValue rightSwordRotateVal;

	public GUIScaleValue damageBarScaleVal;

	public GUIScaleValue topContentScaleVal;

	public GUIScaleValue bottomContentScaleVal;

	public GUIAlphaValue auraBackgroundAlphaVal;

	public GUIAlphaValue mainAlphaVal;

	public UILabel damageLabel;

	public UILabel titleLabel;

	public Transform rewardContentInfoPanel;

	public Transform notRewardContentInfoPanel;

	public UILabel itemListLabel;

	public GUIOnMouse2dArea btnOk;

	private TweenScale btnOkScaler;

	public UIPanel effectLayerPanel;

	public UIPanel topLayerPanel;

	public GameObject effectPrefab;

	public float bgRotateSpeed = 1f;

	/// <summary>
	/// Vertical offset applied per missing reward line in SetContentPosition; a negative value
	/// moves the title down.
	/// </summary>
	public float contentAverage = -14f;

	/// <summary>
	/// Reward record read once in SetValueOnStart; the reward list and layout offset are built from
	/// it.
	/// </summary>
	private LeaderboardRewarded rewardInfo;

	private Transform mEffect;

	/// <summary>
	/// Running total shared by the recursive GetChilds calls, so it must be zeroed before each
	/// count.
	/// </summary>
	private int getChildCount;

	/// <summary>
	/// Loop flag for CupBgRotator; clearing it ends the coroutine on its next frame.
	/// </summary>
	private bool isCupBgPlay;

	/// <summary>
	/// Entry point for showing the panel; the tweens start later, from WaitForDataStreaming.
	/// </summary>
	public void FadeIn()
	{
		SetValueOnStart();
	}

	/// <summary>
	/// Clicks are blocked first so that a second press during the fade-out cannot restart it; the
	/// tween chain ends in OnCloseFinished.
	/// </summary>
	public void FadeOut()
	{
		AllowClick(false);
		PlayOnTween(false);
		if (headTitle != null)
		{
			UnityEngine.Object.Destroy(headTitle.gameObject);
		}
	}

	/// <summary>
	/// Called by WaitForDataStreaming once the start poses are set; the message is returned
	/// unchanged.
	/// </summary>
	protected override string FadeIn(string _msg)
	{
		PlayOnTween(true);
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
		// Unity's overloaded equality makes a destroyed component compare equal to null, so late
		// calls after Destroy return here instead of touching btnOk.
		if (this == null)
		{
			return;
		}
		btnOk.AllowClick(_isAllow);
	}

	protected override void SetValueOnStart()
	{
		// Start values are applied before the GameObject is activated, so no frame shows the final
		// pose before the tweens run.
		myManager = Singleton<GUIServiceBackgroundManager>.Instance;
		mySound = Singleton<GUIMainSound>.Instance;
		swordPanelScaler.transform.localScale = swordPanelScaleVal.start;
		auraBackgroundAlpher.GetComponent<UIWidget>().alpha = auraBackgroundAlphaVal.start;
		// The swords are tilted to a fixed ±30 degrees here, not to leftSwordRotateVal.start or
		// rightSwordRotateVal.start, which only become the tween origin once the rotation tweens
		// play.
		leftSwordRotater.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 30f));
		rightSwordRotater.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, -30f));
		damageBarScaler.transform.localScale = damageBarScaleVal.start;
		SetOkButton();
		rewardInfo = DynamicSingleton<DataManager>.Instance.WorldBossGlobalRewarded;
		// Formats with group separators; for example 1234567 becomes 1,234,567 in a culture that
		// groups with commas.
		damageLabel.text = rewardInfo.damageGoal.ToString("#,0");
		SetValueOnDamageType();
		bottomContentScaler.transform.localScale = bottomContentScaleVal.start;
		// The whole panel starts fully transparent, and the fade-in tween then raises it from
		// mainAlphaVal.start to 1.
		mainAlpher.GetComponent<UIRect>().alpha = 0f;
		base.transform.gameObject.SetActive(true);
		StartCoroutine(WaitForDataStreaming(0.135f));
	}

	protected override IEnumerator WaitForDataStreaming(float _time)
	{
		yield return new WaitForSeconds(_time);
		// The fixed string only satisfies the FadeIn(string) signature, which returns it
		// unchanged.
		FadeIn("up..09/06/58");
	}

	private void SetValueOnDamageType()
	{
		SetRewardItemList();
	}

	/// <summary>
	/// With a reward, one line per item is built; for example two rewards give "- A (x1,000)\n- B
	/// (x2)". An empty or null list leaves the label blank and is laid out as zero lines.
	/// </summary>
	private void SetRewardItemList()
	{
		if (rewardInfo.IsGotReward)
		{
			if (rewardInfo.rewards != null && rewardInfo.rewards.Count > 0)
			{
				itemListLabel.text = string.Empty;
				for (int i = 0; i < rewardInfo.rewards.Count; i++)
				{
					string separator = string.Empty;
					if (i > 0)
					{
						separator = "\n";
					}
					itemListLabel.text = itemListLabel.text + separator + "- " + rewardInfo.rewards[i].name + " (x" + rewardInfo.rewards[i].number.ToString("#,0") + ")";
				}
			}
			else
			{
				itemListLabel.text = string.Empty;
			}
			rewardContentInfoPanel.gameObject.SetActive(true);
			notRewardContentInfoPanel.gameObject.SetActive(false);
			SetContentPosition(rewardInfo.rewards != null ? rewardInfo.rewards.Count : 0);
		}
		else
		{
			rewardContentInfoPanel.gameObject.SetActive(false);
			notRewardContentInfoPanel.gameObject.SetActive(true);
			// No-reward layout counts as a full set of lines, so the offset is zero and the title
			// stays where it is.
			SetContentPosition(MAX_REWARDS_LINE);
		}
	}

	/// <summary>
	/// Offset is (MAX_REWARDS_LINE - _item) * contentAverage. With contentAverage at -14, one
	/// reward moves the title by -28 and five rewards by +28. The move is added to the current
	/// position, so each call shifts the title again.
	/// </summary>
	private void SetContentPosition(int _item)
	{
		int missingLines = MAX_REWARDS_LINE - _item;
		float offsetY = contentAverage * missingLines;
		titleLabel.transform.localPosition += new Vector3(0f, offsetY, 0f);
	}

	private void SetOkButton()
	{
		// Pressing inside tints the button gray, and any release or press outside restores white.
		// Only a release inside the area triggers the click handler.
		UIWidget btnOkSprite = btnOk.GetComponent<UIWidget>();
		btnOk.onMouseDownInArea = delegate
		{
			btnOkSprite.color = Color.gray;
		};
		btnOk.onMouseDownOutSideArea = delegate
		{
			btnOkSprite.color = Color.white;
		};
		btnOk.onMouseUp = delegate
		{
			btnOkSprite.color = Color.white;
		};
		btnOk.onMouseUpInArea = OnOKButtonClick;
	}

	/// <summary>
	/// The prefab's local position, rotation and scale are read before instancing and reapplied to
	/// the child under the effect layer. The instance stays inactive until PlayEffect.
	/// </summary>
	private void CreateEffect()
	{
		if (!(effectPrefab == null))
		{
			Vector3 localPosition = effectPrefab.transform.localPosition;
			Quaternion localRotation = effectPrefab.transform.localRotation;
			Vector3 localScale = effectPrefab.transform.localScale;
			mEffect = NGUITools.AddChild(effectLayerPanel.gameObject, effectPrefab).transform;
			mEffect.localPosition = localPosition;
			mEffect.localRotation = localRotation;
			mEffect.localScale = localScale;
			mEffect.gameObject.SetActive(false);
		}
	}

	private void PlayEffect()
	{
		if (!(mEffect != null))
		{
			return;
		}
		// A FixedRenderQueueGUI is added if missing and pinned to the effect panel's starting
		// render queue, so the effect draws at that panel's depth.
		FixedRenderQueueGUI fixedRenderQueueGUI = mEffect.gameObject.GetComponent<FixedRenderQueueGUI>();
		if (fixedRenderQueueGUI == null)
		{
			fixedRenderQueueGUI = mEffect.gameObject.AddComponent<FixedRenderQueueGUI>();
		}
		fixedRenderQueueGUI.queue = effectLayerPanel.startingRenderQueue;
		mEffect.gameObject.SetActive(true);
	}

	private void CloseEffect()
	{
		if (mEffect != null)
		{
			mEffect.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Counts every descendant depth-first, not just direct children, by adding to the shared
	/// getChildCount. A parent with two children that each have one child yields 4.
	/// </summary>
	private int GetChilds(Transform _parent)
	{
		for (int i = 0; i < _parent.childCount; i++)
		{
			getChildCount++;
			GetChilds(_parent.GetChild(i));
		}
		return getChildCount;
	}

	/// <summary>
	/// The top panel is switched to an explicit start queue and pushed past the effect layer by one
	/// slot per descendant; for example, five descendants raise its starting render queue by 5.
	/// </summary>
	private void UpdateLayer()
	{
		getChildCount = 0;
		int childs = GetChilds(effectLayerPanel.transform);
		if (childs > 0)
		{
			topLayerPanel.renderQueue = UIPanel.RenderQueue.StartAt;
			topLayerPanel.startingRenderQueue += childs;
		}
	}

	private IEnumerator CupBgRotator()
	{
		while (isCupBgPlay)
		{
			// Adds (deltaTime + 1) * bgRotateSpeed degrees each frame. At 60 fps with a speed of
			// 1, that is about 1.017 degrees per frame.
			float mSpeed = (Time.deltaTime + 1f) * bgRotateSpeed;
			auraBackgroundRotater.Rotate(new Vector3(0f, 0f, mSpeed));
			yield return null;
		}
	}

	/// <summary>
	/// The rotator object is activated first because a coroutine's changes to an inactive object
	/// are not visible.
	/// </summary>
	public void PlayCupBgRotate()
	{
		if (!auraBackgroundRotater.gameObject.activeSelf)
		{
			auraBackgroundRotater.gameObject.SetActive(true);
		}
		isCupBgPlay = true;
		StartCoroutine(CupBgRotator());
	}

	public void StopCupBgRotate()
	{
		isCupBgPlay = false;
	}

	/// <summary>
	/// Fade-in runs the main alpha, bottom content, sword panel and both sword tweens together. The
	/// damage bar waits for the sword panel tween. The aura rotation and alpha wait for the right
	/// sword tween, and the aura alpha's end calls OnStartFinished. Fade-out ends through the top
	/// content tween, which calls OnCloseFinished.
	/// </summary>
	protected override void PlayOnTween(bool _isFadeIn)
	{
		if (_isFadeIn)
		{
			PlayMainAlphaOnTween(true);
			PlayBottomContentScaleOnTween(true);
			PlaySwordPanelScaleOnTween(true, delegate
			{
				PlayDamageBarScaleOnTween(true);
			});
			PlayLeftSwordRotateOnTween(true);
			PlayRightSwordRotateOnTween(true, delegate
			{
				PlayCupBgRotate();
				PlayAuraBackgroundAlphaOnTween(true, OnStartFinished);
			});
		}
		else
		{
			PlayMainAlphaOnTween(false);
			PlayBottomContentScaleOnTween(false);
			PlayTopContentScaleOnTween(false, OnCloseFinished);
		}
	}

	/// <summary>
	/// Each Play*OnTween helper follows this pattern. Old finish handlers are cleared so callbacks
	/// from an earlier play cannot fire again. Fade-in runs start to end and fade-out runs end back
	/// to start. ResetToBeginning restarts the tween from its new from value.
	/// </summary>
	private void PlaySwordPanelScaleOnTween(bool _isFadeIn, Action _callback = null)
	{
		if (swordPanelScaler.onFinished.Count > 0)
		{
			swordPanelScaler.onFinished.Clear();
		}
		// Wraps the optional callback so that a null _callback finishes silently.
		EventDelegate.Callback onFinished = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		if (_isFadeIn)
		{
			swordPanelScaler.enabled = true;
			swordPanelScaler.duration = swordPanelScaleVal.durationIn;
			swordPanelScaler.delay = swordPanelScaleVal.delayIn;
			swordPanelScaler.animationCurve = swordPanelScaleVal.curveIn;
			swordPanelScaler.from = swordPanelScaleVal.start;
			swordPanelScaler.to = swordPanelScaleVal.end;
			swordPanelScaler.ResetToBeginning();
		}
		else
		{
			swordPanelScaler.enabled = true;
			swordPanelScaler.duration = swordPanelScaleVal.durationOut;
			swordPanelScaler.delay = swordPanelScaleVal.delayOut;
			swordPanelScaler.animationCurve = swordPanelScaleVal.curveOut;
			swordPanelScaler.from = swordPanelScaleVal.end;
			swordPanelScaler.to = swordPanelScaleVal.start;
			swordPanelScaler.ResetToBeginning();
		}
		swordPanelScaler.AddOnFinished(onFinished);
	}

	private void PlayLeftSwordRotateOnTween(bool _isFadeIn, Action _callback = null)
	{
		if (leftSwordRotater.onFinished.Count > 0)
		{
			leftSwordRotater.onFinished.Clear();
		}
		EventDelegate.Callback onFinished = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		if (_isFadeIn)
		{
			leftSwordRotater.enabled = true;
			leftSwordRotater.duration = leftSwordRotateVal.durationIn;
			leftSwordRotater.delay = leftSwordRotateVal.delayIn;
			leftSwordRotater.animationCurve = leftSwordRotateVal.curveIn;
			leftSwordRotater.from = leftSwordRotateVal.start;
			leftSwordRotater.to = leftSwordRotateVal.end;
			leftSwordRotater.ResetToBeginning();
		}
		else
		{
			leftSwordRotater.enabled = true;
			leftSwordRotater.duration = leftSwordRotateVal.durationOut;
			leftSwordRotater.delay = leftSwordRotateVal.delayOut;
			leftSwordRotater.animationCurve = leftSwordRotateVal.curveOut;
			leftSwordRotater.from = leftSwordRotateVal.end;
			leftSwordRotater.to = leftSwordRotateVal.start;
			leftSwordRotater.ResetToBeginning();
		}
		leftSwordRotater.AddOnFinished(onFinished);
	}

	private void PlayRightSwordRotateOnTween(bool _isFadeIn, Action _callback = null)
	{
		if (rightSwordRotater.onFinished.Count > 0)
		{
			rightSwordRotater.onFinished.Clear();
		}
		EventDelegate.Callback onFinished = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		if (_isFadeIn)
		{
			rightSwordRotater.enabled = true;
			rightSwordRotater.duration = rightSwordRotateVal.durationIn;
			rightSwordRotater.delay = rightSwordRotateVal.delayIn;
			rightSwordRotater.animationCurve = rightSwordRotateVal.curveIn;
			rightSwordRotater.from = rightSwordRotateVal.start;
			rightSwordRotater.to = rightSwordRotateVal.end;
			rightSwordRotater.ResetToBeginning();
		}
		else
		{
			rightSwordRotater.enabled = true;
			rightSwordRotater.duration = rightSwordRotateVal.durationOut;
			rightSwordRotater.delay = rightSwordRotateVal.delayOut;
			rightSwordRotater.animationCurve = rightSwordRotateVal.curveOut;
			rightSwordRotater.from = rightSwordRotateVal.end;
			rightSwordRotater.to = rightSwordRotateVal.start;
			rightSwordRotater.ResetToBeginning();
		}
		rightSwordRotater.AddOnFinished(onFinished);
	}

	private void PlayDamageBarScaleOnTween(bool _isFadeIn, Action _callback = null)
	{
		if (damageBarScaler.onFinished.Count > 0)
		{
			damageBarScaler.onFinished.Clear();
		}
		EventDelegate.Callback onFinished = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		if (_isFadeIn)
		{
			damageBarScaler.enabled = true;
			damageBarScaler.duration = damageBarScaleVal.durationIn;
			damageBarScaler.delay = damageBarScaleVal.delayIn;
			damageBarScaler.animationCurve = damageBarScaleVal.curveIn;
			damageBarScaler.from = damageBarScaleVal.start;
			damageBarScaler.to = damageBarScaleVal.end;
			damageBarScaler.ResetToBeginning();
		}
		else
		{
			damageBarScaler.enabled = true;
			damageBarScaler.duration = damageBarScaleVal.durationOut;
			damageBarScaler.delay = damageBarScaleVal.delayOut;
			damageBarScaler.animationCurve = damageBarScaleVal.curveOut;
			damageBarScaler.from = damageBarScaleVal.end;
			damageBarScaler.to = damageBarScaleVal.start;
			damageBarScaler.ResetToBeginning();
		}
		damageBarScaler.AddOnFinished(onFinished);
	}

	private void PlayTopContentScaleOnTween(bool _isFadeIn, Action _callback = null)
	{
		if (topContentScaler.onFinished.Count > 0)
		{
			topContentScaler.onFinished.Clear();
		}
		EventDelegate.Callback onFinished = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		if (_isFadeIn)
		{
			topContentScaler.enabled = true;
			topContentScaler.duration = topContentScaleVal.durationIn;
			topContentScaler.delay = topContentScaleVal.delayIn;
			topContentScaler.animationCurve = topContentScaleVal.curveIn;
			topContentScaler.from = topContentScaleVal.start;
			// The top and bottom content tweens use Vector3.one as full size, so fade-in ends at
			// one and fade-out starts at one.
			topContentScaler.to = Vector3.one;
			topContentScaler.ResetToBeginning();
		}
		else
		{
			topContentScaler.enabled = true;
			topContentScaler.duration = topContentScaleVal.durationOut;
			topContentScaler.delay = topContentScaleVal.delayOut;
			topContentScaler.animationCurve = topContentScaleVal.curveOut;
			topContentScaler.from = Vector3.one;
			topContentScaler.to = topContentScaleVal.end;
			topContentScaler.ResetToBeginning();
		}
		topContentScaler.AddOnFinished(onFinished);
	}

	private void PlayBottomContentScaleOnTween(bool _isFadeIn, Action _callback = null)
	{
		if (bottomContentScaler.onFinished.Count > 0)
		{
			bottomContentScaler.onFinished.Clear();
		}
		EventDelegate.Callback onFinished = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		if (_isFadeIn)
		{
			bottomContentScaler.enabled = true;
			bottomContentScaler.duration = bottomContentScaleVal.durationIn;
			bottomContentScaler.delay = bottomContentScaleVal.delayIn;
			bottomContentScaler.animationCurve = bottomContentScaleVal.curveIn;
			bottomContentScaler.from = bottomContentScaleVal.start;
			bottomContentScaler.to = Vector3.one;
			bottomContentScaler.ResetToBeginning();
		}
		else
		{
			bottomContentScaler.enabled = true;
			bottomContentScaler.duration = bottomContentScaleVal.durationOut;
			bottomContentScaler.delay = bottomContentScaleVal.delayOut;
			bottomContentScaler.animationCurve = bottomContentScaleVal.curveOut;
			bottomContentScaler.from = Vector3.one;
			bottomContentScaler.to = bottomContentScaleVal.end;
			bottomContentScaler.ResetToBeginning();
		}
		bottomContentScaler.AddOnFinished(onFinished);
	}

	private void PlayAuraBackgroundAlphaOnTween(bool _isFadeIn, Action _callback = null)
	{
		if (auraBackgroundAlpher.onFinished.Count > 0)
		{
			auraBackgroundAlpher.onFinished.Clear();
		}
		EventDelegate.Callback onFinished = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		if (_isFadeIn)
		{
			auraBackgroundAlpher.enabled = true;
			auraBackgroundAlpher.duration = auraBackgroundAlphaVal.durationIn;
			auraBackgroundAlpher.delay = auraBackgroundAlphaVal.delayIn;
			auraBackgroundAlpher.animationCurve = auraBackgroundAlphaVal.curveIn;
			auraBackgroundAlpher.from = auraBackgroundAlphaVal.start;
			auraBackgroundAlpher.to = auraBackgroundAlphaVal.end;
			auraBackgroundAlpher.ResetToBeginning();
		}
		else
		{
			auraBackgroundAlpher.enabled = true;
			auraBackgroundAlpher.duration = auraBackgroundAlphaVal.durationOut;
			auraBackgroundAlpher.delay = auraBackgroundAlphaVal.delayOut;
			auraBackgroundAlpher.animationCurve = auraBackgroundAlphaVal.curveOut;
			auraBackgroundAlpher.from = auraBackgroundAlphaVal.end;
			auraBackgroundAlpher.to = auraBackgroundAlphaVal.start;
			auraBackgroundAlpher.ResetToBeginning();
		}
		auraBackgroundAlpher.AddOnFinished(onFinished);
	}

	private void PlayMainAlphaOnTween(bool _isFadeIn, Action _callback = null)
	{
		if (mainAlpher.onFinished.Count > 0)
		{
			mainAlpher.onFinished.Clear();
		}
		EventDelegate.Callback onFinished = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		if (_isFadeIn)
		{
			mainAlpher.enabled = true;
			mainAlpher.duration = mainAlphaVal.durationIn;
			mainAlpher.delay = mainAlphaVal.delayIn;
			mainAlpher.animationCurve = mainAlphaVal.curveIn;
			mainAlpher.from = mainAlphaVal.start;
			// Main alpha uses 1 as fully visible, in the same way that content scale uses
			// Vector3.one.
			mainAlpher.to = 1f;
			mainAlpher.ResetToBeginning();
		}
		else
		{
			mainAlpher.enabled = true;
			mainAlpher.duration = mainAlphaVal.durationOut;
			mainAlpher.delay = mainAlphaVal.delayOut;
			mainAlpher.animationCurve = mainAlphaVal.curveOut;
			mainAlpher.from = 1f;
			mainAlpher.to = mainAlphaVal.end;
			mainAlpher.ResetToBeginning();
		}
		mainAlpher.AddOnFinished(onFinished);
	}

	protected override void OnStartFinished()
	{
		StartCoroutine(FFPS_Finished());
	}

	protected override IEnumerator FFPS_Finished()
	{
		// Waiting until the end of the frame lets the final tween frame finish before the button
		// becomes clickable and listeners are told the panel is ready.
		yield return new WaitForEndOfFrame();
		AllowClick(true);
		if (onStartFinished != null)
		{
			onStartFinished();
		}
	}

	/// <summary>
	/// The inner callback runs before Destroy and the outer one after it. Unity defers destruction
	/// to the end of the frame, so both callbacks still run on a live object.
	/// </summary>
	protected override void OnCloseFinished()
	{
		if (onInsideCloseFinished != null)
		{
			onInsideCloseFinished();
		}
		UnityEngine.Object.Destroy(base.gameObject);
		if (onCloseFinished != null)
		{
			onCloseFinished();
		}
	}

	private void OnOKButtonClick()
	{
		// Clicks are turned off at once so that repeated presses cannot queue several fade-outs
		// while the button tween plays.
		AllowClick(false);
		mySound.OkPlaySound(true);
		PlayOKButtonScaleOnTween(delegate
		{
			FadeOut();
		});
	}

	/// <summary>
	/// The button's TweenScale is looked up once and cached. Duration and from/to values come from
	/// the component's own settings, so only the finish callback is set here.
	/// </summary>
	private void PlayOKButtonScaleOnTween(Action _callback = null)
	{
		if (btnOkScaler == null)
		{
			btnOkScaler = btnOk.GetComponent<TweenScale>();
		}
		if (btnOkScaler.onFinished.Count > 0)
		{
			btnOkScaler.onFinished.Clear();
		}
		EventDelegate.Callback onFinished = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		btnOkScaler.enabled = true;
		btnOkScaler.ResetToBeginning();
		btnOkScaler.AddOnFinished(onFinished);
	}
}
