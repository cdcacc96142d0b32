/*
 * Loads the random shop's items from DataManager, builds one slot per item, slides them in and
 * handles buying them. SetValueOnStart requests the items behind a loading box and creates the
 * slots once their sprites arrive. WaitForDataStreaming then calls FadeIn, which tweens the slots,
 * or the no-item scaler when there are none. When that tween finishes, FFPS_Finished moves the
 * slots into the grid and wires the buttons. Clicks stay off through each step and are turned back
 * on when a popup, purchase or profile closes. FadeOut slides back only the visible slots, and
 * OnCloseFinished destroys the panel.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GUIRandomSellStorePanel : GUIBaseFadePanel
{
	#region SCALER_VALUE
	/// <summary>
	/// Only the first this many created slots get a slide-in tween. Later slots stay at x 850 until
	/// the grid reposition in FFPS_Finished places them.
	/// </summary>
	private const int Fit_Move = 5;
	public TweenScale noitemScaler;
	public GUISlotScrollMoveValue moveVal;
	public GUIScaleValue noitemScaleVal;
	#endregion

	#region NGUI_COMPONET_IN_ENSPECTOR
	public UIGrid mGrid;
	private UIScrollView mScrollView;
	#endregion

	#region VARIABLE
	public GameObject itemPrefab;
	/// <summary>
	/// Tweens driven by PlaySlotOnTween. The last entry gets the largest delay and carries the
	/// completion callback.
	/// </summary>
	private List<TweenPosition> moveSlots = new List<TweenPosition>();
	private GUIStoreRandomSellSlot[] itemSlots;
	private GUIFreeMelodianStoneButton btnFreeMs;
	private List<RandomShopItem> itemList;
	private StoreItem boughtItem;
	/// <summary>
	/// Guards every access to itemSlots, which is not built when the shop returns no items.
	/// SetNewAlingment can lower it while itemSlots keeps its length.
	/// </summary>
	private int countItems;
	private RandomShopSpriteProvider cacheImages;
	private UIProgressBar mScrollBar;
	public Action<StoreItem> onBuyFinished;
	#endregion

	public void FadeIn()
	{
		SetValueOnStart();
	}

	/// <summary>
	/// Runs the full load again, so the items are requested anew.
	/// </summary>
	public void FadeBack() { SetValueOnStart(); }

	/// <summary>
	/// Clears the button handlers so no navigation can start again while the close tween plays.
	/// </summary>
	public void FadeOut()
	{
		AllowClick(false);
		// Rebuilds moveSlots from the slots currently visible in the scroll panel, so only those
		// animate out.
		GetNewMovers();
		if (headTitle != null) headTitle.FadeOut();
		if (mScrollBar != null) mScrollBar.gameObject.SetActive(false);
		btnFreeMs.onClicked = null;
		btnHeadDisc.onClick = null;
		btnMainmap.onClick = null;
		PlayOnTween(false);
	}

	#region OverrideFunc
	/// <summary>
	/// Reached through WaitForDataStreaming after the data has loaded. It returns the message
	/// unchanged.
	/// </summary>
	protected override string FadeIn(string _msg)
	{
		headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Random_Sell, true);
		PlayOnTween(true);
		return _msg;
	}

	void GetNewMovers()
	{
		// Drops the callback left on the previous last mover so it cannot fire again during the
		// close.
		if (moveSlots.Count > 0)
			moveSlots[moveSlots.Count - 1].onFinished.Clear();
		moveSlots.Clear();

		if (countItems > 0)
		{
			for (int i = 0; i < itemSlots.Length; i++)
			{
				if (itemSlots[i].VerifyVisibility(mScrollView.panel))
					moveSlots.Add(itemSlots[i].Mover);
			}
		}
	}

	/// <summary>
	/// Creates the main menu now but defers its FadeBack to onInsideCloseFinished, which
	/// OnCloseFinished runs before this panel is destroyed. It is also the cancel path of a failed
	/// load.
	/// </summary>
	protected override void OnHeadDiscButtonClick()
	{
		if (myManager.StoreMainPanel != null)
		{
			GUIStoreMainmenuPanel mainMenu = myManager.StoreMainPanel.CreateStoreMainmenuPanel();
			onInsideCloseFinished = () => mainMenu.FadeBack(true);
		}

		FadeOut();
	}

	protected override void OnMainmapButtonClick()
	{
		if (myManager.StoreMainPanel != null)
		{
			myManager.StoreMainPanel.FadeOut();
			onInsideCloseFinished = () => myManager.StoreMainPanel.OnCloseFinished(true);
		}

		FadeOut();
	}

	public override void AllowClick(bool _isAllow)
	{
		// Unity's overloaded equality makes this true once the object is destroyed, so callbacks
		// that arrive after OnCloseFinished do nothing.
		if (this == null) return;

		if(countItems > 0)
		{
			foreach (GUIStoreRandomSellSlot s in itemSlots)
				s.AllowClick(_isAllow);
		}
		if (btnHeadDisc != null) btnHeadDisc.AllowClick(_isAllow);
		if (btnMainmap != null) btnMainmap.AllowClick(_isAllow);
		btnFreeMs.AllowClick(_isAllow);
	}

	protected override void SetValueOnStart()
	{
		base.SetValueOnStart();

		// Must be set before AllowClick or FadeOut run, since both use it without a null check.
		btnFreeMs = myManager.StoreMainPanel.btnFreeMS;

		// Zero scale marks the no-item view as hidden. PlayOnTween checks localScale.x on close to
		// decide whether to scale it back out.
		noitemScaler.transform.localScale = Vector3.zero;

		RequestRandomShopItems((items, loadingBox) =>
        {
            itemList = items;
            countItems = itemList.Count;
            if(countItems > 0)
            {
                moveSlots.Clear();
                mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);
                itemSlots = new GUIStoreRandomSellSlot[countItems];

                // Slots stack downward from the grid's y, one cellHeight apart. With y 0 and
                // cellHeight 120 they sit at 0, -120 and -240.
                float mPos = mGrid.transform.localPosition.y;
                float mSpace = mGrid.cellHeight;

                SpriteProviderFactory.Instance.GetSpriteProvider(itemList, (images) =>
                {
                    for (int i = 0; i < itemSlots.Length; i++)
                    {
                        // Slots start under the scroll view and are moved under the grid only
                        // after the slide-in.
                        itemSlots[i] = FunctionBeta.CreatePrefab<GUIStoreRandomSellSlot>(itemPrefab, mScrollView.transform);
                        itemSlots[i].transform.localPosition = new Vector3(850, mPos, 0);
                        itemSlots[i].name = (i + 1) + "_Item Random Slot";
                        itemSlots[i].SetValueOnRandomSellSlot(itemList[i], images.GetSprite(itemList[i]));

                        if(i < Fit_Move)
                            moveSlots.Add(itemSlots[i].Mover);
                        itemSlots[i].onClicked = OnItemSlotClick;

                        mPos -= mSpace;
                    }

                    // Kept so SetNewAlingment can fetch sprites again without a new request.
                    cacheImages = images;
                    loadingBox.FadeOut();
                    transform.gameObject.SetActive(true);
                    StartCoroutine(WaitForDataStreaming());
                });
            }
            else
            {
                loadingBox.FadeOut();
                transform.gameObject.SetActive(true);
                StartCoroutine(WaitForDataStreaming());
            }
        });
	}

    void RequestRandomShopItems(Action<List<RandomShopItem>, GUIEvolutionLoading> _callback)
    {
        GUIEvolutionLoading loadingBox = myManager.CreateLoadingBox();
        loadingBox.FadeIn();

        // On error, OK retries with the same callback and a new loading box, and cancel leaves for
        // the main menu. The action is set in onClosed so it runs only after the popup is gone.
        DynamicSingleton<DataManager>.Instance.GetRandomShopItem((error, items) =>
        {
            if(error != null)
            {
                loadingBox.FadeOut();
                PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL);
                msg.HeaderLabel = error;
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                msg.onSelected = (ok) =>
                {
                    msg.onClosed = () =>
                    {
                        if (ok)
                        {
                            RequestRandomShopItems(_callback);
                        }
						else
						{
							OnHeadDiscButtonClick();
						}
                    };
                };
            }
            else
            {
                _callback.Invoke(items, loadingBox);
            }
        });
    }

	protected override System.Collections.IEnumerator WaitForDataStreaming(float _time = 0.135f)
	{
		yield return new WaitForSeconds(_time);
		FadeIn("random per 3 piece per day...");
	}
	#endregion

	#region TWEEN_RELATED_FUNC
	/// <summary>
	/// On fade-out the slots animate only if GetNewMovers found visible ones. Otherwise the no-item
	/// view scales out if it is showing, or the close finishes at once.
	/// </summary>
	protected override void PlayOnTween(bool _isFadeIn)
	{
		if(_isFadeIn)
		{
			if(countItems > 0)
				PlaySlotOnTween(true, OnStartFinished);
			else PlayNoItemScaleOnTween(true, OnStartFinished);
		}
		else
		{
			if(countItems > 0 && moveSlots.Count > 0)
				PlaySlotOnTween(false, OnCloseFinished);
			else
			{
				if(noitemScaler.transform.localScale.x > 0)
					PlayNoItemScaleOnTween(false, OnCloseFinished);
				else OnCloseFinished();
			}
		}
	}

	protected override void PlaySlotOnTween(bool _isFadeIn, Action _callback)
	{
		// Needs a non-empty moveSlots. With items present, slot 0 is always added at creation, and
		// the fade-out path checks Count.
		if (moveSlots[moveSlots.Count - 1].onFinished.Count > 0)
			moveSlots[moveSlots.Count - 1].onFinished.Clear();

		EventDelegate.Callback callback = () =>
		{
			if (_callback != null)
				_callback();
		};

		if(_isFadeIn)
		{
			// Each tween starts delaySpace after the one before. With delayIn 0.1 and delaySpace
			// 0.05, the delays are 0.1, 0.15 and 0.2.
			float mDelay = moveVal.delayIn;
			foreach (TweenPosition tp in moveSlots)
			{
				tp.enabled = true;
				tp.duration = moveVal.durationIn;
				tp.delay = mDelay;
				tp.animationCurve = moveVal.curveIn;
				// Only x changes, from 850 to 0. Each slot keeps its own y and z.
				tp.from = new Vector3(850, tp.transform.localPosition.y, tp.transform.localPosition.z);
				tp.to = new Vector3(0, tp.transform.localPosition.y, tp.transform.localPosition.z);
				tp.ResetToBeginning();
				mDelay += moveVal.delaySpace;
			}
		}
		else
		{
			float mDelay = moveVal.delayOut;
			foreach(TweenPosition tp in moveSlots)
			{
				tp.enabled = true;
				tp.duration = moveVal.durationOut;
				tp.delay = mDelay;
				tp.animationCurve = moveVal.curveOut;
				tp.from = new Vector3(0, tp.transform.localPosition.y, tp.transform.localPosition.z);
				tp.to = new Vector3(850, tp.transform.localPosition.y, tp.transform.localPosition.z);
				tp.ResetToBeginning();
				mDelay += moveVal.delaySpace;
			}
		}

		// Attached to the last mover, whose delay is the largest, so the callback fires when the
		// final slot lands.
		moveSlots[moveSlots.Count - 1].AddOnFinished(callback);
	}

	void PlayNoItemScaleOnTween(bool _isFadeIn, Action _callback = null)
	{
		if (noitemScaler.onFinished.Count > 0)
			noitemScaler.onFinished.Clear();

		EventDelegate.Callback callback = () =>
		{
			if (_callback != null)
				_callback();
		};

		if(_isFadeIn)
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
			// Fade-out swaps start and end to reverse the fade-in.
			noitemScaler.from = noitemScaleVal.end;
			noitemScaler.to = noitemScaleVal.start;
			noitemScaler.enabled = true;
			noitemScaler.ResetToBeginning();
		}

		noitemScaler.SetOnFinished(callback);
	}

	protected override void OnStartFinished()
	{
		StartCoroutine(FFPS_Finished());
	}

	/// <summary>
	/// Waits for the end of the frame, then moves the slots into the grid, so layout and scroll
	/// bounds come from the grid. Buttons are wired and clicks enabled only now, so nothing
	/// responds during the slide-in.
	/// </summary>
	protected override System.Collections.IEnumerator FFPS_Finished()
	{
		yield return new WaitForEndOfFrame();

		if(countItems > 0)
		{
			foreach (GUIStoreRandomSellSlot s in itemSlots)
				s.transform.parent = mGrid.transform;
			mGrid.Reposition();

			mScrollBar = mScrollView.verticalScrollBar;
			mScrollBar.gameObject.SetActive(true);
			mScrollView.UpdateScrollbars(true);
			myManager.AddDragScrollView(mScrollView);
		}

		btnHeadDisc.onClick = OnHeadDiscButtonClick;
		btnMainmap.onClick = OnMainmapButtonClick;
		btnFreeMs.onClicked = OnMsFreeClick;
		AllowClick(true);

		if (onStartFinished != null)
			onStartFinished();
	}

	/// <summary>
	/// Order matters: the next panel is opened first, and onCloseFinished still runs after Destroy
	/// because Unity destroys the object at the end of the frame.
	/// </summary>
	protected override void OnCloseFinished()
	{
		if (onInsideCloseFinished != null)
			onInsideCloseFinished();

		Destroy(this.gameObject);

		if (onCloseFinished != null)
			onCloseFinished();
	}
	#endregion

	/// <summary>
	/// Clicks come back only after the reward video callback returns.
	/// </summary>
	void OnMsFreeClick(GUIFreeMelodianStoneButton _button)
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

	void OnItemSlotClick(GUIStoreRandomSellSlot _slot)
	{
		AllowClick(false);

		// A locked slot only plays the disc sound and its bounce, then enables clicks again.
		if(_slot.IsLocked)
		{
			mySound.DiscPlaySound(true);
			_slot.PlayButtonScaleOnTween(() => AllowClick(true));
		}
		else
		{
			mySound.OkPlaySound(true);
			_slot.PlayButtonScaleOnTween(() => OpenMsgDetailBox(_slot));
		}
	}

	void OpenMsgDetailBox(GUIStoreRandomSellSlot _slot)
	{
		GUIMsgTradePopupPanel msg = myManager.CreateMsgTradePopupPanel();
		NGUITools.SetLayer(msg.gameObject, this.gameObject.layer);
		msg.FadeIn(_slot.Item, _slot.Image);
		// Buy checks coins after the popup closes. Cancel, or a false selection, just enables
		// clicks again. Other button types only close the popup.
		msg.onSelected = (select, type) =>
        {
            if(select)
            {
				if (type == GUIDialogButtonType.Buy)
					msg.onCloseFinished = () => CheckPlayerCoin(_slot.Item);
				if (type == GUIDialogButtonType.Cancel)
					msg.onCloseFinished = () => AllowClick(true);
				msg.FadeOut();
            }
            else
            {
				msg.onCloseFinished = () => AllowClick(true);
				msg.FadeOut();
            }
        };
	}

	void CheckPlayerCoin(RandomShopItem _item)
	{
		// A price equal to the coins is affordable. For example, 100 coins buys an item priced at
		// 100.
		if(Player.Instance.Coins < _item.Price)
		{
			PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL);
			msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.oz_not_head);
			msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.oz_not_text);
			msg.onSelected = (ok) =>
            {
                msg.onClosed = () =>
                {
                    if(ok)
                    {
                        // Opens the exchange panel by closing this one, through OpenExchangePanel.
                        OpenExchangePanel();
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
			RequestBuyItem(_item);
		}
	}

	void OpenExchangePanel()
	{
		GUIStoreExchangeCoinPanel mPanel = myManager.StoreMainPanel.CreateExchangePanel();
		// The exchange panel fades in from OnCloseFinished, before this panel is destroyed.
		onInsideCloseFinished = () => mPanel.FadeIn();
		FadeOut();
	}

    void RequestBuyItem(RandomShopItem _item)
    {
        GUIEvolutionLoading loadingBox = myManager.CreateLoadingBox();
        loadingBox.FadeIn();

        // The loading box is hidden before either branch. On success the result is stored, the
        // status bar refreshed and the type-specific result shown. On error, OK retries the same
        // item and cancel enables clicks again.
        DynamicSingleton<DataManager>.Instance.BuyRandomShopItem(_item, (error, item) =>
        {
            loadingBox.FadeOut();
            if(error != null)
            {
                PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL);
                msg.HeaderLabel = error;
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                msg.onSelected = (ok) =>
                {
                    msg.onClosed = () =>
                    {
                        if (ok)
                        {
                            RequestBuyItem(_item);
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
                boughtItem = item;
                myManager.PlayerStatusBar.UpdateValue();
                OnBuySuccessCallBack(_item, item);
            }
        });
    }

	void OnBuySuccessCallBack(RandomShopItem _random, StoreItem _result)
	{
		// Character, PhantomKey and Baton show a full card, and a plain Item is marked sold at
		// once. A BatonBox plays the gacha hall with the box model. In every case OnItemSold runs
		// after that panel closes, and an unknown type throws.
		switch(_random.Type)
		{
			case ShopItemType.Character:
				Character character = _result.Item as Character;
				OpenProfile(character, () => OnItemSold(_random));
				break;
			case ShopItemType.PhantomKey:
				PhantomKey phantomkey = _result.Item as PhantomKey;
				OpenProfile(phantomkey, () => OnItemSold(_random));
				break;
			case ShopItemType.Item:
				OnItemSold(_random);
				break;
            case ShopItemType.Baton:
                Baton baton = _result.Item as Baton;
                OpenProfile(baton, () => OnItemSold(_random));
                break;
            case ShopItemType.BatonBox:
                Baton batonInBox = _result.Item as Baton;
                RandomShopBatonBox batonBoxValue = _random as RandomShopBatonBox;
                GUIGachaHallMainPanel gha = myManager.CreateGachaHallPanel();
                gha.onCloseFinished = () => OnItemSold(_random);
                gha.FadeIn(batonInBox, batonBoxValue.BatonBoxDetails.BatonBoxModel);
                break;
            default:
                throw new ArgumentOutOfRangeException();
		}
	}

	/// <summary>
	/// Marks sold every slot whose Item equals the bought one, then raises the purchase callback.
	/// </summary>
	void OnItemSold(RandomShopItem _item)
	{
        for (int i = 0; i < itemSlots.Length; i++)
        {
            if(_item != null)
                if(itemSlots[i].Item.Equals(_item))
                    itemSlots[i].Sold();
        }

		OnBuyFinished();
	}

    /// <summary>
    /// Removes the item from itemList and realigns the slots on the next end of frame.
    /// </summary>
    void OnItemChanged(RandomShopItem _removed)
    {
        itemList.Remove(_removed);
        StartCoroutine(Adjustment());
    }

    System.Collections.IEnumerator Adjustment()
    {
        yield return new WaitForEndOfFrame();

        SetNewAlingment(itemList);
    }

    /// <summary>
    /// Refills the slots from the front with the remaining items and hides the rest. With 5 slots
    /// and 3 items, slots 0 to 2 are refilled and slots 3 and 4 are hidden. With no items left, the
    /// no-item view grows in before OnBuyFinished.
    /// </summary>
    void SetNewAlingment(List<RandomShopItem> _items)
    {
        for (int i = 0; i < itemSlots.Length; i++)
        {
            if (i < _items.Count)
            {
                itemSlots[i].SetValueOnRandomSellSlot(_items[i], cacheImages.GetSprite(_items[i]));
                itemSlots[i].gameObject.SetActive(true);
            }
            else itemSlots[i].gameObject.SetActive(false);
        }
        countItems = _items.Count;

        if (_items.Count > 0)
        {
            mScrollView.UpdateScrollbars(true);
            OnBuyFinished();
        }
        else
        {
            PlayNoItemScaleOnTween(true, () => OnBuyFinished());
        }
    }

    /// <summary>
    /// Passes the last successful purchase, which is null if nothing has been bought yet.
    /// </summary>
    void OnBuyFinished()
    {
        AllowClick(true);

        if (onBuyFinished != null)
            onBuyFinished(boughtItem);
    }

	/// <summary>
	/// The three overloads differ only in the type handed to FadeIn. _callback runs when the full
	/// card closes.
	/// </summary>
	void OpenProfile(Character _character, Action _callback)
	{
		AllowClick(false);
		mySound.OkPlaySound(true);

		GUIFullCardMainPanel fcm = myManager.CreateFullcard();
		fcm.onCloseFinished = () => _callback();
		fcm.FadeIn(_character);
	}

	void OpenProfile(Baton _baton, Action _callback)
	{
		AllowClick(false);
		mySound.OkPlaySound(true);

		GUIFullCardMainPanel fcm = myManager.CreateFullcard();
		fcm.onCloseFinished = () => _callback();
		fcm.FadeIn(_baton);
	}

	void OpenProfile(PhantomKey _phantomkey, Action _callback)
	{
		AllowClick(false);
		mySound.OkPlaySound(true);

		GUIFullCardMainPanel fcm = myManager.CreateFullcard();
		fcm.onCloseFinished = () => _callback();
		fcm.FadeIn(_phantomkey);
	}
}
