/*
 * Shows the player's phantom keys as a grid of slots. The panel has two modes: in display mode a
 * click opens an info text box and a press opens a full card, and in sell mode a click toggles the
 * key's selection in a sell panel. SetValueOnStart reads the keys, sorts them by the saved sort
 * key and builds one slot per key once sprites arrive; after a frame and a short wait
 * FadeIn(string) runs, and when its tween ends FFPS_Finished wires the buttons and creates the
 * sell panel. Each dialog opened from here blocks input with AllowClick(false) and restores it in
 * a close callback. Closing ends in OnCloseFinished, which runs the stored callbacks and destroys
 * the panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIInventoryPhantomkeyItemsPanel : GUIBaseFadePanel {
	/// <summary>
	/// Display is the starting mode. Sell is set when the sell panel's Quit movement finishes, and
	/// Display is set again on Cancel, on a confirmed or declined sale, and after selling.
	/// </summary>
	public enum StatusPanel {
		Display,
		Sell
	}
	private StatusPanel statusPanel = StatusPanel.Display;

	/// <summary>
	/// The single position tween shared by PlayMainMoveOnTween and PlayWidgetMoveOnTween; each call
	/// overwrites its settings and finish callbacks.
	/// </summary>
	public TweenPosition widgetMoved;
	public TweenScale noitemScaler;

	public GUIMoveValue mainMoveVal;
	/// <summary>
	/// The x value of start counts as the hidden size of the no-item label; PlayOnTween and
	/// OnSortedCallback compare against it to tell whether the label is showing.
	/// </summary>
	public GUIScaleValue noitemScaleVal;
	public GUIMoveValue widgetVal;
	public GUISlotScrollMoveValue slotVal;
	
	public UIGrid mGrid;
	private UIScrollView mScrollView;
	private UILabel mNoitemLabel;
	public UIPanel mScrollPanel;

	public GameObject slotPrefab;
	/// <summary>
	/// Sized to the key count when the panel is built and never resized; after a sale or a
	/// filtering sort, surplus slots are only deactivated.
	/// </summary>
	private GUIInventoryPhantomkeySlot[] itemSlots;

	public GameObject sellPanelPrefab;
	private GUISellInventoryMainPanel sellPanel;

	public GameObject sacrificePanelPrefab;//Sacrifice Panel

	#region Derived from base Fade panel base class
	
	/// <summary>
	/// The key list as last read, which is handed to the sort panel; ItemsChanged replaces it after
	/// a sale.
	/// </summary>
	private List<PhantomKey> phantomkeyItems;
	private SpriteProvider<PhantomKey> cacheImages;
	/// <summary>
	/// Gates most branches below: at zero, itemSlots, mScrollView and the sell panel are never set
	/// up.
	/// </summary>
	private int countItems = 0;
	#endregion

	#region Public

	/// <summary>
	/// Raised with the info text box once that box has finished fading in.
	/// </summary>
	public Action<GUIMsgMainTextBox> onSelected;
	#endregion

	#region Private

	

	/// <summary>
	/// The index must lie within itemSlots, and the slots exist only after the sprite callback in
	/// SetValueOnStart has run.
	/// </summary>
	public Vector3 GetPhantomkeyItemSlot(int index) {
		return itemSlots[index].transform.position;
	}

	public void SetEnableSellPanle(bool status) {
		if (sellPanel != null)
			sellPanel.AllowClick(status);
	}

	public void SetEnableSortButton(bool status) {
		if(headTitle != null)
			headTitle.AllowClick(status);
	}

	/// <summary>
	/// Enables the slot at index, disables every other slot, and leaves the rest of the panel as it
	/// is. An index at or past the slot count only logs an error.
	/// </summary>
	public void SetEnableItemSlot(int index ,bool status) {
		if (index < itemSlots.Length) {
			for (int i = 0; i < itemSlots.Length; i++) {
				if (i == index) {
					itemSlots[index].AllowClick(status);
				}
				else {
					itemSlots[i].AllowClick(false);
				}
			}
		}
		else {
			Debug.LogError("Index Out Of Range");
		}
	}

	/// <summary>
	/// Switches long-press on every slot between opening the full card and doing nothing.
	/// </summary>
	public void SetEnableItemPress(bool status) {
		foreach (GUIInventoryPhantomkeySlot slot in itemSlots) {
			if (status)
				slot.onPressed = new Action<PhantomKey>(OpenProfileCard);
			else
				slot.onPressed = null;
		}
	}

	/// <summary>
	/// Both entry points rebuild the panel from the inventory through SetValueOnStart.
	/// </summary>
	public void FadeIn() {
		SetValueOnStart();
	}

	public void FadeBack() {
		SetValueOnStart();
	}

	/// <summary>
	/// Blocks input first, then starts the out tween, whose end runs OnCloseFinished and destroys
	/// the panel. Clearing the two button handlers keeps them from firing again while the panel
	/// closes.
	/// </summary>
	public void FadeOut() {
		AllowClick(false);
		PlayOnTween(false);

		if (headTitle != null) {
			headTitle.FadeOut();
		}

		if (sellPanel != null) {
			sellPanel.FadeOut();
		}

		if (btnHeadDisc.onClick != null) {
			btnHeadDisc.onClick = null;
		}

		if (btnMainmap.onClick != null) {
			btnMainmap.onClick = null;
		}

		if (mScrollView != null && mScrollView.verticalScrollBar != null) {
			Destroy(mScrollView.verticalScrollBar.gameObject);
		}
		InventoryFactory.Instance.Get().UnmarkNewPhantomKeys ();
	}
	/// <summary>
	/// The grid was kept inactive while the slots were being created. It is switched on here so
	/// Reposition and ResetPosition lay out the now-active slots. The message is returned
	/// unchanged.
	/// </summary>
	protected override string FadeIn(string _msg) {
		headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Phantomkey, false);
		if (countItems > 0) {
			mGrid.gameObject.SetActive(true);
			mGrid.Reposition();
			mScrollView.ResetPosition();
		}

		PlayOnTween(true);

		return _msg;
	}
	/// <summary>
	/// The handler is cleared before anything else so a second click does nothing. The main menu is
	/// created now but only faded back in after this panel has closed, through
	/// onInsideCloseFinished.
	/// </summary>
	protected override void OnHeadDiscButtonClick() {
		btnHeadDisc.onClick = null;

		if (myManager.InventoryMainPanel != null) {
			var menu = myManager.InventoryMainPanel.CreateMainMenu();
			NGUITools.SetLayer(menu.gameObject, gameObject.layer);
			onInsideCloseFinished = () => { menu.FadeBack(); };
		}

		//Process
		FadeOut();
	}
	/// <summary>
	/// Clears the handler against repeat clicks; the inventory main panel's close runs only after
	/// this panel's own close tween ends.
	/// </summary>
	protected override void OnMainmapButtonClick() {
		btnMainmap.onClick = null;

		//Process
		if (myManager.InventoryMainPanel != null) {
			onInsideCloseFinished = () => { myManager.InventoryMainPanel.OnCloseFinished(true); };
		}
		FadeOut();
	}
	/// <summary>
	/// A destroyed Unity object compares equal to null, so calls that arrive after Destroy return
	/// here. Slots and the sort button are touched only when countItems &gt; 0, because itemSlots
	/// is unset otherwise.
	/// </summary>
	public override void AllowClick(bool _isAllow) {
		if (this == null) {
			return;
		}
		if (countItems > 0) {
			foreach (GUIInventoryPhantomkeySlot slot in itemSlots) {
				slot.AllowClick(_isAllow);
			}

			if (headTitle != null)
				headTitle.AllowClick(_isAllow);
		}

		if (btnHeadDisc != null)
			btnHeadDisc.AllowClick(_isAllow);

		if (btnMainmap != null)
			btnMainmap.AllowClick(_isAllow);

		if (sellPanel != null)
			sellPanel.AllowClick(_isAllow);
	}
	protected override void SetValueOnStart() {
		base.SetValueOnStart();

		// Resets the no-item label to its hidden size before any tween can grow it.
		noitemScaler.transform.localScale = noitemScaleVal.start;

		phantomkeyItems = DataManager.Instance.Inventory.FindAllPhantomKeys();
		countItems = phantomkeyItems.Count;

		if (countItems > 0) {
			
			mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);

			itemSlots = new GUIInventoryPhantomkeySlot[phantomkeyItems.Count];

			List<PhantomKey> itemsInitSort = GetInitialSort(phantomkeyItems);
			// The saved filter can leave no keys even when the inventory has some; the filtered
			// no-item text is then shown and every slot is created inactive.
			if(itemsInitSort.Count <= 0) {
				GUISortFilterTypes type = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Phantomkey_Inventory_Sort_Key);
				NoitemSetText(type);
			}

			// Slot creation waits for the sprite provider. Only the first itemsInitSort.Count
			// slots are filled and shown, and all slots get click and press handlers so later
			// refills can reuse them.
			SpriteProviderFactory.Instance.GetSpriteProvider(phantomkeyItems, (img) => {
				for (int i = 0; i < itemSlots.Length; i++) {
					itemSlots[i] = FunctionBeta.CreatePrefab<GUIInventoryPhantomkeySlot>(slotPrefab, mGrid.transform);
					itemSlots[i].name = (i+1) + "_Phantomkey Item Slot";

					if (i < itemsInitSort.Count) {
						itemSlots[i].SetValueOnPhantomkeySlot(itemsInitSort[i],img.GetSprite(itemsInitSort[i]),mScrollPanel);	
						itemSlots[i].gameObject.SetActive(true);
					}
					else {
						itemSlots[i].gameObject.SetActive(false);
					}

					itemSlots[i].onClicked = new Action<GUIInventoryPhantomkeySlot>(OnPhantomkeyItemClick);
					itemSlots[i].onPressed = new Action<PhantomKey>(OpenProfileCard);
				}

				// Kept inactive until FadeIn(string) switches it on; the provider is cached for
				// later refills.
				mGrid.gameObject.SetActive(false);
				cacheImages = img;
				this.transform.gameObject.SetActive(true);
				StartCoroutine(AdjustAnchor());
			});
		}
		else {
			// With no keys there is no grid or scroll view, only the plain no-item text, and the
			// fade-in follows after the same short wait.
			NoitemSetText(null);
			this.transform.gameObject.SetActive(true);
			StartCoroutine(WaitForDataStreaming(0.135f));
		}
	}
	/// <summary>
	/// Waits one frame and then the same 0.135 s wait used by the empty path before fading in.
	/// </summary>
	private IEnumerator AdjustAnchor () {
		yield return new WaitForEndOfFrame();
		StartCoroutine(WaitForDataStreaming(0.135f));
	}
	protected override IEnumerator WaitForDataStreaming(float _time) {
		yield return new WaitForSeconds(_time);
		FadeIn("edit..26/06/58");
	}
	private List<PhantomKey> GetInitialSort(List<PhantomKey> _input) {
		// Reads the stored sort key, which SetItemsAfterSorted writes, so the panel reopens with
		// the last chosen sort.
		GUISortFilterTypes fil = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Phantomkey_Inventory_Sort_Key);
		return GUISortFunction.GetInitSort(_input, fil, 0);
	}
	/// <summary>
	/// A null filter gives the plain no-item text and any filter value gives the sorted-filter
	/// text, both wrapped in quotes. The label is looked up once, and a non-null mNoitemLabel also
	/// tells PlayOnTween that there is a label to animate.
	/// </summary>
	private void NoitemSetText(System.Nullable<GUISortFilterTypes> _filter) {
		if (mNoitemLabel == null) {
			mNoitemLabel = noitemScaler.GetComponent<UILabel>();
		}

		if (_filter == null) {
			mNoitemLabel.text = "\"" + Localization.Get(LocalizeRuntimeMenu.Instance.no_item) + "\"";
		}
		else {
			mNoitemLabel.text = "\"" + Localization.Get(LocalizeRuntimeMenu.Instance.no_item_by_sort) + "\"";
		}
	}
	/// <summary>
	/// On fade-in the main move ends in OnStartFinished. On fade-out it ends in OnCloseFinished,
	/// and the label shrinks back only if it is wider than its start size, meaning it was shown.
	/// </summary>
	protected override void PlayOnTween(bool _isFadeIn) {
		if (_isFadeIn) {
			//Animation noitem starting if having noitem
			if (mNoitemLabel != null) {
				PlayNoitemScaleOnTween(true);
			}

			PlayMainMoveOnTween(true, OnStartFinished);
		}
		else {
			//Animation noitem closing if having noitem
			PlayMainMoveOnTween(false,OnCloseFinished);

			if (mNoitemLabel != null) {
				if (noitemScaler.transform.localScale.x > noitemScaleVal.start.x) {
					PlayNoitemScaleOnTween(false);
				}
			}
		}
	}
	/// <summary>
	/// Clearing onFinished first stops callbacks from earlier runs from firing when this tween
	/// ends. Fade-in moves from start to end and fade-out from end to start, each with its own
	/// duration, delay and curve.
	/// </summary>
	private void PlayMainMoveOnTween(bool _isFadeIn, Action _callback = null) {			
		if (widgetMoved.onFinished.Count > 0) {
			widgetMoved.onFinished.Clear();
		}
		EventDelegate.Callback onFinish = () => {
			if (_callback != null) {
				_callback();
			}
		};
		if (_isFadeIn) {
			widgetMoved.enabled = true;
			widgetMoved.duration = mainMoveVal.durationIn;
			widgetMoved.delay = mainMoveVal.delayIn;
			widgetMoved.animationCurve = mainMoveVal.curveIn;
			widgetMoved.from = mainMoveVal.start;
			widgetMoved.to = mainMoveVal.end;
			widgetMoved.ResetToBeginning();
		}
		else {
			widgetMoved.enabled = true;
			widgetMoved.duration = mainMoveVal.durationOut;
			widgetMoved.delay = mainMoveVal.delayOut;
			widgetMoved.animationCurve = mainMoveVal.curveOut;
			widgetMoved.from = mainMoveVal.end;
			widgetMoved.to = mainMoveVal.start;
			widgetMoved.ResetToBeginning();
		}
		widgetMoved.AddOnFinished(onFinish);
	}
	/// <summary>
	/// Drives the same tween with widgetVal values; sorting uses it to slide the content out and
	/// back in.
	/// </summary>
	private void PlayWidgetMoveOnTween(bool _isFadeIn, Action _callback = null) {
		if (widgetMoved.onFinished.Count > 0) {
			widgetMoved.onFinished.Clear();
		}
		EventDelegate.Callback onFinish = () => {
			if (_callback != null) {
				_callback();
			}
		};
		if (_isFadeIn) {
			widgetMoved.enabled = true;
			widgetMoved.duration = widgetVal.durationIn;
			widgetMoved.delay = widgetVal.delayIn;
			widgetMoved.animationCurve = widgetVal.curveIn;
			widgetMoved.from = widgetVal.start;
			widgetMoved.to = widgetVal.end;
			widgetMoved.ResetToBeginning();
		}
		else {
			widgetMoved.enabled = true;
			widgetMoved.duration = widgetVal.durationOut;
			widgetMoved.delay = widgetVal.delayOut;
			widgetMoved.animationCurve = widgetVal.curveOut;
			widgetMoved.from = widgetVal.end;
			widgetMoved.to = widgetVal.start;
			widgetMoved.ResetToBeginning();
		}
		widgetMoved.AddOnFinished(onFinish);
	}
	/// <summary>
	/// Same in/out scheme for the no-item label's scale tween.
	/// </summary>
	private void PlayNoitemScaleOnTween(bool _isFadeIn, Action _callback = null) {
		if (noitemScaler.onFinished.Count > 0) {
			noitemScaler.onFinished.Clear();
		}
		EventDelegate.Callback onFinish = () => {
			if (_callback != null) {
				_callback();
			}
		};
		if (_isFadeIn) {
			//Animation noitem starting
			noitemScaler.enabled = true;
			noitemScaler.duration = noitemScaleVal.durationIn;
			noitemScaler.delay = noitemScaleVal.delayIn;
			noitemScaler.animationCurve = noitemScaleVal.curveIn;
			noitemScaler.from = noitemScaleVal.start;
			noitemScaler.to = noitemScaleVal.end;
			noitemScaler.ResetToBeginning();
		}
		else {
			//Animation noitem closing
			noitemScaler.enabled = true;
			noitemScaler.duration = noitemScaleVal.durationOut;
			noitemScaler.delay = noitemScaleVal.delayOut;
			noitemScaler.animationCurve = noitemScaleVal.curveOut;
			noitemScaler.from = noitemScaleVal.end;
			noitemScaler.to = noitemScaleVal.start;
			noitemScaler.ResetToBeginning();
		}
		noitemScaler.AddOnFinished(onFinish);
	}
	protected override void OnStartFinished() {
		StartCoroutine(FFPS_Finished());
	}
	/// <summary>
	/// Buttons are bound only after the in tween and one more frame, so they cannot fire during the
	/// animation. With keys, the sell panel is created beside this panel, and when its own fade-in
	/// ends, input is enabled and onStartFinished is raised; without keys this happens at once.
	/// </summary>
	protected override IEnumerator FFPS_Finished() {
		yield return new WaitForEndOfFrame();
		btnHeadDisc.onClick = OnHeadDiscButtonClick;
		btnMainmap.onClick = OnMainmapButtonClick;
		if (countItems > 0) {
			mScrollView.UpdateScrollbars(true);
			myManager.AddDragScrollView(mScrollView);

			//Init object sell panel
			sellPanel = FunctionBeta.CreatePrefab<GUISellInventoryMainPanel>(sellPanelPrefab, transform.parent);
			NGUITools.SetLayer(sellPanel.gameObject, gameObject.layer);

			sellPanel.onStartFinished = () => {
				AllowClick(true);
				if(onStartFinished != null) {
					onStartFinished();
				}
			};
			sellPanel.FadeIn();
			sellPanel.onClicked = new Action<GUISellInventoryMainPanel.ProcessType>(OnSellPanelClick);

			headTitle.onSortButtonClicked = OnSortButtonClicked;

		}
		else {
			AllowClick(true);
			if(onStartFinished != null) {
				onStartFinished();
			}
		}
	}
	/// <summary>
	/// Runs the outer callback, then the inner one that opens a follow-up panel, and only then
	/// destroys this panel.
	/// </summary>
	protected override void OnCloseFinished() {
		if (onCloseFinished != null) {
			onCloseFinished();
		}

		if (onInsideCloseFinished != null) {
			onInsideCloseFinished();
		}
		Destroy(gameObject);
	}
	#region Event Listener
	/// <summary>
	/// Input stays blocked until the slot's scale animation ends. In sell mode, bookmarked slots
	/// and IsInBand slots cannot be sold, and clicking them only restores input; other slots toggle
	/// between selected and unselected, with the sell panel's list kept in step. The confirm
	/// handler is reassigned on each toggle.
	/// </summary>
	private void OnPhantomkeyItemClick(GUIInventoryPhantomkeySlot _slot) {
		AllowClick(false);

		// DISPLAY CASE CLICK SLOT
		if (statusPanel == StatusPanel.Display) {
			mySound.OkPlaySound();
			_slot.PlayButtonScaleOnTween( () => {
				OpenInfoItemTextbox(_slot);
			});
		}

		// SELL CASE CLICK SLOT CONFIRM PANEL
		if (statusPanel == StatusPanel.Sell) {

			if (!_slot.Value.IsBookmark && !_slot.IsInBand) {
				_slot.PlayButtonScaleOnTween( () => {
					if (_slot.IsOnSelecting) {
						mySound.CancelPlaySound();
						_slot.CancelSelected();
						sellPanel.RemoveToSell(_slot.Value);
					}
					else {
						mySound.OkPlaySound();
						_slot.Select();
						sellPanel.AddToSell(_slot.Value);
					}

					AllowClick(true);
					sellPanel.onPhantomkeySellConfirm = new Action<bool,List<PhantomKey>>(OnSellPanelConfirm);
				});
			}
			else{
				AllowClick(true);
			}
		}
	}
	/// <summary>
	/// Input comes back only when the full card has closed.
	/// </summary>
	public void OpenProfileCard(PhantomKey _phantomkey) {
		AllowClick(false);
		mySound.OkPlaySound();
		var fullcard = myManager.CreateFullcard();
		fullcard.onCloseFinished = () => {
			AllowClick(true);
		};
		fullcard.FadeIn(_phantomkey);
	}
	/// <summary>
	/// Bookmark locks the Sell button. UnBookmark unlocks it unless the slot IsInBand. Sell and
	/// Consume open their next step from the dialog's close callback. Cancel or a refused dialog
	/// copies the dialog's bookmark state to the slot and flushes the inventory before restoring
	/// input.
	/// </summary>
	private void OpenInfoItemTextbox(GUIInventoryPhantomkeySlot _slot) {
		AllowClick(false);
		GUIMsgMainTextBox msg = myManager.CreateMessageTextBoxMainPanel();
		NGUITools.SetLayer(msg.gameObject, gameObject.layer);
		msg.onStartFinished = () => {
			if(onSelected != null) {
				onSelected(msg);
			}
		};
		msg.FadeIn(_slot.Value, _slot.Image, null);
		
		msg.onSelect = (conf, types) => {
			if (conf) {
				if (types == GUIDialogButtonType.Bookmark) {
					msg.LockButton(GUIDialogButtonType.Sell);
					msg.AllowClick(true);
				}

				if (types == GUIDialogButtonType.UnBookmark) {
					if(!_slot.IsInBand)
						msg.UnlockButton(GUIDialogButtonType.Sell);
					msg.AllowClick(true);
				}

				if (types == GUIDialogButtonType.Sell) {
					msg.FadeOut();
					msg.onCloseFinished = () => {
						OpenSellConfirmTextbox(_slot.Value);
					};
				}

				if (types == GUIDialogButtonType.Consume) {
					msg.FadeOut();
					msg.onCloseFinished = () => {
						OpenSacrificePanel(_slot.Value,_slot.Image);
					};
				}

				if (types == GUIDialogButtonType.Cancel) {
					msg.FadeOut();
					msg.onCloseFinished = () => {
						_slot.IsBookmark = msg.IsBookmark;

						DataManager.Instance.Inventory.Flush();
						AllowClick(true);
					};
				}

			}
			else{
				msg.FadeOut();
				msg.onCloseFinished= () => {

					_slot.IsBookmark = msg.IsBookmark;

					DataManager.Instance.Inventory.Flush();

					AllowClick(true);
				};
			}
		};
	}
	/// <summary>
	/// The sacrifice panel is created now but fades in only from onInsideCloseFinished, after this
	/// panel has closed and been destroyed.
	/// </summary>
	private void OpenSacrificePanel(PhantomKey _phantomkey, Sprite _image) {
		AllowClick(false);
		GUISacrificePhantomkeyMainPanel sacrificePhantomkeyMainPanel = myManager.InventoryMainPanel.CreateInventorySacrificePhantomPanel();
		NGUITools.SetLayer(sacrificePhantomkeyMainPanel.gameObject, gameObject.layer);

		onInsideCloseFinished = () => {
			sacrificePhantomkeyMainPanel.FadeIn(_phantomkey, _image);
		};
		FadeOut();
	}
	private void OpenSellConfirmTextbox(PhantomKey _phantomkey) {
		AllowClick(false);
		GUIMsgMainTextBox msg = myManager.CreateMessageTextBoxMainPanel();
		NGUITools.SetLayer(msg.gameObject, gameObject.layer);
		// Ok sells this one key after the box has closed, and input returns when the sale
		// succeeds. Cancel closes the box and restores input.
		msg.FadeIn(_phantomkey, GUIAlertType.Sell);
		
		msg.onSelect = (conf, types) => {
			if (conf) {
				if (types == GUIDialogButtonType.Ok) {
					msg.FadeOut();
					msg.onCloseFinished = () => {
						OnSellCallback(_phantomkey, () =>{
							AllowClick(true);
						});
					};
				}
				if (types == GUIDialogButtonType.Cancel) {
					msg.FadeOut();
					msg.onCloseFinished = () => {
						AllowClick(true);
					};
				}
			}
			else {
				msg.onCloseFinished= () => {
					AllowClick(true);
				};
			}
		};
	}
	/// <summary>
	/// The sell panel's Cancel turns the mode to Display, and its Quit turns it to Sell. The mode
	/// changes only when the panel's button movement ends.
	/// </summary>
	private void OnSellPanelClick(GUISellInventoryMainPanel.ProcessType _type) {
		AllowClick(false);
		if (_type == GUISellInventoryMainPanel.ProcessType.Cancel) {
			sellPanel.onButtonMoveFinished = () => {
				statusPanel = StatusPanel.Display;
				AllowClick(true);
			};
		}
		if (_type == GUISellInventoryMainPanel.ProcessType.Quit) {
			sellPanel.onButtonMoveFinished = () => {
				statusPanel = StatusPanel.Sell;
				AllowClick(true);
			};
		}
	}
	/// <summary>
	/// Both paths end the same way: once the sell panel's button movement finishes, the mode
	/// returns to Display, every selection is cleared and input is restored. On confirm the sale
	/// must succeed first, and ResetToBeginning starts the movement.
	/// </summary>
	private void OnSellPanelConfirm(bool _isConfirm,List<PhantomKey> _phantomkey) {
		AllowClick(false);
		if (_isConfirm) {
			OnSellCallback(_phantomkey, () => {
				
				sellPanel.onButtonMoveFinished = () => {
					statusPanel = StatusPanel.Display;
					CancelItemsSell();
					AllowClick(true);
				};
				sellPanel.ResetToBeginning();

			});
		}
		else if(!_isConfirm){
			sellPanel.onButtonMoveFinished = () => {
				statusPanel = StatusPanel.Display;
				CancelItemsSell();
				AllowClick(true);
			};
		}
	}
	/// <summary>
	/// Wraps a single key in a one-item list for the list overload.
	/// </summary>
	private void OnSellCallback(PhantomKey _sell, Action _callback) {
		var listSell = new List<PhantomKey> (){_sell};
		OnSellCallback(listSell, _callback);
	}
	/// <summary>
	/// On error a popup shows the error as its header; OK retries with the same list and callback,
	/// and Cancel restores input without running the callback. On success the inventory is read
	/// again, the slots are refilled in the saved sort order, selections are cleared and the counts
	/// updated, and only then does the callback run.
	/// </summary>
	private void OnSellCallback(List<PhantomKey> _sell, Action _callback) {
		myManager.SellItems(_sell, (error, coin) => {
			if (error != null) {
				PopupWindow msgPop = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL);
				msgPop.HeaderLabel = error;
				msgPop.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
				msgPop.onSelected = (ok) => {
					msgPop.onClosed = () => {
						if (ok) {
							OnSellCallback(_sell, _callback);
						}
						else {
							AllowClick(true);
						}
					};
				};
			}
			else {
				List<PhantomKey> newList = DataManager.Instance.Inventory.FindAllPhantomKeys();
				List<PhantomKey> itemsInitSort = GetInitialSort(newList);
				SetItemsNewAlinement(itemsInitSort);
				CancelItemsSell();
				ItemsChanged(newList);

				_callback();
			}
		}, true);
	}
	private void OnSortButtonClicked() {
		AllowClick(false);

		mySound.OkPlaySound();

		GUISortFilterTypes typesSort = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Phantomkey_Inventory_Sort_Key);
		// Hands the current key list and the saved sort type to the sort panel, which answers
		// through OnSortedCallback.
		headTitle.OpenSortPanel(phantomkeyItems, typesSort, OnSortedCallback, 0);
	}
	/// <summary>
	/// Without a new sort, input simply returns. With one, a visible no-item label shrinks, the
	/// content slides out, the slots are refilled, the content slides back in, and only then does
	/// input return.
	/// </summary>
	private void OnSortedCallback(GUISortResultData _result) {
		if (!_result.IsSelectedSort) {
			AllowClick(true);
		}
		else {
			if(mNoitemLabel != null) {
				if(noitemScaler.transform.localScale.x > noitemScaleVal.start.x) {
					PlayNoitemScaleOnTween(false);
				}
			}
			
			PlayWidgetMoveOnTween(false, () => {
				SetItemsAfterSorted(_result, () => {
					PlayWidgetMoveOnTween(true, () => {
						Debug.Log("SortBeta Finished");
						AllowClick(true);
					});
				});
			});
		}
	}
	private void SetItemsAfterSorted(GUISortResultData _result, Action _callback) {
		// Stores the filter as text under the key that GetInitialSort reads. A non-empty result in
		// sell mode drops every selection on both the slots and the sell panel. An empty result
		// shows and grows the filtered no-item text.
		PlayerPrefs.SetString(GUIPlayerPrefKey.Instance.Phantomkey_Inventory_Sort_Key, _result.SortFilter.ToString());

		if (_result.Phantomkeys.Count > 0) {
			if (statusPanel == StatusPanel.Sell) {
				CancelItemsSell();
				sellPanel.CancelItemsSell();
			}
		}
		else {
			NoitemSetText(_result.SortFilter);
			PlayNoitemScaleOnTween(true);
		}
		SetItemsNewAlinement(_result.Phantomkeys);
		_callback();
	}
	/// <summary>
	/// Reuses the existing slots instead of creating new ones, with sprites from the cached
	/// provider. For example, with 5 slots and 3 keys, slots 0 to 2 are filled and shown and slots
	/// 3 and 4 are hidden.
	/// </summary>
	private void SetItemsNewAlinement(List<PhantomKey> _input) {
		for (int i = 0; i < itemSlots.Length; i++) {
			if (i < _input.Count) {
				itemSlots[i].SetValueOnPhantomkeySlot(_input[i],cacheImages.GetSprite(_input[i]),mScrollPanel);	
				itemSlots[i].gameObject.SetActive(true);	
			}
			else {
				itemSlots[i].gameObject.SetActive(false);
			}	
		}
		mGrid.Reposition();
		mScrollView.ResetPosition();
	}
	/// <summary>
	/// Clears the selection mark only on the slots; the sell panel's own list is cleared
	/// separately.
	/// </summary>
	private void CancelItemsSell() {
		foreach (GUIInventoryPhantomkeySlot slot in itemSlots) {
			if (slot.IsOnSelecting) {
				slot.CancelSelected();
			}
		}
	}
	/// <summary>
	/// At zero keys the sort button handler is removed, and countItems = 0 also makes AllowClick
	/// skip the slots and the sort button from then on.
	/// </summary>
	private void ItemsChanged(List<PhantomKey> _newItem) {
		countItems = _newItem.Count;

		if (countItems <= 0) {
			headTitle.onSortButtonClicked = null;
		}

		phantomkeyItems = null;
		phantomkeyItems = _newItem;
	}
	#endregion

	#endregion
}
