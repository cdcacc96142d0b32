/*
 * Shows a modal prize panel for one of three leaderboards, filling its labels and rank artwork
 * from the matching DataManager reward record. The caller must call FadeIn(PrizeType); that sets
 * the type, fills the content, hides the panel at its tween start values and, after
 * openStartDelay, plays the scale and alpha tweens. When the top scale tween finishes, the cup
 * rotation or reward effect starts and the OK button becomes clickable. Clicking OK plays a button
 * bounce, then FadeOut runs the reverse tweens. The bottom tween's finish destroys the panel and
 * raises the close callbacks.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUIWorldBossPrizePanel : GUIBaseFadePanel
{
	#region Actor
	private const string GOLD_CUP = "GUI/Leaderboard/Images/WB Gold Cup";
	private const string SILVER_CUP = "GUI/Leaderboard/Images/WB Silver Cup";
	private const string COPPER_CUP = "GUI/Leaderboard/Images/WB Copper Cup";
	private const string STONE_CUP = "GUI/Leaderboard/Images/WB Stone Cup";

	private const string COMBO_GOLD_EFFECT = "GUI/Leaderboard/Prefab/MAX COMBO GOLD";
	private const string COMBO_SILVER_EFFECT = "GUI/Leaderboard/Prefab/MAX COMBO SILVER";
	private const string COMBO_COPPER_EFFECT = "GUI/Leaderboard/Prefab/MAX COMBO COPPER";

	private const string SPENDING_GOLD_EFFECT = "GUI/Leaderboard/Prefab/REWARD GOLD MS";
	private const string SPENDING_SILVER_EFFECT = "GUI/Leaderboard/Prefab/REWARD SILVER MS";
	private const string SPENDING_COPPER_EFFECT = "GUI/Leaderboard/Prefab/REWARD COPPER MS";

	/// <summary>
	/// Layout is built around three reward lines; SetContentPosition shifts content relative to
	/// this count, and the no-reward view is treated as a full three lines.
	/// </summary>
	private const int MAX_REWARDS_LINE = 3;

	public enum PrizeType
	{
		Spending = 0,
		Worldboss = 1,
		MaxCombo = 2,
	}
	/// <summary>
	/// Chooses the DataManager record, the localized texts and the artwork in SetValueOnStart and
	/// SetCupRank, and which effect FadeOut and FFPS_Finished act on; it must be set before
	/// SetValueOnStart runs.
	/// </summary>
	private PrizeType prizeType;

	public TweenScale topScaler;
	public TweenScale bottomScaler;
	public TweenAlpha mainAlpher;

	public GUIScaleValue topScaleVal;
	public GUIScaleValue bottomScaleVal;
	public GUIAlphaValue mainAlphaVal;

	public UITexture auraBackgroundTexture;
	public UITexture cupTexture;

	public UILabel rankNumberLabel;
	public Transform contentPanels;
	public UILabel titleContentLabel;
	public UILabel descriptionContentLabel;
	public UILabel itemListLabel;
	public UILabel notRewardDescriptionLabel;
	public Transform rewardContentPanels;
	public Transform notRewardContentPanels;

	public Color auraBgStoneColor = Color.white;
	public Color auraBgCopperColor = Color.white;
	public Color auraBgSilverColor = Color.white;
	public Color auraBgGoldColor = Color.white;

	public GUIOnMouse2dArea btnOk;
	private TweenScale btnOkScaler;

	public UIPanel effectLayerPanel;
	public UIPanel topLayerPanel;

	public float bgRotateSpeed = 1.0f;
	/// <summary>
	/// Vertical offset per missing reward line, applied by SetContentPosition; with the default
	/// -14, one reward line moves the content to y = -28.
	/// </summary>
	public float contentAverage = -14f;

	public GameObject effectPrefab;

	private LeaderboardRewarded rewardInfo;

	private Transform mEffect;
	/// <summary>
	/// Hold instances made by CreateEffect so the same object can be shown after fade-in and hidden
	/// on fade-out; each stays null when its prefab fails to load.
	/// </summary>
	private Transform mComboEffect;
	private Transform mSpendingEffect;

	public float openStartDelay = 0.25f;

	#endregion
	
	#region Unity

	public void FadeIn(PrizeType _type)
	{
		// The type is stored first because SetValueOnStart switches on it to pick the reward
		// record.
		prizeType = _type;

		FadeIn();
	}

	private void FadeIn()
	{
		SetValueOnStart();
	}

	/// <summary>
	/// Blocks clicks before the reverse tweens start, so the panel cannot be closed twice while it
	/// animates out.
	/// </summary>
	public void FadeOut()
	{
		AllowClick(false);
		PlayOnTween(false);

		if (headTitle != null)
		{
			Destroy(headTitle.gameObject);
		}

		if (prizeType == PrizeType.Worldboss)
		{
			
		}
		else if (prizeType == PrizeType.MaxCombo)
		{
			CloseEffect(mComboEffect);
		}
		else
		{
			CloseEffect(mSpendingEffect);
		}
	}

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
		// Unity's overloaded equality reports a destroyed component as null, so calls arriving
		// after OnCloseFinished destroyed the panel return here instead of touching btnOk.
		if (this == null) return;

		btnOk.AllowClick(_isAllow);
	}

	protected override void SetValueOnStart()
	{
		myManager = GUIServiceBackgroundManager.Instance;
		mySound = GUIMainSound.Instance;

		// The aura stays hidden for every type until PlayCupBgRotate re-enables it, which only
		// happens for the world boss panel after fade-in.
		auraBackgroundTexture.gameObject.SetActive(false);

		SetOkButton();

		// rewardInfo has to be assigned before each SetValueOn method, because they all read ranks
		// and rewards from it; a value outside the enum throws.
		switch (prizeType)
		{
			case PrizeType.Spending:
				rewardInfo = DataManager.Instance.SpentLeaderboardRewarded;
				SetValueOnSpendingType();
				break;
			case PrizeType.Worldboss:
				rewardInfo = DataManager.Instance.WorldBossRankRewarded;
				SetValueOnWorldbossType();
				break;
			case PrizeType.MaxCombo:
				rewardInfo = DataManager.Instance.ComboLeaderboardRewarded;
				SetValueOnMaxComboType();
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}

		// Snaps the tweened parts to their start values before activation, so the panel does not
		// flash at full size and opacity during the open delay.
		topScaler.transform.localScale = topScaleVal.start;
		bottomScaler.transform.localScale = bottomScaleVal.start;
		mainAlpher.cachedRect.alpha = 0f;

		transform.gameObject.SetActive(true);

		StartCoroutine(WaitForDataStreaming(this.openStartDelay));
	}

	protected override IEnumerator WaitForDataStreaming(float _time)
	{
		yield return new WaitForSeconds(_time);

		FadeIn("edit...19/08/58");
	}

	#region World Boss

	private void SetValueOnWorldbossType()
	{
		titleContentLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.worldboss_reward_head);
		// The localized template has its {upper} and {lower} placeholders replaced by the tier's
		// rank bounds, formatted with digit grouping.
		descriptionContentLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.worldboss_reward_desc).Replace("{upper}", rewardInfo.upperRank.ToString("#,0")).Replace("{lower}", rewardInfo.lowerRank.ToString("#,0"));
		notRewardDescriptionLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.worldboss_not_reward_desc).Replace("{rank}", rewardInfo.rank.ToString("#,0"));

		SetRewardItemList();
		SetCupRank();
	}

	#endregion

	#region Ranked Spending

	private void SetValueOnSpendingType()
	{
		titleContentLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.spending_reward_head);
		descriptionContentLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.spending_reward_desc).Replace("{upper}", rewardInfo.upperRank.ToString("#,0")).Replace("{lower}", rewardInfo.lowerRank.ToString("#,0"));
		notRewardDescriptionLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.spending_not_reward_desc).Replace("{rank}", rewardInfo.rank.ToString("#,0"));

		SetRewardItemList();
		SetCupRank();
	}

	#endregion

	#region Max combo

	private void SetValueOnMaxComboType()
	{
		titleContentLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.combo_reward_head);
		descriptionContentLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.combo_reward_desc).Replace("{upper}", rewardInfo.upperRank.ToString("#,0")).Replace("{lower}", rewardInfo.lowerRank.ToString("#,0"));
		notRewardDescriptionLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.combo_not_reward_desc).Replace("{rank}", rewardInfo.rank.ToString("#,0"));

		SetRewardItemList();
		SetCupRank();
	}

	#endregion

	private void SetRewardItemList()
	{
		// With a reward, each item becomes its own line such as "- Name (x1,500)" when the number
		// is 1500 and the culture groups with commas; lines after the first are joined with a
		// newline.
		if (rewardInfo.IsGotReward)
		{
			if (rewardInfo.rewards != null && rewardInfo.rewards.Count > 0)
			{
				itemListLabel.text = string.Empty;

				for (int i = 0; i < rewardInfo.rewards.Count; i++)
				{
					string lineBreak = string.Empty;
					if (i > 0)
					{
						lineBreak = "\n";
					}
					itemListLabel.text += lineBreak + "- " + rewardInfo.rewards[i].name + " (x" + rewardInfo.rewards[i].number.ToString("#,0") + ")";
				}
			}
			else
			{
				itemListLabel.text = string.Empty;
			}


			rewardContentPanels.gameObject.SetActive(true);
			notRewardContentPanels.gameObject.SetActive(false);
			// The content offset follows the real item count, and a null list counts as zero
			// lines.
			SetContentPosition(rewardInfo.rewards != null ? rewardInfo.rewards.Count : 0);
		}
		else
		{
			rewardContentPanels.gameObject.SetActive(false);
			notRewardContentPanels.gameObject.SetActive(true);
			// The no-reward view uses the full three-line count, so SetContentPosition leaves the
			// content at y = 0.
			SetContentPosition(MAX_REWARDS_LINE);
		}
	}

	private void SetCupRank()
	{
		#region World Boss

		// Only the world boss panel shows a static cup texture with a tinted aura; the other two
		// types hide both and build a particle effect prefab.
		if (prizeType == PrizeType.Worldboss)
		{
		    switch (rewardInfo.rewardLevel)
		    {
		        case RewardLevel.Gold:
					cupTexture.mainTexture = (Resources.Load(GOLD_CUP) as Texture2D);
					auraBackgroundTexture.color = auraBgGoldColor;
		            break;
		        case RewardLevel.Silver:
					cupTexture.mainTexture = (Resources.Load(SILVER_CUP) as Texture2D);
					auraBackgroundTexture.color = auraBgSilverColor;
		            break;
		        case RewardLevel.Copper:
					cupTexture.mainTexture = (Resources.Load(COPPER_CUP) as Texture2D);
					auraBackgroundTexture.color = auraBgCopperColor;
		            break;
		        case RewardLevel.Stone:
					cupTexture.mainTexture = (Resources.Load(STONE_CUP) as Texture2D);
					auraBackgroundTexture.color = auraBgStoneColor;
		            // The stone tier, and any unmatched level, also shrinks the aura to 0.75 of
		            // its size.
		            auraBackgroundTexture.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
		            break;
		        default:
		            Debug.Log("case not match!!");
					cupTexture.mainTexture = (Resources.Load(STONE_CUP) as Texture2D);
					auraBackgroundTexture.color = auraBgStoneColor;
		            auraBackgroundTexture.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
		            break;
		    }
		}

		#endregion

		#region Max combo

		else if (prizeType == PrizeType.MaxCombo)
		{
			// Both cup and aura are hidden here; the effect built below replaces them and stays
			// inactive until PlayEffect runs after fade-in.
			cupTexture.gameObject.SetActive(false);
			auraBackgroundTexture.gameObject.SetActive(false);

			GameObject obj = null;

			switch (rewardInfo.rewardLevel)
			{
				case RewardLevel.Gold :
					obj = Resources.Load(COMBO_GOLD_EFFECT) as GameObject;
					mComboEffect = CreateEffect(obj, topLayerPanel);
					break;
				case RewardLevel.Silver :
					obj = Resources.Load(COMBO_SILVER_EFFECT) as GameObject;
					mComboEffect = CreateEffect(obj, topLayerPanel);
					break;
				case RewardLevel.Copper :
					obj = Resources.Load(COMBO_COPPER_EFFECT) as GameObject;
					mComboEffect = CreateEffect(obj, topLayerPanel);
					break;
                // Stone and unmatched levels reuse the copper combo effect, because there is no
                // separate stone prefab.
                case RewardLevel.Stone:
					obj = Resources.Load(COMBO_COPPER_EFFECT) as GameObject;
					mComboEffect = CreateEffect(obj, topLayerPanel);
                    break;
				default :
					Debug.Log("case not match!!");
					obj = Resources.Load(COMBO_COPPER_EFFECT) as GameObject;
					mComboEffect = CreateEffect(obj, topLayerPanel);
					break;
			}
		}

		#endregion

		#region Spending

		else
		{
			cupTexture.gameObject.SetActive(false);
			auraBackgroundTexture.gameObject.SetActive(false);

			GameObject obj = null;

			switch (rewardInfo.rewardLevel)
			{
				case RewardLevel.Gold :
					obj = Resources.Load(SPENDING_GOLD_EFFECT) as GameObject;
					mSpendingEffect = CreateEffect(obj, topLayerPanel);
					break;
				case RewardLevel.Silver :
					obj = Resources.Load(SPENDING_SILVER_EFFECT) as GameObject;
					mSpendingEffect = CreateEffect(obj, topLayerPanel);
					break;
				case RewardLevel.Copper :
					obj = Resources.Load(SPENDING_COPPER_EFFECT) as GameObject;
					mSpendingEffect = CreateEffect(obj, topLayerPanel);
					break;
                // Stone and unmatched levels reuse the copper spending effect here as well.
                case RewardLevel.Stone:
					obj = Resources.Load(SPENDING_COPPER_EFFECT) as GameObject;
					mSpendingEffect = CreateEffect(obj, topLayerPanel);
                    break;
				default:
					Debug.Log("case not match!!");
					obj = Resources.Load(SPENDING_COPPER_EFFECT) as GameObject;
					mSpendingEffect = CreateEffect(obj, topLayerPanel);
					break;
			}
		}

		#endregion

		rankNumberLabel.text = "RANK " + rewardInfo.rank.ToString("#,0");
	}

	private void SetContentPosition(int _item)
	{
		// Offset grows with each missing line: with -14 per line, 0 items gives y = -42, 3 gives
		// 0, and 5 gives +28.
		int plus = MAX_REWARDS_LINE - _item;
		float posY = contentAverage * plus;
		contentPanels.transform.localPosition = new Vector3(contentPanels.transform.localPosition.x,
															posY,
															contentPanels.transform.localPosition.z);
	}

	private void SetOkButton()
	{
		// The button widget is looked up once and captured by the handlers below, which tint it
		// grey while pressed and white again when released or dragged outside.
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
		// Only a release inside the button area counts as a click.
		btnOk.onMouseUpInArea = OnOKButtonClick;
	}

	private Transform CreateEffect(GameObject _prefab, UIPanel _layer)
	{
		// A prefab that failed to load yields a null effect, which PlayEffect and CloseEffect both
		// skip.
		if (_prefab == null) return null;

		// NGUITools.AddChild resets the child's local transform, so the prefab's own position,
		// rotation and scale are read first and copied back onto the instance.
		Vector3 pos = _prefab.transform.localPosition;
		Quaternion quat = _prefab.transform.localRotation;
		Vector3 scale = _prefab.transform.localScale;

		Transform effect = NGUITools.AddChild( _layer.gameObject, _prefab ).transform;
		effect.localPosition = pos;
		effect.localRotation = quat;
		effect.localScale = scale;

		// The effect is created hidden and is shown only after the opening tween completes.
		effect.gameObject.SetActive(false);

		return effect;
	}

	private void PlayEffect(Transform _effect)
	{
		if (_effect != null)
		{
			UIPanel panel = NGUITools.FindInParents<UIPanel>(_effect.gameObject);
			FixedRenderQueueGUI renderQ = _effect.gameObject.GetComponent<FixedRenderQueueGUI>();
			if( renderQ == null )
			{
				renderQ = _effect.gameObject.AddComponent<FixedRenderQueueGUI>();
			}
			// The effect is given the render queue one above its parent panel's starting queue, so
			// it draws just over that panel's widgets.
			renderQ.queue = panel.startingRenderQueue + 1;
			renderQ.Resetting();
			
			_effect.gameObject.SetActive(true);
		}
	}

	private void CloseEffect(Transform _effect)
	{
		if (_effect != null)
		{
			_effect.gameObject.SetActive(false);
		}
	}

    /// <summary>
    /// Obsolete single-effect path using effectPrefab under effectLayerPanel; its result goes into
    /// mEffect, separate from the per-type effects.
    /// </summary>
    [Obsolete]
	private void CreateEffect()
	{
		if (effectPrefab == null) return;

		Vector3 pos = effectPrefab.transform.localPosition;
		Quaternion quat = effectPrefab.transform.localRotation;
		Vector3 scale = effectPrefab.transform.localScale;

		mEffect = NGUITools.AddChild( effectLayerPanel.gameObject, effectPrefab ).transform;
		mEffect.localPosition = pos;
		mEffect.localRotation = quat;
		mEffect.localScale = scale;

		mEffect.gameObject.SetActive(false);
	}

	[Obsolete]
	private void PlayEffect()
	{
		if (mEffect != null)
		{
			FixedRenderQueueGUI fixed_renderQ = mEffect.gameObject.GetComponent<FixedRenderQueueGUI>();
			if( fixed_renderQ == null )
			{
				fixed_renderQ = mEffect.gameObject.AddComponent<FixedRenderQueueGUI>();
			}
			// Unlike the per-type PlayEffect, this uses the layer panel's starting queue without
			// an offset.
			fixed_renderQ.queue = effectLayerPanel.startingRenderQueue;
			mEffect.gameObject.SetActive(true);
		}
	}

	[Obsolete]
	private void CloseEffect()
	{
		if (mEffect != null)
		{
			mEffect.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Running total shared across the recursion; callers must reset it to zero before calling
	/// GetChilds, or counts from earlier calls add up.
	/// </summary>
	private int getChildCount;
	/// <summary>
	/// Counts every descendant depth-first, not only direct children: a root with two children, one
	/// of which has three children, returns 5.
	/// </summary>
	private int GetChilds( Transform _parent )
	{
		for (int i = 0; i < _parent.childCount; i++)
		{
			getChildCount++;
			GetChilds( _parent.GetChild(i) );
		}

		return getChildCount;
	}

	/// <summary>
	/// Moves topLayerPanel's starting render queue up by the number of objects under the effect
	/// layer; for example, four descendants add 4, so the top layer draws after them.
	/// </summary>
	private void UpdateLayer()
	{
		getChildCount = 0;
		int tcount = GetChilds( effectLayerPanel.transform );

		if( tcount > 0 )
		{
			topLayerPanel.renderQueue = UIPanel.RenderQueue.StartAt;
			topLayerPanel.startingRenderQueue += tcount;
		}
	}

	private bool isCupBgPlay;
	/// <summary>
	/// Spins the aura about z each frame until StopCupBgRotate clears the flag; with speed 1 and a
	/// 0.016 s frame it turns 1.016 degrees, so the rate depends mostly on frame rate.
	/// </summary>
	private IEnumerator CupBgRotator()
	{
		while(isCupBgPlay)
		{
			float mSpeed = (Time.deltaTime + 1f) * bgRotateSpeed;
			auraBackgroundTexture.transform.Rotate(new Vector3(0f, 0f, mSpeed));
			yield return null;
		}   
	}

	public void PlayCupBgRotate()
	{
		auraBackgroundTexture.gameObject.SetActive(true);
		isCupBgPlay = true;
		StartCoroutine(CupBgRotator());
	}

	public void StopCupBgRotate()
	{
		isCupBgPlay = false;
	}

	#endregion
    
	#region On Tween

    /// <summary>
    /// Opening hangs OnStartFinished on the top scaler and closing hangs OnCloseFinished on the
    /// bottom scaler, so each phase's follow-up depends on that tween's own delay and duration.
    /// </summary>
    protected override void PlayOnTween(bool _isFadeIn)
	{
		if (_isFadeIn)
		{
            PlayTopScaleOnTween(true, OnStartFinished);
		    PlayBottomScaleOnTween(true);
			PlayMainAlphaOnTween(true);
		}
		else
		{
			PlayMainAlphaOnTween(false);
            PlayTopScaleOnTween(false);
            PlayBottomScaleOnTween(false, OnCloseFinished);
		}
	}

    private void PlayTopScaleOnTween(bool _isFadeIn, Action _callback = null)
    {
        // Earlier finish handlers are removed first; otherwise a fade-out would also re-run the
        // fade-in callback that was added before it.
        if (topScaler.onFinished.Count > 0)
        {
            topScaler.onFinished.Clear();
        }

        // Wraps the optional Action in NGUI's callback type so a null callback is simply skipped.
        EventDelegate.Callback onCallback = delegate
        {
            if (_callback != null)
            {
                _callback();
            }
        };

        // Fade-in scales from start to full size; fade-out scales from full size to end, each
        // phase with its own duration, delay and curve.
        if (_isFadeIn)
        {
            topScaler.enabled = true;
            topScaler.duration = topScaleVal.durationIn;
            topScaler.delay = topScaleVal.delayIn;
            topScaler.animationCurve = topScaleVal.curveIn;
            topScaler.from = topScaleVal.start;
            topScaler.to = Vector3.one;
            topScaler.ResetToBeginning();
        }
        else
        {
            topScaler.enabled = true;
            topScaler.duration = topScaleVal.durationOut;
            topScaler.delay = topScaleVal.delayOut;
            topScaler.animationCurve = topScaleVal.curveOut;
            topScaler.from = Vector3.one;
            topScaler.to = topScaleVal.end;
            topScaler.ResetToBeginning();
        }

        topScaler.AddOnFinished(onCallback);
    }

    private void PlayBottomScaleOnTween(bool _isFadeIn, Action _callback = null)
    {
        if (bottomScaler.onFinished.Count > 0)
        {
            bottomScaler.onFinished.Clear();
        }

        EventDelegate.Callback onCallback = delegate
        {
            if (_callback != null)
            {
                _callback();
            }
        };

        if (_isFadeIn)
        {
            bottomScaler.enabled = true;
            bottomScaler.duration = bottomScaleVal.durationIn;
            bottomScaler.delay = bottomScaleVal.delayIn;
            bottomScaler.animationCurve = bottomScaleVal.curveIn;
            bottomScaler.from = bottomScaleVal.start;
            bottomScaler.to = Vector3.one;
            bottomScaler.ResetToBeginning();
        }
        else
        {
            bottomScaler.enabled = true;
            bottomScaler.duration = bottomScaleVal.durationOut;
            bottomScaler.delay = bottomScaleVal.delayOut;
            bottomScaler.animationCurve = bottomScaleVal.curveOut;
            bottomScaler.from = Vector3.one;
            bottomScaler.to = bottomScaleVal.end;
            bottomScaler.ResetToBeginning();
        }

        bottomScaler.AddOnFinished(onCallback);
    }

    /// <summary>
    /// Same pattern as the scale tweens, but it animates alpha from start to 1 on fade-in and from
    /// 1 to end on fade-out.
    /// </summary>
    private void PlayMainAlphaOnTween(bool _isFadeIn, Action _callback = null)
    {
        if (mainAlpher.onFinished.Count > 0)
        {
            mainAlpher.onFinished.Clear();
        }

        EventDelegate.Callback onCallback = delegate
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

        mainAlpher.AddOnFinished(onCallback);
    }
	
    protected override void OnStartFinished()
    {
		StartCoroutine(FFPS_Finished());
    }

    protected override IEnumerator FFPS_Finished()
    {
		// Waits until the end of the frame before starting effects or enabling the button.
		yield return new WaitForEndOfFrame();

		// The world boss panel starts its aura rotation, while the other types reveal the effect
		// instance that SetCupRank built.
		if (prizeType == PrizeType.Worldboss)
		{
			PlayCupBgRotate();
		}
		else if (prizeType == PrizeType.MaxCombo)
		{
			PlayEffect(mComboEffect);
		}
		else
		{
			PlayEffect(mSpendingEffect);
		}

        AllowClick(true);

		if (onStartFinished != null)
		{
			onStartFinished();
		}
    }

    /// <summary>
    /// The inside callback runs before Destroy is requested; Unity destroys the object at the end
    /// of the frame, so onCloseFinished still runs on a live object.
    /// </summary>
    protected override void OnCloseFinished()
    {
		if (onInsideCloseFinished != null)
		{
			onInsideCloseFinished();
		}

		Destroy(gameObject);

		if (onCloseFinished != null)
		{
			onCloseFinished();
		}
    }
		
    #endregion

    #region private Method

    private void OnOKButtonClick()
    {
        // Clicks are blocked right away, so repeated taps during the button bounce cannot queue
        // FadeOut more than once.
        AllowClick(false);
        mySound.OkPlaySound(true);
        PlayOKButtonScaleOnTween(() =>
        {
			FadeOut();
		});
    }

    private void PlayOKButtonScaleOnTween(Action _callback = null)
    {
        // The button's TweenScale is fetched lazily on first click and cached; the button must
        // carry one.
        if (btnOkScaler == null)
        {
            btnOkScaler = btnOk.GetComponent<TweenScale>();
        }

        if (btnOkScaler.onFinished.Count > 0)
        {
            btnOkScaler.onFinished.Clear();
        }

        EventDelegate.Callback onCallback = delegate
        {
            if (_callback != null)
            {
                _callback();
            }
        };

        btnOkScaler.enabled = true;
        // Restarts the bounce from its configured start each click and replaces any earlier finish
        // handler with this click's callback.
        btnOkScaler.ResetToBeginning();
        btnOkScaler.AddOnFinished(onCallback);
    }

    #endregion
}
