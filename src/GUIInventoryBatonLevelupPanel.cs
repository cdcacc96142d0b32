/*
 * Drives a Unity NGUI screen that levels up a baton by spending one selected scroll: it previews
 * stats, success rate and coin price, sends the request to the data manager, then plays success or
 * fail particle effects. FadeIn stores the baton and runs SetValueOnStart, which fills the head
 * slots and stat labels and builds one mini slot per scroll once their sprites arrive. After a
 * short wait it runs a chained open animation (panel move, slot scale, success-label scale), and
 * only at the end of that chain does FFPS_Finished bind the button handlers and enable clicks.
 * Closing runs the same tweens in reverse, runs the onInsideCloseFinished hook and destroys the
 * panel. The shared state is currentBaton, resultBaton and the scroll head slot's Value: the
 * request callback stores its result in resultBaton, where null plays the fail effects, and
 * OnLevelupFinished moves it into currentBaton. Click handlers disable all input first and
 * re-enable it when their popup closes or their work ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class GUIInventoryBatonLevelupPanel : GUIBaseFadePanel
{
	/// <summary>
	/// Base for the two head slots: it holds the profile sprite, three effect prefabs and the
	/// particle instances built from them. Subclasses store the slot's value of type T and
	/// implement SetValue.
	/// </summary>
	public abstract class InnerBaseSlotValue<T>
	{
		public UI2DSprite profileImage2dSprite;

		[SerializeField]
		protected GameObject auraBgEffectPrefab;

		[SerializeField]
		protected GameObject failEffectPrefab;

		[SerializeField]
		protected GameObject successEffectPrefab;

		/// <summary>
		/// These instances stay null until CreateEffect runs, and also stay null when the matching
		/// prefab is unset. PlayEffect and CloseEffect accept null and then do nothing.
		/// </summary>
		protected ParticleSystem auraBgEffect;

		protected ParticleSystem failEffect;

		protected ParticleSystem successEffect;

		/// <summary>
		/// Render queues passed to FixedRenderQueueGUI. The aura uses backQueue (3000) and the fail
		/// and success effects use frontQueue (3010), so the aura draws behind them.
		/// </summary>
		public int backQueue = 3000;

		public int frontQueue = 3010;

		public Sprite Image
		{
			get
			{
				return this.profileImage2dSprite.sprite2D;
			}
		}

		public ParticleSystem AuraBgEffect
		{
			get
			{
				return this.auraBgEffect;
			}
		}

		public ParticleSystem FailEffect
		{
			get
			{
				return this.failEffect;
			}
		}

		public ParticleSystem SuccessEffect
		{
			get
			{
				return this.successEffect;
			}
		}

		/// <summary>
		/// Stores the value and sets the shown sprite. Callers pass (null, null) to clear the slot.
		/// </summary>
		public abstract void SetValue(T _value, Sprite _image);

		public abstract T Value { get; }
	}

	/// <summary>
	/// The baton head slot. The two pass percents are fractions of an effect's duration at which
	/// PlayResultAnimation's EffectDetecting fires OnLevelupFinished.
	/// </summary>
	[Serializable]
	public class InnerBatonSlotValue : GUIInventoryBatonLevelupPanel.InnerBaseSlotValue<Baton>, GUIInventoryBatonLevelupPanel.InnerEffectCoreListener
	{
		private Baton mbaton;

		/// <summary>
		/// Example: with a 2-second fail effect and 0.8, OnLevelupFinished runs once time/duration
		/// reaches 0.8, about 1.6 s in. The success path uses successPassPercent (0.5) the same
		/// way.
		/// </summary>
		[Range(0f, 1f)]
		public float failPassPercent = 0.8f;

		[Range(0f, 1f)]
		public float successPassPercent = 0.5f;

		public override void SetValue(Baton _value, Sprite _image)
		{
			this.mbaton = _value;
			this.profileImage2dSprite.sprite2D = _image;
		}

		public override Baton Value
		{
			get
			{
				return this.mbaton;
			}
		}

		/// <summary>
		/// SetValueOnStart calls this on every open. Each call adds three new children under the
		/// sprite's parent and replaces the stored references.
		/// </summary>
		public void CreateEffect()
		{
			this.auraBgEffect = this.CreateEffect(this.auraBgEffectPrefab, this.backQueue);
			this.failEffect = this.CreateEffect(this.failEffectPrefab, this.frontQueue);
			this.successEffect = this.CreateEffect(this.successEffectPrefab, this.frontQueue);
		}

		/// <summary>
		/// The prefab's local transform is read before AddChild and written back afterwards, so the
		/// instance keeps the prefab's authored offset, rotation and scale under the sprite's
		/// parent. The layer is copied from the sprite so the same UI camera renders it.
		/// </summary>
		private ParticleSystem CreateEffect(GameObject _prefab, int _queue)
		{
			if (_prefab == null)
			{
				return null;
			}
			Vector3 localPosition = _prefab.transform.localPosition;
			Quaternion localRotation = _prefab.transform.localRotation;
			Vector3 localScale = _prefab.transform.localScale;
			Transform transform = NGUITools.AddChild(this.profileImage2dSprite.transform.parent.gameObject, _prefab).transform;
			NGUITools.SetLayer(transform.gameObject, this.profileImage2dSprite.gameObject.layer);
			transform.localPosition = localPosition;
			transform.localRotation = localRotation;
			transform.localScale = localScale;
			// A FixedRenderQueueGUI is reused if the prefab already has one, otherwise added, and
			// its queue is set from _queue.
			FixedRenderQueueGUI fixedRenderQueueGUI = transform.gameObject.GetComponent<FixedRenderQueueGUI>();
			if (fixedRenderQueueGUI == null)
			{
				fixedRenderQueueGUI = transform.gameObject.AddComponent<FixedRenderQueueGUI>();
			}
			fixedRenderQueueGUI.queue = _queue;
			// The instance starts inactive, so nothing shows until PlayEffect activates it.
			transform.gameObject.SetActive(false);
			// This returns null when the prefab root has no ParticleSystem. Later Play and Close
			// calls then do nothing.
			return transform.gameObject.GetComponent<ParticleSystem>();
		}

		/// <summary>
		/// Playing and stopping are done only by activating and deactivating the effect's
		/// GameObject.
		/// </summary>
		public void PlayEffect(ParticleSystem _effect)
		{
			if (_effect != null)
			{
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
	}

	/// <summary>
	/// The scroll head slot. A null Value means no scroll is chosen, which IsNotScrollSelected
	/// reads. At glowPassPercent (0.25) of the scroll's result effect, PlayResultAnimation consumes
	/// the scroll and clears this slot.
	/// </summary>
	[Serializable]
	public class InnerScrollSlotValue : GUIInventoryBatonLevelupPanel.InnerBaseSlotValue<BatonLevelUpScroll>, GUIInventoryBatonLevelupPanel.InnerEffectCoreListener
	{
		public GUIPingpongScaleValue scaleVal;

		public GUIOnButtonItemSelected btnSlot;

		private BatonLevelUpScroll mScroll;

		private TweenScale profileScaler;

		[Range(0f, 1f)]
		public float glowPassPercent = 0.25f;

		/// <summary>
		/// FFPS_Finished assigns OnScrollSlotClick here, so the panel receives this slot when the
		/// slot button is clicked.
		/// </summary>
		public Action<GUIInventoryBatonLevelupPanel.InnerScrollSlotValue> onClicked;

		public override void SetValue(BatonLevelUpScroll _value, Sprite _image)
		{
			this.mScroll = _value;
			this.profileImage2dSprite.sprite2D = _image;
			// The click handler is rebound on every SetValue, including (null, null) clears, so
			// clicks keep routing to onClicked whatever the slot holds.
			this.btnSlot.onClick = new Action(this.OnItemClick);
		}

		public override BatonLevelUpScroll Value
		{
			get
			{
				return this.mScroll;
			}
		}

		private void OnItemClick()
		{
			if (this.onClicked != null)
			{
				this.onClicked(this);
			}
		}

		public void AllowClick(bool _isAllow)
		{
			this.btnSlot.AllowClick(_isAllow);
		}

		/// <summary>
		/// Builds the effects the same way as InnerBatonSlotValue.CreateEffect: the aura on
		/// backQueue, fail and success on frontQueue.
		/// </summary>
		public void CreateEffect()
		{
			this.auraBgEffect = this.CreateEffect(this.auraBgEffectPrefab, this.backQueue);
			this.failEffect = this.CreateEffect(this.failEffectPrefab, this.frontQueue);
			this.successEffect = this.CreateEffect(this.successEffectPrefab, this.frontQueue);
		}

		private ParticleSystem CreateEffect(GameObject _prefab, int _queue)
		{
			if (_prefab == null)
			{
				return null;
			}
			Vector3 localPosition = _prefab.transform.localPosition;
			Quaternion localRotation = _prefab.transform.localRotation;
			Vector3 localScale = _prefab.transform.localScale;
			Transform transform = NGUITools.AddChild(this.profileImage2dSprite.transform.parent.gameObject, _prefab).transform;
			NGUITools.SetLayer(transform.gameObject, this.profileImage2dSprite.gameObject.layer);
			transform.localPosition = localPosition;
			transform.localRotation = localRotation;
			transform.localScale = localScale;
			FixedRenderQueueGUI fixedRenderQueueGUI = transform.gameObject.GetComponent<FixedRenderQueueGUI>();
			if (fixedRenderQueueGUI == null)
			{
				fixedRenderQueueGUI = transform.gameObject.AddComponent<FixedRenderQueueGUI>();
			}
			fixedRenderQueueGUI.queue = _queue;
			transform.gameObject.SetActive(false);
			return transform.gameObject.GetComponent<ParticleSystem>();
		}

		public void PlayEffect(ParticleSystem _effect)
		{
			if (_effect != null)
			{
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

		/// <summary>
		/// The TweenScale is fetched from the sprite's object on first use, so that object must
		/// carry one. Each call copies scaleVal into it and restarts it, so every new selection
		/// replays the pop.
		/// </summary>
		public void PlayProfileScrollScaleOnTween()
		{
			if (this.profileScaler == null)
			{
				this.profileScaler = this.profileImage2dSprite.gameObject.GetComponent<TweenScale>();
			}
			// Style.Once plays the scale a single time per call instead of looping.
			this.profileScaler.style = UITweener.Style.Once;
			this.profileScaler.duration = this.scaleVal.duration;
			this.profileScaler.delay = this.scaleVal.delay;
			this.profileScaler.animationCurve = this.scaleVal.curve;
			this.profileScaler.from = this.scaleVal.from;
			this.profileScaler.to = this.scaleVal.to;
			this.profileScaler.enabled = true;
			this.profileScaler.ResetToBeginning();
		}
	}

	/// <summary>
	/// Stat preview with current and next label pairs. Set fills them and colours the next column;
	/// PlayPowersScaleOnTween pulses that column after a successful level-up.
	/// </summary>
	[Serializable]
	public class InnerPowerStateValue
	{
		public GUIPingpongScaleValue scaleVal;

		public UILabel currentLevelLabel;

		public UILabel nextLevelLabel;

		public UILabel currentHpLabel;

		public UILabel nextHpLabel;

		public UILabel currentRecoveryLabel;

		public UILabel nextRecoveryLabel;

		public UILabel currentReputationLabel;

		public UILabel nextReputationLebel;

		public UILabel currentAtkLabel;

		public UILabel nextAtkLabel;

		public UILabel currentCriLabel;

		public UILabel nextCriLabel;

		private List<TweenScale> scalers;

		[Range(0f, 1f)]
		public float scalePassPercent = 0.5f;

		public List<TweenScale> Scalers
		{
			get
			{
				return this.scalers;
			}
		}

		/// <summary>
		/// If the baton is at max level, the current column is blanked and the next values get no
		/// prefix. Otherwise the current column shows the baton's stats and each next value is
		/// prefixed with "&gt; ". Example: Atk 1200 shows "1,200", and the next label shows "&gt; "
		/// plus the calculator's Atk.
		/// </summary>
		public void Set(Baton _baton)
		{
			string empty = string.Empty;
			if (_baton.IsLevelMax)
			{
				this.currentLevelLabel.text = string.Empty;
				this.currentRecoveryLabel.text = string.Empty;
				this.currentHpLabel.text = string.Empty;
				this.currentReputationLabel.text = string.Empty;
				this.currentAtkLabel.text = string.Empty;
				this.currentCriLabel.text = string.Empty;
				empty = string.Empty;
			}
			else
			{
				this.currentLevelLabel.text = _baton.Level.ToString();
				this.currentRecoveryLabel.text = _baton.Rec.ToString("#,0");
				this.currentHpLabel.text = _baton.Hp.ToString("#,0");
				this.currentReputationLabel.text = _baton.Stars.ToString("#,0");
				this.currentAtkLabel.text = _baton.Atk.ToString("#,0");
				this.currentCriLabel.text = _baton.Critical.ToString("P0");
				empty = "> ";
			}
			BatonLevelUpCalculator batonLevelUpCalculator = BatonLevelUpCalculatorFactory.Get();
			// The next column comes from the calculator's LevelUp result. Each of its fields is
			// compared with the input baton's field below.
			Baton baton = batonLevelUpCalculator.LevelUp(_baton, 10);
			this.nextLevelLabel.text = empty + baton.Level.ToString("#,0");
			this.nextRecoveryLabel.text = empty + baton.Rec.ToString("#,0");
			this.nextHpLabel.text = empty + baton.Hp.ToString("#,0");
			this.nextReputationLebel.text = empty + baton.Stars.ToString("#,0");
			this.nextAtkLabel.text = empty + baton.Atk.ToString("#,0");
			this.nextCriLabel.text = empty + baton.Critical.ToString("P0");
			// Level, Hp, Rec, Stars and Atk use the int overload and Critical uses the float one.
			// Colours are set even at max level, when the current labels are blank.
			this.nextLevelLabel.color = this.Comparer(_baton.Level, baton.Level);
			this.nextRecoveryLabel.color = this.Comparer(_baton.Rec, baton.Rec);
			this.nextHpLabel.color = this.Comparer(_baton.Hp, baton.Hp);
			this.nextReputationLebel.color = this.Comparer(_baton.Stars, baton.Stars);
			this.nextAtkLabel.color = this.Comparer(_baton.Atk, baton.Atk);
			this.nextCriLabel.color = this.Comparer(_baton.Critical, baton.Critical);
		}

		/// <summary>
		/// current &lt; next gives Color_More, equal gives Color_Equal, and anything lower gives
		/// Color_Less. Example: Hp 500 against 540 returns Color_More.
		/// </summary>
		private Color Comparer(int _currentPower, int _nextPower)
		{
			GUISpriteNameResident instance = GUISpriteNameResident.Instance;
			Color result;
			if (_currentPower < _nextPower)
			{
				result = instance.Color_More;
			}
			else if (_currentPower == _nextPower)
			{
				result = instance.Color_Equal;
			}
			else
			{
				result = instance.Color_Less;
			}
			return result;
		}

		/// <summary>
		/// Float version used for Critical. It tests exact equality, so 0.1 against 0.1 gives
		/// Color_Equal.
		/// </summary>
		private Color Comparer(float _currentPower, float _nextPower)
		{
			GUISpriteNameResident instance = GUISpriteNameResident.Instance;
			Color result;
			if (_currentPower < _nextPower)
			{
				result = instance.Color_More;
			}
			else if (_currentPower == _nextPower)
			{
				result = instance.Color_Equal;
			}
			else
			{
				result = instance.Color_Less;
			}
			return result;
		}

		/// <summary>
		/// On first use it gathers the TweenScale from the parent of each next label, six in a
		/// fixed order starting with level. PlayResultAnimation watches Scalers[0], so that order
		/// matters. Every tween gets the same scaleVal settings and restarts together.
		/// </summary>
		public void PlayPowersScaleOnTween(Action _callback = null)
		{
			if (this.scalers == null)
			{
				this.scalers = new List<TweenScale>();
				this.scalers.Add(this.nextLevelLabel.transform.parent.gameObject.GetComponent<TweenScale>());
				this.scalers.Add(this.nextHpLabel.transform.parent.gameObject.GetComponent<TweenScale>());
				this.scalers.Add(this.nextRecoveryLabel.transform.parent.gameObject.GetComponent<TweenScale>());
				this.scalers.Add(this.nextReputationLebel.transform.parent.gameObject.GetComponent<TweenScale>());
				this.scalers.Add(this.nextAtkLabel.transform.parent.gameObject.GetComponent<TweenScale>());
				this.scalers.Add(this.nextCriLabel.transform.parent.gameObject.GetComponent<TweenScale>());
			}
			// The finish callback hangs on the last scaler. Its old handlers are cleared first, so
			// callbacks from earlier plays do not run again.
			TweenScale lastTweening = this.scalers[this.scalers.Count - 1];
			if (lastTweening.onFinished.Count > 0)
			{
				lastTweening.onFinished.Clear();
			}
			EventDelegate.Callback callback = delegate()
			{
				if (_callback != null)
				{
					_callback();
				}
			};
			foreach (TweenScale current in this.scalers)
			{
				current.duration = this.scaleVal.duration;
				current.delay = this.scaleVal.delay;
				current.animationCurve = this.scaleVal.curve;
				current.from = this.scaleVal.from;
				current.to = this.scaleVal.to;
				current.enabled = true;
				current.ResetToBeginning();
			}
			// All six tweens share duration and delay, so the last one finishing marks the end of
			// the whole pulse.
			lastTweening.SetOnFinished(callback);
		}
	}

	/// <summary>
	/// Implemented by both head slots so effects can be built, played and closed the same way on
	/// each.
	/// </summary>
	public interface InnerEffectCoreListener
	{
		void CreateEffect();

		void PlayEffect(ParticleSystem _effect);

		void CloseEffect(ParticleSystem _effect);
	}

	/// <summary>
	/// Moves the whole panel between mainMoveVal.center and the off-screen point chosen by
	/// mDirection.
	/// </summary>
	public TweenPosition mainMoved;

	public GUIFiveDirectionMoveValue mainMoveVal;

	public TweenScale batonSlotScaled;

	public TweenScale scrollSlotScaled;

	public GUIScaleValue batonScaleVal;

	public GUIScaleValue scrollScaleVal;

	public TweenScale successScaled;

	public GUIScaleValue successScaleVal;

	/// <summary>
	/// Fetched lazily from btnConfirm in OnConfirmButtonClick and restarted on each press.
	/// </summary>
	private TweenScale confirmButtonScaled;

	public GUIInventoryBatonLevelupPanel.InnerBatonSlotValue batonHeadSlot;

	public GUIInventoryBatonLevelupPanel.InnerScrollSlotValue scrollHeadSlot;

	public GUIInventoryBatonLevelupPanel.InnerPowerStateValue powerInfo;

	public UIGrid mGrid;

	private UIScrollView mScrollView;

	public UILabel successLabel;

	public UILabel bonusSuccessLabel;

	public GUIOnButtonItemSelected btnConfirm;

	public UISprite topButtonSprite;

	private UISprite confirmSprite;

	public UILabel ozCoinLabel;

	public GameObject slotPrefab;

	/// <summary>
	/// One slot per scroll returned by the inventory. The array is sized in SetValueOnStart, but
	/// its entries are filled only in the sprite provider callback.
	/// </summary>
	private GUIInventoryBatonLevelupItemMiniSlot[] itemSlots;

	/// <summary>
	/// The baton shown and priced. After a successful attempt OnLevelupFinished replaces it with
	/// resultBaton.
	/// </summary>
	private Baton currentBaton;

	/// <summary>
	/// Set from the level-up reply. A null value when PlayResultAnimation runs selects the fail
	/// branch, and OnLevelupFinished resets it to null.
	/// </summary>
	private Baton resultBaton;

	private Sprite mainBatonImage;

	/// <summary>
	/// Success-rate bonus snapshot, taken on open and after each finished attempt.
	/// IncreseBonusMessageBox reports the player's current bonus minus this value.
	/// </summary>
	private float lastUpgradeBonusPercent;

	/// <summary>
	/// Given back to the deck select panel's FadeBack when the header back button closes this
	/// panel.
	/// </summary>
	private Baton inband;

	/// <summary>
	/// Delay in seconds between a successful reply and PlayResultAnimation.
	/// </summary>
	public float requestPassTime = 0.25f;

	public Action onScrollClick;

	public Action onLevelUpClick;

	/// <summary>
	/// Receives currentBaton.Level. It fires after a success and also after a fail once the bonus
	/// popup closes, with the level unchanged.
	/// </summary>
	public Action<int> onLevelSuccessFinished;

	/// <summary>
	/// In the tutorial, confirm and error popups show only OK, so no cancel choice is offered.
	/// </summary>
	public bool isIngameTutorial;

	/// <summary>
	/// Set to Bottom before every open and close, so the panel enters from and leaves toward the
	/// same off-screen point.
	/// </summary>
	private GUIDirection mDirection;

	/// <summary>
	/// Coins equal to the price count as enough. Example: 500 coins with a price of 500 returns
	/// false.
	/// </summary>
	public bool IsNotEnoughCoin
	{
		get
		{
			return Player.Instance.Coins < this.currentBaton.LevelUpPrice;
		}
	}

	public bool IsNotScrollSelected
	{
		get
		{
			return this.scrollHeadSlot.Value == null;
		}
	}

	public bool IsLevelMax
	{
		get
		{
			return this.currentBaton.IsLevelMax;
		}
	}

	/// <summary>
	/// index must lie within itemSlots, and the slots exist only after the sprite callback has run.
	/// </summary>
	public Vector3 GetBatonScrollPos(int index)
	{
		return itemSlots[index].transform.position;
	}

	public Vector3 GetBatonLevelUpButtonPos()
	{
		return btnConfirm.transform.position;
	}

	/// <summary>
	/// Gives the slot at index the requested state and disables every other slot. An index at or
	/// past Length only logs an error. A negative index passes the check, matches no slot, and so
	/// disables every slot.
	/// </summary>
	public void SetEnableItemSlot(int index, bool status)
	{
		if(index < itemSlots.Length)
		{
			int len = itemSlots.Length;
			for (int i = 0; i < len; i++)
			{
				if(i == index)
				{
					itemSlots[index].AllowClick(status);
				}
				else
				{
					itemSlots[i].AllowClick(false);
				}
			}
		}
		else
		{
			Debug.LogError("Index Out Of Range");
		}
	}

	public void setEnableScrollSlotBtn(bool status)
	{
		scrollHeadSlot.AllowClick(status);
	}

	public void setEnableLevelUpBtn(bool status)
	{
		btnConfirm.AllowClick(status);
	}

	public void setEnableAllItemSlots(bool status)
	{
		int len = itemSlots.Length;
		for (int i = 0; i < len; i++)
		{
			itemSlots[i].AllowClick(status);	
		}
	}

	/// <summary>
	/// These three use fixed indexes 0, 1 and 2, so they need at least that many scroll slots.
	/// </summary>
	public void setEnableScroll1(bool status)
	{
		itemSlots[0].AllowClick(status);
	}

	public void setEnableScroll2(bool status)
	{
		itemSlots[1].AllowClick(status);
	}

	public void setEnableScroll3(bool status)
	{
		itemSlots[2].AllowClick(status);
	}

	/// <summary>
	/// Stores the baton and image and rebuilds the whole panel. The open animation starts later,
	/// from the sprite callback.
	/// </summary>
	public void FadeIn(Baton _baton, Sprite _image)
	{
		this.currentBaton = _baton;
		this.mainBatonImage = _image;
		this.mDirection = GUIDirection.Bottom;
		this.SetValueOnStart();
	}

	/// <summary>
	/// inband is stored first, so the back button can hand it to the deck panel later.
	/// </summary>
	public void FadeIn(Baton _baton, Sprite _image, Baton _inband)
	{
		this.inband = _inband;
		this.FadeIn(_baton, _image);
	}

	/// <summary>
	/// Reopens with the stored baton and image. inband keeps its last value.
	/// </summary>
	public void FadeBack()
	{
		this.FadeIn(this.currentBaton, this.mainBatonImage);
	}

	/// <summary>
	/// Disables input, stops both auras and unbinds the header buttons, so the close cannot be
	/// started a second time. It then runs the reverse tween chain, which ends in OnCloseFinished.
	/// </summary>
	public void FadeOut()
	{
		this.AllowClick(false);
        batonHeadSlot.CloseEffect(batonHeadSlot.AuraBgEffect);
        scrollHeadSlot.CloseEffect(scrollHeadSlot.AuraBgEffect);
		this.btnHeadDisc.onClick = null;
		this.btnMainmap.onClick = null;
		this.PlayOnTween(false);
	}

	/// <summary>
	/// Reached from WaitForDataStreaming. It starts the open chain and returns the message
	/// unchanged.
	/// </summary>
	protected override string FadeIn(string _msg)
	{
		this.PlayOnTween(true);
		return _msg;
	}

	/// <summary>
	/// Creates the previous panel now and queues its FadeBack to run in OnCloseFinished.
	/// </summary>
	protected override void OnHeadDiscButtonClick()
	{
		if (this.myManager.InventoryMainPanel != null)
		{
			GUIInventoryBatonItemsPanel batonPanel = this.myManager.InventoryMainPanel.CreateInvectoryBatonItemPanel();
			base.onInsideCloseFinished = delegate
			{
				batonPanel.FadeBack();
			};
		}
		// If both managers exist, this assignment replaces the inventory one, so only the deck
		// panel's FadeBack runs.
		if (this.myManager.DeckMainPanel != null)
		{
			GUIDeckSelectBatonPanel mPanel = myManager.DeckMainPanel.CreateSelectBatonPanel();
			onInsideCloseFinished = delegate()
												{
													mPanel.FadeBack(inband);
												};
		}
		this.mDirection = GUIDirection.Bottom;
		this.FadeOut();
	}

	/// <summary>
	/// Queues the parent panel's close to run after this panel closes. If both managers exist, the
	/// deck assignment below is the one kept.
	/// </summary>
	protected override void OnMainmapButtonClick()
	{
		if (this.myManager.InventoryMainPanel != null)
		{
			base.onInsideCloseFinished = delegate
			{
				this.myManager.InventoryMainPanel.OnCloseFinished(true);
			};
		}
		if (this.myManager.DeckMainPanel != null)
		{
			base.onInsideCloseFinished = delegate
			{
				this.myManager.DeckMainPanel.OnCloseFinished(true);
				// After the deck panel closes, the manager returns to its beginning only if the
				// deck panel has no close callback of its own.
				if (this.myManager.DeckMainPanel.onCloseFinished == null)
				{
					this.myManager.BackToBeginning();
				}
			};
		}
		this.mDirection = GUIDirection.Bottom;
		this.FadeOut();
	}

	public override void AllowClick(bool _isAllow)
	{
		// Unity's overloaded == makes a destroyed component equal null. This returns early when a
		// popup callback arrives after the panel was destroyed.
		if (this == null)
		{
			return;
		}
		if (this.itemSlots != null)
		{
			foreach (GUIInventoryBatonLevelupItemMiniSlot slot in this.itemSlots)
			{
				slot.AllowClick(_isAllow);
			}
		}
		if (this.btnHeadDisc != null)
		{
			this.btnHeadDisc.AllowClick(_isAllow);
		}
		if (this.btnMainmap != null)
		{
			this.btnMainmap.AllowClick(_isAllow);
		}
		// Unlike the header buttons and mini slots, these two are used without a null check.
		this.btnConfirm.AllowClick(_isAllow);
		this.scrollHeadSlot.AllowClick(_isAllow);
	}

	/// <summary>
	/// Before anything is shown, it resets the scale targets to their start values and moves the
	/// panel off-screen, so the open tweens begin from the hidden state.
	/// </summary>
	protected override void SetValueOnStart()
	{
		base.SetValueOnStart();
		batonSlotScaled.transform.localScale = batonScaleVal.start;
		scrollSlotScaled.transform.localScale = scrollScaleVal.start;
		successScaled.transform.localScale = successScaleVal.start;
		mainMoved.transform.localPosition = GetPositionDirection(mDirection);
		batonHeadSlot.SetValue(currentBaton, mainBatonImage);
		// Each open begins with no scroll selected.
		scrollHeadSlot.SetValue(null, null);
		batonHeadSlot.CreateEffect();
		scrollHeadSlot.CreateEffect();
		powerInfo.Set(currentBaton);
		lastUpgradeBonusPercent = Player.Instance.BatonLevelUpSuccessRateBonus;
		SimulateSuccessRate();
		// scrolls and scrollDetails are parallel lists, and the callback below pairs them by
		// index.
		List<BatonLevelUpScroll> scrolls = DynamicSingleton<DataManager>.Instance.Inventory.FindAllBatonLevelUpScrolls();
		List<ItemDetails> scrollDetails = new List<ItemDetails>();
		foreach (BatonLevelUpScroll current in scrolls)
		{
		    scrollDetails.Add(current.itemDetails);
		}
		mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);
		itemSlots = new GUIInventoryBatonLevelupItemMiniSlot[scrolls.Count];
		SpriteProviderFactory.Instance.GetSpriteProvider(scrollDetails, delegate(SpriteProvider<ItemDetails> images)
		{
			for (int i = 0; i < itemSlots.Length; i++)
			{
				itemSlots[i] = FunctionBeta.CreatePrefab<GUIInventoryBatonLevelupItemMiniSlot>(slotPrefab, mGrid.transform);
				// Example: index 0 is named "1_Item Levelup MiniSlot".
				itemSlots[i].name = i + 1 + "_Item Levelup MiniSlot";
				itemSlots[i].SetValueOnLevelupItemMiniSlot(scrolls[i], images.GetSprite(scrollDetails[i]));
				itemSlots[i].VerifyQuantityEmpty(scrolls[i]);
				itemSlots[i].onClicked = OnMiniSlotClick;
			}
			mGrid.Reposition();
			mScrollView.UpdateScrollbars(true);
			SetConfirmButton();
			// The object is activated before StartCoroutine, because Unity cannot start a
			// coroutine on an inactive GameObject.
			transform.gameObject.SetActive(true);
			StartCoroutine(WaitForDataStreaming(0.135f));
		});
	}

	/// <summary>
	/// Waits for the end of the frame and then starts the same delayed fade-in as the sprite
	/// callback.
	/// </summary>
	private IEnumerator AdjustAnchor()
	{
		yield return new WaitForEndOfFrame();
		StartCoroutine(WaitForDataStreaming(0.135f));
	}

	protected override IEnumerator WaitForDataStreaming(float _time)
	{
		yield return new WaitForSeconds(_time);
		this.FadeIn("Fading.. Baton Levelup");
	}

	/// <summary>
	/// The button is greyed when the baton is at max level, coins are short or no scroll is
	/// selected. It stays clickable, and OnConfirmButtonClick explains the reason in a popup. The
	/// coin label is refreshed as well.
	/// </summary>
	private void SetConfirmButton()
	{
		if (this.IsLevelMax || this.IsNotEnoughCoin || this.IsNotScrollSelected)
		{
			this.DropConfirmButton(true);
		}
		else
		{
			this.DropConfirmButton(false);
		}
		this.PreviewOZCoin();
	}

	/// <summary>
	/// Changes only the look: a grey tint and a hidden top sprite. It does not change whether the
	/// button can be clicked.
	/// </summary>
	private void DropConfirmButton(bool _isDrop)
	{
		if (this.confirmSprite == null)
		{
			this.confirmSprite = this.btnConfirm.gameObject.GetComponent<UISprite>();
		}
		if (_isDrop)
		{
			this.confirmSprite.color = Color.gray;
			this.topButtonSprite.gameObject.SetActive(false);
		}
		else
		{
			this.confirmSprite.color = Color.white;
			this.topButtonSprite.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// The rate comes from the selected scroll for currentBaton, or reads 0% when no scroll is
	/// chosen. The bonus line shows the player's bonus separately; a bonus of 0.05 shows as "( +5%
	/// ... )" with the localized bonus word.
	/// </summary>
	private void SimulateSuccessRate()
	{
		if (this.scrollHeadSlot.Value != null)
		{
			this.successLabel.text = Localization.Get("success_rate") + " : " + this.scrollHeadSlot.Value.GetSuccessRate(this.currentBaton).ToString("P0");
		}
		else
		{
			this.successLabel.text = Localization.Get("success_rate") + " : 0%";
		}
		this.bonusSuccessLabel.text = "( +" + Player.Instance.BatonLevelUpSuccessRateBonus.ToString("P0") + " " + Localization.Get("bonus_rate") + " )";
	}

	/// <summary>
	/// Example: a price of 12500 shows as "12,500". The colour uses the same coin test as
	/// IsNotEnoughCoin.
	/// </summary>
	private void PreviewOZCoin()
	{
		GUISpriteNameResident instance = GUISpriteNameResident.Instance;
		this.ozCoinLabel.text = this.currentBaton.LevelUpPrice.ToString("#,0");
		if (Player.Instance.Coins < this.currentBaton.LevelUpPrice)
		{
			this.ozCoinLabel.color = instance.Color_OZ_NotEnough;
		}
		else
		{
			this.ozCoinLabel.color = instance.Color_OZ_Enough;
		}
	}

	/// <summary>
	/// Opening runs panel move, then the title and both slot scales, then the success-label scale,
	/// then OnStartFinished. Closing runs the same steps in reverse order and ends with
	/// OnCloseFinished.
	/// </summary>
	protected override void PlayOnTween(bool _isFadeIn)
	{
		if (_isFadeIn)
		{
			this.PlayMainMoveOnTween(true, this.mDirection, delegate
			{
				this.headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.LevelUp, true);
				this.PlayBatonSlotScaleOnTween(true, delegate
				{
					this.PlaySuccessLabelScaleOnTween(true, new Action(this.OnStartFinished));
				});
			});
		}
		else
		{
			this.PlaySuccessLabelScaleOnTween(false, delegate
			{
				this.PlayBatonSlotScaleOnTween(false, delegate
				{
					this.headTitle.FadeOut();
					this.PlayMainMoveOnTween(false, this.mDirection, new Action(this.OnCloseFinished));
				});
			});
		}
	}

	/// <summary>
	/// The wrapper calls _callback without a null check, so callers must pass one. Fading in moves
	/// from the direction point to center; fading out moves back.
	/// </summary>
	private void PlayMainMoveOnTween(bool _isFadeIn, GUIDirection _direction, Action _callback)
	{
		// Old finish handlers are cleared so that callbacks from earlier plays do not fire again.
		if (this.mainMoved.onFinished.Count > 0)
		{
			this.mainMoved.onFinished.Clear();
		}
		EventDelegate.Callback callback = delegate
		{
			_callback();
		};
		Vector3 positionDirection = this.GetPositionDirection(_direction);
		if (_isFadeIn)
		{
			this.mainMoved.enabled = true;
			this.mainMoved.duration = this.mainMoveVal.durationIn;
			this.mainMoved.delay = this.mainMoveVal.delayIn;
			this.mainMoved.animationCurve = this.mainMoveVal.curveIn;
			this.mainMoved.from = positionDirection;
			this.mainMoved.to = this.mainMoveVal.center;
			this.mainMoved.ResetToBeginning();
		}
		else
		{
			this.mainMoved.enabled = true;
			this.mainMoved.duration = this.mainMoveVal.durationOut;
			this.mainMoved.delay = this.mainMoveVal.delayOut;
			this.mainMoved.animationCurve = this.mainMoveVal.curveOut;
			this.mainMoved.from = this.mainMoveVal.center;
			this.mainMoved.to = positionDirection;
			this.mainMoved.ResetToBeginning();
		}
		this.mainMoved.AddOnFinished(callback);
	}

	/// <summary>
	/// Fading in scales from start to end and fading out reverses it. The scroll slot scale starts
	/// at the same time but has no callback, so only this tween's finish advances the chain.
	/// </summary>
	private void PlayBatonSlotScaleOnTween(bool _isFadeIn, Action _callback)
	{
		if (this.batonSlotScaled.onFinished.Count > 0)
		{
			this.batonSlotScaled.onFinished.Clear();
		}
		EventDelegate.Callback callback = delegate
		{
			_callback();
		};
		if (_isFadeIn)
		{
			this.batonSlotScaled.enabled = true;
			this.batonSlotScaled.duration = this.batonScaleVal.durationIn;
			this.batonSlotScaled.delay = this.batonScaleVal.delayIn;
			this.batonSlotScaled.animationCurve = this.batonScaleVal.curveIn;
			this.batonSlotScaled.from = this.batonScaleVal.start;
			this.batonSlotScaled.to = this.batonScaleVal.end;
			this.batonSlotScaled.ResetToBeginning();
		}
		else
		{
			this.batonSlotScaled.enabled = true;
			this.batonSlotScaled.duration = this.batonScaleVal.durationOut;
			this.batonSlotScaled.delay = this.batonScaleVal.delayOut;
			this.batonSlotScaled.animationCurve = this.batonScaleVal.curveOut;
			this.batonSlotScaled.from = this.batonScaleVal.end;
			this.batonSlotScaled.to = this.batonScaleVal.start;
			this.batonSlotScaled.ResetToBeginning();
		}
		this.PlayScrollSlotScaleOnTween(_isFadeIn);
		this.batonSlotScaled.AddOnFinished(callback);
	}

	private void PlayScrollSlotScaleOnTween(bool _isFadeIn)
	{
		if (_isFadeIn)
		{
			this.scrollSlotScaled.enabled = true;
			this.scrollSlotScaled.duration = this.scrollScaleVal.durationIn;
			this.scrollSlotScaled.delay = this.scrollScaleVal.delayIn;
			this.scrollSlotScaled.animationCurve = this.scrollScaleVal.curveIn;
			this.scrollSlotScaled.from = this.scrollScaleVal.start;
			this.scrollSlotScaled.to = this.scrollScaleVal.end;
			this.scrollSlotScaled.ResetToBeginning();
		}
		else
		{
			this.scrollSlotScaled.enabled = true;
			this.scrollSlotScaled.duration = this.scrollScaleVal.durationOut;
			this.scrollSlotScaled.delay = this.scrollScaleVal.delayOut;
			this.scrollSlotScaled.animationCurve = this.scrollScaleVal.curveOut;
			this.scrollSlotScaled.from = this.scrollScaleVal.end;
			this.scrollSlotScaled.to = this.scrollScaleVal.start;
			this.scrollSlotScaled.ResetToBeginning();
		}
	}

	/// <summary>
	/// Uses the same clear, configure, restart and AddOnFinished steps as the move tween. _callback
	/// must not be null.
	/// </summary>
	private void PlaySuccessLabelScaleOnTween(bool _isFadeIn, Action _callback)
	{
		if (this.successScaled.onFinished.Count > 0)
		{
			this.successScaled.onFinished.Clear();
		}
		EventDelegate.Callback callback = delegate
		{
			_callback();
		};
		if (_isFadeIn)
		{
			this.successScaled.enabled = true;
			this.successScaled.duration = this.successScaleVal.durationIn;
			this.successScaled.delay = this.successScaleVal.delayIn;
			this.successScaled.animationCurve = this.successScaleVal.curveIn;
			this.successScaled.from = this.successScaleVal.start;
			this.successScaled.to = this.successScaleVal.end;
			this.successScaled.ResetToBeginning();
		}
		else
		{
			this.successScaled.enabled = true;
			this.successScaled.duration = this.successScaleVal.durationOut;
			this.successScaled.delay = this.successScaleVal.delayOut;
			this.successScaled.animationCurve = this.successScaleVal.curveOut;
			this.successScaled.from = this.successScaleVal.end;
			this.successScaled.to = this.successScaleVal.start;
			this.successScaled.ResetToBeginning();
		}
		this.successScaled.AddOnFinished(callback);
	}

	private Vector3 GetPositionDirection(GUIDirection _direction)
	{
		switch (_direction)
		{
		case GUIDirection.Left:
			return this.mainMoveVal.left;
		case GUIDirection.Center:
			return this.mainMoveVal.center;
		case GUIDirection.Right:
			return this.mainMoveVal.right;
		case GUIDirection.Top:
			return this.mainMoveVal.top;
		case GUIDirection.Bottom:
			return this.mainMoveVal.bottom;
		// Any direction other than the five handled here logs a message and throws.
		default:
			Debug.Log("case not match!!");
			throw new ArgumentOutOfRangeException();
		}
	}

	protected override void OnStartFinished()
	{
		this.StartCoroutine(this.FFPS_Finished());
	}

	/// <summary>
	/// Waits one frame, then binds the buttons, starts the baton aura and enables input. Because
	/// handlers are bound only here, button clicks act only after the opening animation has
	/// finished.
	/// </summary>
	protected override IEnumerator FFPS_Finished()
	{
		yield return new WaitForEndOfFrame();
		this.btnHeadDisc.onClick = new Action(this.OnHeadDiscButtonClick);
		this.btnMainmap.onClick = new Action(this.OnMainmapButtonClick);
		this.btnConfirm.onClick = new Action(this.OnConfirmButtonClick);
		this.batonHeadSlot.PlayEffect(this.batonHeadSlot.AuraBgEffect);
		scrollHeadSlot.onClicked = new Action<InnerScrollSlotValue>(OnScrollSlotClick);
		AllowClick(true);
		if (this.onStartFinished != null)
		{
			this.onStartFinished();
		}
	}

	/// <summary>
	/// The inner hook runs first, so the previous panel can reopen before onCloseFinished.
	/// </summary>
	protected override void OnCloseFinished()
	{
		if (this.onInsideCloseFinished != null)
		{
			this.onInsideCloseFinished();
		}
		// Unity destroys the object at the end of the frame, so the callback below still runs.
		UnityEngine.Object.Destroy(base.gameObject);
		if (this.onCloseFinished != null)
		{
			this.onCloseFinished();
		}
	}

	/// <summary>
	/// Input is disabled at the start, and a locked slot only re-enables it. Otherwise clicking the
	/// selected slot deselects it, while clicking another slot cancels every selection and selects
	/// the new one, so at most one slot is selected at a time.
	/// </summary>
	private void OnMiniSlotClick(GUIInventoryBatonLevelupItemMiniSlot _miniSlot)
	{
		this.AllowClick(false);
		if (_miniSlot.IsLocked)
		{
			this.AllowClick(true);
			return;
		}
		this.mySound.OkPlaySound(true);
		if (_miniSlot.IsOnSelecting)
		{
			_miniSlot.CancelSelected();
			this.scrollHeadSlot.SetValue(null, null);
			this.SimulateSuccessRate();
			this.scrollHeadSlot.CloseEffect(this.scrollHeadSlot.AuraBgEffect);
		}
		else
		{
			this.ResetGoodMiniSlot(null);
			this.scrollHeadSlot.SetValue(_miniSlot.Scroll, _miniSlot.Image);
			this.SimulateSuccessRate();
			this.scrollHeadSlot.PlayProfileScrollScaleOnTween();
			this.scrollHeadSlot.PlayEffect(this.scrollHeadSlot.AuraBgEffect);
			_miniSlot.Select();
		}
		// The confirm state and input are restored on both the select and the deselect path,
		// before onScrollClick fires.
		this.SetConfirmButton();
		this.AllowClick(true);
		if (this.onScrollClick != null)
		{
			this.onScrollClick();
		}
	}

	/// <summary>
	/// Clicking the head slot clears the chosen scroll and every mini slot selection. When the head
	/// slot is already empty, only input is toggled.
	/// </summary>
	private void OnScrollSlotClick(GUIInventoryBatonLevelupPanel.InnerScrollSlotValue _scrollSlot)
	{
		this.AllowClick(false);
		if (scrollHeadSlot.Value != null)
		{
			this.scrollHeadSlot.SetValue(null, null);
			this.scrollHeadSlot.CloseEffect(this.scrollHeadSlot.AuraBgEffect);
			this.mySound.CancelPlaySound(true);
			this.ResetGoodMiniSlot(null);
			this.SetConfirmButton();
			this.SimulateSuccessRate();
		}
		this.AllowClick(true);
	}

	/// <summary>
	/// With null it cancels every slot; otherwise it cancels every slot that does not Equal the
	/// given one. The calls shown all pass null.
	/// </summary>
	private void ResetGoodMiniSlot(GUIInventoryBatonLevelupItemMiniSlot _miniSlot = null)
	{
		if (_miniSlot == null)
		{
			foreach (GUIInventoryBatonLevelupItemMiniSlot slot in this.itemSlots)
			{
				slot.CancelSelected();
			}
		}
		else
		{
			foreach (GUIInventoryBatonLevelupItemMiniSlot slot in this.itemSlots)
			{
				if (!_miniSlot.Equals(slot))
				{
					slot.CancelSelected();
				}
			}
		}
	}

	/// <summary>
	/// Input is disabled first, and each branch re-enables it when its popup closes. The one
	/// exception is confirming with OK, which goes on to LevelupLoadingRequest. onLevelUpClick
	/// fires right away in every branch, before any popup closes.
	/// </summary>
	private void OnConfirmButtonClick()
	{
		this.AllowClick(false);
		if (this.confirmButtonScaled == null)
		{
			this.confirmButtonScaled = this.btnConfirm.GetComponent<TweenScale>();
		}
		this.mySound.OkPlaySound(true);
		this.confirmButtonScaled.enabled = true;
		if (this.IsLevelMax)
		{
			PopupWindow popupWindow = PopupWindow.Show(this.mGrid.transform.root.gameObject, PopupWindow.Layout.OK_ONLY, true, true);
			popupWindow.HeaderLabel = Localization.Get("baton_lv_max_head");
			popupWindow.DescriptionLabel = Localization.Get("baton_lv_max_text");
			popupWindow.onClosed = delegate
			{
				this.AllowClick(true);
			};
		}
		else
		{
			// The order of checks matters: with no scroll and too few coins, the no-scroll message
			// is shown.
			if (!this.IsNotEnoughCoin && !this.IsNotScrollSelected)
			{
				PopupWindow.Layout _btnType = ((!isIngameTutorial) ? PopupWindow.Layout.OK_CANCEL : PopupWindow.Layout.OK_ONLY);
				PopupWindow msg = PopupWindow.Show(mGrid.transform.root.gameObject, _btnType, true, true);
				msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.levelup_conf_head);
				msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.levelup_conf_text).Replace("{price}", currentBaton.LevelUpPrice.ToString("#,0"));
				// onClosed is set inside onSelected, so the request or the re-enable runs only
				// after the popup has closed.
				msg.onSelected = delegate(bool ok)
				{
					msg.onClosed = delegate
					{
						if (ok)
						{
							LevelupLoadingRequest();
						}
						else
						{
							AllowClick(true);
						}
					};
				};
			}
			else if (this.IsNotScrollSelected)
			{
				PopupWindow popupWindow = PopupWindow.Show(this.mGrid.transform.root.gameObject, PopupWindow.Layout.OK_ONLY, true, true);
				popupWindow.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.can_not_levelup_head);
				popupWindow.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.can_not_levelup_empty_scroll_desc);
				popupWindow.onClosed = delegate
				{
					this.AllowClick(true);
				};
			}
			else
			{
				PopupWindow popupWindow = PopupWindow.Show(this.mGrid.transform.root.gameObject, PopupWindow.Layout.OK_ONLY, true, true);
				popupWindow.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.can_not_levelup_head);
				popupWindow.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.can_not_levelup_oz_less_desc);
				popupWindow.onClosed = delegate
				{
					this.AllowClick(true);
				};
			}
		}
		this.confirmButtonScaled.ResetToBeginning();
		if (this.onLevelUpClick != null)
		{
			this.onLevelUpClick();
		}
	}

	/// <summary>
	/// Leftover fail and success effects from the previous attempt are closed so the next result
	/// replays from inactive. Input stays disabled through the request, the retry popup and the
	/// result.
	/// </summary>
	private void LevelupLoadingRequest()
	{
        scrollHeadSlot.CloseEffect(scrollHeadSlot.FailEffect);
        batonHeadSlot.CloseEffect(batonHeadSlot.FailEffect);
        scrollHeadSlot.CloseEffect(scrollHeadSlot.SuccessEffect);
        batonHeadSlot.CloseEffect(batonHeadSlot.SuccessEffect);
		GameObject loadingPrefab = Resources.Load(ResourcePathBeta.Instance.Evo_Loading_Box_Prefab) as GameObject;
		GUIEvolutionLoading evoLoad = FunctionBeta.CreatePrefab<GUIEvolutionLoading>(loadingPrefab, gameObject);
		NGUITools.SetLayer(evoLoad.gameObject, gameObject.layer);
		// The loading box is given float.MaxValue as its duration and stays until the reply
		// callback calls FadeOut.
		evoLoad.FadeIn(float.MaxValue, true, null);
		DynamicSingleton<DataManager>.Instance.LevelUpBaton(this.currentBaton, this.scrollHeadSlot.Value, delegate(string error, Baton nextBaton)
		{
			evoLoad.FadeOut();
			// On an error, OK calls this method again to resend the same baton and scroll. Cancel,
			// shown outside the tutorial, only re-enables input.
			if (error != null)
			{
				PopupWindow.Layout _btnType = ((!isIngameTutorial) ? PopupWindow.Layout.OK_CANCEL : PopupWindow.Layout.OK_ONLY);
				PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), _btnType, true, true);
				msg.HeaderLabel = error;
				msg.DescriptionLabel = ((!isIngameTutorial) ? Localization.Get("do_you_want_to_try_again") : Localization.Get("please_try_agian"));
				msg.onSelected = delegate(bool ok)
				{
				    msg.onClosed = delegate
				    {
				        if (ok)
				        {
				            LevelupLoadingRequest();
				        }
				        else
				        {
				            AllowClick(true);
				        }
				    };
				};
			}
			else
			{
				// With no error and a null nextBaton, PlayResultAnimation takes the fail branch.
				this.resultBaton = nextBaton;
				base.StartCoroutine(this.WaitForResultStreaming());
			}
		});
	}

	private IEnumerator WaitForResultStreaming()
	{
		yield return new WaitForSeconds(this.requestPassTime);
		this.PlayResultAnimation();
	}

	/// <summary>
	/// Greys the confirm button and refreshes the status bar, then starts two watchers: one
	/// consumes the scroll at glowPassPercent of the scroll effect, and one calls OnLevelupFinished
	/// at the baton's pass percent. With defaults 0.25 and 0.5 and equal durations, the scroll is
	/// cleared first.
	/// </summary>
	public void PlayResultAnimation()
	{
		this.DropConfirmButton(true);
		this.myManager.PlayerStatusBar.UpdateValue();
		if (this.resultBaton == null)
		{
			scrollHeadSlot.PlayEffect(scrollHeadSlot.FailEffect);
			batonHeadSlot.PlayEffect(batonHeadSlot.FailEffect);
			StartCoroutine(EffectDetecting(scrollHeadSlot.FailEffect, scrollHeadSlot.glowPassPercent, delegate
			{
				ResetGoodMiniSlot(null);
				// DecreaseLevelupMaterials reads scrollHeadSlot.Value before SetValue clears it,
				// so these two lines must stay in this order.
				DecreaseLevelupMaterials(scrollHeadSlot.Value);
				scrollHeadSlot.SetValue(null, null);
				scrollHeadSlot.CloseEffect(scrollHeadSlot.AuraBgEffect);
			}));
			StartCoroutine(EffectDetecting(batonHeadSlot.FailEffect, batonHeadSlot.failPassPercent, delegate
			{
				OnLevelupFinished();
			}));
		}
		else
		{
			scrollHeadSlot.PlayEffect(scrollHeadSlot.SuccessEffect);
			batonHeadSlot.PlayEffect(batonHeadSlot.SuccessEffect);
			StartCoroutine(EffectDetecting(scrollHeadSlot.SuccessEffect, scrollHeadSlot.glowPassPercent, delegate
			{
				ResetGoodMiniSlot(null);
				DecreaseLevelupMaterials(scrollHeadSlot.Value);
				scrollHeadSlot.SetValue(null, null);
				scrollHeadSlot.CloseEffect(scrollHeadSlot.AuraBgEffect);
			}));
			StartCoroutine(EffectDetecting(batonHeadSlot.SuccessEffect, batonHeadSlot.successPassPercent, delegate
			{
				OnLevelupFinished();
			}));
			this.powerInfo.PlayPowersScaleOnTween(null);
			// At scalePassPercent of the level label's pulse, the labels switch to resultBaton's
			// values. This reads resultBaton, which OnLevelupFinished clears, so it relies on this
			// point coming first.
			this.StartCoroutine(this.TweenDetecting(this.powerInfo.Scalers[0], this.powerInfo.scalePassPercent, delegate
			{
				this.powerInfo.Set(this.resultBaton);
			}));
		}
	}

	/// <summary>
	/// Polls time/duration once per frame. After the threshold is crossed it yields one more frame
	/// and then runs the callback. Example: duration 2 and percent 0.5 fire the frame after time
	/// reaches 1.0. _effect must not be null.
	/// </summary>
	private IEnumerator EffectDetecting(ParticleSystem _effect, float _percent, Action _callback)
	{
		bool mFinish = false;
		while (!mFinish)
		{
			float mPercent = _effect.time / _effect.duration;
			if (mPercent >= _percent)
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

	/// <summary>
	/// Same polling as EffectDetecting, but it reads tweenFactor, which runs from 0 to 1 over the
	/// tween.
	/// </summary>
	private IEnumerator TweenDetecting(UITweener _tween, float _percent, Action _callback)
	{
		bool mFinish = false;
		while (!mFinish)
		{
			float mPercent = _tween.tweenFactor;
			if (mPercent >= _percent)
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

	/// <summary>
	/// Runs at the end of the baton effect. succeeded records success before resultBaton is cleared,
	/// because the branch below needs it after the reset.
	/// </summary>
	private void OnLevelupFinished()
	{
		bool succeeded = false;
		if (this.resultBaton != null)
		{
			this.currentBaton = this.resultBaton;
			succeeded = true;
			// At max level every mini slot is locked, so OnMiniSlotClick ignores any further
			// picks.
			if (this.currentBaton.IsLevelMax)
			{
				foreach (GUIInventoryBatonLevelupItemMiniSlot slot in this.itemSlots)
				{
					slot.Lock();
				}
			}
		}
		this.resultBaton = null;
		this.batonHeadSlot.SetValue(this.currentBaton, this.mainBatonImage);
		this.SetConfirmButton();
		if (succeeded)
		{
			this.lastUpgradeBonusPercent = Player.Instance.BatonLevelUpSuccessRateBonus;
			this.SimulateSuccessRate();
			this.AllowClick(true);
			this.OnLevelupSuccessFinished();
		}
		else
		{
			// After a fail, input is re-enabled and the success-finished hook fires only when the
			// bonus popup closes.
			this.IncreseBonusMessageBox();
		}
	}

	private void OnLevelupSuccessFinished()
	{
		if (this.onLevelSuccessFinished != null)
		{
			this.onLevelSuccessFinished(this.currentBaton.Level);
		}
	}

	/// <summary>
	/// Example: with a 0.10 snapshot and a 0.15 bonus now, {old} shows the 5% gain and {new} shows
	/// 15%. The snapshot is updated only when the popup closes.
	/// </summary>
	private void IncreseBonusMessageBox()
	{
		float maxBonusPercent = Player.Instance.BatonLevelUpSuccessRateBonus;
		float bonusGain = maxBonusPercent - this.lastUpgradeBonusPercent;
		PopupWindow popupWindow = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_ONLY, true, true);
		popupWindow.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.levelup_bonus_head);
		popupWindow.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.levelup_bonus_desc).Replace("{old}", bonusGain.ToString("P0")).Replace("{new}", maxBonusPercent.ToString("P0"));
		popupWindow.onClosed = delegate
		{
			this.lastUpgradeBonusPercent = maxBonusPercent;
			this.SimulateSuccessRate();
			this.AllowClick(true);
			this.OnLevelupSuccessFinished();
		};
	}

	/// <summary>
	/// Looks up the scroll again in the inventory's current list to get its updated record, taking
	/// the first entry that Equals the consumed item. Matching mini slots are refreshed with that
	/// record, keep their image, and re-check for an empty quantity.
	/// </summary>
	private void DecreaseLevelupMaterials(BatonLevelUpScroll _item)
	{
		BatonLevelUpScroll scrollData = null;
		List<BatonLevelUpScroll> inventoryLevelupList = DynamicSingleton<DataManager>.Instance.Inventory.FindAllBatonLevelUpScrolls();
		foreach (BatonLevelUpScroll current in inventoryLevelupList)
		{
			if (current.Equals(_item))
			{
				scrollData = current;
				break;
			}
		}
		for (int i = 0; i < this.itemSlots.Length; i++)
		{
			if (this.itemSlots[i].Scroll.Equals(scrollData))
			{
				this.itemSlots[i].SetValueOnLevelupItemMiniSlot(scrollData, this.itemSlots[i].Image);
				this.itemSlots[i].VerifyQuantityEmpty(scrollData);
			}
		}
	}
}
