/*
 * Shows a level-up message that compares old and new reputation and stamina. FadeIn stores both
 * infos; SetValueOnStart fills the labels, builds the particle effect from effectPrefab and resets
 * every tween target to its start value, and after a short delay the blur, main scale and effect
 * begin. When the effect has played effectPassPercent of its duration, the OK button is wired at
 * the end of the frame, onStartFinished fires and clicks are enabled. Clicking OK hides the effect
 * and reverses the tweens, and when the main scale finishes, onCloseFinished fires and the object
 * is deactivated.
 */
using System;
using System.Collections;
using UnityEngine;

public class GUIResultMsgLevelup : MonoBehaviour
{
	public TweenScale mainScaler;

	public TweenScale starScaler;

	public TweenAlpha blurAlpher;

	public GUIScaleValue mainScaleVal;

	public GUIScaleValue starScaleVal;

	public GUIAlphaValue blurAlphaVal;

	public UILabel oldRepLabel;

	public UILabel newRepLabel;

	public UILabel oldStaminaLabel;

	public UILabel newStaminaLabel;

	public GUIButtonMsgResultLevelup btnOk;

	public UIPanel effectLayerPanel;

	public GameObject effectPrefab;

	/// <summary>
	/// The fraction of the effect's duration that must pass before the opening counts as finished.
	/// With a 2-second effect and 0.65, that point comes at 1.3 seconds of effect time.
	/// </summary>
	[Range(0f, 1f)]
	public float effectPassPercent = 0.65f;

	/// <summary>
	/// CompareStat colours a label with newColor when the stat rose and with oldColor when it did
	/// not.
	/// </summary>
	public Color oldColor = Color.white;

	public Color newColor = new Color(1f, 255f, 1f, 255f);

	private GUIMainSound mySound;

	private UserLevelUpInfo oldInfo;

	private UserLevelUpInfo newInfo;

	/// <summary>
	/// The effect instance is parented under effectLayerPanel. It stays null when no effectPrefab
	/// is assigned.
	/// </summary>
	private ParticleSystem mEffect;

	public Action onStartFinished;

	public Action onCloseFinished;

	public void FadeIn(UserLevelUpInfo _old, UserLevelUpInfo _new)
	{
		oldInfo = _old;
		newInfo = _new;
		SetValueOnStart();
	}

	public void FadeOut()
	{
		AllowClick(false);
		btnOk.Reset();
		CloseEffect(mEffect);
		PlayOnTween(false);
	}

	public void AllowClick(bool _isAllow)
	{
		// Unity's overloaded equality makes this comparison true once the object has been
		// destroyed, so calls that arrive after destruction are ignored.
		if (!(this == null))
		{
			btnOk.AllowClick(_isAllow);
		}
	}

	private void SetValueOnStart()
	{
		// Loads GUIMainSound from Resources if it does not exist yet, so that mySound is available
		// when OnOkButtonClick cancels sound.
		if (!Singleton<GUIMainSound>.InstanceExists)
		{
			GameObject gameObject = Resources.Load("GUIMainSound") as GameObject;
			UnityEngine.Object.Instantiate(gameObject);
		}
		mySound = Singleton<GUIMainSound>.Instance;
		CreateEffect();
		// The four labels are filled only when both infos are present.
		if (oldInfo != null && newInfo != null)
		{
			oldRepLabel.text = oldInfo.reputation.ToString("#,0");
			newRepLabel.text = newInfo.reputation.ToString("#,0");
			oldStaminaLabel.text = oldInfo.stamina.ToString("#,0");
			newStaminaLabel.text = newInfo.stamina.ToString("#,0");
			CompareStat(newRepLabel, oldInfo.reputation, newInfo.reputation);
			CompareStat(newStaminaLabel, oldInfo.stamina, newInfo.stamina);
		}
		CompareStat(newRepLabel, 0, 100);
		CompareStat(newStaminaLabel, 0, 100);
		btnOk.Init();
		// Everything is put back at its start value before activation, so no frame shows the
		// widgets in their final state.
		mainScaler.transform.localScale = mainScaleVal.start;
		blurAlpher.GetComponent<UIWidget>().alpha = blurAlphaVal.start;
		starScaler.transform.localScale = starScaleVal.start;
		base.transform.gameObject.SetActive(true);
		StartCoroutine(WaitForDataStreaming(0.135f));
	}

