/*
 * Fills a detailed baton card with the name, stats and their bonuses, level, option count and
 * bookmark. SetValue stores the baton first and then runs each setter in turn; the IsBookmark
 * setter writes back into the stored baton, so it must follow that assignment. For a max-level
 * baton, SetLevel arms a loop that Update drives each frame. The loop fades the level labels,
 * alternates their colour every cycle and swaps their text between the level number and the max
 * form. StopLevelMaxAlpha ends the loop.
 */
using System;
using System.Linq;
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(GUITagStatusAnimation))]
public class GUIBatonBaseNoteSlotInfo : GUIBaseSlotInformation<Baton>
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

		/// <summary>
		/// Label colour used on alternate cycles. PlayLevelMaxAlpha overwrites toggleLevelMax from
		/// the baton's option state.
		/// </summary>
		public Color toggleDefault = Color.black;

		public Color toggleLevelMax = Color.black;

		public float duration = 1.35f;

		public AnimationCurve curve = new AnimationCurve(new Keyframe[]
		{
			new Keyframe(0f, 0f, 1f, 1f),
			new Keyframe(1f, 1f, 1f, 1f)
		});

		public UITweener.Style style = UITweener.Style.Loop;
	}

	public UISprite slotSprite;

	public UISprite topSlotSprite;

	public UISprite auraSlotSprite;

	public UI2DSprite profileImage2dSprite;

	public UISprite bookmarkSprite;

	public UILabel nameLabel;

	public UILabel hpLabel;

	public UILabel recLabel;

	public UILabel atkLabel;

	public UILabel criLabel;

	public UILabel extraHpLabel;

	public UILabel extraRecLabel;

	public UILabel extraAtkLabel;

	public UILabel extraCriLabel;

	public UILabel optionLabel;

	public UILabel reputationLabel;

	public UILabel profileLevelLabel;

	public UILabel maxLevelLabel;

	public UILabel levelLabel;

	public UISprite typeGenreCircleSprite;

	public UISprite typeGenreSprite;

	public Transform tagSelect;

	public UISprite tagStatusSprite;

	public UILabel tagStatusLabel;

	public UISprite noneProfileSprite;

	public int maxNameTextLength = 14;

	public GUIBatonBaseNoteSlotInfo.InnerLevelMaxAlphaValue levelMaxVal;

	protected Baton mBaton;

	protected GUITagStatusAnimation tagAnimation;

	private bool isBookmark;

	/// <summary>
	/// State of the max-level loop. _countTimes is the cycle fraction from 0 to 1 and _average is
	/// the alpha span. _started records whether the number rather than the max text is showing,
	/// _changed whether this cycle's text swap is done, and _colourChanged which colour this cycle
	/// uses.
	/// </summary>
	private bool isPlayLevelmax;

	private float _average;

	private float _countTimes;

	private bool _started;

	private bool _changed;

	private bool _colourChanged;

	public int profileWidth = 118;

	public int profileHeight = 118;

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
		this.mBaton = _value;
		this.SetImage(_image);
		this.IsBookmark = _value.IsBookmark;
		this.SetBatonName(_value);
		this.SetStatInfo(_value);
		this.SetExtraPower(_value);
		this.SetLevel(_value);
		this.SetOption(_value);
	}

	protected virtual void SetImage(Sprite _image)
	{
		this.profileImage2dSprite.sprite2D = _image;
		this.profileImage2dSprite.SetDimensions(this.profileWidth, this.profileHeight);
	}

	protected virtual void SetBatonName(Baton _baton)
	{
		GUISpriteNameResident instance = GUISpriteNameResident.Instance;
		// Name colour follows option state in priority order: a fixed option wins, then any
		// options, else the empty colour.
		if (_baton.HasFixedOption)
		{
			this.nameLabel.color = instance.Fixed_Option_Color;
		}
		else
		{
			int optionCount = _baton.Options.Length;
			if (optionCount > 0)
			{
				this.nameLabel.color = instance.Has_Option_Color;
			}
			else
			{
				this.nameLabel.color = instance.Empty_Option_Color;
			}
		}
		this.nameLabel.text = GUILimitText.Get(_baton.Name, this.maxNameTextLength, 3).ToUpper();
	}

	protected virtual void SetStatInfo(Baton _baton)
	{
		this.hpLabel.text = _baton.Hp.ToString("#,0");
		this.recLabel.text = _baton.Rec.ToString("#,0");
		this.atkLabel.text = _baton.Atk.ToString("#,0");
		// "P0" shows the fraction as a whole percentage, so a Critical of 0.25 shows as 25 percent
		// with no decimals.
		this.criLabel.text = _baton.Critical.ToString("P0");
		this.reputationLabel.text = _baton.Stars.ToString("#,0");
	}

	protected virtual void SetExtraPower(Baton _baton)
	{
		GUISpriteNameResident instance = GUISpriteNameResident.Instance;
		// Each bonus label is shown only when its bonus is above zero, prefixed with "+". A baton
		// with ExtraHp 300 shows "+300", and one with 0 hides the label.
		if (_baton.ExtraHp > 0)
		{
			this.extraHpLabel.text = "+" + _baton.ExtraHp.ToString("#,0");
			this.extraHpLabel.color = instance.Color_Edit_Count_Option;
			this.extraHpLabel.gameObject.SetActive(true);
		}
		else
		{
			this.extraHpLabel.gameObject.SetActive(false);
		}
		if (_baton.ExtraRec > 0)
		{
			this.extraRecLabel.text = "+" + _baton.ExtraRec.ToString("#,0");
			this.extraRecLabel.color = instance.Color_Edit_Count_Option;
			this.extraRecLabel.gameObject.SetActive(true);
		}
		else
		{
			this.extraRecLabel.gameObject.SetActive(false);
		}
		if (_baton.ExtraAtk > 0)
		{
			this.extraAtkLabel.text = "+" + _baton.ExtraAtk.ToString("#,0");
			this.extraAtkLabel.color = instance.Color_Edit_Count_Option;
			this.extraAtkLabel.gameObject.SetActive(true);
		}
		else
		{
			this.extraAtkLabel.gameObject.SetActive(false);
		}
		if (_baton.ExtraCritical > 0f)
		{
			this.extraCriLabel.text = "+" + _baton.ExtraCritical.ToString("P0");
			this.extraCriLabel.color = instance.Color_Edit_Count_Option;
			this.extraCriLabel.gameObject.SetActive(true);
		}
		else
		{
			this.extraCriLabel.gameObject.SetActive(false);
		}
	}

	protected virtual void SetLevel(Baton _baton)
	{
		// At max level the top frame is shown, with its sprite chosen by fixed option, and the max
		// texts are written before the fade loop starts. Otherwise the frame is hidden; for level
		// 12 the labels read "12", "/" plus the server max, and "LV.12".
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
			this.profileLevelLabel.text = "M";
			this.maxLevelLabel.text = string.Empty;
			this.levelLabel.text = "LV.MAX";
			this.PlayLevelMaxAlpha(_baton);
		}
		else
		{
			this.topSlotSprite.SetDimensions(144, 146);
			this.topSlotSprite.cachedGameObject.SetActive(false);
			this.profileLevelLabel.text = _baton.Level.ToString("#,0");
			this.maxLevelLabel.text = "/" + Server.BatonMaxLevel.ToString("#,0");
			this.levelLabel.text = "LV." + _baton.Level.ToString("#,0");
		}
	}

	protected virtual void SetOption(Baton _baton)
	{
		GUISpriteNameResident instance = GUISpriteNameResident.Instance;
		this.optionLabel.gameObject.SetActive(true);
		int optionCount = 0;
		// A fixed option counts as one extra, so a fixed option plus two options reads "(+3
		// OPTION)". With no options of either kind the label is hidden, though its text is still
		// set to "(+0 OPTION)".
		if (_baton.HasFixedOption)
		{
			this.optionLabel.color = instance.Fixed_Option_Color;
			optionCount = 1 + _baton.Options.Length;
		}
		else
		{
			optionCount = _baton.Options.Length;
			if (optionCount > 0)
			{
				this.optionLabel.color = instance.Has_Option_Color;
			}
			else
			{
				this.optionLabel.color = instance.Empty_Option_Color;
				this.optionLabel.gameObject.SetActive(false);
			}
		}
		this.optionLabel.text = "(+" + optionCount.ToString("#,0") + " OPTION)";
	}

	protected virtual void ResetToBegin()
	{
		this.noneProfileSprite.gameObject.SetActive(false);
		this.tagStatusSprite.gameObject.SetActive(false);
		this.tagSelect.gameObject.SetActive(false);
		this.StopLevelMaxAlpha(this.mBaton);
	}

	protected virtual void CheckStatusTag()
	{
	}

	protected virtual void PlayLevelMaxAlpha(Baton _baton)
	{
		if (_baton.HasFixedOption)
		{
			this.levelMaxVal.toggleLevelMax = GUISpriteNameResident.Instance.Fixed_Option_Color;
		}
		else
		{
			this.levelMaxVal.toggleLevelMax = GUISpriteNameResident.Instance.Has_Option_Color;
		}
		this.maxLevelLabel.color = this.levelMaxVal.toggleLevelMax;
		this.levelLabel.color = this.levelMaxVal.toggleLevelMax;
		this.profileLevelLabel.text = "M";
		this.maxLevelLabel.text = string.Empty;
		this.levelLabel.text = "LV.MAX";
		this.profileLevelLabel.alpha = 1f;
		this.maxLevelLabel.alpha = 1f;
		this.levelLabel.alpha = 1f;
		this._started = false;
		this._changed = false;
		this._colourChanged = false;
		// With the default @from of 0 and to of 1 the span is 1, so alpha follows the curve value
		// directly.
		this._average = this.levelMaxVal.to - this.levelMaxVal.@from;
		this._countTimes = 0f;
		this.isPlayLevelmax = true;
	}

	protected virtual void StopLevelMaxAlpha(Baton _baton)
	{
		this.maxLevelLabel.color = this.levelMaxVal.toggleDefault;
		this.levelLabel.color = this.levelMaxVal.toggleDefault;
		this.profileLevelLabel.alpha = 1f;
		this.isPlayLevelmax = false;
	}

	protected virtual void Update()
	{
		if (this.isPlayLevelmax)
		{
			// Progress is a fraction of duration. At the default 1.35 s and 60 frames per second,
			// each frame adds about 0.0123, so one cycle takes about 81 frames.
			this._countTimes += Time.deltaTime / this.levelMaxVal.duration;
			float alpha = this.levelMaxVal.@from + this._average * this.levelMaxVal.curve.Evaluate(this._countTimes);
			// The colour alternates each cycle, and its alpha is replaced by the faded value.
			Color colour = (!this._colourChanged) ? this.levelMaxVal.toggleLevelMax : this.levelMaxVal.toggleDefault;
			colour.a = alpha;
			this.maxLevelLabel.color = colour;
			this.levelLabel.color = colour;
			this.profileLevelLabel.alpha = alpha;
			// Swaps the text once per cycle. PlayLevelMaxAlpha leaves the max text showing with
			// _started false, so the first swap shows the level number and the next one restores
			// the max text. This test comes before the cycle reset so that, with toggle at 1, both
			// fire in the same frame; in the other order _countTimes would be zeroed first and the
			// swap would never happen.
			if (this._countTimes >= this.levelMaxVal.toggle && !this._changed)
			{
				string maxLevelText = (!this._started) ? ("/" + Server.BatonMaxLevel.ToString("#,0")) : string.Empty;
				string levelText = (!this._started) ? ("LV." + this.mBaton.Level.ToString("#,0")) : "LV.MAX";
				this.maxLevelLabel.text = maxLevelText;
				this.levelLabel.text = levelText;
				this.profileLevelLabel.text = ((!this._started) ? this.mBaton.Level.ToString("#,0") : "M");
				this._started = !this._started;
				this._changed = true;
			}
			if (this._countTimes >= 1f)
			{
				if (this.levelMaxVal.style == UITweener.Style.Once)
				{
					this.StopLevelMaxAlpha(this.mBaton);
				}
				this._colourChanged = !this._colourChanged;
				this._changed = false;
				this._countTimes = 0f;
			}
		}
	}

	public bool IsBookmark
	{
		get
		{
			return this.isBookmark;
		}
		// Needs a stored baton, because the flag is also written into mBaton.
		set
		{
			this.isBookmark = value;
			this.bookmarkSprite.gameObject.SetActive(this.isBookmark);
			this.mBaton.IsBookmark = this.isBookmark;
		}
	}
}
