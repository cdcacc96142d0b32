/*
 * Fills a compact baton slot with the portrait, level, option count, bookmark and a switchable
 * line under the slot. SetValue first stops any max-level fade left over from the previous baton.
 * It then stores the new baton, fills each part, shows the reputation line by default and applies
 * the bookmark last. DisplayUnderData is public so the line can follow the active sort filter. For
 * a max-level baton, Update fades the level label each cycle and alternates its text between "M"
 * and the level number.
 */
using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

[RequireComponent(typeof(GUITagStatusAnimation))]
public class GUIBatonBaseSlotInfo : GUIBaseSlotInformation<Baton>
{
	[Serializable]
	public class InnerLevelMaxAlphaValue
	{
		public float delay;

		[Range(0f, 1f)]
		public float @from;

		[Range(0f, 1f)]
		public float to = 1f;

		[Range(0f, 1f)]
		public float toggle = 1f;

		public float duration = 1.35f;

		public AnimationCurve curve = new AnimationCurve(new Keyframe[]
		{
			new Keyframe(0f, 0f),
			new Keyframe(1f, 1f)
		});

		public UITweener.Style style = UITweener.Style.Loop;
	}

	public UISprite slotSprite;

	public UISprite topSlotSprite;

	public UI2DSprite profileImage2dSprite;

	public UISprite bookmarkSprite;

	public UISprite typeGenreCircleSprite;

	public UISprite typeGenreSprite;

	public UILabel levelLabel;

	public Transform defaultUnderPanels;

	public Transform reputationUnderPanels;

	public UILabel displayLabel;

	public UILabel reputationLabel;

	public UILabel optionLabel;

	public UISprite tagStausSprite;

	public UILabel tagStatusLabel;

	public UISprite noneProfileSprite;

	public GUIBatonBaseSlotInfo.InnerLevelMaxAlphaValue levelMaxVal;

	private bool isBookmark;

	private bool isHasOption;

	protected Baton mBaton;

	protected GUITagStatusAnimation tagAnimation;

	private bool isPlayLevelmax;

	private float _average;

	private float _countTimes;

	private bool _started;

	private bool _changed;

	public int profileWidth = 120;

	public int profileHeight = 120;

	public override Baton Value
	{
		get
		{
			return this.mBaton;
		}
	}

	public override Sprite Image
	{
		get
		{
			return this.profileImage2dSprite.sprite2D;
		}
	}

	protected override void SetValue(Baton _value, Sprite _image)
	{
		this.ResetToBegin();
		this.mBaton = _value;
		this.SetImage(_image);
		this.SetLevel(_value);
		this.SetOption(_value);
		this.DisplayUnderData(GUISortFilterTypes.Times, _value);
		// The setter saves the bookmark through the inventory whenever a baton is stored. It
		// therefore runs after mBaton is assigned, and here it stores the baton's own flag again.
		this.IsBookmark = _value.IsBookmark;
	}

	protected virtual void SetImage(Sprite _image)
	{
		this.profileImage2dSprite.sprite2D = _image;
		this.profileImage2dSprite.SetDimensions(this.profileWidth, this.profileHeight);
	}

	protected virtual void SetLevel(Baton _baton)
	{
		if (_baton.IsLevelMax)
		{
			if (_baton.HasFixedOption)
			{
				this.topSlotSprite.spriteName = "release_Violet";
			}
			else
			{
				this.topSlotSprite.spriteName = "release_Black";
			}
			this.topSlotSprite.SetDimensions(166, 166);
			this.topSlotSprite.cachedGameObject.SetActive(true);
			this.levelLabel.text = "M";
			this.PlayLevelMaxAlpha(_baton);
		}
		else
		{
			this.topSlotSprite.SetDimensions(144, 146);
			this.topSlotSprite.cachedGameObject.SetActive(false);
			this.levelLabel.text = _baton.Level.ToString("#,0");
		}
	}

	protected virtual void SetOption(Baton _baton)
	{
		// IsHasOption is true when there is a fixed option or any options. The shown count adds
		// one for a fixed option, so a fixed option plus two options shows "3".
		int fixedOptionCount = 0;
		if (_baton.HasFixedOption)
		{
			this.isHasOption = true;
			fixedOptionCount = 1;
		}
		else
		{
			fixedOptionCount = 0;
			if (_baton.Options.Length > 0)
			{
				this.isHasOption = true;
			}
			else
			{
				this.isHasOption = false;
			}
		}
		this.optionLabel.text = (fixedOptionCount + _baton.Options.Length).ToString("#,0");
	}

	protected virtual void ResetToBegin()
	{
		this.noneProfileSprite.gameObject.SetActive(false);
		this.StopLevelMaxAlpha(this.mBaton);
	}

