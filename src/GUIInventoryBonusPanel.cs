/*
 * Shows the stat bonuses granted by the whole inventory and slides that panel on and off screen.
 * Init must run first: it starts the panel hidden at the left position, wires the two buttons,
 * fills every value label from a PlayerStatusCalculator and raises onInitialFinished. FadeIn
 * slides the panel from left to center. Once that ends, it refreshes the scroll bars, loops the
 * arrow glow and shows the button for the current status. The two buttons move the panel between
 * center (Hide) and right (Show), and FadeOut slides it from wherever it sits back to the left and
 * deactivates it. Every move shares mainMover, and starting one drops the finish callback of any
 * move still running.
 */
#region Namespaces
using UnityEngine;

#endregion

public class GUIInventoryBonusPanel : MonoBehaviour
{
	#region Fields / Properties

	/// <summary>
	/// Timing for the slide between the Hide and Show positions. By default it has no delay, lasts
	/// 0.55 seconds and uses a linear curve from 0 to 1.
	/// </summary>
	[System.Serializable]
	public class InnerChangeMoveValue
	{
		public float delay;
		public float duration = 0.55f;
		public AnimationCurve curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
	}

	public enum Status
	{
		Hide,
		Show
	}

	/// <summary>
	/// Changes only when a status slide finishes, so it still holds the old status while the panel
	/// is moving.
	/// </summary>
	private Status currentStatus;

	#region Widgets

	public TweenPosition mainMover;
	public TweenAlpha arrowLightAlpher;
	public GUIMultiDirectionMoveValue mainMoveVal;
	public InnerChangeMoveValue changeMoveVal;

	public UIScrollView mScrollView;

	public UILabel titleLabel;

	public UILabel musicianHPLabel;
	public UILabel musicianHPTailLabel;

	public UILabel musicianRECLabel;
	public UILabel musicianRECTailLabel;

	public UILabel musicianATKLabel;
	public UILabel musicianATKTailLabel;

	public UILabel musicianCRILabel;
	public UILabel musicianCRITailLabel;

	public UILabel comboTimeLabel;
	public UILabel comboTimeTailLabel;

	public UILabel feverBonusLabel;
	public UILabel feverBonusTailLabel;

	public UILabel criDamageLabel;
	public UILabel criDamageTailLabel;

	public UILabel genreDamageLabel;
	public UILabel genreDamageTailLabel;

	public UILabel phantomkeyDamageLabel;
	public UILabel phantomkeyDamageTailLabel;

	public UILabel featuringGuageLabel;
	public UILabel featuringGuageTailLabel;

	public UILabel phantomkeyCooldownLabel;
	public UILabel phantomkeyCooldownTailLabel;

	public UILabel phantomkeySkillDurationLabel;
	public UILabel phantomkeySkillDurationTailLabel;

	public UILabel musicianSkillDurationLabel;
	public UILabel musicianSkillDurationTailLabel;

	public UILabel expBonusLabel;
	public UILabel expBonusTailLabel;

	public UILabel moneyEarnLabel;
	public UILabel moneyEarnTailLabel;

	public GUIOnButtonItemSelected btnWindowBoxContainer;
	public GUIOnButtonItemSelected btnStandPoint;

	#endregion

	#region Other Fields

	private PlayerStatusCalculator mStatus;

	/// <summary>
	/// Tail labels are grouped by unit. Eleven get a percent sign and four get seconds, matching
	/// which values ConvertBonus formats as percent and which as two-decimal numbers.
	/// </summary>
	private UILabel[] cacheTailPercentLabels;
	private UILabel[] cacheTailSecondLabels;

	#endregion

	public System.Action onInitialFinished;
	public System.Action onStartFinished;
	public System.Action onCloseFinished;
	public System.Action onChangeFinished;
	#endregion

	public void Init()
	{
		SetValueOnStart();
	}

	public void AllowClick(bool _isAllow)
	{
		this.btnWindowBoxContainer.AllowClick(_isAllow);
		this.btnStandPoint.AllowClick(_isAllow);
	}

	#region Start, Update, LateUpdate, OnDestroy

	private void SetValueOnStart()
    {
		currentStatus = Status.Hide;
		// The panel is placed at the left position so that FadeIn's slide, which starts from left,
		// begins where the panel already is.
		mainMover.transform.localPosition = mainMoveVal.left;

		btnWindowBoxContainer.onClick = OnWindowClick;
		btnStandPoint.onClick = OnStandPointClick;

		mStatus = new PlayerStatusCalculator();

		cacheTailPercentLabels = new UILabel[]
		{
			musicianHPTailLabel, musicianRECTailLabel, musicianATKTailLabel, musicianCRITailLabel,
			feverBonusTailLabel, criDamageTailLabel, genreDamageTailLabel, phantomkeyDamageTailLabel, featuringGuageTailLabel, expBonusTailLabel, moneyEarnTailLabel
		};

		cacheTailSecondLabels = new UILabel[]
		{
			comboTimeTailLabel, phantomkeyCooldownTailLabel, phantomkeySkillDurationTailLabel, musicianSkillDurationTailLabel
		};

		SetBonusDescription();

		transform.gameObject.SetActive(true);

		if (onInitialFinished != null)
		{
			onInitialFinished();
		}
	}

