/*
 * Displays one entry of the deck baton picker, including the "none" entry. SetValueOnBatonSlot
 * resets the slot, then either shows a baton with its sort-dependent data and status tags or
 * switches to the empty look. It wires the image press only for real batons. Clicks and presses
 * reach the owning panel only while isAllowClick is true.
 */
using System;
using UnityEngine;

public class GUIDeckSelectBatonSlot : GUIBatonBaseSlotNumerousInfo, GUIIButton
{
	
	private bool isAllowClick;
	
	private TweenScale mScaler;
	private GUIPressImageOnScrollView btnImagePress;
	private bool isInBand;
	private bool isEmptySlot;
	private bool isOverReputation;
	private bool isOnSelecting;
    public Action<GUIDeckSelectBatonSlot> onClicked;
    public Action<Baton> onPressed;
	
	private UIWidget[] mWidgets;
	
	/// <summary>
	/// ResetToBegin runs first, so flags and visuals from an earlier baton do not carry over when a
	/// slot is refilled after sorting; mScaler is looked up once and reused by
	/// PlayButtonScaleOnTween.
	/// </summary>
	public void SetValueOnBatonSlot (Baton _baton, Sprite _image, UIPanel _view) {
		ResetToBegin ();
		
		if (_baton != null) {
			SetValue (_baton, _image, _view);
			
			#region Find Exist InDeck
			var mSortFilter = FunctionBeta.GetSortFilterType (GUIPlayerPrefKey.Instance.Baton_Deck_Sort_Key);
			DisplayUnderData (mSortFilter, _baton);
			
			#endregion
			
			#region Animation Status
			// The tag animation component is found or added on first fill; on later fills it is
			// stopped and cleared instead.
			if (tagAnimation == null) {
				tagAnimation = GetComponent<GUITagStatusAnimation> ();
				if (tagAnimation == null) {
					tagAnimation = gameObject.AddComponent<GUITagStatusAnimation> ();
				}
				tagAnimation.tagSprite = tagStausSprite;
				tagAnimation.statusLabel = tagStatusLabel;
			} else {
				tagAnimation.Stop ();
				tagAnimation.Clear ();
			}
			
			CheckStatusTags ();
			#endregion
			
		} else {
			SetValue (_view);
			SetValueOnEmptySlot ();
		}
		
		SetValueOnImageButton ();
		
		if (mScaler == null) {
			mScaler = GetComponent<TweenScale> ();
		}
	}
	#region ** EVENT CLICK / PRESS
	/// <summary>
	/// Receives NGUI's click message; it is ignored while clicks are disabled.
	/// </summary>
	private void OnClick () {
		if (isAllowClick) {			
			if (onClicked != null) {
				onClicked (this);
			}
		}
	}
	
	/// <summary>
	/// Forwards a press from btnImagePress with this slot's baton.
	/// </summary>
	private void OnImagePress () {
		if (isAllowClick) {
			if (onPressed != null) {
				onPressed (Value);
			}
		}
	}
	#endregion
	
	/// <summary>
	/// Also forwards the state to the image press component once it has been found.
	/// </summary>
	public void AllowClick (bool _isAllow) {
		isAllowClick = _isAllow;
		if (btnImagePress != null) {
			btnImagePress.AllowClick (_isAllow);
		}
	}
	
	public override void DisplayUnderData (GUISortFilterTypes _filter, Baton _baton) {
		base.DisplayUnderData (_filter, _baton);
	}
	
	#region *** EMPTY SLOT ***
	
	/// <summary>
	/// Finds and initialises the press component only on first use; the empty slot gets no press
	/// handler, so it cannot open a profile card.
	/// </summary>
	private void SetValueOnImageButton () {
		
		if (btnImagePress == null) {
			btnImagePress = gameObject.GetComponent<GUIPressImageOnScrollView> ();
			btnImagePress.Init ();
		}
		
		if (Value != null) {
			btnImagePress.onPressed = OnImagePress;
		} else {
			btnImagePress.onPressed = null;
		}
	}
	
	/// <summary>
	/// Switches to the "none" look and sets isEmptySlot, which the panel checks to clear the deck's
	/// baton.
	/// </summary>
	private void SetValueOnEmptySlot () {
		mBaton = null;
		bookmarkSprite.gameObject.SetActive (false);
		profileImage2dSprite.sprite2D = null;
		profileImage2dSprite.enabled = false;
		noneProfileSprite.gameObject.SetActive (true);
		
		displayLabel.text = "none";
		defaultUnderPanels.gameObject.SetActive (true);
		reputationUnderPanels.gameObject.SetActive (false);
		typeGenreCircleSprite.gameObject.SetActive (false);
		tagStausSprite.gameObject.SetActive (false);
		isEmptySlot = true;
	}
	#endregion
	
	/// <summary>
	/// Clears every flag and restores the baton visuals, so each fill starts from one known state.
	/// </summary>
	protected override void ResetToBegin () {
		isInBand = false;
		isOverReputation = false;
		isEmptySlot = false;
		profileImage2dSprite.enabled = true;
		noneProfileSprite.gameObject.SetActive (false);
		reputationUnderPanels.gameObject.SetActive (false);
		typeGenreCircleSprite.gameObject.SetActive (true);
		tagStausSprite.gameObject.SetActive (true);
	}
	
