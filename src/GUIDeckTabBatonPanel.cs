/*
 * Shows one Baton slot: its stat labels, level, option tag and profile picture, or an empty layout
 * when no Baton is given. It also slides the slot between a left, center and right position.
 * InitSet has to run first, because it wires the base slot button and caches the collider that
 * VerifyCollider later switches. One TweenPosition does every slide, and each new slide drops the
 * previous slide's finish callback. When a slide finishes, the status and the active collider are
 * updated. Update drives the level-max blink, and clicks and presses reach the Action fields only
 * while AllowClick(true) is in force.
 */
using UnityEngine;
using System;

public class GUIDeckTabBatonPanel : MonoBehaviour
{
	/// <summary>
	/// FadeSlotOnTween moves the slot to center for Hide and to left for Show.
	/// </summary>
	public enum Status
	{
		Hide = 0,
		Show = 1,
	}
	
	
	
	/// <summary>
	/// Settings for the level-max blink, read by PlayLevelMaxAlpha and Update. The alpha runs from
	/// `from` to `to` along `curve` over `duration` seconds. `toggle` is the point in the cycle,
	/// from 0 to 1, where the level text switches. Style Once stops after one cycle, and any other
	/// style repeats.
	/// </summary>
	[Serializable]
	public class InnerLevelMaxAlphaValue
	{
		public float delay;
		[Range(0, 1f)]
		public float from;
		[Range(0, 1f)]
		public float toggle = 1f;
		public float duration = 1.35f;
		public AnimationCurve curve = new AnimationCurve(new[]
		{
			new Keyframe(0f, 0f),
			new Keyframe(1f, 1f)
		});
		public UITweener.Style style = UITweener.Style.Loop;
		[Range(0, 1f)]
		public float to = 1f;
	}
	
	
	
	
	/// <summary>
	/// Set when a slide finishes, and by OnCloseFinished; VerifyCollider uses it to choose which
	/// collider is enabled.
	/// </summary>
	private GUIDeckTabBatonPanel.Status currenStatus;
	public UISprite topSlotSprite;

	public TweenPosition slotMover;
	public GUIMultiDirectionMoveValue slotMoveVal;
	public UIAnchor rightAnchor;

	public UI2DSprite profileImage2dSprite;
	public UILabel hpLabel;
	public UILabel recLabel;
	public UILabel atkLabel;
	public UILabel criLabel;
	public UISprite addImageSprite;
	public TweenAlpha loadingAlpher;
	public TweenAlpha toplightAorrowAlpher;

	public UISprite tagStatusSprite;
	public UILabel optionLabel;
	public UILabel levelLabel;
	public UILabel reputationLabel;

	public InnerLevelMaxAlphaValue levelMaxVal;

	public GUIOnButtonItemSelected btnBaseSlot;
	public GUINormalOnPressImage btnProfileImage;
	/// <summary>
	/// This panel's own collider, cached in InitSet; VerifyCollider enables it only in the Show
	/// state.
	/// </summary>
	private Collider mCollider;

	/// <summary>
	/// CompareStatColour uses defaultColor for zero, moreColor for positive values and lessColor
	/// for negative ones.
	/// </summary>
	public Color defaultColor = new Color(0.67f, 0.631f, 0.631f, 1f);
	public Color moreColor = new Color(0f, 1f, 0.047f, 1f);
	public Color lessColor = new Color(1f, 0.035f, 0.055f, 1f);
	public int profileWidth = 338;
	public int profileHeight = 158;
	private Baton mBaton;
	private bool isEmptySlot;
	private bool isAllowClick;
	private bool isPlayLevelmax;
	public Action<GUIDeckTabBatonPanel> onPanelClicked;
	public Action<GUIDeckTabBatonPanel> onClicked;
	public Action<Baton> onPressed;
	public Action onStartFinished;
	public Action onCloseFinished;
	/// <summary>
	/// The alpha span to minus from, set in PlayLevelMaxAlpha; with the defaults 0 and 1 it is 1.
	/// </summary>
	private float average;
	/// <summary>
	/// Progress through the current blink cycle, starting at 0 and wrapped back to 0 once it
	/// reaches 1.
	/// </summary>
	private float mCountTimes;
	/// <summary>
	/// mStarted selects which text the next toggle shows, and mChanged stops a second toggle within
	/// the same cycle.
	/// </summary>
	private bool mStarted;
	private bool mChanged;

	
	
	
	public void InitSet()
	{
		this.mCollider = this.collider;
		this.mCollider.enabled = false;
		this.currenStatus = Status.Hide;
		this.SetValueOnStart();
	}
	
