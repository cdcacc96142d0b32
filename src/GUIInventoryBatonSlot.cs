/*
 * Displays one baton in an inventory grid and tracks whether it is picked for selection.
 * SetValueOnBatonSlot is the entry point: it fills the inherited slot, shows the detail chosen by
 * the saved sort key, wires the press handler, caches the scale tween and rebuilds the status
 * tags. Clicks and presses reach onClicked and onPressed only after AllowClick(true), since
 * isAllowClick starts false. Select and CancelSelected grey or restore the widgets, show or hide
 * the coin sprite, and pause or resume the tag animation.
 */
using UnityEngine;

public class GUIInventoryBatonSlot : GUIBatonBaseSlotNumerousInfo, GUIIButton
{

	public UISprite coinSprite;

	private bool isAllowClick;
	private TweenScale mScaler;

	private GUIPressImageOnScrollView btnImagePress;
	private bool isInBand;

	private bool isOnSelecting;

	public System.Action<GUIInventoryBatonSlot> onClicked;
	public System.Action<Baton> onPressed;

	private UIWidget[] mWidgets;

	public void SetValueOnBatonSlot(Baton _baton, Sprite _image, UIPanel _view)
	{
		base.SetValue(_baton, _image, _view);

		// The sort filter stored under the baton inventory key decides which detail
		// DisplayUnderData shows beneath the slot.
		GUISortFilterTypes _sortType = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Baton_Inventory_Sort_Key);
		DisplayUnderData(_sortType, _baton);

		SetValueOnImageButton();

		if (mScaler == null)
		{
			mScaler = GetComponent<TweenScale>();
		}

		// tagAnimation exists only after an earlier fill, so this runs only when a slot is
		// refilled. It clears any selected look before the new tags are built.
		if (this.tagAnimation != null)
		{
			this.tagAnimation.Stop();
			CancelSelected();
		}

		CheckStatusTags();
	}

	void OnClick()
	{
		if (this.isAllowClick && this.onClicked != null)
			this.onClicked(this);
	}

	void OnImagePress()
	{
		if (this.isAllowClick && this.onPressed != null)
			this.onPressed(Value);
	}

	public void AllowClick(bool _isAllow)
	{
		this.isAllowClick = _isAllow;

		// The press component receives the flag only once SetValueOnImageButton has cached it.
		if (this.btnImagePress != null)
		{
			this.btnImagePress.AllowClick(_isAllow);
		}
	}

	public override void DisplayUnderData(GUISortFilterTypes _filter, Baton _baton)
	{
		base.DisplayUnderData(_filter, _baton);
	}


	private void SetValueOnImageButton()
	{
		// The press component is fetched and initialised once; later fills only swap its handler,
		// and it gets none while the slot holds no baton.
		if (btnImagePress == null)
		{
			btnImagePress = gameObject.GetComponent<GUIPressImageOnScrollView>();
			btnImagePress.Init();
		}

		if (Value != null)
		{
			btnImagePress.onPressed = OnImagePress;
		}
		else
		{
			btnImagePress.onPressed = null;
		}
	}

	public void PlayButtonScaleOnTween(System.Action _callback = null)
	{
		// mScaler is cached by SetValueOnBatonSlot, which must run first. Clearing onFinished
		// means only the newest callback runs when the scale ends.
		if (mScaler.onFinished.Count > 0)
		{
			mScaler.onFinished.Clear();
		}

		EventDelegate.Callback _callOnFinished = delegate
		{
			if (_callback != null)
			{
				_callback();
			}
		};

		mScaler.enabled = true;
		mScaler.ResetToBeginning();
		mScaler.AddOnFinished(_callOnFinished);

	}

	protected override void CheckStatusTags()
	{
		if (this.tagAnimation == null)
		{
			this.tagAnimation = this.gameObject.GetComponent<GUITagStatusAnimation>();

			if (this.tagAnimation == null)
			{
				this.tagAnimation = this.gameObject.AddComponent<GUITagStatusAnimation>();
			}

			this.tagAnimation.InitSet(this.tagStausSprite, tagStatusLabel);
		}


		this.tagAnimation.Clear();

		int tagIndex = 0;

		// isInBand is reset on every rebuild, so IsInBand reflects only the current baton.
		this.isInBand = false;

		// Tags fill the arrays in order and absent ones are skipped. A baton in no deck that is
		// new and has options gets New at index 0 and Option at index 1. At most three entries are
		// written.
		if (Value.Decks.Count > 0)
		{
			GUITagStatusType type = GUITagStatusType.In_Band;
			this.tagAnimation.tags[tagIndex] = type;
			this.tagAnimation.spriteNames[tagIndex] = this.tagAnimation.getTagSpriteName(type);
			this.isInBand = true;
			
			tagIndex++;
		}

		if (Value.IsNew)
		{
			GUITagStatusType type = GUITagStatusType.New;
			this.tagAnimation.tags[tagIndex] = type;
			this.tagAnimation.spriteNames[tagIndex] = this.tagAnimation.getTagSpriteName(type);
			tagIndex++;
		}

		// A fixed option and plain options produce the same Option tag, and only one Option tag is
		// added even if both hold.
		if (Value.HasFixedOption)
		{
			this.tagAnimation.BatonOption(this.Value, this.optionLabel);
			GUITagStatusType type = GUITagStatusType.Option;
			this.tagAnimation.tags[tagIndex] = type;
			this.tagAnimation.spriteNames[tagIndex] = this.tagAnimation.getTagSpriteName(type);
			tagIndex++;
		}
		else if (Value.Options.Length > 0)
		{
			this.tagAnimation.BatonOption(this.Value, this.optionLabel);
			GUITagStatusType type = GUITagStatusType.Option;
			this.tagAnimation.tags[tagIndex] = type;
			this.tagAnimation.spriteNames[tagIndex] = this.tagAnimation.getTagSpriteName(type);
			tagIndex++;
		}

		this.tagAnimation.Play();
	}

	public void Select()
	{
		DropItem(true);

		this.tagAnimation.Stop();
		
		this.coinSprite.gameObject.SetActive(true);

		this.isOnSelecting = true;
	}

	public void CancelSelected()
	{
		DropItem(false);
		
		this.coinSprite.gameObject.SetActive(false);

		this.tagAnimation.Play();

		this.isOnSelecting = false;
	}
	
	/// <summary>
	/// Locking has no effect on a baton slot, and IsLocked always reports false.
	/// </summary>
	public void Lock() { }
	public void UnLocked() { }
	public bool IsLocked { get { return false; } }


	public bool IsOnSelecting { get { return this.isOnSelecting; } }


	/// <summary>
	/// Greys or whitens the slot's seven inherited widgets. The array is built once, on first use.
	/// </summary>
	void DropItem(bool _isDrop)
	{
		if (mWidgets == null)
		{
			mWidgets = new UIWidget[]
			{
				slotSprite,
				profileImage2dSprite,
				tagStatusLabel,
				tagStausSprite,
				typeGenreCircleSprite,
				typeGenreSprite,
				levelLabel,
			};
		}

		if (_isDrop)
		{
			foreach (UIWidget _widget in mWidgets)
			{
				_widget.color = Color.gray;
			}
		}
		else
		{
			foreach (UIWidget _widget in mWidgets)
			{
				_widget.color = Color.white;
			}
		}

		// The coin sprite stays white either way, so it stays bright over the greyed slot while
		// selected.
		this.coinSprite.color = Color.white;

	}

	public TweenScale Scaler { get { return this.mScaler; } }

	public bool IsInBand { get { return this.isInBand; } }

}
