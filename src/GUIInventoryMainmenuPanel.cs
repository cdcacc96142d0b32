/*
 * Builds and animates the inventory main menu. One note slot per MenuType slides in; a click then
 * opens a category panel or the slot-extension purchase, and the slots slide out before the panel
 * destroys itself. FadeIn or FadeBack sets direction and calls SetValueOnStart, which creates the
 * slots. A short coroutine then runs FadeIn(string), PlayOnTween and PlaySlotOnTween. The last
 * slot tween's finish leads through OnStartFinished to FFPS_Finished, which moves the slots into
 * the grid and enables clicks. Closing runs FadeOut, the reverse slide, then OnCloseFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// ---------------------------------------------------------------------
/// |---------------------1.การลำดับการ Generate---------------------
/// |  1. SetValueOnStart()
/// |  2. WaitForDataStreaming()
/// |  3. FadeIn()
/// |  4. PlayOnTween()(On FadIn) 
/// |  5. PlaySlotOnTween()(On FadIn)
/// |  6. OnStartFinished()
/// |  7. FFPS_Finished() 
/// |---------------------2. การทำงานเมื่อ Fade Out---------------------
/// |  1. FadeOut()
/// |  2. PlayOnTween()(On FadeOut)
/// |  3. PlaySlotOnTween()(On FadeOut)
/// |  4. OnCloseFinished-()
/// </summary>
public class GUIInventoryMainmenuPanel : GUIBaseFadePanel
{
    /// <summary>
    /// Declaration order sets slot order. Enum.GetNames returns names by value, so Musician is slot
    /// 0 and Quest is slot 4. The setEnable methods below rely on this.
    /// </summary>
    public enum MenuType
    {
        Musician,
        Phantomkey,
        Baton,
        Misc,
        Quest,
    }

    /// <summary>
    /// Caps how many slots are added to slotsMover at creation. With five menu types, all of them
    /// slide in.
    /// </summary>
    const int Fit_Move = 5;

    //===============================================================================
    //Initializable: >---------------------------------------------------------------
    //===============================================================================
    public GUISlotScrollMoveValue moveVal;
    public UIGrid mGrid;
    UIScrollView mScrollView;

    public GUIInventoryExtendSlotButton btnExtendSlot;
    //SlotBtns
    public GameObject menuNoteSlotPrefab;
    /// <summary>
    /// Null until SetValueOnStart runs, so the index-based helpers below need the panel opened
    /// first.
    /// </summary>
    GUIInventoryMainmenuNoteSlot[] itemSlots;

    /// <summary>
    /// Set in SetValueOnStart to the number of MenuType names. The checks for a value above zero
    /// guard each use of itemSlots and the scroll view.
    /// </summary>
    private int countItems = 0; //จำนวนไอเท็ม
    /// <summary>
    /// Its integer value is the x offset that the slots slide in from or out to.
    /// </summary>
    GUIDirection direction;
    /// <summary>
    /// Only these tweens animate, and the last entry carries the completion callback.
    /// </summary>
    List<TweenPosition> slotsMover = new List<TweenPosition>();
    //===============================================================================
    //Functional: >------------------------------------------------------------------
    //===============================================================================
    public Vector3 GetItemSlotPos(int index)
    {
        // Returns the world position, not the local one. An index outside 0 to 4 throws.
        return itemSlots[index].transform.position;
    }

    public void setEnableExtendSlotBtn(bool status)
    {
        btnExtendSlot.AllowClick(status);
    }

    public void setAllButtonsStatus(bool status)
    {
        foreach (var itemSlot in itemSlots)
            itemSlot.AllowClick(status);
        btnExtendSlot.AllowClick(status);
    }

    public void setEnableMusicianSlot(bool status)
    {
        // Index 0 is Musician, following MenuType order; the four setters below use indexes 1 to 4
        // the same way.
        itemSlots[0].AllowClick(status);
    }
    public void setEnablePhantomeKeySlot(bool status)
    {
        itemSlots[1].AllowClick(status);
    }
    public void setEnableBatonSlot(bool status)
    {
        itemSlots[2].AllowClick(status);
    }
    public void setEnableMiscSlot(bool status)
    {
        itemSlots[3].AllowClick(status);
    }
    public void setEnableQuestSlot(bool status)
    {
        itemSlots[4].AllowClick(status);
    }

    //===============================================================================
    //Functional: FadeIn-------------------------------------------------------------
    //===============================================================================
    public void FadeIn()
    {
        // Right here and Left in FadeBack choose the side the slots enter from. SetValueOnStart
        // and PlaySlotOnTween reuse this value as the x offset.
        direction = GUIDirection.Right;
        SetValueOnStart();
    }
    //===============================================================================
    //Functional: FadeOut------------------------------------------------------------
    //===============================================================================
    public void FadeBack()
    {
        direction = GUIDirection.Left;
        SetValueOnStart();
    }
    
    public void FadeOut()
    {
        // Disables input first, so nothing can be clicked while the slots leave.
        AllowClick(false);

        if (headTitle != null)
            headTitle.FadeOut();

        // Both header buttons are unhooked so that a second press cannot start another close while
        // this one runs.
        if (btnHeadDisc != null)
            btnHeadDisc.onClick = null;

        if (btnMainmap != null)
            btnMainmap.onClick = null;

        if (mScrollView != null && mScrollView.verticalScrollBar != null)
            mScrollView.verticalScrollBar.gameObject.SetActive(false);

        PlayOnTween(false);
    }

    void GetNewMovers()
    {
        // Rebuilt from what is on screen now: after scrolling, only the slots the scroll panel
        // shows slide out.
        slotsMover.Clear();

        if (countItems > 0)
        {
            for (int i = 0; i < itemSlots.Length; i++)
            {
                if (itemSlots[i].VerifyInVisibility(mScrollView.panel))
                {
                    slotsMover.Add(itemSlots[i].Mover);
                }
            }
        }
    }

    //===============================================================================
    //Functional: FadeIn
    //===============================================================================
    protected override string FadeIn(string _msg)
    {
        headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Inventory, false);

        PlayOnTween(true);

        // The string is returned unchanged.
        return _msg;
    }
    //===============================================================================
    //Functional: On Click
    //===============================================================================
    protected override void OnHeadDiscButtonClick()
    {
        // Cleared at once so repeated taps are ignored. FFPS_Finished wires it again on the next
        // open.
        btnHeadDisc.onClick = null;

        GetNewMovers();

        if (myManager.InventoryMainPanel != null)
        {
            // Runs from OnCloseFinished after the slide-out, so the owner learns of the close only
            // once the slots have left.
            onInsideCloseFinished = delegate
            {
                myManager.InventoryMainPanel.OnCloseFinished(true);
            };
        }

        // Both header buttons send the slots out toward Right, while category clicks in
        // OnMenuClick use Left.
        direction = GUIDirection.Right;
        FadeOut();
    }

    protected override void OnMainmapButtonClick()
    {
        btnMainmap.onClick = null;

        GetNewMovers();

        if (myManager.InventoryMainPanel != null)
        {
            onInsideCloseFinished = delegate
            {
                myManager.InventoryMainPanel.OnCloseFinished(true);
            };
        }

        direction = GUIDirection.Right;
        FadeOut();
    }

    //===============================================================================
    //Functional: AllowClick
    //===============================================================================
    public override void AllowClick(bool _isAllow)
    {
        // Unity's == reports a destroyed object as null. This stops late callbacks from touching a
        // panel already destroyed by OnCloseFinished.
        if (this == null)
            return;

        // Skipped when no slots were built, because itemSlots would be null.
        if (countItems > 0)
        {
            foreach (var item in itemSlots)
            {
                item.AllowClick(_isAllow);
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

        btnExtendSlot.AllowClick(_isAllow);
    }
    //===============================================================================
    //Functional: Transition
    //===============================================================================
    protected override void SetValueOnStart()
    {
        base.SetValueOnStart();

        // Reset and wired again on every open, including FadeBack.
        btnExtendSlot.Init();
        btnExtendSlot.onClicked = OnExtendSlotClick;

        //Generate: Item Slot Not 0.
        string[] menuNames = Enum.GetNames(typeof(MenuType));
        // Five names give countItems a value of 5 and create five slots.
        var val = menuNames.Length;
        countItems = val;

        if (countItems > 0)
        {
            slotsMover.Clear();

            // During the slide the slots hang under the scroll view, not the grid. FFPS_Finished
            // moves them into the grid afterwards.
            mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);
            itemSlots = new GUIInventoryMainmenuNoteSlot[val];

            float py = mGrid.transform.localPosition.y;
            float ph = mGrid.cellHeight;
            float fit = (int)direction;

            for (int i = 0; i < itemSlots.Length; i++)
            {
                itemSlots[i] = FunctionBeta.CreatePrefab<GUIInventoryMainmenuNoteSlot>(menuNoteSlotPrefab, mScrollView.transform);
                // Example: a grid y of 0 and a cellHeight of 100 place the slots at y 0, -100,
                // -200, -300 and -400, all starting at the same x offset.
                itemSlots[i].transform.localPosition = new Vector3(fit, py);
                itemSlots[i].name = (i + 1) + "_Inventory Menu Note Slot";

                // Turns the name back into its enum value, which decides the slot's content.
                MenuType temptype = (MenuType)Enum.Parse(typeof(MenuType), menuNames[i]);
                // This must come before Mover is read below, because this call caches it.
                itemSlots[i].SetValueOnMainmenu(temptype);

                if (i < Fit_Move)
                {
                    slotsMover.Add(itemSlots[i].Mover);
                }

                itemSlots[i].onClicked = OnMenuClick;

                py -= ph;
            }

            gameObject.transform.gameObject.SetActive(true);
            // Both branches activate the panel and start the same 0.135 second wait. Only
            // WaitForDataStreaming behaves differently depending on countItems.
            StartCoroutine(WaitForDataStreaming(0.135f));
        }
        else
        {
            gameObject.transform.gameObject.SetActive(true);
            StartCoroutine(WaitForDataStreaming(0.135f));
        }
    }

    //===============================================================================
    //Functional: Tween
    //===============================================================================
    protected override IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);

        if (countItems > 0)
        {
            FadeIn("edit..25/06/58");
        }
        else
        {
            // With no slots there is nothing to tween, so only the header fades in and the start
            // finishes at once.
            headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Inventory, false);
            OnStartFinished();
        }
    }

    protected override void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            btnExtendSlot.FadeIn();

            // OnStartFinished runs when the last slot tween ends.
            PlaySlotOnTween(true, direction, OnStartFinished);
        }
        else
        {
            btnExtendSlot.FadeOut();
            // OnCloseFinished, and the Destroy inside it, wait for the last slot to leave.
            PlaySlotOnTween(false, direction, OnCloseFinished);
        }
    }

    protected override void PlaySlotOnTween(bool _isFadeIn, GUIDirection _direction, Action _callback)
    {
        // Needs at least one entry in slotsMover. Old callbacks on the last tween are cleared so
        // that a previous slide's finish does not fire again.
        if (slotsMover[slotsMover.Count - 1].onFinished.Count > 0)
            slotsMover[slotsMover.Count - 1].onFinished.Clear();

        EventDelegate.Callback callback = () =>
        {
            if (_callback != null)
                _callback();
        };

        float fit = (int)_direction;

        if (_isFadeIn)
        {
            float delay = moveVal.delayIn;
            // Each tween starts delaySpace later than the one before. Example: a delayIn of 0.1
            // and a delaySpace of 0.05 give delays of 0.1, 0.15, 0.2, 0.25 and 0.3 for five slots.
            foreach (var mover in slotsMover)
            {
                mover.enabled = true;
                mover.duration = moveVal.durationIn;
                mover.delay = delay;
                mover.animationCurve = moveVal.curveIn;
                // Only x changes; y and z keep the slot's current local position.
                mover.from = new Vector3(fit, mover.transform.localPosition.y, mover.transform.localPosition.z);
                mover.to = new Vector3(0, mover.transform.localPosition.y, mover.transform.localPosition.z);
                mover.ResetToBeginning();


                delay += moveVal.delaySpace;
            }
        }
        else
        {
            float delay = moveVal.delayOut;
            foreach (var mover in slotsMover)
            {
                mover.enabled = true;
                mover.duration = moveVal.durationOut;
                mover.delay = delay;
                mover.animationCurve = moveVal.curveOut;
                // Mirrors the slide-in: x goes from 0 out to the direction offset, with delays
                // counted from delayOut.
                mover.from = new Vector3(0, mover.transform.localPosition.y, mover.transform.localPosition.z);
                mover.to = new Vector3(fit, mover.transform.localPosition.y, mover.transform.localPosition.z);
                mover.ResetToBeginning();

                delay += moveVal.delaySpace;
            }
        }

        // Attached only to the last tween. All tweens share one duration, so with a delaySpace
        // that is not negative the last one starts last and ends last.
        slotsMover[slotsMover.Count - 1].AddOnFinished(callback);
    }

    protected override void OnStartFinished()
    {
        StartCoroutine(FFPS_Finished());
    }

    protected override IEnumerator FFPS_Finished()
    {
        // Defers the handover to the grid until the end of the current frame.
        yield return new WaitForEndOfFrame();

        if (countItems > 0)
        {
            foreach (var item in itemSlots)
            {
                // Moved from the scroll view into the grid, then Reposition lays them out by cell.
                item.transform.parent = mGrid.transform;
            }

            mGrid.Reposition();

            mScrollView.UpdateScrollbars(true);
            // Registered with the manager so that dragging scrolls this list.
            myManager.AddDragScrollView(mScrollView);
        }

        // The header buttons are connected only now, so they cannot be pressed during the
        // slide-in.
        btnHeadDisc.onClick = OnHeadDiscButtonClick;
        btnMainmap.onClick = OnMainmapButtonClick;

        // Turns on the slots, the header buttons and the extend button together.
        AllowClick(true);

        if (onStartFinished != null)
            onStartFinished();
    }

    protected override void OnCloseFinished()
    {
        // The external listener runs first, then the inside callback, which may fade in the next
        // category panel. Only after both does the panel destroy itself.
        if (onCloseFinished != null)
            onCloseFinished();

        if (onInsideCloseFinished != null)
            onInsideCloseFinished();

        Destroy(gameObject);
    }

    //===============================================================================
    //Functional: Open Slot
    //===============================================================================
    void OnMenuClick(GUIInventoryMainmenuNoteSlot _slot)
    {
        // Input stays off until the pulse ends and the click has been handled.
        AllowClick(false);

        if (_slot.IsLocked)
        {
            // For a locked slot: refusal sound, pulse, then input comes back on; nothing opens.
            mySound.DiscPlaySound(true);

            _slot.PlayButtonScaleOnTween(() =>
            {
                AllowClick(true);
            });
        }
        else
        {
            mySound.OkPlaySound(true);
            _slot.PlayButtonScaleOnTween(() =>
                {
                    // The category panel is created first and its FadeIn is stored in
                    // onInsideCloseFinished. It appears only after this menu's slots slide out to
                    // the Left and OnCloseFinished runs.
                    switch (_slot.Type)
                    {
                        case MenuType.Musician:
                            OpenMusicainItemPanel();
                            break;
                        case MenuType.Phantomkey:
                            OpenPhamtomkeyItemPanel();
                            break;
                        case MenuType.Baton:
                            OpenBatonItemPanel();
                            break;
                        case MenuType.Misc:
                            OpenMiscItemPanel();
                            break;
                        case MenuType.Quest:
                            OpenQuestItemPanel();
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    GetNewMovers();
                    direction = GUIDirection.Left;
                    FadeOut();
                });
        }
    }

    void OnExtendSlotClick(GUIInventoryExtendSlotButton _button)
    {
        AllowClick(false);
        mySound.OkPlaySound(true);

        _button.PlayButtonScaleOnTween(() =>
            {
                // Read once when the pulse ends, then reused in the message and in the diamond
                // check.
                int extendPrize = DataManager.Instance.ExtendSlotPrice;
                PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
                msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.extend_slot_confirm_head);
                // Example: a price of 1500 fills {price} as 1,500, and {unit} takes ExtendSlotSize
                // in the same format.
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.extend_slot_confirm_text)
                    .Replace("{price}", extendPrize.ToString("#,0")).Replace("{unit}", DataManager.Instance.ExtendSlotSize.ToString("#,0"));

                msg.onSelected = delegate(bool ok)
                {
                    // The actions run in onClosed, which is set from onSelected, so they start
                    // only after the popup has closed.
                    msg.onClosed = delegate
                    {
                        if (ok)
                        {
                            // Example: a price of 100 with 99 diamonds opens the shortage popup;
                            // with 100 diamonds the request is sent.
                            if (extendPrize > Player.Instance.Diamonds)
                            {
                                // msg is reassigned here, so the inner handlers below refer to
                                // this second popup.
                                msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
                                msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.ms_not_head);
                                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.ms_not_text);

                                msg.onSelected = delegate (bool _ok)
                                {
                                    msg.onClosed = delegate
                                    {
                                        if (_ok)
                                        {
                                            // The shop restores input when it closes, and the
                                            // extension is not retried.
                                            OpenMelodainStoneShop();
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
                                RequestExtendSlot();
                            }
                        }
                        else
                        {
                            // Cancel on the price prompt only restores input.
                            AllowClick(true);
                        }
                    };
                };
            });
    }

    void RequestExtendSlot()
    {
        GUIEvolutionLoading loadBox = myManager.CreateLoadingBox();
        // float.MaxValue keeps the box up until FadeOut runs in the reply.
        loadBox.FadeIn(float.MaxValue, false, null);

        DataManager.Instance.ExtendSlot((string error) =>
        {
            loadBox.FadeOut();

            // A non-null error is shown as the header with a retry prompt. OK sends the request
            // again with a new loading box, and cancel restores input.
            if (error != null)
            {
                PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
                msg.HeaderLabel = error;
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                
                msg.onSelected = delegate(bool ok)
                {
                    msg.onClosed = delegate
                    {
                        if (ok)
                        {
                            RequestExtendSlot();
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
                // On success the header weight and the status bar are refreshed before input comes
                // back.
                headTitle.UpdateInventoryWeight();

                myManager.PlayerStatusBar.UpdateValue();
                AllowClick(true);
            }
        });
    }

    void OpenMelodainStoneShop()
    {
        var popup = MelodianStoneShop.Show(NGUITools.GetRoot(gameObject), true);

        popup.onBuySuccess = delegate
        {
            // Refreshes the status bar after each purchase, while the shop stays open.
            myManager.PlayerStatusBar.UpdateValue();
        };

        popup.onCloseFinished = delegate
        {
            AllowClick(true);
        };
    }

    void OpenMusicainItemPanel()
    {
        // Created now but faded in only from OnCloseFinished. This replaces any earlier
        // onInsideCloseFinished, and the four Open methods below work the same way.
        var mPanel = myManager.InventoryMainPanel.CreateInventoryMusicianItemPanel();

        onInsideCloseFinished = delegate
        {
            mPanel.FadeIn();
        };
    }

    void OpenPhamtomkeyItemPanel()
    {
        var mPanel = myManager.InventoryMainPanel.CreateInventoryPhantomItemPanel();

        onInsideCloseFinished = delegate
        {
            mPanel.FadeIn();
        };
    }

    void OpenBatonItemPanel()
    {
        var mPanel = myManager.InventoryMainPanel.CreateInvectoryBatonItemPanel();

        onInsideCloseFinished = delegate
        {
            mPanel.FadeIn();
        };
    }

    void OpenMiscItemPanel()
    {
        var mPanel = myManager.InventoryMainPanel.CreateInventoryMiscPanel();

        onInsideCloseFinished = delegate
        {
            mPanel.FadeIn();
        };
    }

    void OpenQuestItemPanel()
    {
        var mpanel = myManager.InventoryMainPanel.CreateInventoryQuestPanel();

        onInsideCloseFinished = delegate
        {
            mpanel.FadeIn();
        };
    }
}
