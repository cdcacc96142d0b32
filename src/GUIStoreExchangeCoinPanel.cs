/*
 * Builds a scrolling list of coin exchange slots from the serialized price list and slides them
 * in. Picking a slot lets the player trade its price in Player diamonds for coins through
 * DataManager.Exchange. SetValueOnStart creates the slots, then after a short coroutine wait the
 * string FadeIn plays the entry tweens; when the last mover finishes, FFPS_Finished parents the
 * slots into the grid, hooks up the buttons and enables clicks. Leaving goes through FadeOut,
 * which disables input and plays the exit tweens, and OnCloseFinished then runs
 * onInsideCloseFinished, destroys this object and calls onCloseFinished. An empty list swaps the
 * slot tweens for a scale tween on a no-item label.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUIStoreExchangeCoinPanel : GUIBaseFadePanel
{
    /// <summary>
    /// Only the first MAX_MOVE slots get a mover on entry; slots past it stay at the off-screen x
    /// offset until FFPS_Finished moves them into the grid and Reposition lays them out.
    /// </summary>
    private const int MAX_MOVE = 5;

    [Serializable]
    public class InnerExchangeData
    {
        /// <summary>
        /// Price in diamonds for one exchange entry; the coin amount is derived from it in
        /// GUIExchangeMoneyData.
        /// </summary>
        public int price = 1;
    }

	/// <summary>
	/// List order matters: each entry's position becomes its Index, which picks the slot's sprite.
	/// </summary>
	public List<InnerExchangeData> exchangeValue;
	public TweenScale noitemScaler;
    public GUISlotScrollMoveValue slotMoveVal;
	public GUIScaleValue noitemScaleVal;
	
    public UIGrid mGrid;
    private UIScrollView mScrollView;
    public GameObject slotPrefab;
    private GUIStoreExchangeCoinSlot[] itemSlots;
    private GUIFreeMelodianStoneButton btnFreeMs;
	
    private int countItems;
    private GUIDirection mDirection;
    /// <summary>
    /// Tweens that run the current slide; the last one carries the finish callback, and GetNewMover
    /// rebuilds the list before an exit.
    /// </summary>
    private List<TweenPosition> itemsMover = new List<TweenPosition>();
	
	/// <summary>
	/// Entry from the right (FadeIn) or the left (FadeBack); the enum's numeric value is used as
	/// the x offset the slots slide from.
	/// </summary>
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
    /// Input is disabled and the button handlers are detached before the exit tween, so no click
    /// can start a second transition; OnCloseFinished runs when the last mover or the no-item
    /// scaler finishes. Callers set mDirection first, because it decides where the slots slide to.
    /// </summary>
    public void FadeOut()
    {
        AllowClick(false);
        if(mScrollView != null && mScrollView.verticalScrollBar != null)
        {
            mScrollView.verticalScrollBar.gameObject.SetActive(false);
        }
        if (headTitle != null)
        {
            headTitle.FadeOut();
        }
        btnFreeMs.onClicked = null;
        btnHeadDisc.onClick = null;
        btnMainmap.onClick = null;
        myManager.ClearDragScrollView();
        PlayOnTween(false);
    }

    /// <summary>
    /// Reached from WaitForDataStreaming once the wait ends; returns the message unchanged.
    /// </summary>
    protected override string FadeIn(string _msg)
    {
        headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Coin, true);
        PlayOnTween(true);
        return _msg;
    }

    /// <summary>
    /// Picks the movers for the exit slide from the slots currently visible in the scroll view,
    /// since the user may have scrolled away from the first five. The old last mover's finish
    /// callback is cleared first, so it cannot fire OnStartFinished again if that mover is reused.
    /// With no items the list stays empty and the no-item scaler is used instead.
    /// </summary>
    private void GetNewMover()
    {
        if (itemsMover.Count > 0)
            itemsMover[itemsMover.Count - 1].onFinished.Clear();
        itemsMover.Clear();
        if (countItems > 0)
        {
            foreach (GUIStoreExchangeCoinSlot slot in itemSlots)
            {
                if (slot.VerifyInvisibility(mScrollView.panel))
                {
                    itemsMover.Add(slot.Mover);
                }
            }
        }
    }

    /// <summary>
    /// The main-menu panel is created now, but its FadeBack is deferred through
    /// onInsideCloseFinished until this panel has finished closing.
    /// </summary>
    protected override void OnHeadDiscButtonClick()
    {
        if (myManager.StoreMainPanel != null)
        {
            GUIStoreMainmenuPanel mPanel = myManager.StoreMainPanel.CreateStoreMainmenuPanel();
            onInsideCloseFinished = delegate { mPanel.FadeBack(true); };
        }
        GetNewMover();
        mDirection = GUIDirection.Right;
        FadeOut();
    }
    /// <summary>
    /// Fades the store main panel together with this one and lets it finish its own close after
    /// this panel is destroyed.
    /// </summary>
    protected override void OnMainmapButtonClick()
    {
        if (myManager.StoreMainPanel != null)
        {
            myManager.StoreMainPanel.FadeOut();
            onInsideCloseFinished = delegate { myManager.StoreMainPanel.OnCloseFinished(true); };
        }
        GetNewMover();
        mDirection = GUIDirection.Right;
        FadeOut();
    }
    /// <summary>
    /// 'this == null' is true once Unity has destroyed the object, so late callbacks arriving after
    /// OnCloseFinished return here instead of touching destroyed widgets.
    /// </summary>
    public override void AllowClick(bool _isAllow)
    {
        if(this == null)
        {
            return;
        }
        if(itemSlots != null)
        {
            foreach (GUIStoreExchangeCoinSlot slot in itemSlots)
            {
                slot.AllowClick(_isAllow);
            }
        }
        base.btnHeadDisc.AllowClick(_isAllow);
        base.btnMainmap.AllowClick(_isAllow);
        btnFreeMs.AllowClick(_isAllow);
    }

    /// <summary>
    /// Prepares both layouts before anything is shown. The no-item label starts at scale zero, with
    /// its localized text wrapped in literal double quotes. The slots are created under the scroll
    /// view rather than the grid and are stacked by hand.
    /// </summary>
    protected override void SetValueOnStart()
	{
        base.SetValueOnStart();
        btnFreeMs = myManager.StoreMainPanel.btnFreeMS;
		noitemScaler.transform.localScale = Vector3.zero;
        noitemScaler.gameObject.GetComponent<UILabel>().text = @"""" + Localization.Get(LocalizeRuntimeMenu.Instance.no_item) + @"""";

        List<GUIExchangeMoneyData> exchanges = GetExchangeDatas;
        countItems = exchanges.Count;
        itemsMover.Clear();
		if (countItems > 0) 
		{
			mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);

            itemSlots = new GUIStoreExchangeCoinSlot[countItems];

            // Slots are stacked downward from the grid's y by cellHeight: with grid y 0 and
            // cellHeight 120, three slots sit at 0, -120 and -240, all at the off-screen x offset.
            float yPos = mGrid.transform.localPosition.y;
            float yHeight = mGrid.cellHeight;
            float xPos = (float)mDirection;

            for (int i = 0; i < itemSlots.Length; i++)
            {
                itemSlots[i] = FunctionBeta.CreatePrefab<GUIStoreExchangeCoinSlot>(slotPrefab, mScrollView.transform);

                itemSlots[i].name = (i + 1) + "_exchange slot";

                itemSlots[i].transform.localPosition = new Vector3(xPos, yPos, 0f);
                itemSlots[i].SetValue(exchanges[i]);
                itemSlots[i].onClicked = OnItemClick;

				if(i < MAX_MOVE)
				{
                	itemsMover.Add(itemSlots[i].Mover);
				}

                yPos -= yHeight;
            }
            transform.gameObject.SetActive(true);
            // Both branches wait 0.135 seconds before the fade-in starts.
            StartCoroutine(WaitForDataStreaming(0.135f));
		}
		else
		{
			transform.gameObject.SetActive(true);
            StartCoroutine(WaitForDataStreaming(0.135f));
		}
	}
    protected override IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);
        FadeIn("edit...01/10/58");
    }
    /// <summary>
    /// The open path always ends in OnStartFinished and the close path in OnCloseFinished,
    /// whichever tween is used.
    /// </summary>
    protected override void PlayOnTween(bool _isFadeIn)
    {
		if(_isFadeIn)
		{
			if(countItems > 0)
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
			if(countItems > 0)
			{
                PlaySlotOnTween(false, mDirection, OnCloseFinished);
			}
			else
			{
                PlayNoItemScaleOnTween(false, OnCloseFinished);
			}
		}
    }

    protected override void PlaySlotOnTween(bool _isFadeIn, GUIDirection _direction, Action _callback)
    {
        // Only the last mover gets the finish callback. Because the delays grow by delaySpace it
        // starts last, so with equal durations its end marks the end of the whole slide.
        TweenPosition mOneItem = itemsMover[itemsMover.Count - 1];
        if (mOneItem.onFinished.Count > 0)
        {
            mOneItem.onFinished.Clear();
        }
        EventDelegate.Callback mEvent = delegate
        {
            if (_callback != null)
            {
                _callback();
            }
        };

        float moveVal = (float)_direction;
        // Delays run delay, delay plus space, and so on: delayIn 0.1 with delaySpace 0.05 gives
        // 0.1, 0.15, 0.2. Entry moves each slot from the x offset to 0, keeping its y; exit moves
        // it from its current position out to the offset.
        if (_isFadeIn)
        {
            float _delay = slotMoveVal.delayIn;
            foreach (TweenPosition mover in itemsMover)
            {
                mover.duration = slotMoveVal.durationIn;
                mover.delay = _delay;
                mover.animationCurve = slotMoveVal.curveIn;
                mover.from = new Vector3(moveVal, mover.transform.localPosition.y, mover.transform.localPosition.z);
                mover.to = new Vector3(0, mover.transform.localPosition.y, mover.transform.localPosition.z);
                mover.enabled = true;
                mover.ResetToBeginning();

                _delay += slotMoveVal.delaySpace;
            }
        }
        else
        {
            float _delay = slotMoveVal.delayOut;
            foreach (TweenPosition mover in itemsMover)
            {
                mover.duration = slotMoveVal.durationOut;
                mover.delay = _delay;
                mover.animationCurve = slotMoveVal.curveOut;
                mover.from = mover.transform.localPosition;
                mover.to = new Vector3(moveVal, mover.transform.localPosition.y, mover.transform.localPosition.z);
                mover.enabled = true;
                mover.ResetToBeginning();

                _delay += slotMoveVal.delaySpace;
            }
        }
        mOneItem.SetOnFinished(mEvent);
    }
    /// <summary>
    /// Scales the no-item label from noitemScaleVal.start to end, or the reverse on exit. Any
    /// earlier finish callback is cleared so only this call's callback fires.
    /// </summary>
    private void PlayNoItemScaleOnTween(bool _isFadeIn, Action _callback = null)
    {
        if (noitemScaler.onFinished.Count > 0)
        {
            noitemScaler.onFinished.Clear();
        }
        EventDelegate.Callback mEvent = delegate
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
        noitemScaler.SetOnFinished(mEvent);
    }

    protected override void OnStartFinished()
    {
        StartCoroutine(FFPS_Finished());
    }
    /// <summary>
    /// Waits to the end of the frame after the entry tween, then moves the slots under the grid so
    /// Reposition lays out all of them, including those past MAX_MOVE. It then registers the scroll
    /// view for dragging and refreshes and shows the scrollbar. Button handlers are attached and
    /// clicks enabled only here, so no input is accepted during the slide.
    /// </summary>
    protected override IEnumerator FFPS_Finished()
    {
        yield return new WaitForEndOfFrame();
        if (countItems > 0)
        {
            foreach (GUIStoreExchangeCoinSlot slot in itemSlots)
            {
                slot.transform.parent = mGrid.transform;
            }

            mGrid.Reposition();
            myManager.AddDragScrollView(mScrollView);
            mScrollView.UpdateScrollbars(true);
            mScrollView.verticalScrollBar.gameObject.SetActive(true);
        }
        base.btnHeadDisc.onClick = OnHeadDiscButtonClick;
        base.btnMainmap.onClick = OnMainmapButtonClick;
        btnFreeMs.onClicked = OnMsFreeClick;
        AllowClick(true);
        if(onStartFinished != null)
        {
            onStartFinished();
        }
    }
    /// <summary>
    /// onInsideCloseFinished runs before Destroy so the next panel can start, and onCloseFinished
    /// runs after it.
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
    /// Clicks stay disabled until the reward video flow calls back.
    /// </summary>
    private void OnMsFreeClick(GUIFreeMelodianStoneButton _button)
    {
        AllowClick(false);
        _button.PlayButtonScaleOnTween(delegate
        {
            myManager.StoreMainPanel.WatchRewardVideo(delegate { AllowClick(true); });
        });
    }
    /// <summary>
    /// Every branch ends by re-enabling clicks or by leaving the panel, so input stays blocked
    /// while a popup or request is pending.
    /// </summary>
    private void OnItemClick(GUIStoreExchangeCoinSlot _slot)
    {
        AllowClick(false);
        if (_slot.IsLocked)
        {
            mySound.DiscPlaySound(true);
            _slot.PlayOnceScaleOnTween(delegate
            {
                AllowClick(true);
            });
        }
        else
        {
            mySound.OkPlaySound(true);
            _slot.PlayOnceScaleOnTween(delegate
            {
                var msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
                msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.oz_conf_head);
                // The {ms} and {oz} placeholders are replaced with the price and coin amounts
                // formatted with group separators, for example 1500 as 1,500 under an English
                // culture.
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.oz_conf_text).Replace("{ms}", _slot.ExchangeData.Price.ToString("#,0")).Replace("{oz}", _slot.ExchangeData.Coin.ToString("#,0"));
                // The action waits for onClosed, so the next popup or request starts only after
                // this popup has closed.
                msg.onSelected = delegate(bool ok)
                {
                    msg.onClosed = delegate()
                    {
                        if (ok)
                        {
                            // A price equal to the diamond balance is allowed. Only a larger price
                            // opens the not-enough popup, whose OK leads to the stone shop.
                            if (_slot.ExchangeData.Price > Player.Instance.Diamonds)
                            {
                                msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
                                msg.HeaderLabel = Localization.Get("melodianstone_not_header");
                                msg.DescriptionLabel = Localization.Get("melodianstone_not_text");
                                msg.onSelected = delegate(bool _ok)
                                {
                                    if(_ok)
                                    {
                                        OpenMelodainStoneShop();
                                    }
                                    else
                                    {
                                        AllowClick(true);
                                    }
                                };
                            }
                            else
                            {
                                RequestExchange(_slot.ExchangeData);
                            }
                        }
                        else
                        {
                            AllowClick(true);
                        }
                    };
                };
            });
        }
    }
    /// <summary>
    /// Shows a loading box that stays up until the reply and asks DataManager to exchange the
    /// price. A non-null error string becomes the popup header; OK retries with the same data by
    /// calling this method again, and cancel re-enables clicks. On success the status bar is
    /// refreshed and a coin sound plays.
    /// </summary>
    private void RequestExchange(GUIExchangeMoneyData _data)
    {
        GUIEvolutionLoading loadBox = myManager.CreateLoadingBox();
        loadBox.FadeIn(float.MaxValue, false, null);

        DynamicSingleton<DataManager>.Instance.Exchange(_data.Price, delegate(string error)
        {
            loadBox.FadeOut();
            if (error != null)
            {
                PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
                msg.HeaderLabel = error;
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                msg.onSelected = delegate(bool ok)
                {
                    msg.onClosed = delegate()
                    {
                        if (ok)
                        {
                            RequestExchange(_data);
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
                myManager.PlayerStatusBar.UpdateValue();
			    mySound.OzCoinPlaySound(true);
                AllowClick(true);
            }
        });
    }
    /// <summary>
    /// When the shop is flagged closed, only a notice is shown and clicks return after it closes.
    /// Otherwise this panel slides out to the right, and the stone shop panel fades back once this
    /// one is gone.
    /// </summary>
    private void OpenMelodainStoneShop()
    {
        if (myManager.StoreMainPanel.isMsShopClose)
        {
            PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_ONLY, true, true, 1, false);
            msg.HeaderLabel = "MELODIAN STONE SHOP";
            msg.DescriptionLabel = "sorry is now close...";
            msg.onClosed = delegate { AllowClick(true); };
        }
        else
        {
            if (myManager.StoreMainPanel != null)
            {
                GUIMelodianStoneStorePanel mPanel = myManager.StoreMainPanel.CreateMelodianStonePanel();
                onInsideCloseFinished = delegate { mPanel.FadeBack(); };
            }
            GetNewMover();
            mDirection = GUIDirection.Right;
            FadeOut();
        }
    }

    /// <summary>
    /// Builds a fresh list on every read, pairing each price with its position in exchangeValue.
    /// </summary>
    public List<GUIExchangeMoneyData> GetExchangeDatas
    {
        get 
        {
            List<GUIExchangeMoneyData> result = new List<GUIExchangeMoneyData>();
            for(int i=0; i<exchangeValue.Count; i++)
            {
                result.Add(new GUIExchangeMoneyData(exchangeValue[i].price, i));
            }
            return result;
        }
    }
}

/// <summary>
/// Holds one exchange entry. Coin is computed once at construction as price times the current
/// ExchangeRate, so price 3 at a rate of 100 gives 300 coins; existing objects do not follow later
/// rate changes.
/// </summary>
public class GUIExchangeMoneyData
{
    private int coin;
    private int price;
    private int index;

    public GUIExchangeMoneyData(int _price, int _index)
    {
        price = _price;
        coin = _price * DynamicSingleton<DataManager>.Instance.ExchangeRate;
        index = _index;
    }

    public int Coin { get { return coin; } }
    public int Price { get { return price; } }
    public int Index { get { return index; } }
}