	/// <summary>
	/// ResetToBegin stops any blink belonging to the previous Baton before mBaton is replaced. The
	/// top sprite shows only for a level-max Baton: violet when it has a fixed option, black
	/// otherwise.
	/// </summary>
	public void SetValueOnBatonSlot(Baton _baton, Sprite _image)
	{
		this.ResetToBegin();
		this.mBaton = _baton;
		this.profileImage2dSprite.sprite2D = _image;

		if(_baton != null)
		{
			if(_baton.IsLevelMax)
			{
				if (_baton.HasFixedOption)
				{
					this.topSlotSprite.spriteName = "release_Violet";
				}
				else
				{
					this.topSlotSprite.spriteName = "release_Black";
				}
				
				this.topSlotSprite.cachedGameObject.SetActive(true);
			}
			else
			{
				this.topSlotSprite.cachedGameObject.SetActive(false);
			}
		}
		else
		{
			this.topSlotSprite.cachedGameObject.SetActive(false);
		}

		if(_baton == null)
		{
			this.SetValueOnEmpty();
		}
		else
		{
			this.SetValueOnBatonInfo(_baton);

			// A Baton without a picture starts an asynchronous load; until it completes, sprite2D
			// stays null.
			if(_image == null)
			{
				this.LoadBatonLargeImage();
			}
		}
	}
	
	/// <summary>
	/// Wired to btnBaseSlot.onClick in SetValueOnStart.
	/// </summary>
	private void OnClick()
	{
		if(this.isAllowClick && this.onPanelClicked != null)
		{
			this.onPanelClicked(this);
		}
	}
	
	public void AllowClick(bool _isAllow)
	{
		this.isAllowClick = _isAllow;
		// The image button gets the same gate, so both click paths are switched together.
		this.btnProfileImage.AllowClick(_isAllow);
	}
	
	private void SetValueOnStart()
	{
		this.btnBaseSlot.onClick = this.OnClick;
		this.slotMover.gameObject.SetActive(false);
		// The slot starts hidden at the right position, so FadeIn slides it from right to center.
		this.slotMover.transform.localPosition = this.slotMoveVal.right;
		this.rightAnchor.uiCamera = UICamera.mainCamera;
	}
	
	private void SetValueOnBatonInfo(Baton _baton)
	{
		// Each label shows base plus extra. The sum's type picks the overload: an int prints as a
		// plain number, a float as a percent.
		this.CompareStatColour(_baton.Hp + _baton.ExtraHp, this.hpLabel);
		this.CompareStatColour(_baton.Rec + _baton.ExtraRec, this.recLabel);
		this.CompareStatColour(_baton.Atk + _baton.ExtraAtk, this.atkLabel);
		this.CompareStatColour(_baton.Critical + _baton.ExtraCritical, this.criLabel);
		this.reputationLabel.text = _baton.Stars.ToString("#,0");
		// Resets the alpha to 1 before SetLevel may restart the blink for a level-max Baton.
		this.StopLevelMaxAlpha(_baton);
		this.SetLevel(_baton);
		this.SetOption(_baton);
		this.optionLabel.gameObject.SetActive(true);
		this.addImageSprite.gameObject.SetActive(false);
		this.SetProfileImageButton();
		this.isEmptySlot = false;
	}
	
