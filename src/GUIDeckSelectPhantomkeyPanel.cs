using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Panel that lets the player choose the phantom key for the selected deck or clear it. Index 0 of
/// the grid is always the empty "none" slot, and every card follows it, offset by EMPTY_SLOT_COUNT.
/// </summary>
public class GUIDeckSelectPhantomkeyPanel : GUIBaseFadePanel, GUIIReduceReputation
{
    private const int EMPTY_SLOT_COUNT = 1;

    public TweenPosition mainMover;
    public GUIMoveValue mainMoveVal;
    public GUIMoveValue sortMoveVal;
    public UIGrid mGrid;
    private UIScrollView mScrollView;
    public UIPanel view;
    public GameObject slotPrefab;

    private GUIDeckSelectPhantomkeySlot[] itemSlots;
    private List<PhantomKey> itemList;
    private SpriteProvider<PhantomKey> cacheImage;

    private int countItems;
    private int mDeck;
    private PhantomKey mPhantomkey;

    public Action<GUIMsgMainTextBox> onSelected;

    public Vector3 GetPhantomkeyItemSlotPos(int index)
    {
        return itemSlots[index].transform.position;
    }

    public void SetEnableSortButton(bool status)
    {
        if (headTitle != null)
        {
            headTitle.AllowClick(status);
        }
    }

    public void SetEnableItemSlot(int index, bool status)
    {
        if (index < itemSlots.Length)
        {
            for (int i = 0; i < itemSlots.Length; ++i)
            {
                if (i == index)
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

    public void SetEnableItemPress(bool status)
    {
        foreach (var slot in itemSlots)
        {
            if (status)
            {
                slot.onPressed = OpenProfileCard;
            }
            else
            {
                slot.onPressed = null;
            }
        }
    }

    public void FadeIn(PhantomKey _phantomkey)
    {
        mPhantomkey = _phantomkey;
        SetValueOnStart();
    }

    public void FadeBack(PhantomKey _phantomkey)
    {
        mPhantomkey = _phantomkey;
        SetValueOnStart();
    }

    public void FadeOut()
    {
        AllowClick(false);

        if (headTitle != null)
        {
            headTitle.FadeOut();
        }

        if (btnHeadDisc.onClick != null)
        {
            btnHeadDisc.onClick = null;
        }

        if (btnMainmap.onClick != null)
        {
            btnMainmap.onClick = null;
        }

        if (mScrollView != null && mScrollView.verticalScrollBar != null)
        {
            UIScrollBar scrollBar = mScrollView.verticalScrollBar;
            Destroy(scrollBar.gameObject);
        }

        PlayOnTween(false);
    }

    protected override string FadeIn(string _msg)
    {
        headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Phantomkey, false);
        PlayOnTween(true);
        return _msg;
    }

    protected override void OnHeadDiscButtonClick()
    {
        btnHeadDisc.onClick = null;

        if (myManager.DeckMainPanel != null)
        {
            GUIDeckTabMainPanel deckTab = myManager.DeckMainPanel.CreateDeckTabMainPanel();
            onInsideCloseFinished = delegate
            {
                deckTab.FadeBack();
            };
        }

        FadeOut();
    }

    protected override void OnMainmapButtonClick()
    {
        btnMainmap.onClick = null;

        if (myManager.DeckMainPanel != null)
        {
            onInsideCloseFinished = delegate
            {
                myManager.DeckMainPanel.OnCloseFinished(true);

                if(myManager.DeckMainPanel.onCloseFinished == null)
                {
                    myManager.BackToBeginning();
                }
            };
        }

        FadeOut();
    }
        
    /// <summary>
    /// Unity's overloaded == makes this return true after the GameObject has been destroyed.
    /// Callbacks that fire after OnCloseFinished then do nothing.
    /// </summary>
    public override void AllowClick(bool _isAllow)
    {
        if (this == null)
        {
            return;
        }

        // The sort button is enabled only when there are cards to sort.
        if (countItems > 0)
        {
            if (headTitle != null)
            {
                headTitle.AllowClick(_isAllow);
            }
        }

        foreach (var slot in itemSlots)
        {
            slot.AllowClick(_isAllow);
        }

        if (btnHeadDisc != null)
        {
            btnHeadDisc.AllowClick(_isAllow);
        }

        if (btnMainmap != null)
        {
            btnMainmap.AllowClick(_isAllow);
        }
    }
        
    protected override void SetValueOnStart()
    {
        base.SetValueOnStart();

        myManager.ReduceReputation = this;

        // The panel stays invisible at alpha 0 until WaitForDataStreaming has positioned
        // everything, which avoids showing one frame of an unlaid-out grid.
        gameObject.GetComponent<UIPanel>().alpha = 0f;
        transform.gameObject.SetActive(true);

        mDeck = DynamicSingleton<SceneLoader>.Instance.SelectedDeck;

        itemList = DynamicSingleton<DataManager>.Instance.Inventory.FindAllPhantomKeys();
        countItems = itemList.Count;

        mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);

        // One extra slot for the empty choice. With 5 keys the array holds 6 slots: index 0 is
        // empty and indices 1 to 5 hold cards.
        itemSlots = new GUIDeckSelectPhantomkeySlot[countItems + EMPTY_SLOT_COUNT];

        for (int i = 0; i < EMPTY_SLOT_COUNT; ++i)
        {
            itemSlots[i] = FunctionBeta.CreatePrefab<GUIDeckSelectPhantomkeySlot>(slotPrefab, mGrid.transform);
            itemSlots[i].name = "1_Phantomkey Item Slot";
            itemSlots[i].SetValueOnPhantomkeySlot(null, null, view);

            itemSlots[i].gameObject.SetActive(true);
            itemSlots[i].onClicked = OnPhantomkeyItemClick;
        }

        if(countItems > 0)
        {
            List<PhantomKey> itemsInitSort = GetInitialSort(itemList);

            // Card slots are built only after the sprites arrive, so until then itemSlots holds
            // null past index 0. AllowClick iterates over every slot, so it must not run before
            // this callback.
            SpriteProviderFactory.Instance.GetSpriteProvider(itemList, delegate(SpriteProvider<PhantomKey> img)
            {
                for(int i = 1; i < itemSlots.Length; ++i)
                {
                    itemSlots[i] = FunctionBeta.CreatePrefab<GUIDeckSelectPhantomkeySlot>(slotPrefab, mGrid.transform);
                    // The name prefix keeps the creation order readable in the hierarchy. Slot 1
                    // is named "2_...", after the empty slot's "1_...".
                    itemSlots[i].name = (i + EMPTY_SLOT_COUNT) + "_Phantomkey Item Slot";

                    if((i - 1) < itemsInitSort.Count)
                    {
                        PhantomKey p = itemsInitSort[i - EMPTY_SLOT_COUNT];
                        itemSlots[i].SetValueOnPhantomkeySlot(p, img.GetSprite(p), view);

                        itemSlots[i].gameObject.SetActive(true);

                    }
                    else
                    {
                        itemSlots[i].gameObject.SetActive(false);
                    }
                        
                    itemSlots[i].onClicked = OnPhantomkeyItemClick;
                    itemSlots[i].onPressed = OpenProfileCard;
                }

                mGrid.Reposition();

                // The cached sprites are reused on every re-sort, so SetItemsNewAlinement depends
                // on this having run first.
                cacheImage = img;

                transform.gameObject.SetActive(true);

                StartCoroutine(AdjustAnchor());
            });
        }
        else
        {
            mGrid.Reposition();

            transform.gameObject.SetActive(true);

            StartCoroutine(AdjustAnchor());
        }
    }
        
    /// <summary>
    /// The end-of-frame wait lets the grid reposition take effect before the scroll view is reset
    /// and the panel is shown.
    /// </summary>
    private IEnumerator AdjustAnchor()
    {
        yield return new WaitForEndOfFrame();
        StartCoroutine(WaitForDataStreaming(0.135f));
    }

    protected override IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);

