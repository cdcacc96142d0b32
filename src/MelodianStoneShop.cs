/*
 * Runs a shop panel that lists stone packs fetched from InAppPurchaseManager, buys a pack on tap
 * and then refreshes the list. Show instantiates the prefab and calls FadeIn. FadeIn requests the
 * packs behind a loading box, builds one slot per pack in the grid and plays the scale and alpha
 * tweens. When the scale tween finishes, input is enabled. A slot tap blocks input, pulses the
 * slot and then purchases; success leads to a confirmation popup, an optional reward popup and a
 * re-fetch that updates the existing slots. Each request failure offers retry or cancel, and the
 * OK button fades the panel out and destroys it.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Collections;

public class MelodianStoneShop : MonoBehaviour
{
    /// <summary>
    /// Resources paths for the panel prefab loaded by Show and the loading box prefab loaded by
    /// CreateLoadingBox.
    /// </summary>
    const string PATH = "GUI/Store/Prefab/Melodian Stone Shop Panel";
    const string LOADINGBOX_PATH = "GUI/Loading/Prefab/_Evolution Loading Panel";

    public TweenScale mainScaler;
    public TweenAlpha mainAlpher;
    public TweenScale noitemScaler;

    public GUIScaleValue mainScaleVal;
    public GUIAlphaValue mainAlphaVal;
    public GUIScaleValue noitemScaleVal;

    public UIGrid mGrid;
    /// <summary>
    /// Looked up among the grid's parents only when the first fetch returns packs. Otherwise it
    /// stays null, and Update then skips its momentum check.
    /// </summary>
    UIScrollView mScrollView;
    public GUIOnMouse2dArea btnOk;

    public GameObject slotPrefab;
    public GameObject itemPackPopupPrefab;

    List<MelodianStonePack> itemList;
    /// <summary>
    /// Built once, on the first successful fetch, with one slot per pack. RefreshDatas reuses these
    /// slots and hides the extra ones rather than adding new slots, so a later list longer than the
    /// first shows only itemSlots.Length packs.
    /// </summary>
    MelodianStoneShopItem[] itemSlots;

    TweenScale btnOkScaler;
    GUIEvolutionLoading loadingBox;

    /// <summary>
    /// Mirrors the size of the latest list. While it is zero after the first fetch, itemSlots and
    /// mScrollView are unset, so AllowClick and FFPS_Finished check it before touching them.
    /// </summary>
    int countItems;
    /// <summary>
    /// Refreshed every frame by Update. The OK button handlers ignore input while it is true, so a
    /// scroll that ends over the button does not press it.
    /// </summary>
    bool isDragingScroll;

    GUIMainSound mySound;
    /// <summary>
    /// Passed to every PopupWindow.Show call; Show also uses it to decide whether to add a
    /// ScaleTransform to the panel.
    /// </summary>
    bool isScaleTransform;

    //event
    public Action onStartFinished;
    public Action onCloseFinished;
    Action onInsideCloseFinished;
    public Action onBuySuccess;

    Action<bool> onRequestBillingCallback;
    Action<UM_PurchaseResult> onRequestPurchase;

    /// <summary>
    /// When true, FadeIn shows a closed notice instead of loading items, and closing that notice
    /// destroys the panel.
    /// </summary>
    public bool isShopClose = false;

    /// <summary>
    /// The alpha target starts fully transparent so the fade-in tween begins from invisible.
    /// isScaleTransform is set before FadeIn because any popup opened during loading reads it.
    /// </summary>
    public static MelodianStoneShop Show(GameObject root, bool scaleTransform = false)
    {
        GameObject prefab = Resources.Load(MelodianStoneShop.PATH) as GameObject;
        MelodianStoneShop prefabCopy = NGUITools.AddChild(root, prefab).GetComponent<MelodianStoneShop>();
        NGUITools.SetLayer(prefabCopy.gameObject, root.layer);
        prefabCopy.isScaleTransform = scaleTransform;

        if(scaleTransform)
        {
            prefabCopy.gameObject.AddComponent<ScaleTransform>();
        }

        prefabCopy.mainAlpher.GetComponent<UIRect>().alpha = 0.0f;
        prefabCopy.FadeIn();

        return prefabCopy;
    }

    void Update()
    {
        if (mScrollView == null)
            return;

        // Vertical momentum in either direction counts as dragging, because Abs removes the sign.
        if (Mathf.Abs(mScrollView.currentMomentum.y) > 0)
        {
            isDragingScroll = true;
        }
        else
        {
            isDragingScroll = false;
        }
    }

    /// <summary>
    /// The notice has only an OK button, and its onClosed goes straight to OnCloseFinished, which
    /// destroys the panel.
    /// </summary>
    void ShopClosed()
    {
        PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_ONLY, true, isScaleTransform);
        msg.HeaderLabel = "melodian stone shop!!"; //not Localization
        msg.DescriptionLabel = "sorry is now closed...";
        msg.onClosed = () => OnCloseFinished();
    }

    public void FadeIn()
    {
        if (isShopClose)
        {
            ShopClosed();
            return;
        }

        SetValueOnStart();
    }

    /// <summary>
    /// Input is blocked before the closing tweens start. The scale tween's finish handler destroys
    /// the panel through OnCloseFinished; the alpha tween carries no handler.
    /// </summary>
    public void FadeOut()
    {
        AllowClick(false);
        PlayOnTween(false);
    }

    public void AllowClick(bool _isAllow)
    {
        // Unity's overloaded equality reports a destroyed component as null, so calls that arrive
        // after OnCloseFinished return here instead of touching destroyed widgets.
        if (this == null)
            return;

        if (countItems > 0)
        {
            foreach (MelodianStoneShopItem item in itemSlots)
            {
                item.AllowClick(_isAllow);
            }
        }

        btnOk.AllowClick(_isAllow);
    }

    /// <summary>
    /// Each call creates a new loading box at the UI root on this panel's layer. Callers store it
    /// in loadingBox, replacing the previous reference, and fade it out themselves once their
    /// request answers.
    /// </summary>
    GUIEvolutionLoading CreateLoadingBox()
    {
        GameObject prefab = Resources.Load(LOADINGBOX_PATH) as GameObject;
        GUIEvolutionLoading loadingBox = NGUITools.AddChild(NGUITools.GetRoot(this.gameObject), prefab).GetComponent<GUIEvolutionLoading>();
        NGUITools.SetLayer(loadingBox.gameObject, gameObject.layer);
        return loadingBox;
    }

    void SetValueOnStart()
    {
        // The shared sound object is created from Resources when no instance exists, so mySound is
        // set before any click handler plays a sound.
        if (!Singleton<GUIMainSound>.InstanceExists)
        {
            GameObject prefab = Resources.Load("GUIMainSound") as GameObject;
            GameObject.Instantiate(prefab);
        }
        mySound = GUIMainSound.Instance;

        // The empty-list label starts at zero scale; PlayOnTween grows it only when no packs
        // arrive.
        noitemScaler.transform.localScale = Vector3.zero;
        // Wraps the localized text in literal quote marks, so a text X is shown as "X".
        noitemScaler.gameObject.GetComponent<UILabel>().text = "\"" + Localization.Get(LocalizeRuntimeMenu.Instance.no_item) + "\"";

        SetOkButton();

        //connect webservice
        RequestStartedItems( _items => 
        {
            itemList = _items;
            countItems = _items.Count;

            if (countItems > 0)
            {
                mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);

                //set item
                itemSlots = new MelodianStoneShopItem[countItems];
                for (int i = 0; i < itemSlots.Length; i++)
                {
                    // Slots are numbered from 1 in their names; for example, the pack at index 2
                    // becomes 3_MS Shop Item Slot. SetValue also gets the index, which it uses to
                    // choose the icon.
                    itemSlots[i] = NGUITools.AddChild(mGrid.gameObject, slotPrefab).GetComponent<MelodianStoneShopItem>();
                    NGUITools.SetLayer(itemSlots[i].gameObject, gameObject.layer);
                    itemSlots[i].name = (i + 1) + "_MS Shop Item Slot";
                    itemSlots[i].SetValue(itemList[i], i);

                    itemSlots[i].onClicked = OnItemClick;
                }

                // Lays the grid out again once all slots have been added.
                mGrid.Reposition();

                transform.gameObject.SetActive(true);
                // Both branches wait 0.135 seconds in WaitForDataStreaming before the loading box
                // fades and the panel tweens in.
                StartCoroutine(WaitForDataStreaming(0.135f));
            }
            else
            {
                transform.gameObject.SetActive(true);
                StartCoroutine(WaitForDataStreaming(0.135f));
            }
        });
    }

    void RequestStartedItems(Action<List<MelodianStonePack>> _callback)
    {
        // On success the loading box is left open; WaitForDataStreaming fades it later. On error
        // it fades here.
        loadingBox = CreateLoadingBox();
        loadingBox.FadeIn(float.MaxValue, false);

        InAppPurchaseManager.GetMelodianStonePacks( (_error, _results) => 
        {
            if (_error != null)
            {
                Debug.Log("start request error");

                loadingBox.FadeOut();

                PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL, true, isScaleTransform);
                msg.HeaderLabel = _error;
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                // onClosed is assigned inside onSelected, so the choice is acted on only after the
                // popup has closed, with ok captured. OK calls this method again with the same
                // callback and a new loading box; Cancel destroys the panel.
                msg.onSelected = ok =>
                {
                    msg.onClosed = () =>
                    {
                        //start request again
                        if (ok)
                        {
                            RequestStartedItems(_callback);
                        }
                        else
                        {
                            OnCloseFinished();
                        }
                    };
                };
            }
            else
            {
                Debug.Log("start request not error");

                _callback(_results);
            }
        });
    }

    IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);

        if (loadingBox != null)
        {
            loadingBox.FadeOut();
        }
        // This overload only plays the opening tweens and returns its argument, which is discarded
        // here.
        FadeIn("edit 05/11/58");
    }

    string FadeIn(string _msg)
    {
        PlayOnTween(true);

        return _msg;
    }

    private void SetOkButton()
    {
        UIWidget btnOkWidget = btnOk.GetComponent<UIWidget>();

        // The button turns gray on mouse down inside its area and white again on mouse down
        // outside or on any mouse up. It acts only on mouse up inside, and every handler does
        // nothing while the list is scrolling.
        btnOk.onMouseDownInArea = () => 
        {
            if (isDragingScroll)
                return;

            btnOkWidget.color = Color.gray;
        };

        btnOk.onMouseDownOutSideArea = () =>
        {
            if (isDragingScroll)
                return;

            btnOkWidget.color = Color.white;
        };

        btnOk.onMouseUp = () =>
        {
            if (isDragingScroll)
                return;

            btnOkWidget.color = Color.white;
        };

        btnOk.onMouseUpInArea = () => 
        {
            if (isDragingScroll)
                return;

            OnOKButtonClick();
        };
    }

    private void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            // When there are no packs, the empty label grows alongside the panel. Only the main
            // scale tween carries the finish handler, so its delay and duration decide when
            // OnStartFinished runs.
            if (countItems <= 0)
            {
                PlayNoItemScaleOnTween(true);
            }

            PlayMainScaleOnTween(true, OnStartFinished);
            PlayMainAlphaOnTween(true);
        }
        else
        {
            // Closing mirrors opening: the scale tween's end calls OnCloseFinished.
            PlayMainScaleOnTween(false, OnCloseFinished);
            PlayMainAlphaOnTween(false);
        }
    }

    void PlayMainScaleOnTween(bool _isFadeIn, Action _callback = null)
    {
        // Clearing earlier finish handlers stops a callback from a previous open or close from
        // firing again when this tween ends.
        if (mainScaler.onFinished.Count > 0)
        {
            mainScaler.onFinished.Clear();
        }

        EventDelegate.Callback finished = () =>
        {
            if (_callback != null)
                _callback();
        };

        if (_isFadeIn)
        {
            mainScaler.enabled = true;

            mainScaler.duration = mainScaleVal.durationIn;
            mainScaler.delay = mainScaleVal.delayIn;
            mainScaler.animationCurve = mainScaleVal.curveIn;
            mainScaler.from = mainScaleVal.start;
            mainScaler.to = Vector3.one;

            mainScaler.ResetToBeginning();
        }
        else
        {
            mainScaler.enabled = true;

            mainScaler.duration = mainScaleVal.durationOut;
            mainScaler.delay = mainScaleVal.delayOut;
            mainScaler.animationCurve = mainScaleVal.curveOut;
            mainScaler.from = Vector3.one;
            mainScaler.to = mainScaleVal.end;

            mainScaler.ResetToBeginning();
        }

        mainScaler.AddOnFinished(finished);
    }

    /// <summary>
    /// Follows the same pattern as the scale tween: on opening, alpha goes from the configured
    /// start to 1; on closing, it goes from 1 to the configured end.
    /// </summary>
    void PlayMainAlphaOnTween(bool _isFadeIn, Action _callback = null)
    {
        if (mainAlpher.onFinished.Count > 0)
        {
            mainAlpher.onFinished.Clear();
        }

        EventDelegate.Callback finished = () =>
        {
            if (_callback != null)
                _callback();
        };

        if (_isFadeIn)
        {
            mainAlpher.enabled = true;

            mainAlpher.duration = mainAlphaVal.durationIn;
            mainAlpher.delay = mainAlphaVal.delayIn;
            mainAlpher.animationCurve = mainAlphaVal.curveIn;
            mainAlpher.from = mainAlphaVal.start;
            mainAlpher.to = 1.0f;

            mainAlpher.ResetToBeginning();
        }
        else
        {
            mainAlpher.enabled = true;

            mainAlpher.duration = mainAlphaVal.durationOut;
            mainAlpher.delay = mainAlphaVal.delayOut;
            mainAlpher.animationCurve = mainAlphaVal.curveOut;
            mainAlpher.from = 1.0f;
            mainAlpher.to = mainAlphaVal.end;

            mainAlpher.ResetToBeginning();
        }

        mainAlpher.AddOnFinished(finished);
    }

    /// <summary>
    /// Unlike the main tweens, closing runs from end back to start. SetOnFinished replaces any
    /// handlers rather than adding to them. This is used on opening and after a refresh that
    /// returns no packs.
    /// </summary>
    void PlayNoItemScaleOnTween(bool _isFadeIn, Action _callback = null)
    {
        if (noitemScaler.onFinished.Count > 0)
        {
            noitemScaler.onFinished.Clear();
        }

        EventDelegate.Callback finished = () =>
        {
            if (_callback != null)
                _callback();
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

        noitemScaler.SetOnFinished(finished);
    }

    /// <summary>
    /// Scrollbars are updated at the end of the frame, and only when slots exist, because
    /// mScrollView is null otherwise. Then input is enabled and onStartFinished is raised.
    /// </summary>
    void OnStartFinished() { StartCoroutine(FFPS_Finished()); }
    IEnumerator FFPS_Finished()
    {
        yield return new WaitForEndOfFrame();

        if (countItems > 0)
        {
            mScrollView.UpdateScrollbars(true);
        }

        AllowClick(true);

        if (onStartFinished != null)
            onStartFinished();
    }

    void OnCloseFinished()
    {
        // Unity defers Destroy to the end of the frame, so onCloseFinished still runs while the
        // object exists.
        Destroy(gameObject);

        if (onCloseFinished != null)
            onCloseFinished();
    }

    void OnItemClick(MelodianStoneShopItem _slot)
    {
        // Input is turned off first, so no second tap or OK press can start while the slot pulses.
        // A locked slot plays the decline sound and only restores input; an unlocked slot starts
        // the purchase once its pulse ends.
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

    void OnOKButtonClick()
    {
        AllowClick(false);

        mySound.OkPlaySound(true);
        PlayOKButtonScaleOnTween(() =>
            {
                FadeOut();
            });
    }

    /// <summary>
    /// The button's own TweenScale is fetched once and cached. Its configured values are used as
    /// they are, and the tween is only restarted.
    /// </summary>
    void PlayOKButtonScaleOnTween(Action _callback = null)
    {
        if (btnOkScaler == null)
        {
            btnOkScaler = btnOk.GetComponent<TweenScale>();
        }

        if (btnOkScaler.onFinished.Count > 0)
        {
            btnOkScaler.onFinished.Clear();
        }

        EventDelegate.Callback finished = () =>
        {
            if (_callback != null)
                _callback();
        };

        btnOkScaler.enabled = true;

        btnOkScaler.ResetToBeginning();

        btnOkScaler.AddOnFinished(finished);
    }

    void RequestBuyItem(MelodianStoneShopItem _slot)
    {
        loadingBox = CreateLoadingBox();
        loadingBox.FadeIn(float.MaxValue, false);

        // The first callback receives an error or the bought pack. The second only fades the
        // loading box and restores input, without any popup. On an error, OK retries through
        // RequestRetryBuyItem, while Cancel cancels the last transaction and restores input.
        InAppPurchaseManager.Purchase(_slot.Product, (_error, _res) => 
        {
            loadingBox.FadeOut();

            if (_error != null)
            {
                PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL, true, isScaleTransform);
                msg.HeaderLabel = _error;
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                msg.onSelected = ok =>
                {
                    msg.onClosed = () =>
                    {
                        //start request again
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
        }, () => 
        {
            loadingBox.FadeOut();

            AllowClick(true);
        });
    }

    void RequestRetryBuyItem(MelodianStoneShopItem _slot)
    {
        loadingBox = CreateLoadingBox();
        loadingBox.FadeIn(float.MaxValue, false);

        // Tries to complete the pending transaction, and errors loop back here on OK. When the
        // call returns false, this method's loading box is faded and a fresh purchase starts
        // through RequestBuyItem, which opens its own loading box.
        bool isCanRetry = InAppPurchaseManager.TryFinishTheLastTransactionIfExists( (_error, _res) => 
        {
            loadingBox.FadeOut();

            if (_error != null)
            {
                PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL, true, isScaleTransform);
                msg.HeaderLabel = _error;
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                msg.onSelected = ok =>
                {
                    msg.onClosed = () =>
                    {
                        //start request again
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

        if (!isCanRetry)
        {
            Debug.Log("cannot retry buy");

            loadingBox.FadeOut();

            RequestBuyItem(_slot);
        }
    }

    void OnBuyCallback(MelodianStoneShopItem _slot, ItemPack _pack)
    {
        PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_ONLY, true, isScaleTransform);
        msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.purchase_complete_head);
        // {unit} becomes the stone count with group separators; for example, 1200 shows as 1,200
        // under an English culture.
        msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.purchase_complete_ms_text).Replace("{unit}", _slot.Product.MelodianStones.ToString("#,0"));
        msg.onClosed = () =>
        {
            OpenProductPackPopup(_slot, _pack);
        };
    }

    void OpenProductPackPopup(MelodianStoneShopItem _slot, ItemPack _pack)
    {
        // Only a non-null pack with at least one reward opens the reward popup, and closing that
        // popup triggers RefreshDatas. Every other case refreshes right away.
        if (_pack != null)
        {
            if (_pack.rewards != null && _pack.rewards.Count > 0)
            {
                Debug.Log("has pack");

                GUIItemPackPopupPanel popupWindow = FunctionBeta.CreatePrefab<GUIItemPackPopupPanel>(itemPackPopupPrefab, transform);
                popupWindow.onCloseFinished = () => RefreshDatas();
                popupWindow.FadeIn(_pack, _slot.Product.Description);
            }
            else
            {
                Debug.Log("not has pack");

                RefreshDatas();
            }
        }
        else
        {
            Debug.Log("not has pack");

            RefreshDatas();
        }
    }

    void RefreshDatas()
    {
        // Plays the stone sound and fetches the packs again. On an error, OK retries this method,
        // while Cancel only restores input and keeps the current slots.
        Debug.Log("on refresh data ms : " + Player.Instance.Diamonds);

        mySound.MelodianStonePlaySound(true);

        loadingBox = CreateLoadingBox();
        loadingBox.FadeIn(float.MaxValue, false);

        InAppPurchaseManager.GetMelodianStonePacks( (_error, _items) =>
        {
            if (_error != null)
            {
                loadingBox.FadeOut();

                PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL, true, isScaleTransform);
                msg.HeaderLabel = _error;
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                msg.onSelected = ok =>
                {
                    msg.onClosed = () =>
                    {
                        //start request again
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
                //refresh items
                itemList = _items;
                countItems = _items.Count;
                // Slot i gets pack i when one exists and is hidden otherwise. For example, 5 slots
                // and 3 packs update slots 0 to 2 and hide slots 3 and 4; 5 slots and 7 packs show
                // only the first 5.
                for (int i = 0; i < itemSlots.Length; i++)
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

                // With packs, input returns immediately. With none, the empty label grows first,
                // and input and onBuySuccess wait for its tween to end.
                if (countItems > 0)
                {
                    AllowClick(true);

                    if (onBuySuccess != null)
                        onBuySuccess();
                }
                else
                {
                    PlayNoItemScaleOnTween(true, () =>
                        {
                            AllowClick(true);

                            if (onBuySuccess != null)
                                onBuySuccess();
                        });
                }
            }
        });
    }
}
