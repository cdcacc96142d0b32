/*
 * Fetches promotion packs through InAppPurchaseManager, shows them as a sliding, scrollable list,
 * and runs the purchase flow for them. FadeIn or FadeBack sets the slide direction, then
 * SetValueOnStart shows a loading box, requests the packs and builds one slot per pack. After a
 * short coroutine delay the panel fades in, and either the first slots slide to centre or a "no
 * item" label scales up. Once that tween ends, FFPS_Finished loads images, repositions the table
 * and enables input. Clicks lead to a confirm popup, a purchase, result popups and RefreshDatas;
 * FadeOut slides the visible slots away and destroys the panel.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUIPromotionStorePanel : GUIBaseFadePanel {

    /// <summary>
    /// Only the first five slots built in SetValueOnStart get their TweenPosition queued for the
    /// opening slide. Later slots are created at the same entry X but are not tweened on the way
    /// in.
    /// </summary>
    private const int MAX_MOVER = 5;


    public TweenScale noitemScaler;
    public GUISlotScrollMoveValue moveVal;
    public GUIScaleValue noitemScaleVal;
    /// <summary>
    /// X positions for the three GUIDirection values. Slots rest at center, and GetDirectionPos
    /// picks left or right as the start of an entry slide or the end of an exit slide.
    /// </summary>
    public InnerSlotPositionValue xForSlot;

    public UITable mTable;

    private UIScrollView mScrollView;
    public GameObject itemPrefab;

    private GUIPromotionStoreSlot[] itemSlots;

    /// <summary>
    /// Local Y of the first slot. Each further slot sits 195 lower, so the third slot (i = 2) lands
    /// at -165.5 - 390 = -555.5.
    /// </summary>
    public float firstPositionY = -165.5f;

    /// <summary>
    /// Tweens that PlaySlotOnTween animates. It is filled with the first MAX_MOVER slots at build
    /// time and refilled by GetNewMovers before exit with only the slots visible at that moment.
    /// </summary>
    private List<TweenPosition> slotsMover = new List<TweenPosition>();

    private GUIEvolutionLoading loadingBox;

    private GUIFreeMelodianStoneButton btnFreeMs;

    private GUIDirection mDirection;

    private List<PromotionPack> itemList;
    /// <summary>
    /// Mirrors itemList.Count and gates every loop over itemSlots. itemSlots is only allocated when
    /// a load returns at least one pack.
    /// </summary>
    private int countItems;

    /// <summary>
    /// Raised at the end of a successful RefreshDatas after a purchase. If the list is now empty,
    /// it is raised only after the no-item label has scaled in.
    /// </summary>
    public Action onBuySuccess;

    [Serializable]
    public class InnerSlotPositionValue
    {
        public float left;
        public float center;
        public float right;
    }

    public void FadeIn()
    {
        // Right makes slots enter from xForSlot.right; FadeBack uses Left instead. Both run the
        // same load-and-build sequence.
        mDirection = GUIDirection.Right;
        SetValueOnStart();
    }

	public void	FadeBack() {
		mDirection = GUIDirection.Left;
		SetValueOnStart();
	}

    public void FadeOut()
    {
        // Input is locked and the button handlers are detached first, so no click can start
        // another flow while the exit tweens play. The exit slides toward whatever mDirection is
        // currently set.
        AllowClick(false);

        btnFreeMs.onClicked = null;
        btnHeadDisc.onClick = null;
        btnMainmap.onClick = null;

        // Movers are recollected from the slots visible now, because scrolling may have pushed the
        // first five out of view.
        GetNewMovers();

        if (headTitle != null)
        {
            headTitle.FadeOut();
        }
		if (mScrollView != null) {
			if (mScrollView.verticalScrollBar != null) {
				mScrollView.verticalScrollBar.gameObject.SetActive(false);
			}
		}
        // Plays either the no-item scale-out or the slot slide-out. Both paths end in
        // OnCloseFinished, which destroys this panel.
        PlayOnTween(false);
    }

    protected override string FadeIn(string _msg)
    {
        // SetValueOnStart left the panel at alpha 0 while slots were built. Restoring alpha here
        // reveals them at the moment the entry tweens start.
        gameObject.GetComponent<UIRect>().alpha = 1;

		headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Store);

        PlayOnTween(true);

        return _msg;
    }

    //PLAY ON TWEEN-----------------------------

    private void GetNewMovers()
    {
        slotsMover.Clear();

        if (countItems > 0)
        {
            for (int i = 0; i < itemSlots.Length; i++)
            {
                // VerifyVisibility also requires the slot's GameObject to be active, so slots
                // deactivated by RefreshDatas are skipped.
                if (itemSlots[i].VerifyVisibility(mScrollView.panel))
                {
                    slotsMover.Add(itemSlots[i].Mover);
                }
            }
        }
    }

    //Button event--------------------------------

    protected override void OnHeadDiscButtonClick()
    {
        if (myManager.StoreMainPanel != null)
        {
            // The main menu panel is created now, but its FadeBack is deferred until this panel
            // finishes closing. OnCloseFinished runs onInsideCloseFinished just before destroying
            // this object.
            GUIStoreMainmenuPanel mainMenu = myManager.StoreMainPanel.CreateStoreMainmenuPanel();

            onInsideCloseFinished = () =>
            {
                mainMenu.FadeBack(true);
            };
        }
        mDirection = GUIDirection.Right;
        FadeOut();
    }

    protected override void OnMainmapButtonClick()
    {
        if (myManager.StoreMainPanel != null)
        {
            // The store main panel starts fading out immediately, but its OnCloseFinished is
            // delayed until this panel's own exit tween has ended.
            myManager.StoreMainPanel.FadeOut();

            onInsideCloseFinished = () =>
            {
                myManager.StoreMainPanel.OnCloseFinished(true);
            };
        }
        mDirection = GUIDirection.Right;
        FadeOut();
    }

    //--------------------------------------------

    public override void AllowClick(bool _isAllow)
    {
        // Unity's overloaded equality makes this true once the component is destroyed. Late popup
        // or purchase callbacks can still reach this method after OnCloseFinished has run.
        if (this == null) { return; }

        if (countItems > 0)
        {
            foreach (GUIPromotionStoreSlot s in itemSlots)
            {
                s.AllowClick(_isAllow);
            }
        }

        if (btnHeadDisc != null)
        {
            btnHeadDisc.AllowClick(_isAllow);
        }

        if (btnMainmap != null)
        {
            btnMainmap.AllowClick(_isAllow);
        }

        btnFreeMs.AllowClick(_isAllow);
    }

    protected override void SetValueOnStart()
    {
        base.SetValueOnStart();

        // The free-stone button belongs to the store main panel. It must be fetched here, before
        // FadeOut, AllowClick or FFPS_Finished touch it.
        btnFreeMs = myManager.StoreMainPanel.btnFreeMS;

        // The label starts at zero scale. On exit, PlayOnTween reads its Y scale to tell whether
        // the no-item state is currently shown.
        noitemScaler.transform.localScale = Vector3.zero;
        noitemScaler.gameObject.GetComponent<UILabel>().text = "\"" + Localization.Get(LocalizeRuntimeMenu.Instance.no_item) + "\"";

        RequestStartedItems((List<PromotionPack> _items) =>
        {
            itemList = _items;

            countItems = itemList.Count;

            // The panel stays active but invisible so slots can be instantiated and placed before
            // FadeIn(string) reveals them.
            gameObject.GetComponent<UIRect>().alpha = 0;
            gameObject.SetActive(true);

            if (countItems > 0)
            {
                slotsMover.Clear();
                mScrollView = NGUITools.FindInParents<UIScrollView>(mTable.gameObject);
                itemSlots = new GUIPromotionStoreSlot[countItems];

                float _y = firstPositionY;
                float _yWidth = 195f;
                // Every slot starts at the entry side's X; after FadeIn, for example, that is
                // xForSlot.right. Only each slot's Y differs.
                float _posX = GetDirectionPos(mDirection);

                for (int i = 0; i < itemSlots.Length; i++)
                {
                    itemSlots[i] = FunctionBeta.CreatePrefab<GUIPromotionStoreSlot>(itemPrefab, mTable.transform);
                    itemSlots[i].transform.localPosition = new Vector3(_posX, _y);
                    // The name is prefixed with the 1-based index, so i = 2 gives "3_Item
                    // Promotion Slot".
                    itemSlots[i].name = (i + 1).ToString() + "_Item Promotion Slot";

                    itemSlots[i].SetValue(itemList[i]);

                    if (i < MAX_MOVER)
                    {
                        slotsMover.Add(itemSlots[i].Mover);
                    }

                    itemSlots[i].onClicked = OnItemSlotClick;

                    _y -= _yWidth;
                }

                // Both branches wait the same 0.135 s before WaitForDataStreaming hides the
                // loading box and starts the fade-in.
                StartCoroutine(WaitForDataStreaming(0.135f));
            }
            else
            {
                StartCoroutine(WaitForDataStreaming(0.135f));
            }
        });
    }

    private void RequestStartedItems(Action<List<PromotionPack>> _callback)
    {
        // The loading box is opened with a float.MaxValue duration, so it stays up until one of
        // the FadeOut calls below closes it.
        loadingBox = myManager.CreateLoadingBox();

        loadingBox.FadeIn(float.MaxValue, false, null);
        InAppPurchaseManager.GetPromotionPacks((string _error, List<PromotionPack> _results) =>
        {
            // On error the user can retry, which calls this method again with the same callback,
            // or cancel, which returns to the main menu. The callback runs only when the fetch
            // succeeds.
            if (_error != null)
            {
                loadingBox.FadeOut();

                PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject),
                    PopupWindow.Layout.OK_CANCEL);
                msg.HeaderLabel = _error;
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                msg.onSelected = (bool ok) =>
                {
                    // Assigning onClosed inside onSelected defers the chosen action until the
                    // popup has finished closing.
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

                                // Closes straight away without exit tweens. OnCloseFinished first
                                // runs the FadeBack queued just above, then destroys this panel.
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

        if (loadingBox != null)
        {
            loadingBox.FadeOut();
        }
        FadeIn("edit...18/11/58");
    }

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
            // A Y scale above zero means the no-item label was scaled in, so exiting means scaling
            // it back down instead of sliding slots.
            if (noitemScaler.transform.localScale.y > 0)
            {
                PlayNoItemScaleOnTween(false, OnCloseFinished);
            }
            else
            {
                PlaySlotOnTween(false, mDirection, OnCloseFinished);
            }
        }
    }

    protected override void PlaySlotOnTween(bool _isFadeIn, GUIDirection _direction, Action _callback)
    {
        // Clears finish handlers left on every mover so a callback from an earlier in or out run
        // cannot fire again.
        foreach (TweenPosition m in slotsMover)
        {
            if (m.onFinished.Count > 0)
            {
                m.onFinished.Clear();
            }
        }

        EventDelegate.Callback _onFinish = () =>
        {
            if (_callback != null)
            {
                _callback();
            }
        };

        //Direction Position
        float posX = GetDirectionPos(_direction);

        if (_isFadeIn)
        {
            // Delays are staggered by delaySpace per mover. With delayIn 0.1 and delaySpace 0.05,
            // three movers start at 0.1, 0.15 and 0.2 s.
            float delay = moveVal.delayIn;
            foreach (TweenPosition mover in slotsMover)
            {
                mover.duration = moveVal.durationIn;
                mover.delay = delay;
                mover.animationCurve = moveVal.curveIn;
                // Only X is animated; each slot keeps its current Y and Z.
                mover.from = new Vector3(posX, mover.transform.localPosition.y, mover.transform.localPosition.z);
                mover.to = new Vector3(xForSlot.center, mover.transform.localPosition.y, mover.transform.localPosition.z);
                mover.enabled = true;
                mover.ResetToBeginning();

                delay += moveVal.delaySpace;
            }
        }
        else
        {
            float delay = moveVal.delayOut;
            foreach (TweenPosition mover in slotsMover)
            {
                mover.duration = moveVal.durationOut;
                mover.delay = delay;
                mover.animationCurve = moveVal.curveOut;
                mover.from = new Vector3(xForSlot.center, mover.transform.localPosition.y, mover.transform.localPosition.z);
                mover.to = new Vector3(posX, mover.transform.localPosition.y, mover.transform.localPosition.z);
                mover.enabled = true;
                mover.ResetToBeginning();

                delay += moveVal.delaySpace;
            }
        }

        // The finish callback is attached to the last mover only. That mover has the largest delay
        // and the same duration as the others, so its end marks the end of the whole slide.
        slotsMover[slotsMover.Count - 1].AddOnFinished(_onFinish);
    }

    /// <summary>
    /// Maps a direction to its X in xForSlot. Any value outside the three handled cases yields 0.
    /// </summary>
    private float GetDirectionPos(GUIDirection _direction)
    {
        float posX = 0;

        switch (_direction)
        {
            case GUIDirection.Left:
                posX = xForSlot.left;
                break;
            case GUIDirection.Center:
                posX = xForSlot.center;
                break;
            case GUIDirection.Right:
                posX = xForSlot.right;
                break;
        }

        return posX;
    }

    private void PlayNoItemScaleOnTween(bool _isFadeIn, Action _callback = null)
    {
        // The no-item label reuses one TweenScale, so old finish handlers are cleared before each
        // run. Fade-in scales start to end, and fade-out plays end back to start.
        if (noitemScaler.onFinished.Count > 0)
        {
            noitemScaler.onFinished.Clear();
        }

        EventDelegate.Callback _onFinish = () =>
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
        noitemScaler.SetOnFinished(_onFinish);
    }

    protected override void OnStartFinished()
    {
        StartCoroutine(FFPS_Finished());
    }

    protected override IEnumerator FFPS_Finished()
    {
        // Waits for the end of the frame before wiring input. Each slot's image load then triggers
        // its own table reposition pass, so the layout settles as images arrive.
        yield return new WaitForEndOfFrame();

        if (countItems > 0)
        {
            foreach (GUIPromotionStoreSlot s in itemSlots)
            {
                s.transform.parent = mTable.transform;
                s.LoadRequestImage(() =>
                {
                    StartCoroutine(RecursiveTableRePosition());
                });
            }
        }

        // Navigation handlers are attached only here, after the entry tween. This pairs with
        // FadeOut, which detaches them.
        btnHeadDisc.onClick = OnHeadDiscButtonClick;
        btnMainmap.onClick = OnMainmapButtonClick;
        btnFreeMs.onClicked = OnMsFreeClick;

        AllowClick(true);

        if (onStartFinished != null)
        {
            onStartFinished();
        }
    }

    private IEnumerator RecursiveTableRePosition()
    {
        // The counter runs 3, 2, 1 and 0, so the table is repositioned four times, one pass per
        // frame.
        int _max = 3;

        while (_max >= 0)
        {
            mTable.repositionNow = true;
            mTable.Reposition();

            _max--;

            yield return null;
        }

        // Shows the scrollbar again, since FadeOut hides it, refreshes it for the new content and
        // registers the scroll view with the manager for dragging.
        mScrollView.verticalScrollBar.gameObject.SetActive(true);
        mScrollView.UpdateScrollbars(true);

        myManager.AddDragScrollView(mScrollView);
    }

    protected override void OnCloseFinished()
    {
        // The inner callback runs first, while this panel still exists. Unity's Destroy takes
        // effect at the end of the frame, so onCloseFinished still runs afterwards.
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


    //--------------------------------------------

    private void OnMsFreeClick(GUIFreeMelodianStoneButton _button)
    {
        // All input stays locked through the button pulse and the reward video. It is restored
        // only when the video's completion callback runs.
        AllowClick(false);

        _button.PlayButtonScaleOnTween(()=>
        {
            myManager.StoreMainPanel.WatchRewardVideo(() =>
            {
                AllowClick(true);
            });
        });
    }


    private void OnItemSlotClick(GUIPromotionStoreSlot _slot)
    {
        AllowClick(false);

        // A locked slot plays the disc sound and a pulse, then re-enables input. An unlocked slot
        // plays the OK sound and opens the purchase popup after the pulse.
        if (_slot.IsLocked)
        {
            mySound.DiscPlaySound(true);

            _slot.PlayButtonScaleOnTween(()=>
            {
                AllowClick(true);
            });
        }
        else
        {
            mySound.OkPlaySound(true);

            _slot.PlayButtonScaleOnTween(()=>
            {
                OpenPromotionPackPopup(_slot);
            });
        }
    }

    private void OpenPromotionPackPopup(GUIPromotionStoreSlot _slot)
    {
        GUIPromotionPackPopupPanel mPanel = myManager.StoreMainPanel.CreatePromotionPackPopupPanel();

        // The popup's answer is acted on only after it finishes closing: OK starts the purchase,
        // and cancel restores input.
        mPanel.onSelect = (bool _ok) =>
        {
            mPanel.onCloseFinished = () =>
            {
                if (_ok)
                {
                    RequestBuyItem(_slot);
                }
                else
                {
                    AllowClick(true);
                }
            };
        };

        mPanel.FadeIn(_slot.Product);
    }

    private void RequestBuyItem(GUIPromotionStoreSlot _slot)
    {
        loadingBox = myManager.CreateLoadingBox();
        loadingBox.FadeIn(float.MaxValue, false, null);

        // The first callback gets either an error or a pack; errors offer a retry through
        // RequestRetryBuyItem rather than a fresh Purchase. The second callback only hides the
        // loading box and restores input.
        InAppPurchaseManager.Purchase(_slot.Product, (string _error, ItemPack _res) =>
            {
                loadingBox.FadeOut();
                if (_error != null)
                {
                    PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject),
                        PopupWindow.Layout.OK_CANCEL);
                    msg.HeaderLabel = _error;
                    msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                    msg.onSelected = (bool ok) =>
                    {
                        msg.onClosed = () =>
                        {
                            if (ok)
                            {
                                RequestRetryBuyItem(_slot);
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
                    OnBuyCallback(_slot, _res);
                }
            },
            () =>
            {
                loadingBox.FadeOut();
                AllowClick(true);
            });

    }

    private void RequestRetryBuyItem(GUIPromotionStoreSlot _slot)
    {
        loadingBox = myManager.CreateLoadingBox();
        loadingBox.FadeIn(float.MaxValue, false, null);

        // If this call returns false, its callback is not relied on: the loading box is closed and
        // input restored right away. Errors reported through the callback loop back into this
        // method when the user retries.
        bool isFinishTrans = InAppPurchaseManager.TryFinishTheLastTransactionIfExists((string _error, ItemPack _res) =>
            {
                loadingBox.FadeOut();

                if (_error != null)
                {
                    PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject),
                        PopupWindow.Layout.OK_CANCEL);
                    msg.HeaderLabel = _error;
                    msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                    msg.onSelected = (bool ok) =>
                    {
                        msg.onClosed = () =>
                        {
                            if (ok)
                            {
                                RequestRetryBuyItem(_slot);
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
                    OnBuyCallback(_slot, _res);
                }
            });

        if (!isFinishTrans)
        {
            Debug.Log("cannot retry buy");
            loadingBox.FadeOut();
            AllowClick(true);
        }
    }


    //After buy-----

    private void OnBuyCallback(GUIPromotionStoreSlot _slot, ItemPack _pack)
    {
        // Refreshes the status bar and shows a success popup, with the product name replacing
        // "{pack}". When it closes, a non-null pack goes to the rewards popup; otherwise the list
        // is reloaded.
        myManager.PlayerStatusBar.UpdateValue();

        PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject),
                    PopupWindow.Layout.OK_ONLY);
        msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.purchase_complete_head);
        msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.purchase_complete_promo_text).Replace("{pack}", _slot.Product.Name);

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



    private void OpenProductPackPopup(GUIPromotionStoreSlot _slot, ItemPack _pack)
    {
        // The item-pack popup appears only when the pack has at least one reward. Every path then
        // ends in RefreshDatas.
        if (_pack.rewards != null && _pack.rewards.Count > 0)
        {
            Debug.Log("has pack");
            GUIItemPackPopupPanel mPanel = myManager.StoreMainPanel.CreateItemPackPopupPanel();
            myManager.PlayerStatusBar.UpdateValue();
            
            mPanel.onCloseFinished = () =>
            {
                RefreshDatas();
            };

            mPanel.FadeIn(_pack, _slot.Product.Description);
        }
        else
        {
            Debug.Log("not has pack");
            RefreshDatas();
        }
    }


    private void RefreshDatas()
    {
        // Refetches the packs and rebinds the existing slots instead of creating new ones. Errors
        // offer a retry, or restore input on cancel.
        Debug.Log("on refresh data ms : " + Player.Instance.Diamonds);
        loadingBox = myManager.CreateLoadingBox();
        loadingBox.FadeIn(float.MaxValue, false, null);

        InAppPurchaseManager.GetPromotionPacks((string _error, List<PromotionPack> _items) =>
        {
            if (_error != null)
            {
                loadingBox.FadeOut();

                PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject),
                    PopupWindow.Layout.OK_CANCEL);
                msg.HeaderLabel = _error;
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                msg.onSelected = (bool ok) =>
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

                // The first min(slots, packs) slots get new data and images, and the rest are
                // deactivated. For example, 4 slots and 3 packs leave slot 4 hidden.
                for (int i = 0; i < itemSlots.Length; i++)
                {
                    if (i < _items.Count)
                    {
                        itemSlots[i].SetValue(itemList[i]);
                        itemSlots[i].LoadRequestImage(() =>
                        {
                            StartCoroutine(RecursiveTableRePosition());
                        });

                        itemSlots[i].gameObject.SetActive(true);
                    }
                    else
                    {
                        itemSlots[i].gameObject.SetActive(false);
                    }
                }

                // Scrolls back to the start after the rows have changed.
                mScrollView.ResetPosition();

                loadingBox.FadeOut();

                // If the reload came back empty, input returns only after the no-item label has
                // scaled in; otherwise it returns at once.
                if (countItems > 0)
                {
                    AllowClick(true);

                    if (onBuySuccess != null)
                    {
                        onBuySuccess();
                    }
                }
                else
                {
                    PlayNoItemScaleOnTween(true, () =>
                    {
                        AllowClick(true);

                        if (onBuySuccess != null)
                        {
                            onBuySuccess();
                        }
                    });
                }
            }
        });
    }
    //--------------------------------------------

}