	private IEnumerator WaitForDataStreaming(float _time)
	{
		yield return new WaitForSeconds(_time);
		FadeIn("edit..17/07/58");
	}

	private string FadeIn(string _msg)
	{
		PlayOnTween(true);
		return _msg;
	}

	/// <summary>
	/// A strict increase is required. For example, 120 to 135 gets newColor, while 135 to 135 gets
	/// oldColor.
	/// </summary>
	private void CompareStat(UILabel _label, int _old, int _new)
	{
		if (_new > _old)
		{
			_label.color = newColor;
		}
		else
		{
			_label.color = oldColor;
		}
	}

	private void PlayOnTween(bool _isFadeIn)
	{
		if (_isFadeIn)
		{
			if (base.audio != null)
			{
				base.audio.Play();
			}
			PlayBlurAlphaOnTween(true);
			PlayMainScaleOnTween(true);
			PlayEffect(mEffect);
			StartCoroutine(EffectDetecting(OnStartFinished));
		}
		else
		{
			PlayBlurAlphaOnTween(false);
			PlayMainScaleOnTween(false, OnCloseFinished);
		}
	}

	/// <summary>
	/// Clearing onFinished before AddOnFinished means only this call's callback runs. A fade-out
	/// plays the scale from end back to start.
	/// </summary>
	private void PlayMainScaleOnTween(bool _isFadeIn, Action _callback = null)
	{
		if (mainScaler.onFinished.Count > 0)
		{
			mainScaler.onFinished.Clear();
		}
		EventDelegate.Callback callback = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		if (_isFadeIn)
		{
			mainScaler.enabled = true;
			mainScaler.duration = mainScaleVal.durationIn;
			mainScaler.delay = mainScaleVal.delayIn;
			mainScaler.animationCurve = mainScaleVal.curveIn;
			mainScaler.from = mainScaleVal.start;
			mainScaler.to = mainScaleVal.end;
			mainScaler.ResetToBeginning();
		}
		else
		{
			mainScaler.enabled = true;
			mainScaler.duration = mainScaleVal.durationOut;
			mainScaler.delay = mainScaleVal.delayOut;
			mainScaler.animationCurve = mainScaleVal.curveOut;
			mainScaler.from = mainScaleVal.end;
			mainScaler.to = mainScaleVal.start;
			mainScaler.ResetToBeginning();
		}
		mainScaler.AddOnFinished(callback);
	}

	/// <summary>
	/// This tween has no completion callback; only the main scaler's finish drives the close.
	/// </summary>
	private void PlayBlurAlphaOnTween(bool _isFadeIn)
	{
		if (_isFadeIn)
		{
			blurAlpher.enabled = true;
			blurAlpher.duration = blurAlphaVal.durationIn;
			blurAlpher.delay = blurAlphaVal.delayIn;
			blurAlpher.animationCurve = blurAlphaVal.curveIn;
			blurAlpher.from = blurAlphaVal.start;
			blurAlpher.to = blurAlphaVal.end;
			blurAlpher.ResetToBeginning();
		}
		else
		{
			blurAlpher.enabled = true;
			blurAlpher.duration = blurAlphaVal.durationOut;
			blurAlpher.delay = blurAlphaVal.delayOut;
			blurAlpher.animationCurve = blurAlphaVal.curveOut;
			blurAlpher.from = blurAlphaVal.end;
			blurAlpher.to = blurAlphaVal.start;
			blurAlpher.ResetToBeginning();
		}
	}

