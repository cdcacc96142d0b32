/*
 * Shows the player's batons as a scrollable grid of slots and runs the display, sell, sort,
 * profile and level-up flows started from them. FadeIn or FadeBack reloads the batons from the
 * inventory and builds one slot per baton once sprites arrive. It then waits a frame, a short
 * delay and the entry tween before it enables buttons, the sell panel and clicks. statusPanel
 * decides whether a slot click opens an info dialog or toggles the baton for selling. Each action
 * turns clicks off first and turns them back on from the callback that ends it. FadeOut plays the
 * exit tween, whose finish runs onInsideCloseFinished, destroys the panel and then calls
 * onCloseFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIInventoryBatonItemsPanel : GUIBaseFadePanel 
{
	public enum StatusPanel		{ Display, Sell }
	/// <summary>
	/// Display makes a slot click open the info dialog, and Sell makes it toggle the baton in the
	/// sell list. The field starts as Display, the enum's default.
	/// </summary>
	private StatusPanel statusPanel;

	public TweenPosition widgetMoved;
	public TweenScale noitemScaler;
	public GUIMoveValue mainMoveVal;
	public GUIScaleValue noitemScaleVal;
	public GUIMoveValue widgetVal;
	public GUISlotScrollMoveValue slotVal;
	
	public UIGrid       mGrid;
	private UIScrollView mScrollView;
	private UILabel mNoitemLabel;
	public  UIPanel	 mScrollPanel;
	public  GameObject    slotPrefab;
	
	/// <summary>
	/// One slot per baton found at load. The length then stays fixed, so later lists fill the first
	/// slots and deactivate the rest. It stays null when the load finds no batons.
	/// </summary>
	private GUIInventoryBatonSlot[] itemSlots;
	
	public  GameObject	  sellPanelPrefab;
	private GUISellInventoryMainPanel sellPanel;
	
	public  GameObject    levelupPanelPrefab;
	
	private List<Baton> batonItems;
	/// <summary>
	/// Sprite source kept from the load callback and reused when slots are refilled after sorting
	/// or selling.
	/// </summary>
	private SpriteProvider<Baton> cacheImages;
	/// <summary>
	/// Mirrors batonItems.Count. At zero, AllowClick skips the slots and head title, and
	/// FFPS_Finished creates no sell panel.
	/// </summary>
	private int  countItems;
	/// <summary>
	/// Receives the info dialog before it fades in.
	/// </summary>
	public Action<GUIMsgMainTextBox> onSelectBaton;
	
	/// <summary>
	/// World position of a slot; itemSlots exists only when batons were found at load.
	/// </summary>
	public Vector3 GetBatonItemSlotPos(int index)
	{
		return itemSlots[index].transform.position;
	}

	public void SetEnableSellBtn(bool status)
	{
		if(sellPanel != null)
		{
			sellPanel.AllowClick(status);
		}
	}
	
	public void SetEnableSortButton(bool status)
	{
		if(headTitle != null)
		{
			headTitle.AllowClick(status);
		}
	}
	
	/// <summary>
	/// Sets the slot at index and turns every other slot's clicks off. For example, index 2 of 5
	/// leaves slots 0, 1, 3 and 4 unclickable. An index at or past the length only logs an error.
	/// </summary>
	public void SetEnableItemSlot(int index, bool status)
	{
		if(index < itemSlots.Length)
		{
			for(int i = 0; i < itemSlots.Length; i++)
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
	
	public void SetEnableAllItemSlots(bool status)
	{
		foreach(GUIInventoryBatonSlot _slot in itemSlots)
		{
			_slot.AllowClick(status);
		}
	}
	
	/// <summary>
	/// True rebinds the long-press handler to OpenProfile; false removes it, so pressing a slot
	/// does nothing.
	/// </summary>
	public void SetEnableItemPress(bool status)
	{
		foreach(GUIInventoryBatonSlot _slot in itemSlots)
		{
			if(status)
			{
				_slot.onPressed = OpenProfile;
			} 
			else 
			{
				_slot.onPressed = null;
			}
		}
	}
	
	/// <summary>
	/// Both entry points reload batons and rebuild slots; the visible entry happens later through
	/// the protected FadeIn(string).
	/// </summary>
	public void FadeIn()
	{
		SetValueOnStart();
	}
	
	public void FadeBack()
	{
		SetValueOnStart();
	}
	
	/// <summary>
	/// Clicks go off and the exit tween starts, and that tween's end leads to OnCloseFinished. The
	/// child panels fade, the scrollbar is destroyed and the button handlers are cleared. New
	/// markers on batons are cleared on every exit.
	/// </summary>
	public void FadeOut()
	{
		AllowClick(false);
		
		PlayOnTween(false);
		
		if(headTitle != null)
		{
			headTitle.FadeOut();
		}
		
		if(sellPanel != null)
		{
			sellPanel.FadeOut();
		}
		
		if(mScrollView != null && mScrollView.verticalScrollBar != null)
		{
			Destroy(mScrollView.verticalScrollBar.gameObject);
		}
		
		btnHeadDisc.onClick = null;
		btnMainmap.onClick 	= null;
		
		InventoryFactory.Instance.Get().UnmarkNewBatons();
	}

	/// <summary>
	/// Runs from WaitForDataStreaming once slots exist. The grid, hidden while slots were built, is
	/// shown and laid out, and the scroll view is reset before the entry tween.
	/// </summary>
	protected override string FadeIn (string _msg) 
	{
		headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Baton, false);

		if(countItems > 0)
		{
			mGrid.gameObject.SetActive(true);
			mGrid.Reposition();
			mScrollView.ResetPosition();
		}
		
		PlayOnTween(true);
		return _msg;
	}

	/// <summary>
	/// Back creates the main menu now and defers its FadeBack until this panel has finished
	/// closing.
	/// </summary>
	protected override void OnHeadDiscButtonClick ()
	{
		btnHeadDisc.onClick = null;
		
		//back
		if(myManager.InventoryMainPanel != null)
		{
			GUIInventoryMainmenuPanel panel = myManager.InventoryMainPanel.CreateMainMenu();
			onInsideCloseFinished = () => { panel.FadeBack(); };
		}
		
		FadeOut ();
	}

	/// <summary>
	/// Exit tells the inventory main panel to close once this panel's close finishes.
	/// </summary>
	protected override void OnMainmapButtonClick ()
	{
		btnMainmap.onClick = null;
		
		//cancel
		if(myManager.InventoryMainPanel != null)
		{
			onInsideCloseFinished = delegate { myManager.InventoryMainPanel.OnCloseFinished (true); };
		}
		
		FadeOut ();
	}

	public override void AllowClick (bool _isAllow)
	{
		// Unity's == reports a destroyed object as null, so callbacks that arrive after Destroy do
		// nothing.
		if (this == null) 
			return;

		// Slots and head title are touched only while batons exist, since itemSlots is allocated
		// only when the load found some.
		if(countItems > 0)
		{
			foreach (GUIInventoryBatonSlot _slot in itemSlots) 
			{
				_slot.AllowClick (_isAllow);
			}
			
			if(headTitle != null)
			{
				headTitle.AllowClick(_isAllow);
			}
		}
		
		if (btnHeadDisc != null) 
		{
			btnHeadDisc.AllowClick (_isAllow);
		}

		if (btnMainmap != null) 
		{
			btnMainmap.AllowClick (_isAllow);
		}


		if(sellPanel != null)
		{
			sellPanel.AllowClick(_isAllow);
		}
	}

	protected override void SetValueOnStart ()
	{
		base.SetValueOnStart ();
		
		// Resets the no-item label's scale so isNoItemActived reflects this load.
		noitemScaler.transform.localScale = noitemScaleVal.start;
		
		batonItems = DynamicSingleton<DataManager>.Instance.Inventory.FindAllBatons();
		countItems = batonItems.Count;
		
		if(countItems > 0)
		{
			mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);
			
			itemSlots = new GUIInventoryBatonSlot[batonItems.Count];
			GUISortFilterTypes initSort = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Baton_Inventory_Sort_Key);
			// The saved sort applied to all batons; it may be shorter than batonItems, and an
			// empty result shows the no-item-by-sort text.
			List<Baton> itemsInitSort = GetInitialSort(batonItems);
			
			if(itemsInitSort.Count <= 0)
			{
				NoitemSetText(initSort);
			} 
			
			// Slots are built only once sprites are ready, and slots past the sorted list's length
			// stay inactive. For example, 8 batons with 5 in the sorted list give 5 active and 3
			// hidden slots.
			SpriteProviderFactory.Instance.GetSpriteProvider(batonItems, delegate(SpriteProvider<Baton> img) 
			{
				for(int i=0; i < itemSlots.Length; i++)
				{
					itemSlots[i] 		= FunctionBeta.CreatePrefab<GUIInventoryBatonSlot> (slotPrefab, mGrid.transform);
					itemSlots[i].name 	= (i+1) + "_Baton Item Slot";
					
					if(i < itemsInitSort.Count)
					{
						itemSlots[i].SetValueOnBatonSlot(itemsInitSort[i], img.GetSprite(itemsInitSort[i]), mScrollPanel);
						itemSlots[i].gameObject.SetActive(true);
					}
					else
					{
						itemSlots[i].gameObject.SetActive(false);
					}

                    itemSlots[i].onClicked = OnBatonItemClick;
                    itemSlots[i].onPressed = OpenProfile;
				}

				// The grid stays hidden until FadeIn(string) shows and repositions it;
				// AdjustAnchor waits for the frame's end before the timed delay.
				mGrid.gameObject.SetActive(false);
				cacheImages = img;
				transform.gameObject.SetActive(true);
				
				StartCoroutine(AdjustAnchor());
			});
		}
		else
		{
			// With no batons, the label gets the generic no-item text and the same 0.135 s delay
			// leads to FadeIn without building slots.
			NoitemSetText(null);
			transform.gameObject.SetActive(true);
			StartCoroutine(WaitForDataStreaming(0.135f));
		}
	}

	IEnumerator AdjustAnchor()
	{
		yield return new WaitForEndOfFrame();
		StartCoroutine(WaitForDataStreaming(0.135f));
	}

	protected override IEnumerator WaitForDataStreaming (float _time)
	{
		yield return new WaitForSeconds(_time);
		FadeIn("True Fade");
	}
	
	/// <summary>
	/// Applies the sort key stored in PlayerPrefs, which SetItemsAfterSorted writes, to the given
	/// list. The result can hold fewer batons than the input.
	/// </summary>
	private List<Baton> GetInitialSort(List<Baton> _input)
	{
		GUISortFilterTypes filter  = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Baton_Inventory_Sort_Key);
		List<Baton> results = GUISortFunction.GetInitSort(_input, filter, 0);
		
		return results;
	}

	/// <summary>
	/// A null filter means the inventory is empty. A value means batons exist but the sort left
	/// none, which picks the other localized text.
	/// </summary>
	private void NoitemSetText(GUISortFilterTypes? _filter)
	{
		if(mNoitemLabel == null)
		{
			mNoitemLabel = noitemScaler.GetComponent<UILabel>();
		}
		
		if(!_filter.HasValue)
		{
			mNoitemLabel.text = "\"" + Localization.Get(LocalizeRuntimeMenu.Instance.no_item)  + "\"";
		}
		else
		{
			mNoitemLabel.text = "\"" + Localization.Get(LocalizeRuntimeMenu.Instance.no_item_by_sort)  + "\"";
		}
	}

	/// <summary>
	/// Entry always plays the main move, whose finish starts OnStartFinished, and the no-item label
	/// also scales in when nothing is shown. Exit plays only one tween: the no-item scale if that
	/// label is visible, otherwise the main move. Its finish runs OnCloseFinished.
	/// </summary>
	protected override void PlayOnTween (bool _isFadeIn)
	{
		if(_isFadeIn)
		{
			if(countItems <= 0 || GetInitialSort(batonItems).Count <= 0)
				PlayNoitemScaleOnTween(true, null);
			
			PlayMainMoveOnTween(true, OnStartFinished);
            
		}
		else
		{
			if(isNoItemActived)
				PlayNoitemScaleOnTween(false, OnCloseFinished);
			else
				PlayMainMoveOnTween(false, OnCloseFinished);
		}
	}
    
	private void PlayMainMoveOnTween (bool _isFadeIn, Action _callback = null)
	{
		// Old finish callbacks are cleared so an earlier OnStartFinished or OnCloseFinished cannot
		// fire again. The exit branch swaps from and to, so the same path runs backwards.
		if (widgetMoved.onFinished.Count > 0) 
			widgetMoved.onFinished.Clear ();
		
		EventDelegate.Callback onFinished = delegate {
			if (_callback != null) 
				_callback ();
		};
		
		if (_isFadeIn) 
		{
            widgetMoved.enabled = true;
			widgetMoved.duration = mainMoveVal.durationIn;
			widgetMoved.delay = mainMoveVal.delayIn;
			widgetMoved.animationCurve = mainMoveVal.curveIn;
			widgetMoved.from = mainMoveVal.start;
			widgetMoved.to = mainMoveVal.end;
			widgetMoved.ResetToBeginning ();
		} 
		else 
		{
            widgetMoved.enabled = true;
			widgetMoved.duration = mainMoveVal.durationOut;
			widgetMoved.delay = mainMoveVal.delayOut;
			widgetMoved.animationCurve = mainMoveVal.curveOut;
			widgetMoved.from = mainMoveVal.end;
			widgetMoved.to = mainMoveVal.start;
			widgetMoved.ResetToBeginning ();
		}
		
		widgetMoved.AddOnFinished (onFinished);
	}

	/// <summary>
	/// Drives the same tween component as the main move but with widgetVal, sliding the grid out
	/// and back in around a sort. The clear also drops any callback the main move left.
	/// </summary>
	private void PlayWidgetMoveOnTween (bool _isFadeIn, Action _callback = null)
	{
		if (widgetMoved.onFinished.Count > 0) 
			widgetMoved.onFinished.Clear ();
		
		EventDelegate.Callback onFinished = delegate {
			if (_callback != null) 
				_callback ();
		};
		
		if (_isFadeIn) 
		{
            widgetMoved.enabled = true;
			widgetMoved.duration = widgetVal.durationIn;
			widgetMoved.delay = widgetVal.delayIn;
			widgetMoved.animationCurve = widgetVal.curveIn;
			widgetMoved.from = widgetVal.start;
			widgetMoved.to = widgetVal.end;
			widgetMoved.ResetToBeginning ();
		} 
		else 
		{
			widgetMoved.enabled = true;
			widgetMoved.duration = widgetVal.durationOut;
			widgetMoved.delay = widgetVal.delayOut;
			widgetMoved.animationCurve = widgetVal.curveOut;
			widgetMoved.from = widgetVal.end;
			widgetMoved.to = widgetVal.start;
			widgetMoved.ResetToBeginning ();
		}
		
		widgetMoved.AddOnFinished (onFinished);
	}
	
	/// <summary>
	/// Scales the no-item label between noitemScaleVal.start and end; isNoItemActived reads the
	/// resulting y scale.
	/// </summary>
	private void PlayNoitemScaleOnTween (bool _isFadeIn, Action _callback = null)
	{
		if (noitemScaler.onFinished.Count > 0) 
			noitemScaler.onFinished.Clear ();
		
		EventDelegate.Callback onFinished = delegate {
			if (_callback != null) 
				_callback ();
		};
		
		if (_isFadeIn) 
		{
			noitemScaler.duration 		= noitemScaleVal.durationIn;
			noitemScaler.delay 			= noitemScaleVal.delayIn;
			noitemScaler.animationCurve = noitemScaleVal.curveIn;
			noitemScaler.from 			= noitemScaleVal.start;
			noitemScaler.to 			  = noitemScaleVal.end;
			noitemScaler.enabled         = true;
			noitemScaler.ResetToBeginning ();
		} 
		else 
		{
			noitemScaler.duration 		= noitemScaleVal.durationOut;
			noitemScaler.delay 			= noitemScaleVal.delayOut;
			noitemScaler.animationCurve = noitemScaleVal.curveOut;
			noitemScaler.from 			= noitemScaleVal.end;
			noitemScaler.to 				= noitemScaleVal.start;
			noitemScaler.enabled         = true;
			noitemScaler.ResetToBeginning ();
		}

		noitemScaler.SetOnFinished (onFinished);
	}

	protected override void OnStartFinished ()
	{
		StartCoroutine(FFPS_Finished());
	}

	/// <summary>
	/// Runs a frame after the entry tween. With batons, clicks and onStartFinished wait until the
	/// new sell panel finishes its own entry; without batons both happen at once.
	/// </summary>
	protected override IEnumerator FFPS_Finished ()
	{
		yield return new WaitForEndOfFrame();
		
		btnHeadDisc.onClick 		= OnHeadDiscButtonClick;
		btnMainmap.onClick		= OnMainmapButtonClick;
		
		if(countItems > 0)
		{
			mScrollView.UpdateScrollbars(true);
			myManager.AddDragScrollView(mScrollView);
			
			sellPanel = FunctionBeta.CreatePrefab<GUISellInventoryMainPanel>(sellPanelPrefab, transform.parent);
			NGUITools.SetLayer(sellPanel.gameObject, gameObject.layer);
			
			sellPanel.FadeIn();
			sellPanel.onStartFinished 	= delegate {
				AllowClick(true);
				if(onStartFinished != null)
					onStartFinished();
			};
			sellPanel.onClicked 		= OnSellPanelClick;
			
			headTitle.onSortButtonClicked = OnSortButtonClicked;
		}
		else
		{
			AllowClick(true);
			
			if(onStartFinished != null)
				onStartFinished();
		}
	}

	/// <summary>
	/// onInsideCloseFinished runs before Destroy, so a follow-up panel such as the menu or level-up
	/// starts while this one still exists.
	/// </summary>
	protected override void OnCloseFinished ()
	{
		if (onInsideCloseFinished != null) 
			onInsideCloseFinished ();
		Destroy (gameObject);
		
		if (onCloseFinished != null) 
			onCloseFinished ();
	}
	
	/// <summary>
	/// Clicks are blocked first so another tap can't start a second tween. In Display the info
	/// dialog opens after the button tween. In Sell only unbookmarked batons outside a band toggle
	/// in the sell list; any other baton just turns clicks back on.
	/// </summary>
	private void OnBatonItemClick(GUIInventoryBatonSlot _slot)
	{
		AllowClick(false);
		
		if(statusPanel == StatusPanel.Display)
		{
			mySound.OkPlaySound(true);
			
			_slot.PlayButtonScaleOnTween(
			delegate {
				OpenInfoItemTextbox(_slot);
			});
		}
		
		if(statusPanel == StatusPanel.Sell)
		{
			if(!_slot.Value.IsBookmark && !_slot.IsInBand)
			{
				_slot.PlayButtonScaleOnTween(
				delegate {
					
					if(_slot.IsOnSelecting)
					{
						mySound.CancelPlaySound(true);
						_slot.CancelSelected();
						
						sellPanel.RemoveToSell(_slot.Value);
					}
					else
					{
						mySound.OkPlaySound(true);
						_slot.Select();
						
						sellPanel.AddToSell(_slot.Value);
					}
					
					sellPanel.onBatonSellConfirm = OnSellPanelConfirm;
					
					AllowClick(true);
				});
			}
			else
			{
				AllowClick(true);
			}
		}
	}

	public void OpenProfile(Baton _baton)
	{
		AllowClick(false);
		mySound.OkPlaySound(true);
		
		GUIFullCardMainPanel full = myManager.CreateFullcard();
		full.onCloseFinished = delegate { AllowClick(true); };
		full.FadeIn(_baton);
	}
	
	private void OpenInfoItemTextbox(GUIInventoryBatonSlot _slot)
	{
		AllowClick(false);
		
		GUIMsgMainTextBox textBox = myManager.CreateMessageTextBoxMainPanel();
		if(onSelectBaton != null)
			onSelectBaton(textBox);
        textBox.FadeIn(_slot.Value, _slot.Image, null);
		
		// Bookmark locks the dialog's Sell button, and UnBookmark unlocks it only for batons not
		// in a band; both leave the dialog open. Sell and Levelup open their next step only after
		// the dialog's close finishes.
		textBox.onSelect = delegate(bool conf, GUIDialogButtonType types) 
		{
			if(conf)
			{
				if(types == GUIDialogButtonType.Bookmark)
				{
					textBox.LockButton(GUIDialogButtonType.Sell);
					textBox.AllowClick(true);
				}
				
				if(types == GUIDialogButtonType.UnBookmark)
				{
					if(!_slot.IsInBand)
					{
						textBox.UnlockButton(GUIDialogButtonType.Sell);
					}
					textBox.AllowClick(true);
				}
				
				if(types == GUIDialogButtonType.Sell)
				{
					textBox.FadeOut();
					textBox.onCloseFinished = delegate { 
						OpenSellConfirmTextbox(_slot.Value);
					};
				}
				
				if(types == GUIDialogButtonType.Levelup)
				{
					textBox.FadeOut();
					textBox.onCloseFinished = delegate { 
						OnOpenLevelupPanel(_slot);
					};
				}
				
				if(types == GUIDialogButtonType.Cancel)
				{
					textBox.FadeOut();
					// Cancel and dismiss copy the dialog's bookmark state to the slot and flush
					// the inventory, then turn clicks back on.
					textBox.onCloseFinished = delegate { 
						
						_slot.IsBookmark = textBox.IsBookmark;
						DynamicSingleton<DataManager>.Instance.Inventory.Flush();
						AllowClick(true); 
					};
				}
			}
			else
			{
				textBox.FadeOut();
				textBox.onCloseFinished = delegate { 
					
					_slot.IsBookmark = textBox.IsBookmark;
					DynamicSingleton<DataManager>.Instance.Inventory.Flush();
					AllowClick(true); 
				};
			}
		};
	}
	
	/// <summary>
	/// Confirmation for selling one baton. OK sells it after the dialog closes and turns clicks
	/// back on once the sale succeeds; any other answer just turns clicks back on.
	/// </summary>
	private void OpenSellConfirmTextbox(Baton _baton)
	{
		AllowClick(false);
		
		GUIMsgMainTextBox textBox = myManager.CreateMessageTextBoxMainPanel();
		NGUITools.SetLayer(textBox.gameObject, gameObject.layer);
		textBox.FadeIn(_baton, GUIAlertType.Sell);
		
		textBox.onSelect = delegate(bool conf, GUIDialogButtonType types) 
		{
			if(conf)
			{
				if(types == GUIDialogButtonType.Ok)
				{
					textBox.FadeOut();
					textBox.onCloseFinished = delegate {
						OnSellCallback(_baton, 
						delegate {
							AllowClick(true);
						});
					};

				}
				
				if(types == GUIDialogButtonType.Cancel)
				{
					textBox.FadeOut();
					textBox.onCloseFinished = delegate { AllowClick(true); };
				}
			}
			else
			{
				textBox.FadeOut();
				textBox.onCloseFinished = delegate { AllowClick(true); };
			}
		};
	}
	
	/// <summary>
	/// The level-up panel is created now but fades in from onInsideCloseFinished, after this
	/// panel's exit tween.
	/// </summary>
	private void OnOpenLevelupPanel(GUIInventoryBatonSlot _slot)
	{
		AllowClick(false);
		
		GUIInventoryBatonLevelupPanel panel = myManager.InventoryMainPanel.CreateInventoryBatonLevelUpPanel();
		NGUITools.SetLayer(panel.gameObject, gameObject.layer);
		
		onInsideCloseFinished = delegate {
			panel.FadeIn(_slot.Value, _slot.Image);
		};
		
		FadeOut();
	}
	
	/// <summary>
	/// Only arms the sell panel's button-move callback; the mode changes when that move ends.
	/// Cancel returns to Display and Quit switches to Sell.
	/// </summary>
	private void OnSellPanelClick(GUISellInventoryMainPanel.ProcessType _type)
	{
		AllowClick(false);
		
		if(_type == GUISellInventoryMainPanel.ProcessType.Cancel)
		{
			sellPanel.onButtonMoveFinished = delegate {
				statusPanel = StatusPanel.Display;
				AllowClick(true);
			};
		}
		
		if(_type == GUISellInventoryMainPanel.ProcessType.Quit)
		{
			sellPanel.onButtonMoveFinished = delegate {
				statusPanel = StatusPanel.Sell;
				AllowClick(true);
			};
		}
	}
	
	/// <summary>
	/// On confirm the sale runs first, then the sell panel resets, and Display returns when its
	/// buttons finish moving; the callback is set before ResetToBeginning. On decline, selections
	/// are cleared once the move ends.
	/// </summary>
	private void OnSellPanelConfirm(bool _isConfirm, List<Baton> _batons)
	{
		AllowClick(false);
		
		if(_isConfirm)
		{
			OnSellCallback(_batons, 
			delegate {
				sellPanel.onButtonMoveFinished = delegate {
					statusPanel = StatusPanel.Display;
					AllowClick(true);
				};
				
				sellPanel.ResetToBeginning();
			});
		}
		else
		{
			sellPanel.onButtonMoveFinished = delegate {
				statusPanel = StatusPanel.Display;
				CancelItemsSell();
				AllowClick(true);
			};
		}
	}
	
	private void OnSellCallback(Baton _sell, Action _callback)
	{
		List<Baton> newList = new List<Baton>{_sell};
		OnSellCallback(newList, _callback);
	}

	/// <summary>
	/// On error a popup shows the message, and OK retries with the same list and callback; cancel
	/// only turns clicks back on and never calls _callback. On success the inventory is read again
	/// and the slots are refilled under the saved sort, keeping the scroll position. Selections are
	/// cleared and batonItems and countItems are replaced before _callback runs.
	/// </summary>
	private void OnSellCallback(List<Baton> _sell, Action _callback)
	{
		myManager.SellItems(_sell, delegate(string error, int coin){
			
			if(error != null)
			{
				PopupWindow msgPop = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1);
				msgPop.HeaderLabel	= error;
				msgPop.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
				
				msgPop.onSelected = delegate(bool ok) {
					msgPop.onClosed = delegate {
						if(ok)
						{
							OnSellCallback(_sell, _callback);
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
				// For example, 10 batons with 3 sold leaves 7 active and 3 hidden slots, while
				// itemSlots keeps length 10.
				List<Baton> result = DynamicSingleton<DataManager>.Instance.Inventory.FindAllBatons();
				
				List<Baton> initSort = GetInitialSort(result);
				SetItemsNewAlinement(initSort, false);
				
				CancelItemsSell();
				ItemsChanged(result);

				_callback();
			}
			
		}, true);
	}
	
	/// <summary>
	/// Opens the sort panel on the full baton list with the saved key; OnSortedCallback receives
	/// the choice.
	/// </summary>
	private void OnSortButtonClicked()
	{
		AllowClick(false);
		mySound.OkPlaySound(true);
		
		GUISortFilterTypes sortKey  = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Baton_Inventory_Sort_Key);
		headTitle.OpenSortPanel(batonItems, sortKey, OnSortedCallback);
	}

	/// <summary>
	/// If no sort was chosen, clicks just come back. Otherwise the no-item label shrinks if shown
	/// and the grid slides out. The slots are refilled and the grid slides back in before clicks
	/// return.
	/// </summary>
	private void OnSortedCallback(GUISortResultData _result)
	{
		if(!_result.IsSelectedSort)
		{
			AllowClick(true);
		}
		else
		{
			if(isNoItemActived)
				PlayNoitemScaleOnTween(false, null);
			
			PlayWidgetMoveOnTween(false, 
			delegate {
				SetItemsAfterSorted(_result, 
				delegate {
					
					PlayWidgetMoveOnTween(true, 
					delegate {
						Debug.Log("Sort Finished");
						AllowClick(true);
					});
				});
				
			});
		}
	}
	
	private void SetItemsAfterSorted(GUISortResultData _result, Action _callback)
	{
		// Saving the key first means GetInitialSort uses it on later loads and after sales.
		PlayerPrefs.SetString(GUIPlayerPrefKey.Instance.Baton_Inventory_Sort_Key, _result.SortFilter.ToString());
		
		if(_result.Batons.Count > 0)
		{
			// Selections are cleared on both the slots and the sell panel, because refilling
			// changes which baton each slot shows.
			if(statusPanel == StatusPanel.Sell)
			{
				CancelItemsSell();
				sellPanel.CancelItemsSell();
			}
		}
		else
		{
			NoitemSetText(_result.SortFilter);
			PlayNoitemScaleOnTween (true, null);
		}
		
		SetItemsNewAlinement(_result.Batons, true);
		_callback();
	}

	/// <summary>
	/// Fills slots in list order and hides the rest. A sort resets the scroll to the start; a
	/// refresh after a sale only updates the scrollbars.
	/// </summary>
	private void SetItemsNewAlinement(List<Baton> _input, bool _isSorted)
	{
		for(int i=0; i < itemSlots.Length; i++)
		{
			if(i < _input.Count)
			{
				itemSlots[i].SetValueOnBatonSlot(_input[i], cacheImages.GetSprite(_input[i]), mScrollPanel);
				itemSlots[i].gameObject.SetActive(true);
			}
			else
			{
				itemSlots[i].gameObject.SetActive(false);
			}
		}

		mGrid.Reposition();
		
		if(_isSorted)
		{
			mScrollView.ResetPosition();
		}
		else
		{
			mScrollView.UpdateScrollbars(true);
		}
	}
	
	private void CancelItemsSell()
	{
		foreach (GUIInventoryBatonSlot item in itemSlots)
		{
			if (item.IsOnSelecting)
				item.CancelSelected ();
		}
	}
	
	private void ItemsChanged(List<Baton> _newItems)
	{
		// Reaching zero drops the sort handler and makes AllowClick skip slots and head title.
		countItems = _newItems.Count;
		if(countItems <= 0)
		{
			headTitle.onSortButtonClicked = null;
		}
		
		
		batonItems = null;
		batonItems = _newItems;
	}
	
	/// <summary>
	/// True while the no-item label has a positive y scale, that is, while it is shown or still
	/// animating.
	/// </summary>
	private bool isNoItemActived
	{
		get { return noitemScaler.transform.localScale.y > 0; }
	}
}