	private void SetLevel(Baton _baton)
	{
		if(_baton.IsLevelMax)
		{
			this.levelLabel.text = "M";
			this.PlayLevelMaxAlpha(_baton);
		}
		else
		{
			this.levelLabel.text = _baton.Level.ToString("#,0");
		}
		
		this.levelLabel.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// A fixed option counts as one more in the label, so a fixed option plus 2 options shows "3".
	/// Without a fixed option and with no options, the tag is hidden and the label reads "0".
	/// </summary>
	private void SetOption(Baton _baton)
	{
		GUISpriteNameResident resident = GUISpriteNameResident.Instance;
		int fixedCount = 0;
		this.tagStatusSprite.gameObject.SetActive(true);
		if(_baton.HasFixedOption)
		{
			this.tagStatusSprite.spriteName = resident.Violet_Tag_Status;
			fixedCount = 1;
		}
		else
		{
			fixedCount = 0;
			if(_baton.Options.Length != 0)
			{
				if(_baton.Options.Length > 0)
				{
					this.tagStatusSprite.spriteName = resident.Green_Tag_Status;
				}
				else
				{
					this.tagStatusSprite.spriteName = resident.Red_Tag_Status;
				}
			}
			else
			{
				this.tagStatusSprite.gameObject.SetActive(false);
			}
		}

		this.optionLabel.text = (fixedCount + _baton.Options.Length).ToString("#,0");
	}

	/// <summary>
	/// For example, 7 gives a green "+7", -5 gives a red "-5" (the minus sign comes from ToString),
	/// and 0 gives "0" in the default color.
	/// </summary>
	private void CompareStatColour(int _value, UILabel _label)
	{
		string prefix = string.Empty;
		if (_value == 0)
		{
			_label.color = this.defaultColor;
		}
		else if(0 < _value)
		{
			prefix = "+";
			_label.color = this.moreColor;
		}
		else
		{
			_label.color = this.lessColor;
		}

		_label.text = string.Concat(prefix, _value.ToString("#,0"));
	}

	/// <summary>
	/// The "%" format multiplies by 100, so 0.15 gives "+15%" and -0.05 gives "-5%". The sign test
	/// uses the raw value, so 0.004 shows a green "+0%".
	/// </summary>
	private void CompareStatColour(float _value, UILabel _label)
	{
		string prefix = string.Empty;
		if (_value == 0f)
		{
			_label.color = this.defaultColor;
		}
		else if(0f < _value)
		{
			prefix = "+";
			_label.color = this.moreColor;
		}
		else
		{
			_label.color = this.lessColor;
		}
		
		_label.text = string.Concat(prefix, _value.ToString("#,0%"));
	}
	
	/// <summary>
	/// All stats go through the int overload, so they print as plain zeros, and the add image
	/// replaces the level and option display.
	/// </summary>
	private void SetValueOnEmpty()
	{
		this.CompareStatColour(0, this.hpLabel);
		this.CompareStatColour(0, this.recLabel);
		this.CompareStatColour(0, this.atkLabel);
		this.CompareStatColour(0, this.criLabel);
		this.reputationLabel.text = "0";
		this.levelLabel.gameObject.SetActive(false);
		this.tagStatusSprite.gameObject.SetActive(false);
		this.optionLabel.gameObject.SetActive(false);
		this.addImageSprite.gameObject.SetActive(true);
		this.SetProfileImageButton();
		this.isEmptySlot = true;
	}
	
	/// <summary>
	/// With a Baton, a press reports that Baton through onPressed; on an empty slot, a press acts
	/// as a click.
	/// </summary>
	private void SetProfileImageButton()
	{
		this.btnProfileImage.onClicked = this.OnImageClick;
		if(this.mBaton != null)
		{
			this.btnProfileImage.onPressed = this.OnImagePressed;
		}
		else
		{
			this.btnProfileImage.onPressed = this.OnImageClick;
		}
	}
	
	private void OnImageClick()
	{
		if(this.isAllowClick && this.onClicked != null)
		{
			this.onClicked(this);
		}
	}
	
	private void OnImagePressed()
	{
		if(this.isAllowClick && this.onPressed != null)
		{
			this.onPressed(this.Baton);
		}
	}
	
	/// <summary>
	/// The slot becomes active before sliding to center. When the slide finishes, OnStartFinished
	/// starts the arrow, applies the collider state for the current status and raises
	/// onStartFinished.
	/// </summary>
	public void FadeIn()
	{
		this.slotMover.gameObject.SetActive(true);
		this.PlaySlotMoveOnTween(GUIDirection.Center, delegate
		{
			this.OnStartFinished();
		});
	}
	
	/// <summary>
	/// Slides to the right. OnCloseFinished then sets Hide, raises onCloseFinished and deactivates
	/// the slot.
	/// </summary>
	public void FadeOut()
	{
		this.PlaySlotMoveOnTween(GUIDirection.Right, delegate
		{
			this.OnCloseFinished();
		});
	}
	
	private void PlayLightArrow()
	{
		this.toplightAorrowAlpher.style = UITweener.Style.Loop;
		this.toplightAorrowAlpher.enabled = true;
	}
	
	private void StopLightArrow()
	{
		this.toplightAorrowAlpher.enabled = false;
		this.toplightAorrowAlpher.ResetToBeginning();
		this.toplightAorrowAlpher.GetComponent<UIWidget>().alpha = 1f;
	}
	
	private void LoadBatonLargeImage()
	{
		this.loadingAlpher.gameObject.SetActive(true);
		// Captured so the callback can tell whether the slot still holds the Baton it asked for.
		Baton requested = this.mBaton;
		DefaultImageLoader.Instance.LoadBatonLarge(requested, delegate(Texture2D image)
		{
			// The sprite covers the whole loaded texture with the pivot at its center. A picture that
			// arrives after the slot was given another Baton is not shown.
			if (this.mBaton == requested && image != null)
			{
				Sprite sprite3d = Sprite.Create(image, new Rect(0f, 0f, image.width, image.height), new Vector2(0.5f, 0.5f));
				this.profileImage2dSprite.sprite2D = sprite3d;
			}
			// The loading indicator is hidden even when the picture was discarded or null.
			this.loadingAlpher.gameObject.SetActive(false);
			this.loadingAlpher.enabled = true;
			this.loadingAlpher.ResetToBeginning();
			Debug.Log("Load " + requested.Name + " Baton Image Success");
		});
	}
	
	/// <summary>
	/// The status and the colliders change only after the slide finishes, and after the caller's
	/// callback has run. Any other value throws.
	/// </summary>
	public void FadeSlotOnTween(GUIDeckTabBatonPanel.Status _to, Action _callback = null)
	{
		switch(_to)
		{
			case GUIDeckTabBatonPanel.Status.Hide:
				PlaySlotMoveOnTween(GUIDirection.Center, delegate
				{
					if (_callback != null)
					{
						_callback();
					}
					this.currenStatus = _to;
					this.VerifyCollider(this.currenStatus);
				});
				break;
			case GUIDeckTabBatonPanel.Status.Show:
				PlaySlotMoveOnTween(GUIDirection.Left, delegate
				{
					if (_callback != null)
					{
						_callback();
					}
					this.currenStatus = _to;
					this.VerifyCollider(this.currenStatus);
				});
				break;
			default:
				Debug.Log("case not match!!");
				throw new ArgumentOutOfRangeException();
		}
	}
	
	/// <summary>
	/// Clearing old finish callbacks means an interrupted slide never fires its callback. Starting
	/// from the current position lets the slot continue without a jump. Every direction uses the
	/// "In" timing values.
	/// </summary>
	private void PlaySlotMoveOnTween(GUIDirection _direction, Action _callback = null)
	{
		if (this.slotMover.onFinished.Count > 0)
		{
			this.slotMover.onFinished.Clear();
		}
		
		EventDelegate.Callback callback = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		
		Vector3 from = this.slotMover.transform.localPosition;
		Vector3 to = this.GetSlotPosition(_direction);
		this.slotMover.enabled = true;
		this.slotMover.duration = this.slotMoveVal.durationIn;
		this.slotMover.delay = this.slotMoveVal.delayIn;
		this.slotMover.animationCurve = this.slotMoveVal.curveIn;
		this.slotMover.from = from;
		this.slotMover.to = to;
		this.slotMover.ResetToBeginning();
		this.slotMover.AddOnFinished(callback);
	}
	
	private void OnStartFinished()
	{
		this.PlayLightArrow();
		this.VerifyCollider(this.currenStatus);
		if (this.onStartFinished != null)
		{
			this.onStartFinished();
		}
	}
	
	private void OnCloseFinished()
	{
		this.currenStatus = GUIDeckTabBatonPanel.Status.Hide;
		if (this.onCloseFinished != null)
		{
			this.onCloseFinished();
		}
		
		this.slotMover.gameObject.SetActive(false);
	}
	
	private Vector3 GetSlotPosition(GUIDirection _direction)
	{
		switch(_direction)
		{
			case GUIDirection.Left:
				return this.slotMoveVal.left;
			case GUIDirection.Center:
				return this.slotMoveVal.center;
			case GUIDirection.Right:
				return this.slotMoveVal.right;
			default:
				Debug.Log("case not match!!");
				throw new ArgumentOutOfRangeException();
		}
	}
	
	/// <summary>
	/// In Hide only the base slot button takes clicks; in Show only this panel's collider does.
	/// </summary>
	private void VerifyCollider(GUIDeckTabBatonPanel.Status _status)
	{
		if (_status == GUIDeckTabBatonPanel.Status.Hide)
		{
			this.btnBaseSlot.collider.enabled = true;
			this.btnBaseSlot.AllowClick(true);
			this.mCollider.enabled = false;
		}
		
		if (_status == GUIDeckTabBatonPanel.Status.Show)
		{
			this.btnBaseSlot.AllowClick(false);
			this.btnBaseSlot.collider.enabled = false;
			this.mCollider.enabled = true;
		}
	}
	
	private void ResetToBegin()
	{
		this.StopLevelMaxAlpha(this.mBaton);
	}
	
	/// <summary>
	/// Restarts the blink cycle from zero with "M" showing, and primes mStarted so the first toggle
	/// shows the level number.
	/// </summary>
	public void PlayLevelMaxAlpha(Baton _baton)
	{
		this.mStarted = false;
		this.mChanged = false;
		this.average = this.levelMaxVal.to - this.levelMaxVal.from;
		this.mCountTimes = 0f;
		this.levelLabel.text = "M";
		this.isPlayLevelmax = true;
	}
	
	public void StopLevelMaxAlpha(Baton _baton)
	{
		this.levelLabel.alpha = 1f;
		this.isPlayLevelmax = false;
	}
	
	/// <summary>
	/// With the defaults (0 to 1, toggle 1, linear curve, 1.35 s), the alpha reaches 0.5 after
	/// about 0.675 s. At the cycle's end the toggle and the wrap happen in the same frame, so the
	/// text alternates between the level number and "M" every 1.35 s.
	/// </summary>
	private void Update()
	{
		if(this.isPlayLevelmax)
		{
			this.mCountTimes += Time.deltaTime / this.levelMaxVal.duration;
			float alpha = this.levelMaxVal.from + this.average * this.levelMaxVal.curve.Evaluate(this.mCountTimes);
			this.levelLabel.alpha = alpha;
			if (this.mCountTimes >= this.levelMaxVal.toggle && !this.mChanged)
			{
				string levelText = (!this.mStarted) ? this.mBaton.Level.ToString("#,0") : "M";
				this.levelLabel.text = levelText;
				this.mStarted = !this.mStarted;
				this.mChanged = true;
			}
			if (this.mCountTimes >= 1f)
			{
				// Once ends after a single cycle, restoring the alpha to 1 and keeping whatever
				// text the toggle left.
				if (this.levelMaxVal.style == UITweener.Style.Once)
				{
					this.StopLevelMaxAlpha(this.mBaton);
				}
				this.mChanged = false;
				this.mCountTimes = 0f;
			}
		}
	}
	
	public Baton Baton
	{
		get
		{
			return this.mBaton;
		}
	}
	
	public Sprite Image
	{
		get
		{
			return this.profileImage2dSprite.sprite2D;
		}
	}
	
	/// <summary>
	/// True only after SetValueOnEmpty; false after a Baton is set and before any slot is set.
	/// </summary>
	public bool IsEmptySlot
	{
		get
		{
			return this.isEmptySlot;
		}
	}
	
	public GUIDeckTabBatonPanel.Status CurrentStatus
	{
		get
		{
			return this.currenStatus;
		}
	}
}
