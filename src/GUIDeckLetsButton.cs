/*
 * Drives one pressable deck-menu button: it shows the sprite and label chosen for its ButtonType,
 * pulses its icon while idle, and turns mouse presses into click callbacks. Update polls the mouse
 * while clicking is allowed and unlocked. Pressing over the button's collider grays it and shrinks
 * the icon, dragging off restores it, and releasing over it fires onClicked. The single
 * guideScaler tweener is shared by the looping idle pulse and the one-shot press scaling, so each
 * start reconfigures it and disables whatever was running. FoldIn and FoldOut drive separate scale
 * and alpha tweeners and report completion through onStartFinished and onCloseFinished.
 */
using UnityEngine;
using System;

public class GUIDeckLetsButton : MonoBehaviour
{
	public enum ButtonType
	{
		Reset,
		Choose,
		Feat,
		Battle,
		Back
	}

	/// <summary>
	/// Settings for the idle pulse, which loops from `from` to `to` over `duration` seconds.
	/// </summary>
	[Serializable]
	public class InnerGuideScaleValue
	{
		public float delay = 0.0f;
		public float duration = 3.0f;

		public AnimationCurve curve = new AnimationCurve(new Keyframe[] { new Keyframe(0.0f, 0.0f), new Keyframe(1, 1) });

		public Vector3 from = new Vector3(1.0f, 1.0f, 1.0f);
		public Vector3 to = new Vector3(0.85f, 0.85f, 0.85f);
	}

	/// <summary>
	/// Settings for the press feedback: shrinking toward minSize uses the In values and growing
	/// back to maxSize uses the Out values.
	/// </summary>
	[Serializable]
	public class InnerIconScaleValue
	{
		public float delayIn = 0.0f;
		public float delayOut = 0.0f;
		
		public float durationIn = 1.0f;
		public float durationOut = 1.0f;

		public AnimationCurve curveIn = new AnimationCurve(new Keyframe[] { new Keyframe(0.0f, 0.0f), new Keyframe(1, 1) });
		public AnimationCurve curveOut = new AnimationCurve(new Keyframe[] { new Keyframe(0.0f, 0.0f), new Keyframe(1, 1) });

		public Vector3 minSize = new Vector3(0.85f, 0.85f, 0.85f);
		public Vector3 maxSize = new Vector3(1.0f, 1.0f, 1.0f);
	}

	public InnerGuideScaleValue guideScaleVal;
	public InnerIconScaleValue iconScaleVal;

	public GUIScaleValue foldScaleVal;
	public GUIAlphaValue foldAlphaVal;

	public UISprite buttonSprite;
	public UILabel nameLabel;

	private ButtonType buttonType;

	public TweenScale guideScaler;
	public TweenScale foldScaler;
	public TweenAlpha foldAlpher;

	private TweenPosition mMover;

	/// <summary>
	/// Gates all mouse handling in Update; only AllowClick changes it.
	/// </summary>
	private bool isAllowClick = false;

	private bool isLocked = false;
	/// <summary>
	/// True from the first held frame over the collider until the pointer leaves or is released, so
	/// the shrink tween starts once per press and not every frame.
	/// </summary>
	private bool isOnSelecting = false;

	/// <summary>
	/// One-shot action run when a grow-back tween ends; it is cleared on each new press and usually
	/// clears itself after running.
	/// </summary>
	public System.Action onIconScaleFinished = null;

	public System.Action<GUIDeckLetsButton> onClicked = null;
	public System.Action onStartFinished = null;
	public System.Action onCloseFinished = null;

	/// <summary>
	/// Despite its name, this is false while the held pointer is over the button and true
	/// otherwise, so a release with it false counts as a click.
	/// </summary>
	private bool isMouseOver = true;
	/// <summary>
	/// Lazily fetches and caches the TweenPosition on this GameObject on first access.
	/// </summary>
	public TweenPosition Mover
	{
		get
		{
			if (mMover == null)
			{
				mMover = GetComponent<TweenPosition>();
			}
			
			return mMover;
		}
	}

	public ButtonType Type
	{
		get { return buttonType; }
	}

	public bool IsLocked
	{
		get { return isLocked; }
	}

