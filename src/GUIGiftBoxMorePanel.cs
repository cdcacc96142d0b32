/*
 * Shows the player's gift boxes as a vertical list of slots, slides them in and out, and lets the
 * player accept one box or all of them. Opening goes FadeIn or FadeBack, then SetValueOnStart,
 * which builds the slots, then a short delay, the slide-in tween, and FFPS_Finished, which moves
 * the slots into the grid and turns on input. Accepting goes from a slot click through a popup, a
 * DataManager request and, for some box types, a detail panel, then a removal animation. When a
 * box is removed, `itemList` shrinks, but `itemSlots` and `countItems` keep the values they had
 * when the panel opened. Closing records the box count in `myManager`, slides out the visible
 * slots, then destroys the panel.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUIGiftBoxMorePanel : GUIBaseFadePanel
{
    /// <summary>
    /// Only this many leading slots get a slide-in tween on open. Slots after them are left where
    /// they were created until FFPS_Finished calls Reposition on the grid.
    /// </summary>
    const  int                                          MAX_MOVER           = 5;

    public GUISlotScrollMoveValue                       moveVal;
    public GUIScaleValue                                noitemScaleVal;
    public InnerAfterRemovedValue                       removedVal;
    public  TweenScale                                  noitemScaler;
    public UIGrid                                       mGrid;

    public GameObject                                   itemPrefab;

    private UIScrollView                                mScrollView;
    private GUIGiftBoxMoreNoteSlot[]                    itemSlots;

    /// <summary>
    /// Starts as the inventory's gift boxes at open time. Entries are removed as boxes are
    /// accepted, and its count decides whether the no-item label is shown.
    /// </summary>
    private List<GiftBox>                               itemList;
    /// <summary>
    /// Fixed at open time and not lowered as boxes are accepted, so it still reads above zero after
    /// the list has been emptied.
    /// </summary>
    private int                                         countItems;

    /// <summary>
    /// Tweens that the next slide plays. SetValueOnStart fills it for opening and GetNewMovers
    /// refills it for closing. PlaySlotOnTween reads its last entry, so it must not be empty when
    /// that method runs.
    /// </summary>
    private List<TweenPosition>                         moveSlots           = new List<TweenPosition>();

    private UIProgressBar                               mScrollBar;

    /// <summary>
    /// Its integer value is used as the horizontal offset of the off-screen position that slots
    /// slide from and to.
    /// </summary>
    private GUIDirection                                mDirection;

    public Action                                       onAcceptFinished;

    [Serializable]
    public class InnerAfterRemovedValue {
        public float        delay               = 0;
        public float        duration            = 1f;
        /// <summary>
        /// The default curve is linear, from 0 at time 0 to 1 at time 1. AfterRemoved scales a
        /// slot's move by this curve.
        /// </summary>
        public AnimationCurve curve             = new AnimationCurve() {
            keys = new Keyframe[] {
                new Keyframe(0, 0f),
                new Keyframe(1, 1f)
            }
        };
    }

    public void FadeIn() {
        mDirection                              = GUIDirection.Right;
        SetValueOnStart();
    }

    public void FadeBack() {
        mDirection                              = GUIDirection.Left;
        SetValueOnStart();
    }

    public void FadeOut() {
        AllowClick(false);
        // Stores the current box count so that the next open can compare its count against it (see
        // the flag computed in SetValueOnStart).
        myManager.GiftBoxItemCount              = DynamicSingleton<DataManager>.Instance.Inventory.FindAllGiftBoxes().Count;

        // Rebuilds the mover list from the slots that are visible now, because the list may have
        // been scrolled since it opened.
        GetNewMovers();
        if (mScrollBar != null) {
            mScrollBar.gameObject.SetActive(false);
        }

        headTitle.FadeOut();
        // Handlers are detached so that the header buttons cannot start a second close while the
        // slide-out runs.
        btnHeadDisc.onClick                     = null;
        btnMainmap.onClick                      = null;
        PlayOnTween(false);
    }

    /// <summary>
    /// Reached from WaitForDataStreaming after its delay. It starts the header title and then the
    /// slide-in, whose end calls OnStartFinished.
    /// </summary>
    protected override string FadeIn(string _msg) {
        headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Gift_Box, false);
        PlayOnTween(true);
        return _msg;
    }

    private void GetNewMovers() {
        moveSlots.Clear();
        // With no boxes, `itemSlots` was never built, so the loop is skipped and the list stays
        // empty.
        if (countItems > 0) {
            for (int cntE = 0; cntE < itemSlots.Length; cntE++) {
                // Only slots inside the scroll panel's visible area slide out. Slots scrolled out
                // of view are not animated.
                if (itemSlots[cntE].VerifyVisibility(mScrollView.panel)) {
                    moveSlots.Add(itemSlots[cntE].Mover);
                }
            }
        }
    }

    protected override void OnHeadDiscButtonClick()
    {
        if (myManager.MoreMainPanel != null) {
            // The main menu panel is created now, and its FadeBack is held until this panel has
            // finished closing.
            GUIMoreMainMenuPanel mainMenu = myManager.MoreMainPanel.CreateMainmenuPanel();
            onInsideCloseFinished               = () => {
                mainMenu.FadeBack();
            };
        }
        // Right is used for both header buttons, so closing always slides the slots toward the
        // Right offset.
        mDirection                              = GUIDirection.Right;
        FadeOut();
    }

    protected override void OnMainmapButtonClick()
    {
        if (myManager.MoreMainPanel != null) {
            onInsideCloseFinished               = () => {
                myManager.MoreMainPanel.OnCloseFinished(true);
            };
        }
        mDirection                              = GUIDirection.Right;
        FadeOut();
    }

    public override void AllowClick(bool _isAllow) {
        // Unity's overloaded equality makes a destroyed component compare equal to null. This lets
        // late callbacks return without touching objects that are gone.
        if (this == null) {
            return;
        }

        // With no items the header title is left as it is; only the two header buttons are
        // switched.
        if (countItems > 0) {
            foreach (GUIGiftBoxMoreNoteSlot s in itemSlots) {
                s.AllowClick(_isAllow);
            }

            headTitle.AllowClick(_isAllow);
        }

        if (btnHeadDisc != null) {
            btnHeadDisc.AllowClick(_isAllow);
        }

        if (btnMainmap != null) {
            btnMainmap.AllowClick(_isAllow);
        }
    }

    protected override void SetValueOnStart() {
        base.SetValueOnStart();

        // The no-item label starts at zero scale. PlayOnTween later checks its y scale to tell
        // whether the label is on screen.
        noitemScaler.transform.localScale       = Vector3.zero;
        noitemScaler.gameObject.GetComponent<UILabel>().text = '"' + Localization.Get(LocalizeRuntimeMenu.Instance.no_item) + '"';

        itemList                                = DynamicSingleton<DataManager>.Instance.Inventory.FindAllGiftBoxes();
        countItems                              = itemList.Count;

        if (countItems > 0) {
            moveSlots.Clear();

            mScrollView                         = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);
            // One slot is created for each gift box. The array keeps this length even after boxes
            // are removed.
            itemSlots                           = new GUIGiftBoxMoreNoteSlot[countItems];

            float mPos                          = mGrid.transform.localPosition.y;
            float mSpace                        = mGrid.cellHeight;
            // Each new slot starts at this x offset and slides to x = 0. FadeIn and FadeBack set
            // the direction, so the two start on opposite sides.
            float mDirectionPos                 = (int)mDirection;

            // Slots are built, and the fade-in started, only inside this callback, so nothing
            // animates until the sprites have been delivered.
            SpriteProviderFactory.Instance.GetSpriteProvider(itemList, images => {
                for (int cntE = 0; cntE < itemSlots.Length; cntE++) {
                    itemSlots[cntE]             = FunctionBeta.CreatePrefab<GUIGiftBoxMoreNoteSlot>(itemPrefab, mScrollView.transform);
                    itemSlots[cntE].transform.localPosition = new Vector3(mDirectionPos, mPos, 0);
                    itemSlots[cntE].name        = (cntE + 1) + "_Gift Box Slot";

                    // The first (current count − count stored at last close) slots get true. For
                    // example, with 7 boxes now and 4 stored, slots 0, 1 and 2 are flagged. If the
                    // stored count is equal or higher, no slot is flagged.
                    bool isNotEnough            = cntE < itemList.Count - myManager.GiftBoxItemCount;

                    itemSlots[cntE].SetValue(itemList[cntE], images.GetSprite(itemList[cntE]), isNotEnough);
                    if (cntE < MAX_MOVER) {
                        moveSlots.Add(itemSlots[cntE].Mover);
                    }
                    itemSlots[cntE].onClicked   = OnItemClick;

                    // Each slot sits one cell below the previous one. For example, with a grid y
                    // of 0 and a cell height of 120, the slots land at 0, −120, −240 and so on.
                    mPos                       -= mSpace;
                }
                // The GameObject is activated before the coroutine starts, because a coroutine
                // cannot be started on an inactive object.
                gameObject.SetActive(true);
                StartCoroutine(WaitForDataStreaming(0.135f));
            });
        }
        else {
            gameObject.SetActive(true);
            StartCoroutine(WaitForDataStreaming(0.135f));
        }
    }

    protected override IEnumerator WaitForDataStreaming(float _time) {
        yield return new WaitForSeconds(_time);
        FadeIn("edit...12/10/58");
    }

    /// <summary>
    /// When opening, the slots slide in if any boxes exist; otherwise the no-item label grows. When
    /// closing, a visible no-item label is shrunk in place of the slots, and with nothing shown the
    /// close finishes at once.
    /// </summary>
    protected override void PlayOnTween(bool _isFadeIn) {
        if (_isFadeIn) {
            if (countItems > 0) {
                PlaySlotOnTween(true, mDirection, OnStartFinished);
            }
            else {
                PlayNoItemScaleOnTween(true, OnStartFinished);
            }
        }
        else {
            if (countItems > 0) {
                // Once every box has been accepted, `countItems` is still positive but the no-item
                // label is showing, so the label is what gets animated out.
                if (noitemScaler.transform.localScale.y > 0) {
                    PlayNoItemScaleOnTween(false, OnCloseFinished);
                }
                else {
                    PlaySlotOnTween(false, mDirection, OnCloseFinished);
                }
            }
            else {
                if (noitemScaler.transform.localScale.y > 0) {
                    PlayNoItemScaleOnTween(false, OnCloseFinished);
                }
                else {
                    OnCloseFinished();
                }
            }
        }
    }

    protected override void PlaySlotOnTween(bool _isFadeIn, GUIDirection _direction, Action _callback) {
        // The finish callback goes only on the last mover. Each mover starts delaySpace later than
        // the one before and they share one duration, so the last one ends last. For example, with
        // delayIn 0.1 and delaySpace 0.05, five movers start at 0.1, 0.15, 0.2, 0.25 and 0.3.
        UITweener tweener                       = moveSlots[moveSlots.Count - 1];
        // Old finish handlers are cleared so that a callback from an earlier slide does not fire
        // again.
        if (tweener.onFinished.Count > 0) {
            tweener.onFinished.Clear();
        }

        EventDelegate.Callback mCallback        = () => {
            if (_callback != null) {
                _callback();
            }
        };

        // `mDirection` is read from the field here; the `_direction` argument is not used.
        float dir                               = (int)mDirection;
        if (_isFadeIn) {
            float delayed                       = moveVal.delayIn;
            foreach (TweenPosition t in moveSlots) {
                t.duration                      = moveVal.durationIn;
                t.delay                         = delayed;
                t.animationCurve                = moveVal.curveIn;
                // Only x is tweened. The y and z are taken from the slot's current position, so
                // each slot keeps its row.
                t.from                          = new Vector3(dir, t.transform.localPosition.y, t.transform.localPosition.z);
                t.to                            = new Vector3(0, t.transform.localPosition.y, t.transform.localPosition.z);
                t.enabled                       = true;
                // ResetToBeginning puts the tween back at its start, so it replays from `from`
                // even if it has run before.
                t.ResetToBeginning();

                delayed                        += moveVal.delaySpace;
            }
        }
        else {
            float delayed                       = moveVal.delayOut;
            foreach (TweenPosition t in moveSlots) {
                t.duration                      = moveVal.durationOut;
                t.delay                         = delayed;
                t.animationCurve                = moveVal.curveOut;
                t.from                          = new Vector3(0, t.transform.localPosition.y, t.transform.localPosition.z);
                t.to                            = new Vector3(dir, t.transform.localPosition.y, t.transform.localPosition.z);
                t.enabled                       = true;
                t.ResetToBeginning();

                delayed                        += moveVal.delaySpace;
            }
        }
        tweener.SetOnFinished(mCallback);
    }

    private void PlayNoItemScaleOnTween(bool _isFadeIn, Action _callback = null) {
        // Existing finish handlers are cleared so that only this call's callback runs when the
        // scale tween ends.
        if (noitemScaler.onFinished.Count > 0) {
            noitemScaler.onFinished.Clear();
        }

        EventDelegate.Callback mCallback        = () => {
            if (_callback != null) {
                _callback();
            }
        };

        if (_isFadeIn) {
            noitemScaler.duration               = noitemScaleVal.durationIn;
            noitemScaler.delay                  = noitemScaleVal.delayIn;
            noitemScaler.animationCurve         = noitemScaleVal.curveIn;
            noitemScaler.from                   = noitemScaleVal.start;
            noitemScaler.to                     = noitemScaleVal.end;
            noitemScaler.enabled                = true;
            noitemScaler.ResetToBeginning();
        }
        else {
            noitemScaler.duration               = noitemScaleVal.durationOut;
            noitemScaler.delay                  = noitemScaleVal.delayOut;
            noitemScaler.animationCurve         = noitemScaleVal.curveOut;
            // Closing plays the same start and end scales in reverse, shrinking the label back to
            // its start scale.
            noitemScaler.from                   = noitemScaleVal.end;
            noitemScaler.to                     = noitemScaleVal.start;
            noitemScaler.enabled                = true;
            noitemScaler.ResetToBeginning();
        }
        noitemScaler.SetOnFinished(mCallback);
    }

    protected override void OnStartFinished() {
        StartCoroutine(FFPS_Finished());
    }

    protected override IEnumerator FFPS_Finished() {
        // Waiting until the end of the frame lets the slide-in's final positions be applied before
        // the slots are moved under the grid.
        yield return new WaitForEndOfFrame();
        if (countItems > 0) {
            foreach (GUIGiftBoxMoreNoteSlot s in itemSlots) {
                // Slots were created under the scroll view. They are moved under the grid here so
                // that Reposition lays them out in cells and places the slots that were not
                // tweened.
                s.transform.parent              = mGrid.transform;
            }
            mGrid.Reposition();
            mScrollBar                          = mScrollView.verticalScrollBar;
            mScrollBar.gameObject.SetActive(true);
            mScrollView.UpdateScrollbars(true);
            myManager.AddDragScrollView(mScrollView);

            // Accept-all is only hooked up when there were boxes at open time.
            headTitle.onAcceptAllClicked        = OnAcceptAllClick;
        }

        btnHeadDisc.onClick                     = OnHeadDiscButtonClick;
        btnMainmap.onClick                      = OnMainmapButtonClick;

        AllowClick(true);
        if (onStartFinished != null) {
            onStartFinished();
        }
    }

    protected override void OnCloseFinished() {
        // The inner callback (set by a header button) runs first, then the panel is destroyed,
        // then the outer callback. Unity defers Destroy to the end of the frame, so the code after
        // it still runs.
        if (onInsideCloseFinished != null) {
            onInsideCloseFinished();
        }

        Destroy(gameObject);
        if (onCloseFinished != null) {
            onCloseFinished();
        }
    }

    private void OnItemClick(GUIGiftBoxMoreNoteSlot _slot) {
        // Input stays off until a branch below turns it back on, which guards against a second
        // click during the button animation.
        AllowClick(false);
        // A locked slot only plays the decline sound and bounce, then turns input back on.
        if (_slot.IsLocked) {
            mySound.DiscPlaySound(true);
            _slot.PlayButtonScaleOnTween(() => {
                AllowClick(true);
            });
        }
        else {
            mySound.OkPlaySound(true);
            _slot.PlayButtonScaleOnTween(() => {
                OpenMsgTextbox(_slot);
            });
        }
    }

    private void OnAcceptAllClick() {
        AllowClick(false);
        mySound.OkPlaySound(true);

        // The list is taken once, before the confirmation popup. Both stamina types are left out,
        // so those boxes stay in the list after an accept-all.
        List<GiftBox> accepts                   = new List<GiftBox>();
        foreach (GiftBox g in itemList) {
            if (g.Type != GiftBoxType.STAMINA && g.Type != GiftBoxType.LEADERBOARD_STAMINA) {
                accepts.Add(g);
            }
        }

        PopupWindow msg                         = PopupWindow.Show(
            NGUITools.GetRoot(gameObject),
            PopupWindow.Layout.OK_CANCEL,
            true,
            true,
            1,
            false
        );
        msg.HeaderLabel                         = Localization.Get(LocalizeRuntimeMenu.Instance.giftbox_accept_all_conf_head);
        msg.DescriptionLabel                    = Localization.Get(LocalizeRuntimeMenu.Instance.giftbox_accept_all_conf_text);
        // The action is attached to the popup's close rather than to the selection, so it only
        // runs after the popup has gone.
        msg.onSelected                          = (bool ok) => {
            msg.onClosed                        = () => {
                if (ok) {
                    RequestAcceptAllGiftBox(accepts);
                }
                else {
                    AllowClick(true);
                }
            };
        };
    }

    private void OpenMsgTextbox(GUIGiftBoxMoreNoteSlot _slot) {
        GUIMsgTradePopupPanel msg               = myManager.CreateMsgTradePopupPanel();
        msg.FadeIn(_slot.MyGiftBox, _slot.Image);
        // Only a positive selection is handled. The accept or cancel branch is chosen after the
        // trade popup has finished fading out.
        msg.onSelected                          = (_ok, _type) => {
            if (_ok) {
                msg.onCloseFinished             = () => {
                    if (_type == GUIDialogButtonType.Accept) {
                        RequestAcceptOnceGiftBox(_slot);
                    }
                    if (_type == GUIDialogButtonType.Cancel) {
                        AllowClick(true);
                    }
                };
                msg.FadeOut();
            }
        };
    }

    private void RequestAcceptAllGiftBox(List<GiftBox> _accepts) {
        GUIEvolutionLoading loadBox             = myManager.CreateLoadingBox();
        // The loading box is shown with an effectively endless duration, so it stays up until
        // FadeOut in the callback.
        loadBox.FadeIn(float.MaxValue);

        // All the accepted boxes are sent as one request. On an error the popup offers a retry
        // with the same list, and cancel just turns input back on.
        DynamicSingleton<DataManager>.Instance.OpenGiftBox(_accepts, (_error, _item) => {
            loadBox.FadeOut();
            if (_error != null) {
                PopupWindow msg                 = PopupWindow.Show(
                    NGUITools.GetRoot(gameObject),
                    PopupWindow.Layout.OK_CANCEL,
                    true,
                    true,
                    1,
                    false
                );
                msg.HeaderLabel                 = _error;
                msg.DescriptionLabel            = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                msg.onSelected                  = (bool ok) => {
                    msg.onClosed                = () => {
                        if (ok) {
                            RequestAcceptAllGiftBox(_accepts);
                        }
                        else {
                            AllowClick(true);
                        }
                    };
                };
            }
            else {
                myManager.PlayerStatusBar.UpdateValue();
                // The UI only removes the accepted slots after the request has succeeded.
                OnAcceptAllRemoved(_accepts);
            }
        });
    }

    private void RequestAcceptOnceGiftBox(GUIGiftBoxMoreNoteSlot _slot) {
        //--เช็คหาความพร้อมของแรง
        if (_slot.MyGiftBox.Type == GiftBoxType.STAMINA && Player.Instance.IsStaminaFull) {
            PopupWindow msg                     = PopupWindow.Show(
                NGUITools.GetRoot(gameObject),
                PopupWindow.Layout.OK_ONLY,
                true,
                true,
                1,
                false
            );
            msg.HeaderLabel                     = Localization.Get(LocalizeRuntimeMenu.Instance.stamina_full_head);
            msg.DescriptionLabel                = Localization.Get(LocalizeRuntimeMenu.Instance.stamina_full_text);
            msg.onClosed = () => {
                AllowClick(true);
            };
            return;
        }
        // Like the stamina check above, this blocks the request when the leaderboard stamina is
        // full. Only an OK popup is shown, and closing it turns input back on.
        if (_slot.MyGiftBox.Type == GiftBoxType.LEADERBOARD_STAMINA && Player.Instance.IsLeaderboardStaminaFull) {
            PopupWindow msg                     = PopupWindow.Show(
                NGUITools.GetRoot(gameObject),
                PopupWindow.Layout.OK_ONLY,
                true,
                true,
                1,
                false
            );
            msg.HeaderLabel                     = Localization.Get(LocalizeRuntimeMenu.Instance.yellowstamina_full_head);
            msg.DescriptionLabel                = Localization.Get(LocalizeRuntimeMenu.Instance.yellowstamina_full_text);
            msg.onClosed = () => {
                AllowClick(true);
            };
            return;
        }
        GUIEvolutionLoading loadBox             = myManager.CreateLoadingBox();
        loadBox.FadeIn(float.MaxValue);

        // Errors are handled as in the accept-all request: retry calls this method again with the
        // same slot.
        DynamicSingleton<DataManager>.Instance.OpenGiftBox(_slot.MyGiftBox, (string error, OpenedGiftBox _giftBox) => {
            loadBox.FadeOut();

            if (error != null) {
                PopupWindow msg                 = PopupWindow.Show(
                    NGUITools.GetRoot(gameObject),
                    PopupWindow.Layout.OK_CANCEL,
                    true,
                    true,
                    1,
                    false
                );
                msg.HeaderLabel                 = error;
                msg.DescriptionLabel            = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                msg.onSelected                  = (bool ok) => {
                    msg.onClosed                = () => {
                        if (ok) {
                            RequestAcceptOnceGiftBox(_slot);
                        }
                        else {
                            AllowClick(true);
                        }
                    };
                };
            }
            else {
                myManager.PlayerStatusBar.UpdateValue();
                // Boxes that open to an item first show a detail panel, and the slot's removal
                // animation waits until that panel closes. Stamina boxes make a second request
                // before removal, and currency boxes just play a sound.
                switch (_slot.MyGiftBox.Type) {
                    case GiftBoxType.CHARACTER         :
                        OpenProfile(_giftBox.Character, () => {
                            AdjustAfterRemoved(_slot);
                        });
                        break;
                    case GiftBoxType.BATON             :
                        OpenProfile(_giftBox.Baton, () => {
                            AdjustAfterRemoved(_slot);
                        });
                        break;
                    case GiftBoxType.PHANTOM_KEY       :
                        OpenProfile(_giftBox.PhantomKey, () => {
                            AdjustAfterRemoved(_slot);
                        });
                        break;
                    case GiftBoxType.BATON_BOX         :
                        BatonBoxGiftBox bBox        = _slot.MyGiftBox as BatonBoxGiftBox;
                        OpenBatonBox(_giftBox.Baton, bBox.Item, () => {
                            AdjustAfterRemoved(_slot);
                        });
                        break;
                    case GiftBoxType.CHARACTER_SET  :
                        OpenCharacterSet(_giftBox.Character, () => {
                            AdjustAfterRemoved(_slot);
                        });
                        break;
                    case GiftBoxType.STAMINA        :
                        RequestRaiseStageStamina(_slot);
                        break;
                    case GiftBoxType.LEADERBOARD_STAMINA :
                        RequestRaiseLeaderboardStamina(_slot);
                        break;
                    case GiftBoxType.DIAMONDS       :
                        mySound.MelodianStonePlaySound(true);
                        AdjustAfterRemoved(_slot);
                        break;
                    case GiftBoxType.COINS          :
                        mySound.OzCoinPlaySound(true);
                        AdjustAfterRemoved(_slot);
                        break;
                    default :
                        AdjustAfterRemoved(_slot);
                        break;
                }
            }
        });
    }

    private void RequestRaiseStageStamina(GUIGiftBoxMoreNoteSlot _slot) {
        GUIEvolutionLoading loadBox             = myManager.CreateLoadingBox();
        loadBox.FadeIn(float.MaxValue);

        // The slot is removed only when this second request succeeds. A failure offers to retry
        // only this request, not the box opening.
        myManager.RaiseBlueStamina((string _error) => {
            loadBox.FadeOut();

            if (_error != null) {
                PopupWindow msg                 = PopupWindow.Show(
                    NGUITools.GetRoot(gameObject),
                    PopupWindow.Layout.OK_CANCEL,
                    true,
                    true,
                    1,
                    false
                );
                msg.HeaderLabel                 = _error;
                msg.DescriptionLabel            = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                msg.onSelected                  = (bool ok) => {
                    msg.onClosed                = () => {
                        if (ok) {
                            RequestRaiseStageStamina(_slot);
                        }
                        else {
                            AllowClick(true);
                        }
                    };
                };
            }
            else {
                myManager.PlayerStatusBar.UpdateValue();
                AdjustAfterRemoved(_slot);
            }
        });
    }

    private void RequestRaiseLeaderboardStamina(GUIGiftBoxMoreNoteSlot _slot) {
        GUIEvolutionLoading loadBox             = myManager.CreateLoadingBox();
        loadBox.FadeIn(float.MaxValue);

        // Same flow as RequestRaiseStageStamina, but using the yellow stamina request.
        myManager.RaiseYellowStamina((string _error) => {
            loadBox.FadeOut();

            if (_error != null) {
                PopupWindow msg                 = PopupWindow.Show(
                    NGUITools.GetRoot(gameObject),
                    PopupWindow.Layout.OK_CANCEL,
                    true,
                    true,
                    1,
                    false
                );
                msg.HeaderLabel                 = _error;
                msg.DescriptionLabel            = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                msg.onSelected                  = (bool ok) => {
                    msg.onClosed                = () => {
                        if (ok) {
                            RequestRaiseLeaderboardStamina(_slot);
                        }
                        else {
                            AllowClick(true);
                        }
                    };
                };
            }
            else {
                myManager.PlayerStatusBar.UpdateValue();
                AdjustAfterRemoved(_slot);
            }
        });
    }
    //--Adjust

    private void AdjustAfterRemoved(GUIGiftBoxMoreNoteSlot _slot) {
        // The scroll view is turned off so that dragging cannot fight the slot movement until
        // OnAdjustRemoveFinished turns it back on.
        mScrollView.enabled                     = false;

        List<Transform> mMove                   = new List<Transform>();
        // Gathers every slot after the removed one. For example, removing index 2 of 6 collects
        // indices 3, 4 and 5. Slots are matched by Equals on the component.
        for (int cntE = 0; cntE < itemSlots.Length; cntE++) {
            if (itemSlots[cntE].Equals(_slot)) {
                for (int cntEE = cntE + 1; cntEE < itemSlots.Length; cntEE++) {
                    mMove.Add(itemSlots[cntEE].transform);
                }
                break;
            }
        }
        // Only the data list shrinks. The slot stays in `itemSlots`, so later loops still visit
        // it.
        itemList.Remove(_slot.MyGiftBox);

        // When later slots exist, the removed slot's own animation has no callback, and the finish
        // is signalled by the last slot moving up. When the removed slot was the last one, its
        // removal animation signals the finish.
        if (mMove.Count > 0) {
            _slot.RemoveItem();
            for (int cntE = 0; cntE < mMove.Count; cntE++) {
                if (cntE >= mMove.Count - 1) {
                    StartCoroutine(AfterRemoved(mMove[cntE], () => {
                        OnAdjustRemoveFinished();
                    }));
                }
                else {
                    StartCoroutine(AfterRemoved(mMove[cntE], null));
                }
            }
        }
        else {
            _slot.RemoveItem(() => {
                OnAdjustRemoveFinished();
            });
        }
    }

    /// <summary>
    /// Moves one slot up by exactly one cell height, so the slots close the gap. For example, a
    /// slot at y −240 with a cell height of 120 ends at −120.
    /// </summary>
    private IEnumerator AfterRemoved(Transform _t, Action _callback) {
        bool mFinish                            = false;
        float mTimes                            = 0;
        Vector3 mFrom                           = _t.transform.localPosition;
        Vector3 mTo                             = new Vector3(
            _t.transform.localPosition.x,
            _t.transform.localPosition.y + mGrid.cellHeight,
            _t.transform.localPosition.z
        );
        Vector3 mAverage                        = new Vector3(
            mTo.x - mFrom.x,
            mTo.y - mFrom.y,
            mTo.z - mFrom.z
        );

        // Every moved slot waits the same delay and uses the same duration, so all of them arrive
        // together and the last one's callback marks the end.
        yield return new WaitForSeconds(removedVal.delay);
        while (!mFinish) {
            // Normalized time goes up by the frame time divided by the duration. With a duration
            // of 1 at 60 fps, that is about 60 frames. On the final frame the value can go
            // slightly past 1.
            mTimes                             += Time.deltaTime / removedVal.duration;
            Vector3 mTarget                     = new Vector3(
                mFrom.x + (mAverage.x * removedVal.curve.Evaluate(mTimes)),
                mFrom.y + (mAverage.y * removedVal.curve.Evaluate(mTimes)),
                mFrom.z + (mAverage.z * removedVal.curve.Evaluate(mTimes))
            );

            _t.transform.localPosition          = mTarget;
            if (mTimes >= 1) {
                mFinish                         = true;
            }
            yield return null;
        }
        if (_callback != null) {
            _callback();
        }
    }

    private void OnAdjustRemoveFinished() {
        // While items remain, the list stays as it is. Once it is empty, the accept-all handler is
        // removed and the no-item label is grown before input returns.
        if (itemList.Count > 0) {
            mScrollView.enabled                 = true;

            myManager.PlayerStatusBar.UpdateValue();
            AllowClick(true);
            if (onAcceptFinished != null) {
                onAcceptFinished();
            }
        }
        else {
            headTitle.onAcceptAllClicked        = null;
            headTitle.UpdateInventoryWeight();

            PlayNoItemScaleOnTween(true, () => {
                myManager.PlayerStatusBar.UpdateValue();
                AllowClick(true);
                if (onAcceptFinished != null) {
                    onAcceptFinished();
                }
            });
        }
    }

    //accept all
    private void OnAcceptAllRemoved(List<GiftBox> _accepts) {
        List<GUIGiftBoxMoreNoteSlot>  mSlots    = new List<GUIGiftBoxMoreNoteSlot>();
        foreach (GiftBox a in _accepts) {
            
            for (int cntE = 0; cntE < itemSlots.Length; cntE++) {
                // Slots are matched to accepted boxes with ==, and each box stops at the first
                // matching slot. Boxes that match no slot are skipped.
                if (itemSlots[cntE].MyGiftBox == a) {
                    mSlots.Add(itemSlots[cntE]);
                    itemList.Remove(a);
                    break;
                }
            }
        }

        // Only the last slot removed gets the callback, and the grid is repositioned after all
        // removal animations, which are taken to share one duration. If mSlots is empty, the
        // finish step runs at once.
        if (mSlots.Count == 0) {
            OnAcceptAllFinished();
        }
        for (int cntE = 0; cntE < mSlots.Count; cntE++) {
            if (cntE < mSlots.Count - 1) {
                mSlots[cntE].RemoveItem();
            }
            else {
                mSlots[cntE].RemoveItem(() => {
                    mGrid.Reposition();
                    OnAcceptAllFinished();
                });
            }
        }
    }

    private void OnAcceptAllFinished() {
        Debug.Log("accept all item remaining count: " + itemList.Count);
        headTitle.onAcceptAllClicked            = null;
        headTitle.UpdateInventoryWeight();

        // The accept-all handler was cleared above even when items remain. The remaining items can
        // only be the stamina boxes that accept-all leaves out.
        if (itemList.Count <= 0) {
            PlayNoItemScaleOnTween(true, () => {
                AllowClick(true);
                if (onAcceptFinished != null) {
                    onAcceptFinished();
                }
            });
        }
        else {
            // The list is snapped back to the top, because the accepted slots have been removed
            // and the grid repositioned.
            mScrollView.ResetPosition();

            AllowClick(true);
            if (onAcceptFinished != null) {
                onAcceptFinished();
            }
        }
    }

    private void OpenCharacterSet(Character _character, Action _callback) {
        GUIGachaHallMainPanel mGoto             = myManager.CreateGachaHallPanel();
        mGoto.onCloseFinished                   = () => {
            // The main sound is lowered when the gacha hall opens and restored after it closes.
            myManager.WakeUpMainSound(0.35f, 0.05f);
            if (_callback != null) {
                _callback();
            }
        };
        mGoto.FadeIn(_character, _character.Class);
        myManager.SleepMainSound(0.15f, 0f);
    }

    /// <summary>
    /// Opens the gacha hall for a baton box. Unlike the character set, the main sound is not
    /// changed.
    /// </summary>
    private void OpenBatonBox(Baton _baton, BatonBoxDetails _detail, Action _callback) {
        GUIGachaHallMainPanel mGoto             = myManager.CreateGachaHallPanel();
        mGoto.onCloseFinished                   = () => {
            if (_callback != null) {
                _callback();
            }
        };
        mGoto.FadeIn(_baton, _detail.BatonBoxModel);
    }

    private void OpenProfile(Character _character, Action _callback) {
        // Input is turned off while the full card is shown. The close callback passes control back
        // to the removal animation, which turns input on again.
        AllowClick(false);

        mySound.OkPlaySound(true);
        GUIFullCardMainPanel characterFullcard  = myManager.CreateFullcard();
        characterFullcard.onCloseFinished       = () => {
            if (_callback != null) {
                _callback();
            }
        };
        characterFullcard.FadeIn(_character, null);
    }

    private void OpenProfile(Baton _baton, Action _callback) {
        AllowClick(false);

        mySound.OkPlaySound(true);
        GUIFullCardMainPanel characterFullcard  = myManager.CreateFullcard();
        characterFullcard.onCloseFinished       = () => {
            if (_callback != null) {
                _callback();
            }
        };
        characterFullcard.FadeIn(_baton);
    }

    private void OpenProfile(PhantomKey _phantomkey, Action _callback) {
        AllowClick(false);

        mySound.OkPlaySound(true);
        GUIFullCardMainPanel playerKeyCard      = myManager.CreateFullcard();
        playerKeyCard.onCloseFinished           = () => {
            if (_callback != null) {
                _callback();
            }
        };
        playerKeyCard.FadeIn(_phantomkey);
    }
}