	/// <summary>
	/// Restarts the scale tween from the beginning and runs _callback when it finishes; earlier
	/// handlers are cleared, so only the latest callback runs.
	/// </summary>
	public void PlayButtonScaleOnTween (Action _callback = null) {
		if (mScaler.onFinished.Count > 0) {
			mScaler.onFinished.Clear ();
		}
		
		EventDelegate.Callback nFinished = () => {
			if (_callback != null) {
				_callback.Invoke ();
			}
		};
		
		mScaler.enabled = true;
		mScaler.ResetToBeginning ();
		
		mScaler.AddOnFinished (nFinished);
	}
	
	#region ** CHECK TAG STATUS
	/// <summary>
	/// Adds tags in order: In_Band when the baton is in the selected deck, Over_Rep when its stars
	/// would exceed the limit, then Option. mIndex advances only for added tags, so they pack
	/// without gaps. Example: Reputation 7, a 4-star baton and a limit of 10 give 7 + 4 = 11 &gt;
	/// 10, so Over_Rep is set and the panel refuses clicks on this slot.
	/// </summary>
	protected override  void CheckStatusTags () {
		if (tagAnimation == null) {
			tagAnimation = gameObject.GetComponent<GUITagStatusAnimation> ();
			if (tagAnimation == null) {
				tagAnimation = gameObject.AddComponent<GUITagStatusAnimation> ();
			}
			
			tagAnimation.InitSet (tagStausSprite, tagStatusLabel);
		}
		
		tagAnimation.Clear ();
		
		var mIndex = 0;

		isInBand = false;
		isOverReputation = false;
		
		if (Value.Decks.Count > 0 && Value.Decks.Contains (SceneLoader.Instance.SelectedDeck)) {
			var mTag = GUITagStatusType.In_Band;
			tagAnimation.tags [mIndex] = mTag;
			tagAnimation.spriteNames [mIndex] = tagAnimation.getTagSpriteName (mTag);
			isInBand = true;
			mIndex ++;
		}
		
		var manager = Singleton<GUIServiceBackgroundManager>.Instance;
		var decksTotal = manager.ReduceReputation != null ? manager.ReduceReputation.Reputation : 0;
		// The limit is the deck panel's fixed cost when one is set, otherwise the player's total
		// reputation.
		var totalReputation = manager.DeckMainPanel.IsFixedCost ? manager.DeckMainPanel.FixedCost : Player.Instance.TotalReputation;
		if (decksTotal + Value.Stars > totalReputation) {
			var mTag = GUITagStatusType.Over_Rep;
			tagAnimation.tags [mIndex] = mTag;
			tagAnimation.spriteNames [mIndex] = tagAnimation.getTagSpriteName (mTag);
			isOverReputation = true;
			mIndex ++;
		}
		
		if (Value.HasFixedOption) {
			
			tagAnimation.BatonOption (Value, optionLabel);
			
			var mTag = GUITagStatusType.Option;
			
			tagAnimation.tags [mIndex] = mTag;
			tagAnimation.spriteNames [mIndex] = tagAnimation.getTagSpriteName (mTag);
			
			mIndex ++;
		} else if (Value.Options.Length > 0) {
			
			tagAnimation.BatonOption (Value, optionLabel);
			
			var mTag = GUITagStatusType.Option;
			
			tagAnimation.tags [mIndex] = mTag;
			tagAnimation.spriteNames [mIndex] = tagAnimation.getTagSpriteName (mTag);
			
			mIndex ++;
		}
		
		#region Animate
		tagAnimation.Play ();
		#endregion
		
	}
	#endregion
	
	/// <summary>
	/// Greys the slot's widgets and pauses the tag animation; CancelSelected restores white and
	/// resumes it.
	/// </summary>
	public void Select () {
		DropItem (true);
		tagAnimation.Stop ();
		isOnSelecting = true;
	}
	
	public void CancelSelected () {
		DropItem (false);
		tagAnimation.Play ();
		isOnSelecting = false;
	}
	
	public void Lock () {
	}
	
	public void UnLocked () {
	}
	
	public bool IsOnSelecting {
		get {
			return isOnSelecting;
		}
	}
	
	public bool IsLocked {
		get {
			return false;
		}
	}
	
	private void DropItem (bool _isDrop) {
		// The widget list is built once on first use and then reused.
		if (mWidgets == null) {
			mWidgets = new UIWidget[] {
				slotSprite,
				profileImage2dSprite,
				tagStatusLabel,
				tagStausSprite,
				typeGenreCircleSprite,
				typeGenreSprite,
				levelLabel
			};
		}
		
		var mColor = _isDrop ? Color.gray : Color.white;
		foreach (var widget in mWidgets) {
			widget.color = mColor;
		}
	}
	
	public TweenScale Scaler {
		get {
			return mScaler;
		}
	}
	
	public bool IsInBand {
		get {
			return isInBand;
		}
	}
	
	public bool IsEmptySlot {
		get {
			return isEmptySlot;
		}
	}
	
	public bool IsOverReputation {
		get {
			return isOverReputation;
		}
	}
}
