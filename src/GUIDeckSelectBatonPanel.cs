/*
 * Builds and runs a scrollable list for picking the baton of the currently selected deck. The list
 * has a leading "none" slot followed by one slot per owned baton, in the saved sort order. Opening
 * loads the batons and builds slots once their sprites arrive, then waits a frame plus a short
 * delay before sliding the panel in and enabling input. Closing slides it out, runs the queued
 * close callbacks and destroys the panel. Slot clicks either clear the deck's baton or open a
 * message box offering select, level-up or cancel, while sorting refills the existing slots
 * between two slide tweens.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public class GUIDeckSelectBatonPanel : GUIBaseFadePanel, GUIIReduceReputation
{
	/// <summary>
	/// Number of leading "none" slots; baton slots start at this index, so the k-th sorted baton
	/// sits in itemSlots[k + EMPTY_SLOT_COUNT].
	/// </summary>
	private const int EMPTY_SLOT_COUNT = 1;
	public TweenPosition mainMover;
	public GUIMoveValue mainMoveVal;
	public GUIMoveValue sortMoveVal;
	public UIGrid mGrid;
	private UIScrollView mScrollView;
	
	public UIPanel view;
	
	public GameObject slotPrefab;
	
	private GUIDeckSelectBatonSlot[] itemSlots;
	
	
	private List<Baton> itemList;
	
	private SpriteProvider<Baton> cacheImage;
	
	private int countItems;
	
	private int mDeck;
	
	/// <summary>
	/// Baton the panel was opened with; its stars are subtracted in Reputation, and choosing the
	/// "none" slot only removes a deck baton when this is set.
	/// </summary>
	private Baton mBaton;
	
	public Action onOpenCardFinished;
	
	public Action<GUIMsgMainTextBox> onSelected;
	
	public Vector3 GetBatonSlotPos (int index) {
		return itemSlots [index].transform.position;
	}
	
	public void SetEnableSortButton (bool status) {
		if (headTitle != null) {
			headTitle.AllowClick (status);
		}
	}
	
	/// <summary>
	/// Enables only the slot at index and disables every other one, e.g. index 2 of 5 leaves slots
	/// 0, 1, 3 and 4 unclickable; an index at or past the length only logs an error and changes
	/// nothing.
	/// </summary>
	public void SetEnableItemSlot (int index, bool status) {
		if (index < itemSlots.Length) {
			for (int i = 0; i < itemSlots.Length; i++) {
				if (i == index) {
					itemSlots [index].AllowClick (status);
				} else {
					itemSlots [i].AllowClick (false);
				}
			}
		} else {
			Debug.LogError ("Index Out Of Range");
		}
	}
	
	/// <summary>
	/// Attaches or detaches the long-press handler on every slot, the "none" slot included.
	/// </summary>
	public void SetEnableItemPress (bool status) {
		foreach (var itemSlot in itemSlots) {
			if (status) {
				itemSlot.onPressed = OpenProfileCard;
			} else {
				itemSlot.onPressed = null;
			}
		}
	}
	
	
	/// <summary>
	/// FadeIn and FadeBack both store the baton and rebuild the whole list through SetValueOnStart.
	/// </summary>
	public void FadeIn (Baton _baton) {
		mBaton = _baton;
		SetValueOnStart ();
	}
	
	public void FadeBack (Baton _baton) {
		mBaton = _baton;
		SetValueOnStart ();
	}
	/// <summary>
	/// Starts closing: blocks input and detaches the header buttons so they cannot fire again. It
	/// then removes the scroll bar object and plays the slide-out tween, whose end calls
	/// OnCloseFinished.
	/// </summary>
	public void FadeOut () {
		AllowClick (false);
		
		if (headTitle != null) {
			headTitle.FadeOut ();
		}
		
		if (btnHeadDisc.onClick != null) {
			btnHeadDisc.onClick = null;
		}
		
		if (btnMainmap.onClick != null) {
			btnMainmap.onClick = null;
		}
		
		
		if (mScrollView != null && mScrollView.verticalScrollBar != null) {
			Destroy (mScrollView.verticalScrollBar.gameObject);
		}
		
		PlayOnTween (false);
	}
	
	/// <summary>
	/// Runs at the end of WaitForDataStreaming, after alpha is restored; shows the header in its
	/// baton mode and starts the slide-in tween, returning the message unchanged.
	/// </summary>
	protected override string FadeIn (string _msg) {
		headTitle.FadeIn (GUIHeadTitleBarMainPanel.PanelType.Baton, false);
		PlayOnTween (true);
		
		return _msg;
	}
	
	/// <summary>
	/// When a deck main panel exists, creates the deck tab panel now but defers its FadeBack to
	/// onInsideCloseFinished, which OnCloseFinished runs after this panel has slid out.
	/// </summary>
	protected override void OnHeadDiscButtonClick () {
		btnHeadDisc.onClick = null;
		if (myManager.DeckMainPanel != null) {
			
			var tempTab = myManager.DeckMainPanel.CreateDeckTabMainPanel ();
			onInsideCloseFinished = () => tempTab.FadeBack (true);
		}
		
		FadeOut ();
	}
	
	/// <summary>
	/// Queues a close of the deck main panel after this panel's own close; if that leaves the deck
	/// panel's onCloseFinished null, the manager returns to the beginning.
	/// </summary>
	protected override void OnMainmapButtonClick () {
		btnMainmap.onClick = null;
		if (myManager.DeckMainPanel != null) {
			onInsideCloseFinished = () => {
				myManager.DeckMainPanel.OnCloseFinished (true);
				if (myManager.DeckMainPanel.onCloseFinished == null) {
					myManager.BackToBeginning ();
				}
			};
		}
		
		FadeOut ();
	}
	
	/// <summary>
	/// this == null is Unity's check for a destroyed object, so a callback that arrives after
	/// Destroy does nothing here. The header, and with it the sort button, is only toggled when
	/// there are batons.
	/// </summary>
	public override void AllowClick (bool _isAllow) {
		if (this == null) {
			return;
		}
		if (countItems > 0) {
			if (headTitle != null) {
				headTitle.AllowClick (_isAllow);
			}
		}
		foreach (var itemSlot in itemSlots) {
			itemSlot.AllowClick (_isAllow);
		}
		if (btnHeadDisc != null) {
			btnHeadDisc.AllowClick (_isAllow);
		}
		
		if (btnMainmap != null) {
			btnMainmap.AllowClick (_isAllow);
		}
	}
	
	/// <summary>
	/// Rebuilds all state from scratch: it reads the selected deck and the full baton list, sizes
	/// itemSlots to countItems + 1 and fills the "none" slot at once. Baton slots are created only
	/// inside the sprite-provider callback. With 3 batons, itemSlots has length 4: index 0 is
	/// "none" and indices 1 to 3 hold the sorted batons.
	/// </summary>
	protected override void SetValueOnStart () {
		base.SetValueOnStart ();
		myManager.ReduceReputation = this;
		// Keeps the panel invisible while slots are built and positioned; WaitForDataStreaming
		// sets alpha back to 1.
		GetComponent<UIPanel> ().alpha = 0f;
		transform.gameObject.SetActive (true);
		
		mDeck = SceneLoader.Instance.SelectedDeck;

		itemList = DataManager.Instance.Inventory.FindAllBatons ();
		
		countItems = itemList.Count;
		
		mScrollView = NGUITools.FindInParents<UIScrollView> (mGrid.gameObject);

		itemSlots = new GUIDeckSelectBatonSlot[countItems + EMPTY_SLOT_COUNT];
		
		#region Add "None" item slot
		for (var i = 0; i < EMPTY_SLOT_COUNT; i++) {
			itemSlots [i] = FunctionBeta.CreatePrefab<GUIDeckSelectBatonSlot> (slotPrefab, mGrid.transform);
			itemSlots [i].name = "1_Baton Item Slot";
			itemSlots [i].SetValueOnBatonSlot (null, null, view);
			itemSlots [i].gameObject.SetActive (true);
			itemSlots [i].onClicked = OnItemSlotClick;
		}
		#endregion
		
		if (countItems > 0) {
			
			#region Create Item Character Slot  
			// Sorted with the saved sort key and the deck, so the list opens in the order last
			// chosen in the sort panel.
			var itemsInitSort = GetInitialSort (itemList);
			
			SpriteProviderFactory.Instance.GetSpriteProvider (itemList, 
				(SpriteProvider<Baton> img) => {
				
				for (var i = EMPTY_SLOT_COUNT; i < itemSlots.Length; i++) {
					itemSlots [i] = FunctionBeta.CreatePrefab<GUIDeckSelectBatonSlot> (slotPrefab, mGrid.transform);
					itemSlots [i].name = (i + 1) + "_Baton Item Slot";
					// Slots beyond the sorted list's length are still created but hidden.
					if ((i - EMPTY_SLOT_COUNT) < itemsInitSort.Count) {
						
						var tempBaton = itemsInitSort [i - EMPTY_SLOT_COUNT];
						itemSlots [i].SetValueOnBatonSlot (tempBaton, img.GetSprite (tempBaton), view);
						itemSlots [i].gameObject.SetActive (true);
						
					} else {
						itemSlots [i].gameObject.SetActive (false);
					}
					
					itemSlots [i].onClicked = OnItemSlotClick;
					itemSlots [i].onPressed = OpenProfileCard;
				}
				mGrid.Reposition ();
				// Kept so a later re-sort can fetch sprites without another provider request.
				cacheImage = img;
				
				transform.gameObject.SetActive (true);
				StartCoroutine (AdjustAnchor ());
			});
			#endregion
		} else {
			mGrid.Reposition ();
			
			transform.gameObject.SetActive (true);
			StartCoroutine (AdjustAnchor ());
		}
	}
	
	/// <summary>
	/// Waits one frame so the grid layout from Reposition takes effect, then starts the delayed
	/// reveal.
	/// </summary>
	IEnumerator AdjustAnchor () {
		yield return new WaitForEndOfFrame ();
		
		StartCoroutine (WaitForDataStreaming (0.135f));
	}
	
	/// <summary>
	/// After the delay, resets the scroll to its start and places the mover at the slide start
	/// before the panel becomes visible, then starts the fade-in.
	/// </summary>
	protected override IEnumerator WaitForDataStreaming (float _time) {
		yield return new WaitForSeconds (_time);
		
		mScrollView.ResetPosition ();
		mainMover.transform.localPosition = mainMoveVal.start;
		GetComponent<UIPanel> ().alpha = 1f;
		
		FadeIn ("edit..01/07/58");
	}
	
	
	/// <summary>
	/// Reads the saved filter from the baton-deck preference key and applies it together with the
	/// deck number.
	/// </summary>
	private List<Baton> GetInitialSort(List<Baton> _input){
		GUISortFilterTypes mSortFilter = FunctionBeta.GetSortFilterType (GUIPlayerPrefKey.Instance.Baton_Deck_Sort_Key);
		return GUISortFunction.GetInitSort (_input, mSortFilter, mDeck);
	}
	
	
	#region TWEEN
	/// <summary>
	/// Fade-in ends in OnStartFinished, which enables input; fade-out ends in OnCloseFinished,
	/// which destroys the panel.
	/// </summary>
	protected override void PlayOnTween (bool _isFadeIn) {
		if (_isFadeIn) {
			PlayMainMoveOnTween (true, OnStartFinished);
		} else {
			PlayMainMoveOnTween (false, OnCloseFinished);
		}
	}

	
	/// <summary>
	/// Reconfigures the shared mainMover for slide-in (start to end) or slide-out (end to start)
	/// with mainMoveVal timings. Earlier finished handlers are cleared first, so only this call's
	/// callback runs.
	/// </summary>
	private void PlayMainMoveOnTween (bool _isFadeIn, Action _callback = null) {
		
		if (mainMover.onFinished.Count > 0) {
			mainMover.onFinished.Clear ();
		}
		
		EventDelegate.Callback nFinished = () => {
			if (_callback != null) {
				_callback.Invoke ();
			}
		};

		if (_isFadeIn) {
			mainMover.enabled = true;
			mainMover.duration = mainMoveVal.durationIn;
			mainMover.delay = mainMoveVal.delayIn;
			mainMover.animationCurve = mainMoveVal.curveIn;
			mainMover.from = mainMoveVal.start;
			mainMover.to = mainMoveVal.end;
			mainMover.ResetToBeginning ();
		} else {
			mainMover.enabled = true;
			mainMover.duration = mainMoveVal.durationOut;
			mainMover.delay = mainMoveVal.delayOut;
			mainMover.animationCurve = mainMoveVal.curveOut;
			mainMover.from = mainMoveVal.end;
			mainMover.to = mainMoveVal.start;
			mainMover.ResetToBeginning ();
		}
        mainMover.AddOnFinished(nFinished);
	}
	
	/// <summary>
	/// Same steps as PlayMainMoveOnTween but with sortMoveVal values; it drives the same mainMover,
	/// so the latest call's callback replaces any pending one.
	/// </summary>
	private void PlaySortedMoveOnTween (bool _isFadeIn, Action _callback = null) {
		
		if (mainMover.onFinished.Count > 0) {
			mainMover.onFinished.Clear ();
		}
		
		EventDelegate.Callback nFinished = () => {
			if (_callback != null) {
				_callback.Invoke ();
			}
		};

		if (_isFadeIn) {
			mainMover.enabled = true;
			mainMover.duration = sortMoveVal.durationIn;
			mainMover.delay = sortMoveVal.delayIn;
			mainMover.animationCurve = sortMoveVal.curveIn;
			mainMover.from = sortMoveVal.start;
			mainMover.to = sortMoveVal.end;
			mainMover.ResetToBeginning ();
		} else {
			mainMover.enabled = true;
			mainMover.duration = sortMoveVal.durationOut;
			mainMover.delay = sortMoveVal.delayOut;
			mainMover.animationCurve = sortMoveVal.curveOut;
			mainMover.from = sortMoveVal.end;
			mainMover.to = sortMoveVal.start;
			mainMover.ResetToBeginning ();
		}
        mainMover.AddOnFinished(nFinished);
	}

	protected override void OnStartFinished () {
		StartCoroutine (FFPS_Finished ());
	}
	
	/// <summary>
	/// Waits a frame after the slide-in, then wires the header buttons, so they cannot be clicked
	/// mid-animation. Drag-scrolling and sorting are only set up when there is at least one baton.
	/// </summary>
	protected override IEnumerator FFPS_Finished () {
		yield return new WaitForEndOfFrame ();
		btnHeadDisc.onClick = OnHeadDiscButtonClick;
		btnMainmap.onClick = OnMainmapButtonClick;
		
		mScrollView.UpdateScrollbars (true);
		
		if (countItems > 0) {
			myManager.AddDragScrollView (mScrollView);
			headTitle.onSortButtonClicked = OnSortButtonClicked;
		}
		
		AllowClick (true);
		
		if (onStartFinished != null) {
			onStartFinished ();
		}
	}
	
	/// <summary>
	/// Runs the external close callback before the one queued by navigation, then destroys the
	/// panel.
	/// </summary>
	protected override void OnCloseFinished () {
		if (onCloseFinished != null) {
			onCloseFinished ();
		}
		if (onInsideCloseFinished != null) {
			onInsideCloseFinished ();
		}
		
		Destroy (gameObject);
	}
	
	#endregion
	
	
	#region *** SLOT event ***
	/// <summary>
	/// Input stays blocked during the slot's scale tween. A slot marked over reputation only gets
	/// input re-enabled and nothing else happens. After the tween, the "none" slot clears the baton
	/// and any other slot opens the info box.
	/// </summary>
	private void OnItemSlotClick (GUIDeckSelectBatonSlot _slot) {
		AllowClick (false);
		
		if (!_slot.IsOverReputation) {
			
			mySound.OkPlaySound (true);
			
			_slot.PlayButtonScaleOnTween (() => {
				
					if (_slot.IsEmptySlot) {
					
						SelectEmptySlot ();
					
					} else { // not empty slot
						
						OpenInfoItemTextbox (_slot);
					}
				});
		} else {
			AllowClick (true);
		}
	}
	
	/// <summary>
	/// Removes the deck's baton only when the panel was opened with one, then leaves through the
	/// back-navigation path.
	/// </summary>
	private void SelectEmptySlot () {
		if (mBaton != null) {
			DataManager.Instance.Inventory.RemoveBatonFromDeck (mDeck);
		}
		
		OnHeadDiscButtonClick ();
	}
	
	/// <summary>
	/// Stores the chosen baton in the deck, then returns to the deck tab.
	/// </summary>
	private void SelectBatonTextbox (Baton _baton) {
		
		DataManager.Instance.Inventory.AddToDeck (mDeck, _baton);
		
		OnHeadDiscButtonClick ();
	}
	#endregion
	
	// method of Press on image
	public void OpenProfileCard (Baton _baton) {
		AllowClick (false);
		mySound.OkPlaySound (true);
		// The full card opens over this panel; when it closes, input returns and
		// onOpenCardFinished is raised.
		GUIFullCardMainPanel _fullcardMainPanel = myManager.CreateFullcard ();
		_fullcardMainPanel.onCloseFinished = () => {
			AllowClick (true);

			if (onOpenCardFinished != null) {
				onOpenCardFinished ();
			}
		};
		_fullcardMainPanel.FadeIn (_baton);
	}
	
	/// <summary>
	/// Opens a message box on this panel's layer. Each choice sets the box's onCloseFinished before
	/// FadeOut, so the action runs only after the box has closed. Select stores the baton, Levelup
	/// opens the level-up panel, and Cancel or an unconfirmed result re-enables input.
	/// </summary>
	private void OpenInfoItemTextbox (GUIDeckSelectBatonSlot _slot) {
		AllowClick (false);
		
		GUIMsgMainTextBox msg = myManager.CreateMessageTextBoxMainPanel ();
		NGUITools.SetLayer (msg.gameObject, gameObject.layer);

        msg.onSelect = (conf, types) => 
        {
            if (conf)
            {
                if (types == GUIDialogButtonType.Select)
                {
                    msg.onCloseFinished = () =>
                    {
                        SelectBatonTextbox(_slot.Value);
                    };
                }
                if (types == GUIDialogButtonType.Levelup)
                {
                    msg.onCloseFinished = () =>
                    {
                        OpenLevelupPanel(_slot.Value, _slot.Image);
                    };
                }
                if (types == GUIDialogButtonType.Cancel)
                {
                    msg.onCloseFinished = () =>
                    {
                        AllowClick(true);
                    };
                }
                msg.FadeOut();
            }
            else
            {
                msg.onCloseFinished = () =>
                {
                    AllowClick(true);
                };
                msg.FadeOut();
            }
        };

        // Hands the box to onSelected once it has finished opening.
        msg.onStartFinished = () =>
        {
            if (onSelected != null)
            {
                onSelected(msg);
            }
        };
        msg.FadeIn (_slot.Value, _slot.Image, (StagePassedSummary)null, mDeck);
	}

	private void OnSortButtonClicked () {
		AllowClick (false);
		
		mySound.OkPlaySound (true);

		// Passes the saved filter, the full baton list and the deck to the sort panel; the result
		// comes back through OnSortedCallback.
		GUISortFilterTypes mSortFilter = FunctionBeta.GetSortFilterType (GUIPlayerPrefKey.Instance.Baton_Deck_Sort_Key);
		
		headTitle.OpenSortPanel (itemList, mSortFilter, OnSortedCallback, mDeck);
	}
	
	/// <summary>
	/// A dismissed sort panel only restores input. A chosen sort slides the list out, refills the
	/// slots and slides it back in, and input returns only at the very end.
	/// </summary>
	private void OnSortedCallback (GUISortResultData _result) {
		
		if (!_result.IsSelectedSort) {
			AllowClick (true);
			return;
		}
		
		PlaySortedMoveOnTween (false,
			() => {
				SetItemsAfterSorted (_result,
				() => {
					
					PlaySortedMoveOnTween (true, () => {
						UnityEngine.Debug.Log ("SortBeta Finished");
						AllowClick (true);
					});
					
				});
		});
	}
	
	/// <summary>
	/// Saves the chosen filter before refilling, because SetValueOnBatonSlot reads this key to
	/// decide what each slot shows.
	/// </summary>
	private void SetItemsAfterSorted (GUISortResultData _result, Action _callback) {
		PlayerPrefs.SetString (GUIPlayerPrefKey.Instance.Baton_Deck_Sort_Key, _result.SortFilter.ToString ());
		SetItemsNewAlinement (_result.Batons);
		
		_callback ();
	}
	
	/// <summary>
	/// Reuses the slots made in SetValueOnStart instead of creating new ones, hiding any beyond the
	/// new list's length. Sprites come from cacheImage, which is set only when there were batons,
	/// the same case in which sorting is wired.
	/// </summary>
	private void SetItemsNewAlinement (List<Baton> _input) {
		for (var i = EMPTY_SLOT_COUNT; i < itemSlots.Length; i++) {
			if ((i - EMPTY_SLOT_COUNT) < _input.Count) {
				
				Baton tempBaton = _input [i - EMPTY_SLOT_COUNT];
				itemSlots [i].SetValueOnBatonSlot (tempBaton, cacheImage.GetSprite (tempBaton), view);
				itemSlots [i].gameObject.SetActive (true);
				
			} else {
				
				itemSlots [i].gameObject.SetActive (false);
			}
		}
		
		mGrid.Reposition ();
		mScrollView.ResetPosition ();
	}

	/// <summary>
	/// Creates the level-up panel now but fades it in only after this panel has closed, passing the
	/// chosen baton, its sprite and the opening baton.
	/// </summary>
	private void OpenLevelupPanel (Baton _baton, Sprite _image) {
		var mPanel = myManager.DeckMainPanel.CreateLevelupPanel ();
		onInsideCloseFinished = () => mPanel.FadeIn (_baton, _image, mBaton);
		
		FadeOut ();
	}
	
	/// <summary>
	/// Star cost of the deck without the opening baton: the stars of every card in the deck plus
	/// the deck's current baton, minus mBaton's stars. E.g. cards of 3 and 4 stars and a 2-star
	/// deck baton, opened with that same baton: 3 + 4 + 2 - 2 = 7. Slots add a candidate's stars to
	/// this to test the limit.
	/// </summary>
	public int Reputation {
		get {
			var repu = 0;
			var inven = DataManager.Instance.Inventory;
			var cList = inven.FindByDeck (mDeck);
			var bt = inven.FindBatonByDeck (mDeck);
			
			foreach (var c in cList) {
				repu += c.Star;
			}
			
			if (bt != null) {
				repu += bt.Stars;
			}
			
			if (mBaton != null) {
				repu -= mBaton.Stars;
			}
			
			return repu;
		}
	}
}
