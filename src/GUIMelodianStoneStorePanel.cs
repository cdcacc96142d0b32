/*
 * Shows a store of Melodian stone packs and runs their purchase. Opening fetches the packs behind
 * a loading box, builds one slot per pack stacked down the screen and slides up to five of them in
 * from the side. Once the slide ends, the slots are moved into the grid, scrolling is set up and
 * the buttons are wired. A click buys a pack: retry and cancel popups handle errors, a success
 * popup and an optional reward popup follow, then the list is refreshed. Closing slides out the
 * slots chosen by GetNewMovers, runs onInsideCloseFinished, destroys the panel, then calls
 * onCloseFinished.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

#endregion

public class GUIMelodianStoneStorePanel : GUIBaseFadePanel
{
	/// <summary>
	/// Only the first five slots are animated on opening; any later slots keep their off-screen x
	/// until FFPS_Finished moves them into the grid.
	/// </summary>
	private const int MAX_MOVER = 5;

	public TweenScale noitemScaler;
	public GUISlotScrollMoveValue moveVal;
	public GUIScaleValue noitemScaleVal;

	public UIGrid mGrid;
	private UIScrollView mScrollView;

	public GameObject itemPrefab;
	private MelodianStoneShopItem[] itemSlots;

	private GUIEvolutionLoading loadingBox;

	private GUIFreeMelodianStoneButton btnFreeMs;

	/// <summary>
	/// Cast to float, this is the off-screen x that slot tweens start from or end at; FadeIn and
	/// the close handlers use Right, FadeBack uses Left.
	/// </summary>
	private GUIDirection mDirection;
	/// <summary>
	/// The completion callback for a whole slide is attached only to the last tween in this list,
	/// which has the largest start delay.
	/// </summary>
	private List<TweenPosition> moveSlots = new List<TweenPosition>();

	private List<MelodianStonePack> itemList;
	/// <summary>
	/// Picks between the slot path and the "no item" label path; it stays zero until the first pack
	/// request returns.
	/// </summary>
	private int countItems;

	private Transform mScrollBar;

	public Action onBuySuccess;

	public void FadeIn()
	{
		mDirection = GUIDirection.Right;

		SetValueOnStart();
	}

	public void FadeBack()
	{
		mDirection = GUIDirection.Left;

		SetValueOnStart();
	}

	/// <summary>
	/// GetNewMovers must run before PlayOnTween(false), because that call checks moveSlots.Count to
	/// choose how to close.
	/// </summary>
	public void FadeOut()
	{
		AllowClick(false);

		// Clearing the free-stone handler keeps that button from firing while the panel closes.
		btnFreeMs.onClicked = null;

		GetNewMovers();

		if (headTitle != null) {headTitle.FadeOut();}
		if (mScrollBar != null) {mScrollBar.gameObject.SetActive(false);}

		PlayOnTween(false);
	}

	/// <summary>
	/// Called from WaitForDataStreaming once the loading box is dismissed; it returns the message
	/// unchanged.
	/// </summary>
	protected override string FadeIn(string _msg)
	{
		headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Melodian, true);

		PlayOnTween(true);

		return _msg;
	}

	/// <summary>
	/// Rebuilds moveSlots for closing. If no slot qualifies the list stays empty, and
	/// closing then finishes without sliding any slot.
	/// </summary>
	private void GetNewMovers()
	{
		// Removes the handler left on the last opening tween, so a stale OnStartFinished cannot
		// fire while the closing slide runs.
		if (moveSlots.Count > 0)
			moveSlots[moveSlots.Count - 1].onFinished.Clear();
		moveSlots.Clear();

		if (countItems > 0)
		{
			for (int i = 0; i < itemSlots.Length; i ++)
			{
				// Only slots for which VerifyInvisibility returns true against the scroll panel
				// are slid out; the rest are not tweened.
				if (itemSlots[i].VerifyInvisibility(mScrollView.panel))
				{
					moveSlots.Add(itemSlots[i].Mover);
				}
			}
		}
	}

	/// <summary>
	/// The main menu panel is created now, but its FadeBack waits in onInsideCloseFinished until
	/// this panel has finished closing.
	/// </summary>
	protected override void OnHeadDiscButtonClick()
	{
		if (myManager.StoreMainPanel != null)
		{
			GUIStoreMainmenuPanel mainMenu = myManager.StoreMainPanel.CreateStoreMainmenuPanel();
			onInsideCloseFinished = () =>
			{
				mainMenu.FadeBack(true);
			};
		}

		mDirection = GUIDirection.Right;
		FadeOut();
	}

	/// <summary>
	/// The store main panel starts fading out at once; its OnCloseFinished(true) runs only after
	/// this panel's close completes.
	/// </summary>
	protected override void OnMainmapButtonClick()
	{
		if (myManager.StoreMainPanel != null)
		{
			myManager.StoreMainPanel.FadeOut();
			onInsideCloseFinished = () =>
			{
				myManager.StoreMainPanel.OnCloseFinished(true);
			};
		}

		mDirection = GUIDirection.Right;
		FadeOut();
	}

	public override void AllowClick(bool _isAllow)
	{
		if (this == null) {return;}

		// itemSlots is only allocated when packs were returned, so the loop is skipped when there
		// are none.
		if (countItems > 0)
		{
			foreach (MelodianStoneShopItem slot in itemSlots)
			{
				slot.AllowClick(_isAllow);
			}
		}

		if (btnHeadDisc != null) {btnHeadDisc.AllowClick(_isAllow);}
		if (btnMainmap != null) {btnMainmap.AllowClick(_isAllow);}
		if (btnFreeMs != null) {btnFreeMs.AllowClick(_isAllow);}
	}

	protected override void SetValueOnStart()
	{
		base.SetValueOnStart();

		// Setting the scale to zero lets PlayOnTween(false) check x > 0 to tell whether the "no
		// item" label was ever shown.
		noitemScaler.transform.localScale = Vector3.zero;
		noitemScaler.gameObject.GetComponent<UILabel>().text = "\"" + Localization.Get(LocalizeRuntimeMenu.Instance.no_item) + "\"";

		btnFreeMs = myManager.StoreMainPanel.btnFreeMS;

		RequestStartedItems((_items) =>
		{
			itemList = _items;
			countItems = itemList.Count;

			if (countItems > 0)
			{
				moveSlots.Clear();

				// Slots are first created under the scroll view, not the grid; FFPS_Finished moves
				// them into the grid after the slide.
				mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);

				itemSlots = new MelodianStoneShopItem[countItems];

				// Each slot sits one cell below the one before it: with grid y 0 and cellHeight
				// 100, the slots get y 0, -100, -200, and all start at x = dir.
				float createPosY = mGrid.transform.localPosition.y;
				float spacePosY = mGrid.cellHeight;
				float dir = (float) mDirection;

				for (int i = 0; i < itemSlots.Length; i ++)
				{
					itemSlots[i] = FunctionBeta.CreatePrefab<MelodianStoneShopItem>(itemPrefab, mScrollView.transform);
					itemSlots[i].transform.localPosition = new Vector3(dir, createPosY, 0f);
					itemSlots[i].name = (i + 1) + "_Melodian Stone Slot";

					itemSlots[i].SetValue(itemList[i], i);

					if (i < MAX_MOVER)
					{
						moveSlots.Add(itemSlots[i].Mover);
					}

					itemSlots[i].onClicked = OnItemClick;

					createPosY -= spacePosY;
				}

				// Both branches show the panel and wait 0.135 s before FadeIn, and the loading box
				// is closed inside that coroutine.
				transform.gameObject.SetActive(true);
				StartCoroutine(WaitForDataStreaming(0.135f));
			}
			else
			{
				transform.gameObject.SetActive(true);
				StartCoroutine(WaitForDataStreaming(0.135f));
			}
		});
	}

	/// <summary>
	/// The loading box gets an endless duration, so it stays up until FadeOut is called. On error,
	/// OK repeats the request with the same callback, and Cancel closes this panel and returns to a
	/// new main menu panel. Each choice acts only after the popup has closed, because onClosed is
	/// set inside onSelected.
	/// </summary>
	private void RequestStartedItems(Action<List<MelodianStonePack>> _callback)
	{
		loadingBox = myManager.CreateLoadingBox();
		loadingBox.FadeIn(float.MaxValue, false, null);

		InAppPurchaseManager.GetMelodianStonePacks((_error, _results) =>
		{
			Debug.Log("start request ms.");

			if (_error != null)
			{
				loadingBox.FadeOut();

				PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
				msg.HeaderLabel = _error;
				msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
				msg.onSelected = (ok) =>
				{
					msg.onClosed = () =>
					{
						if (ok)
						{
							RequestStartedItems(_callback);
						}
						else
						{
							if (myManager.StoreMainPanel != null)
							{
								GUIStoreMainmenuPanel mPanel = myManager.StoreMainPanel.CreateStoreMainmenuPanel();
								onInsideCloseFinished = () =>
								{
									mPanel.FadeBack(false);
								};
								OnCloseFinished();
							}
						}
					};
				};
			}
			else
			{
				_callback(_results);
			}
		});
	}

	protected override IEnumerator WaitForDataStreaming(float _time)
	{
		yield return new WaitForSeconds(_time);

		if (loadingBox != null) {loadingBox.FadeOut();}

		FadeIn("store ms shop...edit 10/11/58");
	}

	/// <summary>
	/// Opening uses the slot slide when packs exist, or else the label scale. Closing slides slots
	/// only when moveSlots is non-empty; otherwise it shrinks the label if it is visible, or
	/// finishes at once.
	/// </summary>
	protected override void PlayOnTween(bool _isFadeIn)
	{
		if (_isFadeIn)
		{
			if (countItems > 0)
			{
				PlaySlotOnTween(true, mDirection, OnStartFinished);
			}
			else
			{
				PlayNoItemScaleOnTween(true, OnStartFinished);
			}
		}
		else
		{
			if (countItems > 0 && moveSlots.Count > 0)
			{
				PlaySlotOnTween(false, mDirection, OnCloseFinished);
			}
			else
			{
				if (noitemScaler.transform.localScale.x > 0f)
				{
					PlayNoItemScaleOnTween(false, OnCloseFinished);
				}
				else
				{
					OnCloseFinished();
				}
			}
		}
	}

	/// <summary>
	/// Needs a non-empty moveSlots, since it indexes the last element. Only x is animated, between
	/// dir and 0. Delays are staggered: with delayIn 0.1 and delaySpace 0.05, the slots start at
	/// 0.1, 0.15 and 0.2 s.
	/// </summary>
	protected override void PlaySlotOnTween(bool _isFadeIn, GUIDirection _direction, System.Action _callback)
	{
		if (moveSlots[moveSlots.Count - 1].onFinished.Count > 0)
		{
			moveSlots[moveSlots.Count - 1].onFinished.Clear();
		}
		
		EventDelegate.Callback onFinishedOnce = () =>
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		
		float dir = (float) _direction;
		
		if (_isFadeIn)
		{
			float delay = moveVal.delayIn;
			
			foreach (TweenPosition tween in moveSlots)
			{
				tween.enabled = true;
				tween.duration = moveVal.durationIn;
				tween.delay = delay;
				tween.animationCurve = moveVal.curveIn;
				tween.from = new Vector3(dir, tween.transform.localPosition.y, tween.transform.localPosition.z);
				tween.to = new Vector3(0f, tween.transform.localPosition.y, tween.transform.localPosition.z);
				tween.ResetToBeginning();
				
				delay += moveVal.delaySpace;
			}
		}
		else
		{
			float delay = moveVal.delayOut;
			
			foreach (TweenPosition tween in moveSlots)
			{
				tween.enabled = true;
				tween.duration = moveVal.durationOut;
				tween.delay = delay;
				tween.animationCurve = moveVal.curveOut;
				tween.from = new Vector3(0f, tween.transform.localPosition.y, tween.transform.localPosition.z);
				tween.to = new Vector3(dir, tween.transform.localPosition.y, tween.transform.localPosition.z);
				tween.ResetToBeginning();
				
				delay += moveVal.delaySpace;
			}
		}
		
		moveSlots[moveSlots.Count - 1].SetOnFinished(onFinishedOnce);
	}
	
	/// <summary>
	/// The label scales from start to end when fading in and from end back to start when fading
	/// out.
	/// </summary>
	private void PlayNoItemScaleOnTween(bool _isFadeIn, System.Action _callback = null)
	{
		if (noitemScaler.onFinished.Count > 0)
		{
			noitemScaler.onFinished.Clear();
		}
		
		EventDelegate.Callback onFinishedOnce = () =>
		{
			if (_callback != null)
			{
				_callback();
			}
		};
		
		if (_isFadeIn)
		{
			noitemScaler.duration = noitemScaleVal.durationIn;
			noitemScaler.delay = noitemScaleVal.delayIn;
			noitemScaler.animationCurve = noitemScaleVal.curveIn;
			noitemScaler.from = noitemScaleVal.start;
			noitemScaler.to = noitemScaleVal.end;
			noitemScaler.enabled = true;
			noitemScaler.ResetToBeginning();
		}
		else
		{
			noitemScaler.duration = noitemScaleVal.durationOut;
			noitemScaler.delay = noitemScaleVal.delayOut;
			noitemScaler.animationCurve = noitemScaleVal.curveOut;
			noitemScaler.from = noitemScaleVal.end;
			noitemScaler.to = noitemScaleVal.start;
			noitemScaler.enabled = true;
			noitemScaler.ResetToBeginning();
		}
		
		noitemScaler.SetOnFinished(onFinishedOnce);
	}

	protected override void OnStartFinished()
	{
		StartCoroutine(FFPS_Finished());
	}

	/// <summary>
	/// Waits one frame, moves the slots into the grid and lets Reposition lay them out, then shows
	/// the scrollbar and registers dragging. The buttons are wired only here, so nothing can be
	/// clicked during the opening slide.
	/// </summary>
	protected override IEnumerator FFPS_Finished()
	{
		yield return new WaitForEndOfFrame();

		if (countItems > 0)
		{
			foreach (MelodianStoneShopItem s in itemSlots)
			{
				s.transform.parent = mGrid.transform;
			}

			mGrid.Reposition();

			mScrollBar = mScrollView.verticalScrollBar.transform;
			mScrollBar.gameObject.SetActive(true);

			mScrollView.UpdateScrollbars(true);
			myManager.AddDragScrollView(mScrollView);
		}

		btnHeadDisc.onClick = OnHeadDiscButtonClick;
		btnMainmap.onClick = OnMainmapButtonClick;
		btnFreeMs.onClicked = OnMsFreeClick;
		AllowClick(true);

		if (onStartFinished != null)
		{
			onStartFinished();
		}
	}

	/// <summary>
	/// onInsideCloseFinished runs before Destroy and onCloseFinished after it.
	/// </summary>
	protected override void OnCloseFinished()
	{
		if (onInsideCloseFinished != null)
		{
			onInsideCloseFinished();
		}

		Destroy(gameObject);

		if (onCloseFinished != null)
		{
			onCloseFinished();
		}
	}

	/// <summary>
	/// Clicks stay off until the reward video flow calls back.
	/// </summary>
	private void OnMsFreeClick(GUIFreeMelodianStoneButton _button)
	{
		AllowClick(false);

		_button.PlayButtonScaleOnTween(() =>
		{
			myManager.StoreMainPanel.WatchRewardVideo(() =>
			{
				AllowClick(true);
			});
		});
	}

	/// <summary>
	/// A locked slot only plays the disc sound and a pop before clicks come back. An unlocked one
	/// starts a purchase, and clicks stay off until that flow reaches an ending that calls
	/// AllowClick(true).
	/// </summary>
	private void OnItemClick(MelodianStoneShopItem _slot)
	{
		AllowClick(false);

		if (_slot.IsLocked)
		{
			mySound.DiscPlaySound(true);
			_slot.PlayOnceScaleOnTween(() =>
			{
				AllowClick(true);
			});
		}
		else
		{
			mySound.OkPlaySound(true);
			_slot.PlayOnceScaleOnTween(() =>
			{
				RequestBuyItem(_slot);
			});
		}
	}

	/// <summary>
	/// The second callback closes the loading box and re-enables clicks. On error, OK retries the
	/// pending transaction and Cancel cancels it.
	/// </summary>
	private void RequestBuyItem(MelodianStoneShopItem _slot)
	{
		loadingBox = myManager.CreateLoadingBox();
		loadingBox.FadeIn(float.MaxValue, false, null);
		
		InAppPurchaseManager.Purchase(_slot.Product, (_error, _res) =>
		{
			loadingBox.FadeOut();
			
			if (_error != null)
			{
				PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
				msg.HeaderLabel = _error;
				msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
				msg.onSelected = (ok) =>
				{
					msg.onClosed = () =>
					{
						if (ok)
						{
							RequestRetryBuyItem(_slot);
						}
						else
						{
							InAppPurchaseManager.CancelTheLastTransaction(null);
							AllowClick(true);
						}
					};
				};
			}
			else
			{
				OnBuyCallback(_slot, _res);
			}
		},
		() =>
		{
			loadingBox.FadeOut();
			AllowClick(true);
		});
	}
	
	private void RequestRetryBuyItem(MelodianStoneShopItem _slot)
	{
		loadingBox = myManager.CreateLoadingBox();
		loadingBox.FadeIn(float.MaxValue, false, null);

		// A false return means no transaction was finished, so a new purchase starts instead.
		bool isSuccess = InAppPurchaseManager.TryFinishTheLastTransactionIfExists((_error, _res) =>
		{
			loadingBox.FadeOut();
			
			if (_error != null)
			{
				PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
				msg.HeaderLabel = _error;
				msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
				msg.onSelected = (ok) =>
				{
					msg.onClosed = () =>
					{
						if (ok)
						{
							RequestRetryBuyItem(_slot);
						}
						else
						{
							InAppPurchaseManager.CancelTheLastTransaction(null);
							AllowClick(true);
						}
					};
				};
			}
			else
			{
				OnBuyCallback(_slot, _res);
			}
		});
		
		if (!isSuccess)
		{
			Debug.Log("cannot retry buy");
			
			loadingBox.FadeOut();
			
			RequestBuyItem(_slot);
		}
	}

	private void OnBuyCallback(MelodianStoneShopItem _slot, ItemPack _pack)
	{
		PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_ONLY, true, true, 1, false);
		msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.purchase_complete_head);
		// The stone count uses the "#,0" format, so 1200 appears as "1,200".
		msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.purchase_complete_ms_text).Replace("{unit}", _slot.Product.MelodianStones.ToString("#,0"));
		msg.onClosed = () =>
		{
			if (_pack != null)
			{
				OpenProductPackPopup(_slot, _pack);
			}
			else
			{
				RefreshDatas();
			}
		};
	}

	/// <summary>
	/// Reward popups appear only for packs with rewards, and the refresh waits until that popup
	/// closes.
	/// </summary>
	private void OpenProductPackPopup(MelodianStoneShopItem _slot, ItemPack _pack)
	{
		if (_pack.rewards != null && _pack.rewards.Count > 0)
		{
			Debug.Log("has pack");

			GUIItemPackPopupPanel ipPanel = myManager.StoreMainPanel.CreateItemPackPopupPanel();
			ipPanel.onCloseFinished = () =>
			{
				RefreshDatas();
			};
			ipPanel.FadeIn(_pack, _slot.Product.Description);
		}
		else
		{
			Debug.Log("not has pack");

			RefreshDatas();
		}
	}

	/// <summary>
	/// Re-fetches the packs into the slots that already exist: slots past the new count are hidden,
	/// and there are never more slots than SetValueOnStart created. When no packs remain, the "no
	/// item" label scales in before clicks return. onBuySuccess fires only after a refresh
	/// succeeds.
	/// </summary>
	private void RefreshDatas()
	{
		Debug.Log("on refresh data ms : " + Player.Instance.Diamonds);

		myManager.PlayerStatusBar.UpdateValue();

		mySound.MelodianStonePlaySound(true);

		loadingBox = myManager.CreateLoadingBox();
		loadingBox.FadeIn(float.MaxValue, false, null);

		InAppPurchaseManager.GetMelodianStonePacks((_error, _items) =>
		{
			if (_error != null)
			{
				loadingBox.FadeOut();

				PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
				msg.HeaderLabel = _error;
				msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
				msg.onSelected = (ok) =>
				{
					msg.onClosed = () =>
					{
						if (ok)
						{
							RefreshDatas();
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
				itemList = _items;
				countItems = _items.Count;

				for (int i = 0; i < itemSlots.Length; i ++)
				{
					if (i < _items.Count)
					{
						itemSlots[i].SetValue(itemList[i], i);
						itemSlots[i].gameObject.SetActive(true);
					}
					else
					{
						itemSlots[i].gameObject.SetActive(false);
					}
				}

				loadingBox.FadeOut();

				if (countItems > 0)
				{
					AllowClick(true);

					if (onBuySuccess != null) {onBuySuccess();}
				}
				else
				{
					PlayNoItemScaleOnTween(true, () =>
					{
						AllowClick(true);

						if (onBuySuccess != null) {onBuySuccess();}
					});
				}
			}
		});
	}
}