	/// <summary>
	/// Sets the sprite and an upper-cased label from the type, for example Battle gives "BATTLE".
	/// It clears any press state, and an undefined enum value throws ArgumentOutOfRangeException.
	/// </summary>
	public void SetValueOnLetsButton(ButtonType _type)
	{
		buttonType = _type;
		
		var spriteResident = GUISpriteNameResident.Instance;
		
		switch (_type)
		{
		case ButtonType.Battle:
			buttonSprite.spriteName = spriteResident.Deck_Battle_Button;
			break;
		case ButtonType.Choose:
			buttonSprite.spriteName = spriteResident.Deck_Choose_Button;
			break;
		case ButtonType.Feat:
			buttonSprite.spriteName = spriteResident.Deck_Feat_Button;
			break;
		case ButtonType.Reset:
			buttonSprite.spriteName = spriteResident.Deck_Reset_Button;
			break;
		case ButtonType.Back:
			buttonSprite.spriteName = spriteResident.Deck_Reset_Button;
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}

		nameLabel.text = _type.ToString().ToUpper();

		isOnSelecting = false;
		isMouseOver = true;
	}

	void Update()
	{
		if (isAllowClick && !isLocked)
		{
			// Runs every frame while the button is held, hit-testing up to three 2D colliders
			// under the pointer in world space.
			if (Input.GetMouseButton(0))
			{
				Vector3 worldPos = UICamera.mainCamera.ScreenToWorldPoint(Input.mousePosition);
				Collider2D[] cols = new Collider2D[3];
				
				bool isDrag = false;

				if (0 < Physics2D.OverlapPointNonAlloc(worldPos, cols))
				{
					for (int i = 0; i < cols.Length; ++i)
					{
						if (cols[i] == collider2D)
						{
							isMouseOver = false;
							isDrag = true;

							if(!isOnSelecting)
							{
								isOnSelecting = true;
								onIconScaleFinished = null;

								DropColor(true);
								PlayIconScaleOnTween(true);
							}
							
							break;
						}
					}
				}

				// Held but not over this button: if a press was in progress, it is undone and the
				// grow-back tween runs any pending onIconScaleFinished when it ends.
				if (!isDrag)
				{
					isMouseOver = true;

					if (isOnSelecting)
					{
						isOnSelecting = false;

						DropColor(false);
						PlayIconScaleOnTween(false, OnIconScaleFinished);
					}
				}
			}

			if (Input.GetMouseButtonUp(0))
			{
				OnMouseReleased();
			}
		}
	}

	/// <summary>
	/// A release over the button fires onClicked and grows the icon back if still pressed. A
	/// release elsewhere restarts the idle pulse at once if the shared tweener is stopped at its
	/// end, or otherwise queues the restart for when the running grow-back tween finishes.
	/// </summary>
	private void OnMouseReleased()
	{
		if (!isMouseOver)
		{
			OnItemClick();
			
			if (isOnSelecting)
			{
				DropColor(false);
				PlayIconScaleOnTween(false, () =>
			    {
			    		OnIconScaleFinished();
			    		onIconScaleFinished = null;
			    });
			}

		}
		else
		{
			if (!guideScaler.enabled && guideScaler.tweenFactor >= 1.0f)
			{
				PlayGuideScaleOnTween();
			}
			else
			{
				onIconScaleFinished = () => 
				{
						PlayGuideScaleOnTween();
						onIconScaleFinished = null;
				};
			}
		}

		isOnSelecting = false;
		isMouseOver = true;
	}
	/// <summary>
	/// When false, AllowClick enables clicking without starting the idle pulse.
	/// </summary>
	private bool isContinue = true;
	public bool IsContinue
	{
		get { return isContinue; }
		set { isContinue = value; }
	}

	/// <summary>
	/// Starts the pulse only if it is not already running, the button is unlocked, and both the
	/// argument and IsContinue are true.
	/// </summary>
	public void AllowClick(bool _isAllow)
	{
		isAllowClick = _isAllow;

		if (!guideScaler.enabled && !isLocked && _isAllow && isContinue)
		{
			PlayGuideScaleOnTween();
		}
	}

	/// <summary>
	/// Grays the button and stops the pulse, snapping the tweened transform back to unit scale so
	/// it does not stay partly shrunk.
	/// </summary>
	public void Lock()
	{
		isLocked = true;
		DropColor(true);

		if (guideScaler.enabled)
		{
			guideScaler.enabled = false;
			guideScaler.transform.localScale = Vector3.one;
		}
	}

