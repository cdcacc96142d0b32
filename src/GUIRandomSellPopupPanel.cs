/*
 * Shows a popup of random-shop items for sale, with one slot per item, and animates the panel in
 * and out with NGUI tweens. FadeIn stores the list and resets the panel; the slots are built once
 * their sprites arrive, and after a short delay the panel tweens in. Input turns on, and
 * onStartFinished fires, when the trader slide-in ends. Clicking an unlocked slot opens a trade
 * dialog; Buy checks the player's coins, buys through DataManager, shows a reward panel chosen by
 * item type, marks the slot sold and raises onBuyFinished. AllowClick(false) blocks input during
 * each step, and the OK button fades the popup out, destroys it, then raises onCloseFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIRandomSellPopupPanel : MonoBehaviour
{
    #region Fields

    public TweenScale mainScaler;
    public TweenAlpha mainAlpher;
    public TweenPosition traderMover;
    public TweenPosition textboxMover;
    public TweenScale noitemScaler;

    public GUIScaleValue mainScaleVal;
    public GUIAlphaValue mainAlphaVal;
    public GUIMoveValue traderMoveVal;
    public GUIMoveValue textboxMoveVal;
    public GUIScaleValue noitemScaleVal;

    public GUIOnButtonItemSelected btnTrader;
    public GUIOnMouse2dArea btnOk;

    public UIGrid mGrid;
    private UIScrollView mScrollView;
    private TweenScale btnOkScaler;

    public GameObject itemPrefab;
    /// <summary>
    /// Parallel to itemList by index; left null when the list is empty, which is why every loop
    /// over it is guarded by countItems or runs only after a purchase.
    /// </summary>
    private GUIStoreRandomSellSlot[] itemSlots;

    private GUIServiceBackgroundManager myManager;
    private GUIMainSound mySound;

    private List<RandomShopItem> itemList;
    /// <summary>
    /// Result of the latest successful purchase; it is what onBuyFinished passes out.
    /// </summary>
    private StoreItem boughtItem;

    private int countItems;
    /// <summary>
    /// True while the scroll view still has vertical momentum; the OK button handlers return early
    /// when it is set, so a drag that ends over the button does not press it.
    /// </summary>
    private bool isDragingScroll;

    private GUIEvolutionLoading loadingBox;

    #endregion

    #region Events

    public Action<StoreItem> onBuyFinished;
    public Action onStartFinished;
    public Action onCloseFinished;
    /// <summary>
    /// Runs inside OnCloseFinished before the popup is destroyed; OpenExchangePanel uses it to show
    /// the exchange panel once this popup has faded out.
    /// </summary>
    private Action onInsideCloseFinished;

    #endregion

    #region Unity Methods

    // Update is called once per frame
    void Update()
    {
        // Any nonzero vertical momentum, even a small leftover from an ended drag, counts as
        // dragging until it reaches exactly zero.
        if (mScrollView != null) { if (Mathf.Abs(mScrollView.currentMomentum.y) > 0) { isDragingScroll = true; } else { isDragingScroll = false; } }
    }

    #endregion

    #region Class Methods

    public void FadeIn(List<RandomShopItem> _items)
    {
        // The list must be set before SetValueOnStart, which reads its Count.
        itemList = _items; SetValueOnStart();
    }

    public void FadeOut()
    {
        // Input is blocked first so nothing can be clicked while the fade-out tweens run;
        // OnCloseFinished fires when the main scale tween ends.
        AllowClick(false); PlayOnTween(false);
    }

    protected string FadeIn(string _msg)
    {
        // Plays the fade-in tweens; the returned string is ignored by its caller.
        PlayOnTween(true); return _msg;
    }

    public void AllowClick(bool _isAllow)
    {
        // Unity's overloaded equality makes a destroyed component compare equal to null, so calls
        // that arrive after OnCloseFinished has destroyed the popup return here.
        if (this == null) { return; }

        btnTrader.AllowClick(_isAllow);
        btnOk.AllowClick(_isAllow);

        // itemSlots exists only when there are items, so the loop is skipped for an empty list.
        if (countItems > 0)
        {
            foreach (var slot in itemSlots) { slot.AllowClick(_isAllow); }
        }
    }

    /* Set Value on startup popup */

    protected void SetValueOnStart()
    {
        myManager = Singleton<GUIServiceBackgroundManager>.Instance;
        mySound = Singleton<GUIMainSound>.Instance;

        // Puts every animated part at its starting pose before the object is shown, so nothing
        // flashes at its final pose before the tweens begin.
        noitemScaler.transform.localScale = Vector3.zero;
        traderMover.transform.localPosition = traderMoveVal.start;
        textboxMover.transform.localPosition = textboxMoveVal.start;
        mainAlpher.GetComponent<UIRect>().alpha = 0;

        transform.gameObject.SetActive(true);

        SetOkButton();
        btnTrader.onClick = OnTraderButtonClick;

        countItems = itemList.Count;

        if (countItems > 0)
        {
            // The scroll view sits on an ancestor of the grid; it is looked up only when there are
            // items, and FFPS_Finished uses it under the same count check.
            mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);

            itemSlots = new GUIStoreRandomSellSlot[countItems];

            float mPos = mGrid.transform.localPosition.y;
            float mSpace = mGrid.cellHeight;

            // The slots are built inside the sprite callback, so they appear only once all item
            // sprites are available; until then the array holds nulls.
            SpriteProviderFactory.Instance.GetSpriteProvider(itemList, images =>
            {
                for (int i = 0; i < itemSlots.Length; i++)
                {
                    var slot = FunctionBeta.CreatePrefab<GUIStoreRandomSellSlot>(itemPrefab, mGrid.transform);
                    // Numbered from 1, so three items give the names 1_Item Random Slot to 3_Item
                    // Random Slot.
                    slot.name = (i + 1) + "_Item Random Slot";

                    slot.SetValueOnRandomSellSlot(itemList[i], images.GetSprite(itemList[i]));
                    slot.onClicked = OnItemSlotClick;

                    itemSlots[i] = slot; mPos -= mSpace;
                }

                // Reposition lays the new slots out in grid cells; it runs after all are created
                // so the layout is computed once.
                mGrid.Reposition(); transform.gameObject.SetActive(true);

                // Both branches wait the same 0.135 seconds before the fade-in tweens start.
                StartCoroutine(WaitForDataStreaming(0.135f));
            });
        }
        else
        {
            transform.gameObject.SetActive(true);

            StartCoroutine(WaitForDataStreaming(0.135f));
        }
    }

    /// <summary>
    /// Shows a loading box until the item list arrives. On error it hides the box and offers a
    /// retry, where OK calls itself again and Cancel runs the close path. On success the callback
    /// receives the items together with the loading box, still open.
    /// </summary>
    [Obsolete]
    private void RequestRandomShopItems(Action<List<RandomShopItem>, GUIEvolutionLoading> _callback)
    {
        loadingBox = myManager.CreateLoadingBox();
        loadingBox.FadeIn(float.MaxValue, false, null);

        DynamicSingleton<DataManager>.Instance.GetRandomShopItem((error, items) =>
        {
            if (error != null)
            {
                loadingBox.FadeOut();

                var msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true);
                msg.HeaderLabel = error; msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);

                // The action is set on onClosed from within onSelected, so the retry or close runs
                // only after the error popup has finished closing.
                msg.onSelected = ok => { msg.onClosed = new Action(delegate { if (ok) { RequestRandomShopItems(_callback); } else { OnCloseFinished(); } }); };
            }
            else
            {
                _callback(items, loadingBox);
            }
        });
    }

    protected IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);

        FadeIn("edit...17/11/58");
    }

    private void SetOkButton()
    {
        var btnOkWidget = btnOk.GetComponent<UIWidget>();

        // Pressing inside the button greys it, and pressing outside or releasing whitens it; the
        // click action runs only on a release inside the area.
        btnOk.onMouseDownInArea = new Action(delegate
        {
            if (isDragingScroll) { return; }
            btnOkWidget.color = Color.gray;
        });

        btnOk.onMouseDownOutSideArea = new Action(delegate
        {
            if (isDragingScroll) { return; }
            btnOkWidget.color = Color.white;
        });

        btnOk.onMouseUp = new Action(delegate
        {
            if (isDragingScroll) { return; }
            btnOkWidget.color = Color.white;
        });

        btnOk.onMouseUpInArea = new Action(delegate
        {
            if (isDragingScroll) { return; }
            OnOKButtonClick();
        });
    }

    protected void PlayOnTween(bool _isFadeIn)
    {
        // Only the trader slide-in carries the start callback and only the main scale carries the
        // close callback, so the start waits for the trader tween's delay and duration and the
        // close for the scale tween's.
        if (_isFadeIn)
        {
            PlayMainScaleOnTween(true); PlayMainAlphaOnTween(true);
            PlayTextboxMoveOnTween(true); PlayTraderMoveOnTween(true, OnStartFinished);
        }
        else
        {
            PlayMainScaleOnTween(false, OnCloseFinished); PlayMainAlphaOnTween(false);
        }
    }

    private void PlayMainScaleOnTween(bool _isFadeIn, Action _callback = null)
    {
        // Clears callbacks left from an earlier run, so a fade-in finishing cannot trigger the
        // close handler set by a previous fade-out.
        if (mainScaler.onFinished.Count > 0) { mainScaler.onFinished.Clear(); }

        EventDelegate.Callback ft = delegate { if (_callback != null) { _callback(); } };

        if (_isFadeIn)
        {
            mainScaler.duration = mainScaleVal.durationIn;
            mainScaler.delay = mainScaleVal.delayIn;
            mainScaler.animationCurve = mainScaleVal.curveIn;
            mainScaler.from = mainScaleVal.start;
            // Fade-in always ends at full scale and fade-out always starts there, so the two
            // directions meet at Vector3.one whatever start and end hold.
            mainScaler.to = Vector3.one;

            // ResetToBeginning restarts the tween from its new from value, so a replay starts at
            // the right pose even after an earlier run ended.
            mainScaler.enabled = true; mainScaler.ResetToBeginning();
        }
        else
        {
            mainScaler.duration = mainScaleVal.durationOut;
            mainScaler.delay = mainScaleVal.delayOut;
            mainScaler.animationCurve = mainScaleVal.curveOut;
            mainScaler.from = Vector3.one;
            mainScaler.to = mainScaleVal.end;

            mainScaler.enabled = true; mainScaler.ResetToBeginning();
        }

        mainScaler.SetOnFinished(ft);
    }

    private void PlayMainAlphaOnTween(bool _isFadeIn, Action _callback = null)
    {
        if (mainAlpher.onFinished.Count > 0) { mainAlpher.onFinished.Clear(); }

        EventDelegate.Callback ft = delegate { if (_callback != null) { _callback(); } };

        if (_isFadeIn)
        {
            mainAlpher.duration = mainAlphaVal.durationIn;
            mainAlpher.delay = mainAlphaVal.delayIn;
            mainAlpher.animationCurve = mainAlphaVal.curveIn;
            mainAlpher.from = mainAlphaVal.start;
            // Alpha is taken to 1 on the way in and from 1 on the way out, mirroring the scale
            // tween.
            mainAlpher.to = 1;

            mainAlpher.enabled = true; mainAlpher.ResetToBeginning();
        }
        else
        {
            mainAlpher.duration = mainAlphaVal.durationOut;
            mainAlpher.delay = mainAlphaVal.delayOut;
            mainAlpher.animationCurve = mainAlphaVal.curveOut;
            mainAlpher.from = 1;
            mainAlpher.to = mainAlphaVal.end;

            mainAlpher.enabled = true; mainAlpher.ResetToBeginning();
        }

        mainAlpher.SetOnFinished(ft);
    }

    private void PlayNoItemScaleOnTween(bool _isFadeIn, Action _callback = null)
    {
        if (noitemScaler.onFinished.Count > 0) { noitemScaler.onFinished.Clear(); }

        EventDelegate.Callback ft = delegate { if (_callback != null) { _callback(); } };

        if (_isFadeIn)
        {
            noitemScaler.duration = noitemScaleVal.durationIn;
            noitemScaler.delay = noitemScaleVal.delayIn;
            noitemScaler.animationCurve = noitemScaleVal.curveIn;
            noitemScaler.from = noitemScaleVal.start;
            noitemScaler.to = noitemScaleVal.end;

            noitemScaler.enabled = true; noitemScaler.ResetToBeginning();
        }
        else
        {
            noitemScaler.duration = noitemScaleVal.durationOut;
            noitemScaler.delay = noitemScaleVal.delayOut;
            noitemScaler.animationCurve = noitemScaleVal.curveOut;
            // Unlike the main tweens, this and the move tweens run out by swapping their
            // configured end and start.
            noitemScaler.from = noitemScaleVal.end;
            noitemScaler.to = noitemScaleVal.start;

            noitemScaler.enabled = true; noitemScaler.ResetToBeginning();
        }

        noitemScaler.SetOnFinished(ft);
    }

    private void PlayTraderMoveOnTween(bool _isFadeIn, Action _callback = null)
    {
        if (traderMover.onFinished.Count > 0) { traderMover.onFinished.Clear(); }

        EventDelegate.Callback ft = delegate { if (_callback != null) { _callback(); } };

        if (_isFadeIn)
        {
            traderMover.duration = traderMoveVal.durationIn;
            traderMover.delay = traderMoveVal.delayIn;
            traderMover.animationCurve = traderMoveVal.curveIn;
            traderMover.from = traderMoveVal.start;
            traderMover.to = traderMoveVal.end;

            traderMover.enabled = true; traderMover.ResetToBeginning();
        }
        else
        {
            traderMover.duration = traderMoveVal.durationOut;
            traderMover.delay = traderMoveVal.delayOut;
            traderMover.animationCurve = traderMoveVal.curveOut;
            // The slide-out runs from end back to start, so a trader that has fully slid in
            // returns to where SetValueOnStart placed it.
            traderMover.from = traderMoveVal.end;
            traderMover.to = traderMoveVal.start;

            traderMover.enabled = true; traderMover.ResetToBeginning();
        }

        traderMover.SetOnFinished(ft);
    }

    private void PlayTextboxMoveOnTween(bool _isFadeIn, Action _callback = null)
    {
        if (textboxMover.onFinished.Count > 0) { textboxMover.onFinished.Clear(); }

        EventDelegate.Callback ft = delegate { if (_callback != null) { _callback(); } };

        if (_isFadeIn)
        {
            textboxMover.duration = textboxMoveVal.durationIn;
            textboxMover.delay = textboxMoveVal.delayIn;
            textboxMover.animationCurve = textboxMoveVal.curveIn;
            textboxMover.from = textboxMoveVal.start;
            textboxMover.to = textboxMoveVal.end;

            textboxMover.enabled = true; textboxMover.ResetToBeginning();
        }
        else
        {
            textboxMover.duration = textboxMoveVal.durationOut;
            textboxMover.delay = textboxMoveVal.delayOut;
            textboxMover.animationCurve = textboxMoveVal.curveOut;
            textboxMover.from = textboxMoveVal.end;
            textboxMover.to = textboxMoveVal.start;

            textboxMover.enabled = true; textboxMover.ResetToBeginning();
        }

        textboxMover.SetOnFinished(ft);
    }

    protected void OnStartFinished()
    {
        StartCoroutine(FFPS_Finished());
    }

    protected IEnumerator FFPS_Finished()
    {
        // Waiting to the end of the frame lets the grid and panel finish laying out before the
        // scrollbars are recalculated.
        yield return new WaitForEndOfFrame();

        if (countItems > 0) { mScrollView.UpdateScrollbars(true); }

        AllowClick(true);

        if (onStartFinished != null) { onStartFinished(); }
    }

    protected void OnCloseFinished()
    {
        // The inner callback runs first, while this popup still exists. Unity defers Destroy to
        // the end of the frame, so onCloseFinished also runs with the object alive.
        if (onInsideCloseFinished != null) { onInsideCloseFinished(); }

        Destroy(gameObject);

        if (onCloseFinished != null) { onCloseFinished(); }
    }

    private void OnItemSlotClick(GUIStoreRandomSellSlot _slot)
    {
        AllowClick(false);

        // A locked slot plays the rejection sound and re-enables input once its press animation
        // ends; an unlocked one opens the trade dialog after that animation.
        if (_slot.IsLocked)
        {
            mySound.DiscPlaySound(true);

            _slot.PlayButtonScaleOnTween(delegate
            {
                AllowClick(true);
            });
        }
        else
        {
            mySound.OkPlaySound(true);

            _slot.PlayButtonScaleOnTween(delegate { OpenMsgDetailBox(_slot); });
        }
    }

    private void OpenMsgDetailBox(GUIStoreRandomSellSlot _slot)
    {
        var msg = myManager.CreateMsgTradePopupPanel();
        // Gives the dialog this popup's layer so the same camera renders it.
        NGUITools.SetLayer(msg.gameObject, gameObject.layer);

        msg.FadeIn(_slot.Item, _slot.Image);

        msg.onSelected = (select, type) =>
        {
            if (select)
            {
                // Each handler is assigned before FadeOut, so the chosen action runs only once the
                // dialog has closed.
                if (type == GUIDialogButtonType.Buy) { msg.onCloseFinished = delegate { CheckPlayerCoin(_slot.Item); }; }
                if (type == GUIDialogButtonType.Cancel) { msg.onCloseFinished = delegate { AllowClick(true); }; }
                
                msg.FadeOut();
            }
            else
            {
                // Closing the dialog without a selection just restores input.
                msg.onCloseFinished = delegate { AllowClick(true); }; msg.FadeOut();
            }
        };
    }

    private void CheckPlayerCoin(RandomShopItem _item)
    {
        // With too few coins, OK closes this popup and opens the exchange panel, and Cancel stays
        // in it with input enabled again.
        if (Player.Instance.Coins < _item.Price)
        {
            // The shortfall test is strict: with 90 coins and a price of 100 the popup appears,
            // but with exactly 100 the purchase goes ahead.
            var msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true);
            msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.oz_not_head); msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.oz_not_text);

            msg.onSelected = ok =>
            {
                msg.onClosed = new Action(delegate
                {
                    if (ok) { OpenExchangePanel(); } else { AllowClick(true); }
                });
            };
        }
        else
        {
            RequestBuyItem(_item);
        }
    }

    private void OpenExchangePanel()
    {
        var mPanel = myManager.StoreMainPanel.CreateExchangePanel();

        // The exchange panel is created now but faded in only from OnCloseFinished, after this
        // popup's fade-out ends and just before it is destroyed.
        onInsideCloseFinished = delegate { mPanel.FadeIn(); }; FadeOut();
    }

    private void RequestBuyItem(RandomShopItem _item)
    {
        var loadingBox = myManager.CreateLoadingBox();
        loadingBox.FadeIn(float.MaxValue, false, null);

        DynamicSingleton<DataManager>.Instance.BuyRandomShopItem(_item, (error, item) =>
        {
            // The loading box is hidden before either branch, so it never stays up over the error
            // popup or the reward panel.
            loadingBox.FadeOut();

            if (error != null)
            {
                var msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true);
                msg.HeaderLabel = error; msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);

                msg.onSelected = ok =>
                {
                    msg.onClosed = new Action(delegate
                    {
                        // OK retries the same item by calling this method again; Cancel only
                        // restores input, leaving the popup open.
                        if (ok) { RequestBuyItem(_item); } else { AllowClick(true); }
                    });
                };
            }
            else
            {
                boughtItem = item;
                // Refreshes the status bar so the spent coins show before any reward panel opens.
                myManager.PlayerStatusBar.UpdateValue();
                
                OnBuySuccessCallBack(_item, item);
            }
        });
    }

    private void OnBuySuccessCallBack(RandomShopItem _random, StoreItem _result)
    {
        // Character, PhantomKey and Baton open a full card and count as sold when it closes; plain
        // items count as sold at once; a baton box opens the gacha hall with its box model and
        // counts as sold when that closes. Any other type throws ArgumentOutOfRangeException.
        switch (_random.Type)
        {
            case ShopItemType.Character:
                {
                    var temp = _result.Item as Character;
                    OpenProfile(temp, delegate { OnItemSold(_random); });
                }
                break;
            case ShopItemType.PhantomKey:
                {
                    var temp = _result.Item as PhantomKey;
                    OpenProfile(temp, delegate { OnItemSold(_random); });
                }
                break;
            case ShopItemType.Item:
                OnItemSold(_random);
                break;
            case ShopItemType.Baton:
                {
                    var temp = _result.Item as Baton;
                    OpenProfile(temp, delegate { OnItemSold(_random); });
                }
                break;
            case ShopItemType.BatonBox:
                {
                    var batton = _result.Item as Baton;
                    var batonBox = _random as RandomShopBatonBox;
 
                    var mPanel = myManager.CreateGachaHallPanel();
                    mPanel.onCloseFinished = delegate { OnItemSold(_random); };
 
                    mPanel.FadeIn(batton, batonBox.BatonBoxDetails.BatonBoxModel);
                }
                break;
            default: throw new ArgumentOutOfRangeException();
        }
    }

    private void OnItemSold(RandomShopItem _item)
    {
        for (int i = 0; i < itemSlots.Length; i++)
        {
            // Matches by Equals, so every slot holding an equal item is marked sold; a null item
            // marks none.
            if (_item != null && itemSlots[i].Item.Equals(_item)) { itemSlots[i].Sold(); }
        }

        OnBuyFinished();
    }

    private void OnBuyFinished()
    {
        // Input blocked since the slot click is restored here, at the end of every successful
        // purchase path.
        AllowClick(true);

        if (onBuyFinished != null) { onBuyFinished(boughtItem); }
    }

    private void OpenProfile(Character _character, Action _callback)
    {
        // Input stays blocked while the card is shown; the callback chain through OnItemSold and
        // OnBuyFinished turns it back on.
        AllowClick(false);

        mySound.OkPlaySound(true);

        var mPanel = myManager.CreateFullcard();
        mPanel.onCloseFinished = delegate { _callback(); };

        mPanel.FadeIn(_character);
    }

    private void OpenProfile(Baton _baton, Action _callback)
    {
        AllowClick(false);

        mySound.OkPlaySound(true);

        var mPanel = myManager.CreateFullcard();
        mPanel.onCloseFinished = delegate { _callback(); };

        mPanel.FadeIn(_baton);
    }

    private void OpenProfile(PhantomKey _phantomkey, Action _callback)
    {
        AllowClick(false);

        mySound.OkPlaySound(true);

        var mPanel = myManager.CreateFullcard();
        mPanel.onCloseFinished = delegate { _callback(); };

        mPanel.FadeIn(_phantomkey);
    }

    private void OnOKButtonClick()
    {
        AllowClick(false);

        mySound.OkPlaySound(true);

        // The button's press animation finishes before the popup starts fading out.
        PlayOKButtonScaleOnTween(FadeOut);
    }

    private void PlayOKButtonScaleOnTween(Action _callback = null)
    {
        // The button's TweenScale is fetched on first use and cached for later presses.
        if (btnOkScaler == null) { btnOkScaler = btnOk.GetComponent<TweenScale>(); }
        if (btnOkScaler.onFinished.Count > 0) { btnOkScaler.onFinished.Clear(); }

        EventDelegate.Callback ft = delegate { if (_callback != null) { _callback(); } };

        btnOkScaler.enabled = true; btnOkScaler.ResetToBeginning();

        // The list was cleared just above, so this added callback is the only one that fires.
        btnOkScaler.AddOnFinished(ft);
    }

    private void OnTraderButtonClick()
    {
        AllowClick(false);

        mySound.OkPlaySound(true);

        // Slides the textbox and trader back to their start positions; only the trader tween has a
        // callback, which hides the trader button and restores input.
        PlayTextboxMoveOnTween(false);
        PlayTraderMoveOnTween(false, delegate { btnTrader.gameObject.SetActive(false); AllowClick(true); });
    }

    #endregion
}