        mScrollView.ResetPosition();

        mainMover.transform.localPosition = mainMoveVal.start;

        gameObject.GetComponent<UIPanel>().alpha = 1f;

        FadeIn("edit..01/07/58");
    }

    private List<PhantomKey> GetInitialSort(List<PhantomKey> _input)
    {
        GUISortFilterTypes sortFilter = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Phantomkey_Deck_Sort_Key);

        return GUISortFunction.GetInitSort(_input, sortFilter, mDeck);
    }

    protected override void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            PlayMainMoveOnTween(true, OnStartFinished);
        }
        else
        {
            PlayMainMoveOnTween(false, OnCloseFinished);
        }
    }

    private void PlayMainMoveOnTween(bool _isFadeIn, Action _callback = null)
    {
        // Old finish callbacks are cleared first, so a replayed tween fires only the newest
        // callback instead of piling them up.
        if (mainMover.onFinished.Count > 0)
        {
            mainMover.onFinished.Clear();
        }

        EventDelegate.Callback onCallback = () =>
        {
            if (_callback != null)
            {
                _callback();
            }
        };

        if (_isFadeIn)
        {
            mainMover.enabled = true;

            mainMover.duration = mainMoveVal.durationIn;
            mainMover.delay = mainMoveVal.delayIn;
            mainMover.animationCurve = mainMoveVal.curveIn;

            mainMover.from = mainMoveVal.start;
            mainMover.to = mainMoveVal.end;

            mainMover.ResetToBeginning();
        }
        else
        {
            mainMover.enabled = true;

            mainMover.duration = mainMoveVal.durationOut;
            mainMover.delay = mainMoveVal.delayOut;
            mainMover.animationCurve = mainMoveVal.curveOut;

            mainMover.from = mainMoveVal.end;
            mainMover.to = mainMoveVal.start;

            mainMover.ResetToBeginning();
        }

        mainMover.AddOnFinished(onCallback);
    }

    /// <summary>
    /// This drives the same mainMover with the sort values. It shares onFinished with
    /// PlayMainMoveOnTween, so the two must not overlap.
    /// </summary>
    private void PlaySortedMoveOnTween(bool _isFadeIn, Action _callback = null)
    {
        if (mainMover.onFinished.Count > 0)
        {
            mainMover.onFinished.Clear();
        }

        EventDelegate.Callback onCallback = () =>
        {
            if (_callback != null)
            {
                _callback();
            }
        };

        if (_isFadeIn)
        {
            mainMover.enabled = true;

            mainMover.duration = sortMoveVal.durationIn;
            mainMover.delay = sortMoveVal.delayIn;
            mainMover.animationCurve = sortMoveVal.curveIn;

            mainMover.from = sortMoveVal.start;
            mainMover.to = sortMoveVal.end;

            mainMover.ResetToBeginning();
        }
        else
        {
            mainMover.enabled = true;

            mainMover.duration = sortMoveVal.durationOut;
            mainMover.delay = sortMoveVal.delayOut;
            mainMover.animationCurve = sortMoveVal.curveOut;

            mainMover.from = sortMoveVal.end;
            mainMover.to = sortMoveVal.start;

            mainMover.ResetToBeginning();
        }

        mainMover.AddOnFinished(onCallback);
    }

    protected override void OnStartFinished()
    {
        StartCoroutine(FFPS_Finished());
    }

    protected override IEnumerator FFPS_Finished()
    {
        yield return new WaitForEndOfFrame();

        btnHeadDisc.onClick = OnHeadDiscButtonClick;
        btnMainmap.onClick = OnMainmapButtonClick;

        mScrollView.UpdateScrollbars(true);

        // Drag-scrolling and sorting are wired up only when cards exist, which matches the
        // sort-button rule in AllowClick.
        if (countItems > 0)
        {
            myManager.AddDragScrollView(mScrollView);
            headTitle.onSortButtonClicked = OnSortButtonClicked;
        }

        AllowClick(true);

        if (onStartFinished != null)
        {
            onStartFinished();    
        }
    }

    /// <summary>
    /// onInsideCloseFinished runs before Destroy so that the next panel can start while this one is
    /// still valid. onCloseFinished runs last.
    /// </summary>
    protected override void OnCloseFinished()
    {
        if (onInsideCloseFinished != null)
        {
            onInsideCloseFinished();
        }

        Destroy(this.gameObject);

        if (onCloseFinished != null)
        {
            onCloseFinished();
        }
    }

    /// <summary>
    /// Input is locked at once so a second tap can't start another action during the scale tween.
    /// Each branch later unlocks it or closes the panel.
    /// </summary>
    private void OnPhantomkeyItemClick(GUIDeckSelectPhantomkeySlot _slot)
    {
        AllowClick(false);
        mySound.OkPlaySound(true);

        _slot.PlayButtonScaleOnTween(delegate
        {
            if (_slot.IsEmptySlot)
            {
                SelectEmptySlot();
            }
            else
            {
                OpenInfoItemTextbox(_slot);
            }
        });
    }

    /// <summary>
    /// The deck entry is removed only if the deck already had a key. Picking "none" on an empty
    /// deck just closes the panel.
    /// </summary>
    private void SelectEmptySlot()
    {
        if (mPhantomkey != null)
        {
            DynamicSingleton<DataManager>.Instance.Inventory.RemovePhantomKeyFromDeck(mDeck);
        }

        OnHeadDiscButtonClick();
    }

    private void SelectPhantomkeyTextbox(PhantomKey _phantomkey)
    {
        DynamicSingleton<DataManager>.Instance.Inventory.AddToDeck(mDeck, _phantomkey);
        OnHeadDiscButtonClick();
    }

    public void OpenProfileCard(PhantomKey _phantomkey)
    {
        AllowClick(false);
        mySound.OkPlaySound(true);

        GUIFullCardMainPanel card = myManager.CreateFullcard();

        card.onCloseFinished = delegate
        {
            AllowClick(true);
        };

        card.FadeIn(_phantomkey);
    }
        
    private void OpenInfoItemTextbox(GUIDeckSelectPhantomkeySlot _slot)
    {
        AllowClick(false);

        GUIMsgMainTextBox msg = myManager.CreateMessageTextBoxMainPanel();
        NGUITools.SetLayer(msg.gameObject, gameObject.layer);

        msg.onStartFinished = delegate
        {
            if (onSelected != null)
            {
                onSelected(msg);
            }
        };

        msg.FadeIn(_slot.Value, _slot.Image, null, mDeck);
        // Every path ends in msg.FadeOut. Only the Cancel and not-confirmed paths restore input,
        // because Select and Consume both leave this panel.
        msg.onSelect = delegate (bool _isConfirm, GUIDialogButtonType _buttonTypes)
        {
            if (_isConfirm)
            {
                if(_buttonTypes == GUIDialogButtonType.Select)
                {
                    msg.onCloseFinished = delegate
                    {
                        SelectPhantomkeyTextbox(_slot.Value);
                    };
                }

                if(_buttonTypes == GUIDialogButtonType.Consume)
                {
                    msg.onCloseFinished = delegate
                    {
                        OpenConsumePanel(_slot);
                    };
                }

                if(_buttonTypes == GUIDialogButtonType.Cancel)
                {
                    msg.onCloseFinished = delegate
                    {
                        AllowClick(true);
                    };
                }

                msg.FadeOut();
            }
            else
            {
                msg.onCloseFinished = delegate
                {
                    AllowClick(true);
                };

                msg.FadeOut();
            }
        };
    }

    /// <summary>
    /// The consume panel is created now but fades in only once this panel has finished closing.
    /// OnCloseFinished runs the delegate before Destroy.
    /// </summary>
    private void OpenConsumePanel(GUIDeckSelectPhantomkeySlot _slot)
    {
        GUISacrificePhantomkeyMainPanel mPanel = myManager.DeckMainPanel.CreateConsumePanel();

        onInsideCloseFinished = delegate
        {
            mPanel.FadeIn(_slot.Value, _slot.Image);
        };

        FadeOut();
    }

    private void OnSortButtonClicked()
    {
        AllowClick(false);
        mySound.OkPlaySound(true);

        GUISortFilterTypes currentType = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Phantomkey_Deck_Sort_Key);

        headTitle.OpenSortPanel(itemList, currentType, OnSortedCallback, mDeck);
    }

    /// <summary>
    /// A re-sort slides the grid out, swaps the contents, and slides it back in. Input stays locked
    /// until the last tween completes.
    /// </summary>
    private void OnSortedCallback(GUISortResultData _result)
    {
        if (!_result.IsSelectedSort)
        {
            AllowClick(true);
        }
        else
        {
            PlaySortedMoveOnTween(false, delegate
            {
                SetItemsAfterSorted(_result, delegate
                {
                    PlaySortedMoveOnTween(true, delegate
                    {
                        Debug.Log("SortBeta Finished");
                        AllowClick(true);
                    });
                });
            });
        }
    }

    private void SetItemsAfterSorted(GUISortResultData _result, Action _callback)
    {
        // The choice is saved before the slots are filled, because each slot reads this key to
        // decide what to show under its card.
        PlayerPrefs.SetString(GUIPlayerPrefKey.Instance.Phantomkey_Deck_Sort_Key, _result.SortFilter.ToString());
        SetItemsNewAlinement(_result.Phantomkeys);

        _callback();
    }

    /// <summary>
    /// Only the contents change; the existing slots are reused and never recreated. Index i shows
    /// _input[i - 1], and slots beyond the list are hidden.
    /// </summary>
    private void SetItemsNewAlinement(List<PhantomKey> _input)
    {
        for (int i = 1  ; i < itemSlots.Length; ++i)
        {
            if((i - 1) < _input.Count)
            {
                PhantomKey phantomkey = _input[i - 1];
                itemSlots[i].SetValueOnPhantomkeySlot(phantomkey, cacheImage.GetSprite(phantomkey), view);

                itemSlots[i].gameObject.SetActive(true);
            }
            else
            {
                itemSlots[i].gameObject.SetActive(false);
            }
        }

        mGrid.Reposition();
        mScrollView.ResetPosition();
    }

    #region IReputation implement
    /// <summary>
    /// The sum of character stars in the deck plus the baton's stars, if the deck has a baton. For
    /// example, characters with 3 and 4 stars and a 2-star baton give 9.
    /// </summary>
    public int Reputation
    {
        get
        {
            int reputation = 0;

            var mCharacters = DynamicSingleton<DataManager>.Instance.Inventory.FindByDeck(mDeck);

            foreach (var character in mCharacters)
            {
                reputation += character.Star;
            }

            Baton baton = DynamicSingleton<DataManager>.Instance.Inventory.FindBatonByDeck(mDeck);
            if (baton != null)
            {
                reputation += baton.Stars;
            }

            return reputation;
        }
    }
    #endregion
}