	private void PlayStarScaleOnTween(bool _isFadeIn, Action _callback = null)
	{
		if (starScaler.onFinished.Count > 0)
		{
			starScaler.onFinished.Clear();
		}
		EventDelegate.Callback callback = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		if (_isFadeIn)
		{
			starScaler.enabled = true;
			starScaler.duration = starScaleVal.durationIn;
			starScaler.delay = starScaleVal.delayIn;
			starScaler.animationCurve = starScaleVal.curveIn;
			starScaler.from = starScaleVal.start;
			starScaler.to = starScaleVal.end;
			starScaler.ResetToBeginning();
		}
		else
		{
			starScaler.enabled = true;
			starScaler.duration = starScaleVal.durationOut;
			starScaler.delay = starScaleVal.delayOut;
			starScaler.animationCurve = starScaleVal.curveOut;
			starScaler.from = starScaleVal.end;
			starScaler.to = starScaleVal.start;
			starScaler.ResetToBeginning();
		}
		starScaler.AddOnFinished(callback);
	}

	private void CreateEffect()
	{
		if (!(effectPrefab == null))
		{
			Vector3 localPosition = effectPrefab.transform.localPosition;
			Quaternion localRotation = effectPrefab.transform.localRotation;
			Vector3 localScale = effectPrefab.transform.localScale;
			// The prefab's local position, rotation and scale are read first and reapplied
			// afterwards, because NGUITools.AddChild resets them on the new child.
			Transform transform = NGUITools.AddChild(effectLayerPanel.gameObject, effectPrefab).transform;
			NGUITools.SetLayer(transform.gameObject, base.gameObject.layer);
			transform.localPosition = localPosition;
			transform.localRotation = localRotation;
			transform.localScale = localScale;
			mEffect = transform.gameObject.GetComponent<ParticleSystem>();
			// The effect is created inactive; PlayEffect activates it when the fade-in starts.
			transform.gameObject.SetActive(false);
		}
	}

	public void PlayEffect(ParticleSystem _effect)
	{
		if (_effect != null)
		{
			FixedRenderQueueGUI fixedRenderQueueGUI = _effect.gameObject.GetComponent<FixedRenderQueueGUI>();
			if (fixedRenderQueueGUI == null)
			{
				fixedRenderQueueGUI = _effect.gameObject.AddComponent<FixedRenderQueueGUI>();
			}
			// The queue is set one above the panel's startingRenderQueue so the particles render
			// over that panel's widgets.
			fixedRenderQueueGUI.queue = effectLayerPanel.startingRenderQueue + 1;
			fixedRenderQueueGUI.Resetting();
			_effect.gameObject.SetActive(true);
		}
	}

	public void CloseEffect(ParticleSystem _effect)
	{
		if (_effect != null)
		{
			_effect.gameObject.SetActive(false);
		}
	}

	private IEnumerator EffectDetecting(Action _callback)
	{
		bool mFinish = false;
		while (!mFinish)
		{
			// Checked once per frame. If the duration is 1.0 and the ratio is 0.65, the loop ends
			// when time reaches 0.65.
			float mPercent = mEffect.time / mEffect.duration;
			if (mPercent >= effectPassPercent)
			{
				mFinish = true;
			}
			yield return null;
		}
		if (_callback != null)
		{
			_callback();
		}
	}

	private void OnStartFinished()
	{
		StartCoroutine(FFPS_Finished());
	}

	private IEnumerator FFPS_Finished()
	{
		// Waiting until the end of the frame delays wiring the button and enabling clicks until
		// the current frame has rendered.
		yield return new WaitForEndOfFrame();
		btnOk.onClick = OnOkButtonClick;
		if (onStartFinished != null)
		{
			onStartFinished();
		}
		AllowClick(true);
	}

	private void OnCloseFinished()
	{
		if (onCloseFinished != null)
		{
			onCloseFinished();
		}
		// The listener is notified before the object is deactivated.
		base.transform.gameObject.SetActive(false);
	}

	private void OnOkButtonClick()
	{
		AllowClick(false);
		mySound.CancelPlaySound(true);
		FadeOut();
	}
}