	private void SetBonusDescription()
	{
		// "#,0" groups thousands and drops decimals. With comma grouping, 1234 characters show as
		// "1,234 CARDS BONUS".
		titleLabel.text = DataManager.Instance.Inventory.CountCharacters().ToString("#,0") + " CARDS BONUS";

		// The inventory is assigned before any bonus is read, and it is assigned again on every
		// UpdateDescription.
		mStatus.Inventory = DataManager.Instance.Inventory;

		musicianHPLabel.text = ConvertBonus(this.mStatus.BonusHpPercent, true);
		musicianRECLabel.text = ConvertBonus(this.mStatus.BonusRecPercent, true);
		musicianATKLabel.text = ConvertBonus(this.mStatus.BonusAtkPercent, true);
		musicianCRILabel.text = ConvertBonus(this.mStatus.BonusCriticalPercent, true);

		comboTimeLabel.text = ConvertBonus(this.mStatus.BonusComboTime, false);

		feverBonusLabel.text = ConvertBonus(this.mStatus.BonusFever, true);
		criDamageLabel.text = ConvertBonus(this.mStatus.BonusCriticalDamage, true);
		genreDamageLabel.text = ConvertBonus(this.mStatus.BonusGenreDamage, true);
		phantomkeyDamageLabel.text = ConvertBonus(this.mStatus.BonusDamageReduce, true);
		featuringGuageLabel.text = ConvertBonus(this.mStatus.BonusFeaturingPointPercent, true);
		phantomkeyCooldownLabel.text = ConvertBonus(this.mStatus.BonusPhantomkeyCooldown, false);
		phantomkeySkillDurationLabel.text = ConvertBonus(this.mStatus.BonusDecreasePhantomkeySkillDuration, false);
		musicianSkillDurationLabel.text = ConvertBonus(this.mStatus.BonusMusicianSkillDuration, false);

		expBonusLabel.text = ConvertBonus(this.mStatus.BonusExp, true);
		moneyEarnLabel.text = ConvertBonus(this.mStatus.BonusMoney, true);

		// Units are rewritten on every refresh, though each label's unit never changes.
		for (int i = 0; i < cacheTailPercentLabels.Length; i++)
		{
			cacheTailPercentLabels[i].text = "%";
		}

		for (int i = 0; i < cacheTailSecondLabels.Length; i++)
		{
			cacheTailSecondLabels[i].text = "sec";
		}
	}

	/// <summary>
	/// Percent values are fractions. With an invariant-style format, 0.125 turns into "12.5%"; the
	/// "%" and any space beside it are stripped. Values of 0.5 (seconds) give "+0.50", and negative
	/// values keep their own minus sign.
	/// </summary>
	private string ConvertBonus(float _value, bool _toPercent)
	{
		string _result = string.Empty;
		string _mValue = string.Empty;

		if (_toPercent)
		{
			// The percent sign is removed wherever the current culture's percent pattern puts it,
			// along with any space beside it.
			_mValue = _value.ToString("P1").Replace("%", string.Empty).Trim();
		}
		else
		{
			// Two fixed decimals with rounding: 1.234 shows as "+1.23".
			_mValue = _value.ToString("F2");
		}

		// Zero gets no added sign, so 0 seconds shows as "0.00".
		if (_value < 0f)
		{
			_result = _mValue;
		}
		else if (_value > 0f)
		{
			_result = ("+" + _mValue);
		}
		else
		{
			_result = _mValue;
		}

		return _result;
	}

	#endregion

	public void FadeIn()
	{
		// The panel is activated before the tween starts, since a tween on an inactive object does
		// not advance.
		transform.gameObject.SetActive(true);

		PlayOnTween(true);
	}

	public void FadeOut()
	{
		PlayOnTween(false);
	}

	#region Action

	void PlayOnTween(bool _isFadeIn)
	{
		if (_isFadeIn)
		{
			PlayMainMoveOnTween(true, OnStartFinished);
		}
		else
		{
			PlayMainMoveOnTween(false, OnCloseFinished);
		}
	}

	void PlayMainMoveOnTween(bool _isFadeIn, System.Action _callback = null)
	{
		// Dropping old finish callbacks keeps an interrupted fade or status slide from firing its
		// handler when this new move ends.
		if (mainMover.onFinished.Count > 0)
		{
			mainMover.onFinished.Clear();
		}

		EventDelegate.Callback _callOnFinished = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};

