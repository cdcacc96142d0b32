/*
 * Presents one reward as a popup. InitSet stores the reward and its sprite, keeps the object
 * hidden, fills the title, name and quantity labels and raises onInitialized. FadeIn shows the
 * object, waits briefly and plays the scale and alpha tweens; when the scale tween finishes, the
 * OK button is enabled and onStartFinished fires. Clicking OK pulses the button and plays the
 * fade-out tweens, and on completion the panel notifies its listeners and destroys itself.
 */
using System;
using System.Collections;
using UnityEngine;

public class GUIRewardPrizeDisplayPanel : GUIBaseFadePanel
{
	public TweenScale mainScaler;

	public TweenAlpha mainAlpher;

	public GUIScaleValue mainScaleVal;

	public GUIAlphaValue mainAlphaVal;

	public GUIOnMouse2dArea btnOk;

	private TweenScale btnOkScaler;

	public UILabel titleNameLabel;

	public UILabel nameLabel;

	public UILabel quantityLabel;

	public UITexture backdrop;

	public UI2DSprite profileImage2dSprite;

	private IReward reward;

	/// <summary>
	/// Raised synchronously at the end of InitSet, so a caller must assign it before calling
	/// InitSet.
	/// </summary>
	public Action onInitialized;

	public void InitSet(IReward _reward, Sprite _image, bool _scaleTransform = false, bool _backDrop = false)
	{
		this.reward = _reward;
		this.profileImage2dSprite.sprite2D = _image;
		// Kept inactive after setup; FadeIn is what activates it.
		if (base.gameObject.activeSelf)
		{
			base.transform.gameObject.SetActive(false);
		}
		if (_scaleTransform)
		{
			// Each call made with this flag set adds another ScaleTransform component.
			base.gameObject.AddComponent<ScaleTransform>();
		}
		this.backdrop.gameObject.SetActive(_backDrop);
		this.SetValueOnStart();
	}

	public void FadeIn()
	{
		base.transform.gameObject.SetActive(true);
		base.StartCoroutine(this.WaitForDataStreaming(0.135f));
	}

	public void FadeOut()
	{
		this.AllowClick(false);
		this.PlayOnTween(false);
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
		if (this == null)
		{
			return;
		}
		// A missing OK button is tolerated here.
		if (this.btnOk != null)
		{
			this.btnOk.AllowClick(_isAllow);
		}
	}

	/// <summary>
	/// Picks a localized template by gift type and puts the amount in place of {unit}. For example,
	/// CHIPS with 50 fills the quantity_chip template with "50". Any type other than coins, chips
	/// or diamonds uses the per-piece template.
	/// </summary>
	private string getQuantityText(GiftBoxType type, int amount)
	{
		switch (type)
		{
		case GiftBoxType.COINS:
			return Localization.Get(LocalizeRuntimeMenu.Instance.quantity_oz).Replace("{unit}", amount.ToString());
		case GiftBoxType.CHIPS:
			return Localization.Get(LocalizeRuntimeMenu.Instance.quantity_chip).Replace("{unit}", amount.ToString());
		case GiftBoxType.DIAMONDS:
			return Localization.Get(LocalizeRuntimeMenu.Instance.quantity_ms).Replace("{unit}", amount.ToString());
		default:
			return Localization.Get(LocalizeRuntimeMenu.Instance.quantity_piece).Replace("{unit}", amount.ToString());
		}
	}

	protected override void SetValueOnStart()
	{
		this.myManager = Singleton<GUIServiceBackgroundManager>.Instance;
		this.mySound = Singleton<GUIMainSound>.Instance;
		this.SetOkButton();
		// Sample rewards carry their own title. Any other reward gets the stage-passed title with
		// {stage} replaced by the name of the selected stage, so SceneLoader must have a selected
		// stage.
		if (this.reward is GUISampleReward)
		{
			GUISampleReward sampleReward = (GUISampleReward)this.reward;
			this.titleNameLabel.text = sampleReward.Title;
		}
		else
		{
			this.titleNameLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.congrate_stage_pass_title).Replace("{stage}", DynamicSingleton<SceneLoader>.Instance.SelectedStage.Name);
		}
		this.nameLabel.text = this.reward.name;
		this.quantityLabel.text = this.getQuantityText(this.reward.GiftBoxType, this.reward.number);
		// The panel starts at the fade-in start scale and fully transparent.
		this.mainScaler.transform.localScale = this.mainScaleVal.start;
		this.mainAlpher.GetComponent<UIRect>().alpha = 0f;
		this.OnInitialzed();
	}

	/// <summary>
	/// Pressing inside greys the button, and pressing outside or releasing restores white. Only a
	/// release inside counts as a click, and there is no scroll guard here.
	/// </summary>
	private void SetOkButton()
	{
		UIWidget btnOkWidget = this.btnOk.GetComponent<UIWidget>();
		this.btnOk.onMouseDownInArea = delegate
		{
			btnOkWidget.color = Color.gray;
		};
		this.btnOk.onMouseDownOutSideArea = delegate
		{
			btnOkWidget.color = Color.white;
		};
		this.btnOk.onMouseUp = delegate
		{
			btnOkWidget.color = Color.white;
		};
		this.btnOk.onMouseUpInArea = delegate
		{
			this.OnOKButtonClick();
		};
	}

	private void OnInitialzed()
	{
		if (this.onInitialized != null)
		{
			this.onInitialized();
		}
	}

	protected override IEnumerator WaitForDataStreaming(float _time)
	{
		yield return new WaitForSeconds(_time);
		this.FadeIn("edit...17/08/58");
		yield break;
	}

	/// <summary>
	/// Only the scale tween passes a completion callback, and that callback drives both the start
	/// sequence and the close sequence.
	/// </summary>
	protected override void PlayOnTween(bool _isFadeIn)
	{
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
		// Old callbacks are cleared so one left from the previous direction cannot fire when this
		// tween ends.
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
		// Fading in goes from mainScaleVal.start to unit scale, and fading out from unit scale to
		// mainScaleVal.end, each with its own duration, delay and curve.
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
		// Alpha runs from mainAlphaVal.start to 1 when fading in, and from 1 to mainAlphaVal.end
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
		this.mainScaler.AddOnFinished(callback);
	}

	protected override void OnStartFinished()
	{
		base.StartCoroutine(this.FFPS_Finished());
	}

	protected override IEnumerator FFPS_Finished()
	{
		// OK is enabled before onStartFinished fires, so a listener sees the button already
		// active.
		yield return new WaitForEndOfFrame();
		this.AllowClick(true);
		if (this.onStartFinished != null)
		{
			this.onStartFinished();
		}
		yield break;
	}

	protected override void OnCloseFinished()
	{
		if (this.onInsideCloseFinished != null)
		{
			this.onInsideCloseFinished();
		}
		// Object.Destroy takes effect at the end of the frame, so onCloseFinished below still runs
		// on an intact object, and a listener can open the next panel from it.
		UnityEngine.Object.Destroy(base.gameObject);
		if (this.onCloseFinished != null)
		{
			this.onCloseFinished();
		}
	}

	private void OnOKButtonClick()
	{
		// Clicks are disabled before the button tween starts so repeated taps cannot queue more
		// fade-outs.
		this.AllowClick(false);
		this.mySound.OkPlaySound(true);
		this.PlayOKButtonScaleOnTween(delegate
		{
			this.FadeOut();
		});
	}

	private void PlayOKButtonScaleOnTween(Action _callback = null)
	{
		if (this.btnOkScaler == null)
		{
			// Fetched once and then cached.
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