	/// <summary>
	/// Restores color and restarts the pulse; PlayGuideScaleOnTween still skips the Reset type.
	/// </summary>
	public void UnLocked()
	{
		isLocked = false;
		DropColor(false);

		PlayGuideScaleOnTween();
	}

	/// <summary>
	/// Restarts the pulse from the beginning, but only while the button is clickable and unlocked.
	/// </summary>
	private void VerifyGuideScaleActive()
	{
		if (isAllowClick && !isLocked)
		{
			guideScaler.ResetToBeginning();
			PlayGuideScaleOnTween();
		}
	}

	private void OnItemClick()
	{
		if (onClicked != null)
		{
			onClicked(this);
		}
	}

	private void OnIconScaleFinished()
	{
		if (onIconScaleFinished != null)
		{
			onIconScaleFinished();
		}
	}

	public void DropColor(bool _drop)
	{
		if (_drop)
		{
			buttonSprite.color = Color.gray;
			nameLabel.color = Color.gray;
		}
		else
		{
			buttonSprite.color = Color.white;
			nameLabel.color = Color.white;
		}
	}

	/// <summary>
	/// The Reset type never pulses. Other types get a looping tween from guideScaleVal.from to
	/// guideScaleVal.to, restarted from its beginning.
	/// </summary>
	private void PlayGuideScaleOnTween()
	{
		if (buttonType == ButtonType.Reset)
		{
			return;
		}

		guideScaler.enabled = true;

		guideScaler.duration = guideScaleVal.duration;
		guideScaler.delay = guideScaleVal.delay;
		guideScaler.style = UITweener.Style.Loop;

		guideScaler.animationCurve = guideScaleVal.curve;
		guideScaler.from = guideScaleVal.from;
		guideScaler.to = guideScaleVal.to;

		guideScaler.ResetToBeginning();
	}

	/// <summary>
	/// Reuses guideScaler as a one-shot tween and clears its previous finish listeners first, so
	/// only this call's callback fires.
	/// </summary>
	private void PlayIconScaleOnTween(bool _isFadeIn, Action _callback = null)
	{
		if (guideScaler.onFinished.Count > 0)
		{
			guideScaler.onFinished.Clear();
		}
		
		EventDelegate.Callback method = () =>
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		
		var duration = 1.0f;
		var delay = 0.0f;
		var curve = new AnimationCurve(new Keyframe[] { new Keyframe(0.0f, 0.0f), new Keyframe(1, 1) });
		var from = Vector3.one;
		var to = Vector3.one;
		
		if (guideScaler.enabled)
		{
			guideScaler.enabled = false;
		}
		
		if (_isFadeIn)
		{
			// Duration scales with the distance left on the y axis: with minSize 0.85, maxSize 1.0
			// and current scale 0.91, the ratio is (0.91-0.85)/0.15 = 0.4, so durationIn 1.0 gives
			// 0.4 seconds.
			var durationRatio = (guideScaler.transform.localScale.y - iconScaleVal.minSize.y) / (iconScaleVal.maxSize.y - iconScaleVal.minSize.y);

			duration = iconScaleVal.durationIn * durationRatio;
			delay = 0.0f;
			curve = iconScaleVal.curveIn;
			from = guideScaler.transform.localScale;
			to = iconScaleVal.minSize;
		}
		else
		{
			// Mirror of the fade-in ratio: from 0.91 the ratio is (1.0-0.91)/0.15 = 0.6 of
			// durationOut.
			var durationRatio = (iconScaleVal.maxSize.y - guideScaler.transform.localScale.y) / (iconScaleVal.maxSize.y - iconScaleVal.minSize.y);

			duration = iconScaleVal.durationOut * durationRatio;
			delay = 0.0f;
			curve = iconScaleVal.curveOut;
			from = guideScaler.transform.localScale;
			to = iconScaleVal.maxSize;
		}
		
		guideScaler.enabled = true;
		
		guideScaler.duration = duration;
		guideScaler.delay = delay;
		guideScaler.style = UITweener.Style.Once;
		
		guideScaler.animationCurve = curve;
		guideScaler.from = from;
		guideScaler.to = to;
		
		guideScaler.ResetToBeginning();

		guideScaler.AddOnFinished(method);
	}
	