	public virtual void DisplayUnderData(GUISortFilterTypes _filter, Baton _baton)
	{
		// Both panels are hidden first, so each matched filter ends with exactly one panel shown.
		// An unmatched filter is logged and leaves both panels hidden.
		this.defaultUnderPanels.gameObject.SetActive(false);
		this.reputationUnderPanels.gameObject.SetActive(false);
		switch (_filter)
		{
		case GUISortFilterTypes.Name:
			this.defaultUnderPanels.gameObject.SetActive(true);
			this.displayLabel.text = _baton.Name.ToUpper();
			break;
		case GUISortFilterTypes.Sort:
		case GUISortFilterTypes.Times:
		case GUISortFilterTypes.Bookmark:
		case GUISortFilterTypes.Reputation:
		case GUISortFilterTypes.Option:
		case GUISortFilterTypes.Level:
			this.reputationUnderPanels.gameObject.SetActive(true);
			this.reputationLabel.text = _baton.Stars.ToString("#,0");
			break;
		// Stat filters show base plus bonus: Hp 1200 with ExtraHp 300 shows "1,500", and Critical
		// 0.20 plus 0.05 shows 25 percent.
		case GUISortFilterTypes.Hp:
		{
			int hp = _baton.Hp + _baton.ExtraHp;
			this.defaultUnderPanels.gameObject.SetActive(true);
			this.displayLabel.text = hp.ToString("#,0");
			break;
		}
		case GUISortFilterTypes.Rec:
		{
			int rec = _baton.Rec + _baton.ExtraRec;
			this.defaultUnderPanels.gameObject.SetActive(true);
			this.displayLabel.text = rec.ToString("#,0");
			break;
		}
		case GUISortFilterTypes.Atk:
		{
			int atk = _baton.Atk + _baton.ExtraAtk;
			this.defaultUnderPanels.gameObject.SetActive(true);
			this.displayLabel.text = atk.ToString("#,0");
			break;
		}
		case GUISortFilterTypes.Cri:
		{
			float critical = _baton.Critical + _baton.ExtraCritical;
			this.defaultUnderPanels.gameObject.SetActive(true);
			this.displayLabel.text = critical.ToString("P0");
			break;
		}
		case GUISortFilterTypes.LevelPlayer:
			this.defaultUnderPanels.gameObject.SetActive(true);
			this.displayLabel.text = "FB : LevelPlayer";
			break;
		default:
			UnityEngine.Debug.Log(_baton.Name + " case not match!!");
			break;
		}
	}

	protected virtual void CheckStatusTags()
	{
	}

	protected virtual void PlayLevelMaxAlpha(Baton _baton)
	{
		// Resetting the counters restarts the cycle from the start of the curve; with the default
		// range the alpha span is 1.
		this._started = false;
		this._changed = false;
		this._average = this.levelMaxVal.to - this.levelMaxVal.@from;
		this._countTimes = 0f;
		this.levelLabel.text = "M";
		this.isPlayLevelmax = true;
	}

	protected virtual void StopLevelMaxAlpha(Baton _baton)
	{
		this.levelLabel.alpha = 1f;
		this.isPlayLevelmax = false;
	}

	protected virtual void Update()
	{
		if (this.isPlayLevelmax)
		{
			this._countTimes += Time.deltaTime / this.levelMaxVal.duration;
			float alpha = this.levelMaxVal.@from + this._average * this.levelMaxVal.curve.Evaluate(this._countTimes);
			this.levelLabel.alpha = alpha;
			// The text swaps once per cycle: the first swap after PlayLevelMaxAlpha shows the
			// level number, and the next restores "M". This test runs before the reset below so
			// that a toggle of 1 still fires.
			if (this._countTimes >= this.levelMaxVal.toggle && !this._changed)
			{
				string levelText = (!this._started) ? this.mBaton.Level.ToString("#,0") : "M";
				this.levelLabel.text = levelText;
				this._started = !this._started;
				this._changed = true;
			}
			if (this._countTimes >= 1f)
			{
				// Once style stops after one cycle; with Loop the counters reset and the cycle
				// repeats.
				if (this.levelMaxVal.style == UITweener.Style.Once)
				{
					this.StopLevelMaxAlpha(this.mBaton);
				}
				this._changed = false;
				this._countTimes = 0f;
			}
		}
	}

	public virtual bool IsBookmark
	{
		get
		{
			return this.isBookmark;
		}
		set
		{
			this.isBookmark = value;
			this.bookmarkSprite.gameObject.SetActive(this.isBookmark);
			if (this.mBaton != null)
			{
				// Saves the flag to the inventory only when a baton is set; with no baton, only
				// the sprite changes.
				DynamicSingleton<DataManager>.Instance.Inventory.SetBookmark(this.mBaton, this.isBookmark);
			}
		}
	}

	public bool IsHasOption
	{
		get
		{
			return this.isHasOption;
		}
	}
}