		if (_isFadeIn)
		{
			mainMover.enabled = true;

			mainMover.duration = mainMoveVal.durationIn;
			mainMover.delay = mainMoveVal.delayIn;
			mainMover.animationCurve = mainMoveVal.curveIn;

			// Fade-in always starts from the fixed left position, whatever the current position.
			mainMover.from = mainMoveVal.left;
			mainMover.to = mainMoveVal.center;

			mainMover.ResetToBeginning();
		}
		else
		{
			mainMover.enabled = true;

			mainMover.duration = mainMoveVal.durationOut;
			mainMover.delay = mainMoveVal.delayOut;
			mainMover.animationCurve = mainMoveVal.curveOut;

			// Fade-out starts from the current position, so it works whether the panel sits at
			// center or right. From Show, for example, it slides from right to left.
			mainMover.from = mainMover.transform.localPosition;
			mainMover.to = mainMoveVal.left;

			mainMover.ResetToBeginning();
		}

		mainMover.AddOnFinished(_callOnFinished);
	}

	void PlayChangeMoveOnTween(Status _to, System.Action _callback = null)
	{
		if (mainMover.onFinished.Count > 0)
		{
			mainMover.onFinished.Clear();
		}

		EventDelegate.Callback _callOnFinished = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};

		// The goal depends only on the target status. The start is wherever the panel is now, so
		// an interrupted slide continues from mid-way.
		Vector3 _goal = GetDirectionPosition(_to);

		mainMover.enabled = true;

		mainMover.duration = changeMoveVal.duration;
		mainMover.delay = changeMoveVal.delay;
		mainMover.animationCurve = changeMoveVal.curve;

		mainMover.from = mainMover.transform.localPosition;
		mainMover.to = _goal;

		mainMover.ResetToBeginning();

		mainMover.AddOnFinished(_callOnFinished);
	}

	/// <summary>
	/// Hide maps to center and Show to right; any other value also falls back to center.
	/// </summary>
	Vector3 GetDirectionPosition(Status _status)
	{
		switch (_status)
		{
			case Status.Hide:
				return mainMoveVal.center;

			case Status.Show:
				return mainMoveVal.right;

			default:
				return mainMoveVal.center;
		}
	}

	void OnStartFinished()
	{
		// The panel has just moved into place, so the scroll view recalculates its bounds while
		// updating its scroll bars.
		mScrollView.UpdateScrollbars(true);

		PlayLightArrow();

		VerifyTypeAfterChange();

		if (onStartFinished != null)
		{
			onStartFinished();
		}
	}

	void OnCloseFinished()
	{
		if (onCloseFinished != null)
		{
			onCloseFinished();
		}

		// The callback runs before the panel is deactivated.
		transform.gameObject.SetActive(false);
    }

	void OnWindowClick()
	{
		OnChangeStatus(Status.Hide);
	}

	void OnStandPointClick()
	{
		OnChangeStatus(Status.Show);
	}

	void OnChangeStatus(Status _to)
	{
		// A second click for the same target during its slide starts that slide again from
		// mid-way, because currentStatus still holds the old value.
		if (currentStatus == _to)
		{
			return;
		}

		PlayChangeMoveOnTween(_to, delegate { OnChangeFinished(_to); });
	}

	void OnChangeFinished(Status _status)
	{
		this.currentStatus = _status;

		VerifyTypeAfterChange();
		// Both buttons are re-enabled once the slide ends.
		AllowClick(true);

		if (onChangeFinished != null)
		{
			onChangeFinished();
		}
	}

	void VerifyTypeAfterChange()
	{
		// Only one button is visible at a time. In Hide, the stand-point button leads to Show; in
		// Show, the window box button leads back to Hide. Values outside the enum throw.
		switch (this.currentStatus)
		{
			case Status.Hide:
				this.btnWindowBoxContainer.gameObject.SetActive(false);
				this.btnStandPoint.gameObject.SetActive(true);
				break;

			case Status.Show:
				this.btnWindowBoxContainer.gameObject.SetActive(true);
				this.btnStandPoint.gameObject.SetActive(false);
				break;

			default:
				throw new System.ArgumentOutOfRangeException();
		}
	}

	void PlayLightArrow()
	{
		// Loop style makes the glow repeat until the tween is disabled.
		this.arrowLightAlpher.style = UITweener.Style.Loop;
		this.arrowLightAlpher.enabled = true;
	}

	void StopLightArrow()
	{
		// Disabling alone would freeze the glow mid-fade, so the tween is reset and the arrow's
		// widget is forced to full opacity.
		this.arrowLightAlpher.enabled = false;

		this.arrowLightAlpher.ResetToBeginning();
		this.arrowLightAlpher.GetComponent<UIWidget>().alpha = 1f;
	}

	#endregion

	/// <summary>
	/// Recomputes every label after the inventory changes. Init must already have created the
	/// calculator and the label arrays.
	/// </summary>
	public void UpdateDescription()
	{
		SetBonusDescription();
	}
}