	/// <summary>
	/// Snaps the fold scale and alpha to their start values and stops any pulse, so FoldIn always
	/// animates from a known state.
	/// </summary>
	public void ResetToBegin()
	{
		foldScaler.transform.localScale = foldScaleVal.start;

		foldAlpher.GetComponent<UIRect>().alpha = foldAlphaVal.start;

		if (guideScaler.enabled)
		{
			guideScaler.enabled = false;
		}
	}

	/// <summary>
	/// The scale tween carries the completion callback; the alpha tween runs alongside it with no
	/// callback.
	/// </summary>
	public void FoldIn()
	{
		ResetToBegin();

		PlayFoldScaleOnTween(true, OnStartFinished);
		PlayFoldAlphaOnTween(true);
	}
	
	/// <summary>
	/// Tweens from full scale and alpha toward the configured end values; OnCloseFinished fires
	/// when the scale tween ends.
	/// </summary>
	public void FoldOut()
	{
		PlayFoldScaleOnTween(false, OnCloseFinished);
		PlayFoldAlphaOnTween(false);
	}
	
	/// <summary>
	/// Clears earlier finish listeners so repeated folds do not stack callbacks. Fold-in goes from
	/// foldScaleVal.start to unit scale, and fold-out goes from unit scale to foldScaleVal.end.
	/// </summary>
	private void PlayFoldScaleOnTween(bool _isFoldIn, Action _callback = null)
	{
		if (foldScaler.onFinished.Count > 0)
		{
			foldScaler.onFinished.Clear();
		}
		
		EventDelegate.Callback method = () =>
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		
		if (_isFoldIn)
		{
			foldScaler.enabled = true;
			
			foldScaler.duration = foldScaleVal.durationIn;
			foldScaler.delay = foldScaleVal.delayIn;
			foldScaler.style = UITweener.Style.Once;
			
			foldScaler.animationCurve = foldScaleVal.curveIn;
			foldScaler.from = foldScaleVal.start;
			foldScaler.to = Vector3.one;
			
			foldScaler.ResetToBeginning();
		}
		else
		{
			foldScaler.enabled = true;
			
			foldScaler.duration = foldScaleVal.durationOut;
			foldScaler.delay = foldScaleVal.delayOut;
			foldScaler.style = UITweener.Style.Once;
			
			foldScaler.animationCurve = foldScaleVal.curveOut;
			foldScaler.from = Vector3.one;
			foldScaler.to = foldScaleVal.end;
			
			foldScaler.ResetToBeginning();
		}

		foldScaler.AddOnFinished(method);
	}
	
	/// <summary>
	/// Same pattern as the scale fold but for alpha between start or end and 1. It does not set the
	/// tween style, so the tweener keeps its own.
	/// </summary>
	private void PlayFoldAlphaOnTween(bool _isFoldIn, Action _callback = null)
	{
		if (foldAlpher.onFinished.Count > 0)
		{
			foldAlpher.onFinished.Clear();
		}
		
		EventDelegate.Callback method = () =>
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		
		if (_isFoldIn)
		{
			foldAlpher.enabled = true;
			
			foldAlpher.duration = foldAlphaVal.durationIn;
			foldAlpher.delay = foldAlphaVal.delayIn;
			
			foldAlpher.animationCurve = foldAlphaVal.curveIn;
			foldAlpher.from = foldAlphaVal.start;
			foldAlpher.to = 1.0f;
			
			foldAlpher.ResetToBeginning();
		}
		else
		{
			foldAlpher.enabled = true;
			
			foldAlpher.duration = foldAlphaVal.durationOut;
			foldAlpher.delay = foldAlphaVal.delayOut;
			
			foldAlpher.animationCurve = foldAlphaVal.curveOut;
			foldAlpher.from = 1.0f;
			foldAlpher.to = foldAlphaVal.end;
			
			foldAlpher.ResetToBeginning();
		}

		foldAlpher.AddOnFinished(method);
	}

	/// <summary>
	/// Starts the pulse only when unlocked and the shared tweener's factor has not advanced, then
	/// forwards to onStartFinished.
	/// </summary>
	private void OnStartFinished()
	{
		if (!isLocked && guideScaler.tweenFactor <= 0f)
		{
			PlayGuideScaleOnTween();
		}
		
		if (onStartFinished != null)
		{
			onStartFinished();
		}
	}

	private void OnCloseFinished()
	{
		if (onCloseFinished != null)
		{
			onCloseFinished();
		}
	}
}
