/*
 * Shows the player's musician characters in a scrolling grid, with a normal browse mode and a sell
 * mode in which slots are picked for a companion sell panel. SetValueOnStart loads the inventory
 * and builds one slot per character once the sprites arrive. After one frame and a short wait it
 * calls FadeIn(string), which starts the move-in tween. When that tween ends, FFPS_Finished wires
 * the buttons and creates the sell panel. FadeOut disables input and plays the move-out tween,
 * whose end runs OnCloseFinished to hand off to the next screen and destroy this panel. Selling or
 * sorting refills the same slot array from a new list and lays out the grid again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIInventoryMusicianItemsPanel : GUIBaseFadePanel {

    private const int BUFFER = 25;
    private const int Fit_Move = 5;

    public enum StatusPanel { Display, Sell }
    /// <summary>
    /// Starts as Display, the enum's first member; OnSellPanelClick and OnSellPanelConfirm switch
    /// it, and OnMusicianItemClick reads it to choose between showing info and toggling a sale.
    /// </summary>
    private StatusPanel statusPanel;

    #region Inspector

    public TweenPosition widgetMoved;
    public TweenScale noitemScaler;

    public GUIMoveValue mainMoveVal;
    public GUIScaleValue noitemScaleVal;
    public GUIMoveValue widgetVal;
    public GUISlotScrollMoveValue slotVal;

    public UIGrid mGrid;
    private UIScrollView mScrollView;
    public UIPanel mScrollPanel;
    private UILabel mNoitemLabel;

    public GUIInventoryBonusPanel bonusPanel;

    /// <summary>
    /// Sized once to the full inventory count at start and never resized; later refills show the
    /// first N slots and hide the rest.
    /// </summary>
    private GUIInventoryMusicianSlot[] itemSlots;
    public GameObject slotPrefab;

    public GameObject sellPanelPrefab;
    private GUISellInventoryMainPanel sellPanel;

    public GameObject evolutionPanelPrefab;

    private List<Character> itemList;
    /// <summary>
    /// Filled by the sprite provider callback in SetValueOnStart, then used by SetItemsNewAlinement
    /// to fetch each character's sprite without loading again.
    /// </summary>
    private SpriteProvider<Character> cacheImages;
    /// <summary>
    /// Gates every loop over itemSlots and the scroll view setup; when it is 0, itemSlots and
    /// mScrollView stay unset, so code that uses them first checks this count.
    /// </summary>
    private int countItems;

    /// <summary>
    /// Kept as ints so they can pass between getEnumValue and getEnum; OnSortButtonClicked turns
    /// them back into flags to reopen the sort panel with the last filter.
    /// </summary>
    private int lastMusicianType; //MusicalInstrument
    private int lastGenre; //Genre

    #endregion

    #region Interface

    public void FadeIn() {
        SetValueOnStart();
    }

    public void FadeBack() {
        SetValueOnStart();
    }

    public void FadeOut() {
        // Input goes off first so no slot or button can start another action while the move-out
        // tween runs; that tween's end calls OnCloseFinished.
        AllowClick(false);
        PlayOnTween(false);
        if (headTitle != null)
            headTitle.FadeOut();
        if (sellPanel != null)
            sellPanel.FadeOut();
        // Detaching the handlers stops a second tap from starting another close during the fade.
        if (btnHeadDisc != null)
            btnHeadDisc.onClick = null;
        if (btnMainmap != null)
            btnMainmap.onClick = null;
        if (mScrollView != null && mScrollView.verticalScrollBar != null) {
            mScrollView.verticalScrollBar.gameObject.SetActive(false);
        }
        // Leaving this screen clears the inventory's marks on new characters.
        InventoryFactory.Instance.Get().UnmarkNewCharacters();
    }

    #endregion

    #region GUIBaseFadePanel Callback

    /// <summary>
    /// Called from WaitForDataStreaming once the slots are laid out. The grid was hidden while it
    /// was being built, so it is shown here and scrolled back to the top before the tweens start.
    /// The message comes back unchanged.
    /// </summary>
    protected override string FadeIn(string _msg) {
        if (countItems > 0) {
            mGrid.gameObject.SetActive(true);
            mScrollView.ResetPosition();
        }
        headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Musician, false);
        PlayOnTween(true);
        return _msg;
    }

    protected override void OnHeadDiscButtonClick() {
        // Cleared before anything else so a repeated tap cannot open the main menu twice.
        btnHeadDisc.onClick = null;
        if (myManager.InventoryMainPanel != null) {
            GUIInventoryMainmenuPanel go = myManager.InventoryMainPanel.CreateMainMenu();
            // The menu is created now, but FadeBack is deferred through onInsideCloseFinished,
            // which OnCloseFinished runs once this panel's move-out tween ends.
            onInsideCloseFinished = (() => {
                go.FadeBack();
            });
        }
        FadeOut();
    }

    protected override void OnMainmapButtonClick() {
        // Same pattern as the head disc button: the inventory main panel is told to close only
        // after this panel has finished closing.
        btnMainmap.onClick = null;
        if (myManager.InventoryMainPanel != null)
            onInsideCloseFinished = (() => {
                myManager.InventoryMainPanel.OnCloseFinished(true);
            });
        FadeOut();
    }

    #endregion

    #region GUIBasePanel CallBack

    public override void AllowClick(bool _isAllow) {
        // Unity's overloaded equality treats a destroyed component as null, so a delayed callback
        // that arrives after Destroy returns here.
        if (this == null) return;
        // With no items itemSlots may be null, so the slot loop runs only when countItems is
        // positive.
        if (countItems > 0) {
            foreach (GUIInventoryMusicianSlot item in itemSlots) {
                item.AllowClick(_isAllow);
            }
        }
        if (btnHeadDisc != null)
            btnHeadDisc.AllowClick(_isAllow);
        if (btnMainmap != null)
            btnMainmap.AllowClick(_isAllow);
        if (sellPanel != null)
            sellPanel.AllowClick(_isAllow);
        if (headTitle != null)
            headTitle.AllowClick(_isAllow);
        bonusPanel.AllowClick(_isAllow);
    }

    protected override void SetValueOnStart() {
        base.SetValueOnStart();
        // The no-item label starts at its start scale; PlayOnTween grows it later only if
        // NoitemSetText has run.
        noitemScaler.transform.localScale = noitemScaleVal.start;

        itemList = DynamicSingleton<DataManager>.Instance.Inventory.FindAll();
        countItems = itemList.Count;
        bonusPanel.Init();
        if (countItems > 0) {
            mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);
            // One slot per owned character, not per character in the sorted list, so a later sort
            // or filter can show any number up to the full inventory. For example, 12 characters
            // with a filter that keeps 4 still give 12 slots, with 8 hidden.
            itemSlots = new GUIInventoryMusicianSlot[countItems];

            GUISortFilterTypes _sortType = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_Inventory_Sort_Key);
            List<Character> itemsInitSort = GetInitialSort(itemList);
            // An empty initial sort picks a message based on the saved sort type; this also
            // assigns mNoitemLabel, which lets PlayOnTween scale it in.
            if (itemsInitSort.Count <= 0) NoitemSetText(_sortType);

            // Slots are built inside the provider's callback, so everything after this point,
            // including the fade-in, waits until the sprites are ready.
            SpriteProviderFactory.Instance.GetSpriteProvider(itemList, delegate(SpriteProvider<Character> img) {
                for (int i = 0; i < itemSlots.Length; i++) {
                    itemSlots[i] = FunctionBeta.CreatePrefab<GUIInventoryMusicianSlot>(slotPrefab, mGrid.transform);
                    // Slot names are numbered from 1 in creation order, for example "1_Musician
                    // Item Slot".
                    itemSlots[i].name = (i + 1) + "_Musician Item Slot";
                    if (i < itemsInitSort.Count) {
                        Character c = itemsInitSort[i];
                        itemSlots[i].SetValueOnMusicianSlot(c, img.GetSprite(c), mScrollPanel);
                        itemSlots[i].gameObject.SetActive(true);
                    } else {
                        itemSlots[i].gameObject.SetActive(false);
                    }

                    // Every slot gets both handlers, hidden ones too, so a later refill that
                    // reveals them needs no rewiring.
                    itemSlots[i].onClicked = OnMusicianItemClick;
                    itemSlots[i].onPressed = OpenProfile;
                    
                }
                // The grid stays hidden until FadeIn(string) shows it, after AdjustAnchor has laid
                // it out.
                mGrid.gameObject.SetActive(false);
                cacheImages = img;

                transform.gameObject.SetActive(true);
                StartCoroutine(AdjustAnchor());
            });
        } else {
            // A null filter selects the generic no-item text.
            NoitemSetText(null);
            transform.gameObject.SetActive(true);
            StartCoroutine(WaitForDataStreaming(0.135F));
        }
    }

    /// <summary>
    /// Waits one frame so the new slots exist before the grid and scrollbars measure them; only
    /// then does the 0.135 second wait lead to FadeIn.
    /// </summary>
    private IEnumerator AdjustAnchor() {
        yield return new WaitForEndOfFrame();
        mGrid.Reposition();
        mScrollView.UpdateScrollbars();
        StartCoroutine(WaitForDataStreaming(0.135F));
    }

    /// <summary>
    /// The delay gives the layout time to settle before the fade-in tweens start.
    /// </summary>
    protected override IEnumerator WaitForDataStreaming(float _time) {
        yield return new WaitForSeconds(_time);
        FadeIn("edit..26/08/58");
    }

    #endregion

    #region Initial Function

    /// <summary>
    /// Applies the saved sort key with every instrument type and every genre selected, and records
    /// those all-selected flags as the last filter. After a sale, OnSellComplete therefore resets
    /// any filter chosen in the sort panel, while keeping the saved sort order.
    /// </summary>
    private List<Character> GetInitialSort(List<Character> _input) {
        GUISortFilterTypes _sortType = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_Inventory_Sort_Key);

        // OR-ing every flag means no character is filtered out by type or genre.
        MusicalInstrument _types = MusicalInstrument.String | MusicalInstrument.Keyboard | MusicalInstrument.Wind | MusicalInstrument.Percussion | MusicalInstrument.Mystery;
        Genre _genres = Genre.Rock | Genre.Jazz | Genre.Classic | Genre.Country;

        lastMusicianType = FunctionBeta.getEnumValue(_types);
        lastGenre = FunctionBeta.getEnumValue(_genres);

        List<Character> outPut = GUISortFunction.GetInitSort(_input, _sortType, _types, _genres);

        return outPut;
    }

    /// <summary>
    /// Gets the label lazily from the scaler object; because the label is only set here, a non-null
    /// mNoitemLabel elsewhere shows the no-item message was prepared.
    /// </summary>
    private void NoitemSetText(GUISortFilterTypes? _filter) {
        if (mNoitemLabel == null)
            mNoitemLabel = noitemScaler.GetComponent<UILabel>();
        // Null means the inventory itself is empty rather than emptied by a filter.
        if (_filter == null) {
            mNoitemLabel.text = '"' + Localization.Get(LocalizeRuntimeMenu.Instance.no_item) + '"';
            return;
        }

        // The Evolution filter has its own text; the listed sort keys share a by-sort text; any
        // other value falls back to the generic text. Each text is wrapped in double-quote
        // characters.
        switch ((GUISortFilterTypes)_filter) {
            case GUISortFilterTypes.Evolution:
                mNoitemLabel.text = '"' + Localization.Get(LocalizeRuntimeMenu.Instance.no_item_by_evolution) + '"';
                break;
            case GUISortFilterTypes.Name:
            case GUISortFilterTypes.Times:
            case GUISortFilterTypes.Bookmark:
            case GUISortFilterTypes.Type:
            case GUISortFilterTypes.Genre:
            case GUISortFilterTypes.Reputation:
            case GUISortFilterTypes.Hp:
            case GUISortFilterTypes.Rec:
            case GUISortFilterTypes.Atk:
            case GUISortFilterTypes.Cri:
            case GUISortFilterTypes.Level:
                mNoitemLabel.text = '"' + Localization.Get(LocalizeRuntimeMenu.Instance.no_item_by_sort) + '"';
                break;
            default:
                mNoitemLabel.text = '"' + Localization.Get(LocalizeRuntimeMenu.Instance.no_item) + '"';
                break;
        }
    }

    #endregion

    #region Override Tween

    /// <summary>
    /// Fade-in moves the main widget in, and its end calls OnStartFinished; fade-out moves it back,
    /// and its end calls OnCloseFinished. The bonus panel fades alongside.
    /// </summary>
    protected override void PlayOnTween(bool _isFadeIn) {
        if (_isFadeIn) {
            // Only when a no-item message was set, that is when nothing is listed.
            if (mNoitemLabel != null) {
                PlayNoitemScaleOnTween(true);
            }
            PlayMainMoveOnTween(true, OnStartFinished);
            bonusPanel.FadeIn();
        } else {
            PlayMainMoveOnTween(false, OnCloseFinished);
            bonusPanel.FadeOut();
            if (mNoitemLabel != null) {
                // Shrinks the label only if it had grown past its start scale, so a label that
                // never appeared is not animated.
                if (noitemScaler.transform.localScale.x > noitemScaleVal.start.x) {
                    PlayNoitemScaleOnTween(false);
                }
            }
        }
    }

    /// <summary>
    /// Clears earlier finish callbacks first; otherwise, for example, OnStartFinished from a
    /// fade-in could still fire after a fade-out is queued on the same tween.
    /// </summary>
    private void PlayMainMoveOnTween(bool _isFadeIn, Action _callback = null) {
        if (widgetMoved.onFinished.Count > 0)
            widgetMoved.onFinished.Clear();

        // Wraps the optional callback so a null Action is safe to pass to the tween.
        EventDelegate.Callback cb = delegate() { if (_callback != null) _callback(); };
        if (_isFadeIn) {
            widgetMoved.enabled = true;
            widgetMoved.duration = mainMoveVal.durationIn;
            widgetMoved.delay = mainMoveVal.delayIn;
            widgetMoved.animationCurve = mainMoveVal.curveIn;
            widgetMoved.from = mainMoveVal.start;
            widgetMoved.to = mainMoveVal.end;
            widgetMoved.ResetToBeginning();
        } else {
            widgetMoved.enabled = true;
            widgetMoved.duration = mainMoveVal.durationOut;
            widgetMoved.delay = mainMoveVal.delayOut;
            widgetMoved.animationCurve = mainMoveVal.curveOut;
            // Fade-out plays the same path backwards, from end to start.
            widgetMoved.from = mainMoveVal.end;
            widgetMoved.to = mainMoveVal.start;
            widgetMoved.ResetToBeginning();
        }
        widgetMoved.AddOnFinished(cb);
    }

    /// <summary>
    /// Drives the same widgetMoved tween as PlayMainMoveOnTween but with widgetVal settings; it is
    /// used to slide the grid away and back during a sort. Since both share one tween and clear its
    /// callbacks, starting one drops the other's pending callback.
    /// </summary>
    private void PlayWidgetMoveOnTween(bool _isFadeIn, Action _callback = null) {
        if (widgetMoved.onFinished.Count > 0)
            widgetMoved.onFinished.Clear();

        EventDelegate.Callback cb = delegate() { if (_callback != null) _callback(); };
        if (_isFadeIn) {
            widgetMoved.enabled = true;
            widgetMoved.duration = widgetVal.durationIn;
            widgetMoved.delay = widgetVal.delayIn;
            widgetMoved.animationCurve = widgetVal.curveIn;
            widgetMoved.from = widgetVal.start;
            widgetMoved.to = widgetVal.end;
        } else {
            widgetMoved.enabled = true;
            widgetMoved.duration = widgetVal.durationOut;
            widgetMoved.delay = widgetVal.delayOut;
            widgetMoved.animationCurve = widgetVal.curveOut;
            widgetMoved.from = widgetVal.end;
            widgetMoved.to = widgetVal.start;
        }
        widgetMoved.ResetToBeginning();
        widgetMoved.AddOnFinished(cb);
    }

    /// <summary>
    /// Grows the no-item label from start to end scale on fade-in and shrinks it back on fade-out;
    /// earlier callbacks are cleared first, as in the move tweens.
    /// </summary>
    private void PlayNoitemScaleOnTween(bool _isFadeIn, Action _callback = null) {
        if (noitemScaler.onFinished.Count > 0)
            noitemScaler.onFinished.Clear();

        EventDelegate.Callback cb = delegate() { if (_callback != null) _callback(); };
        if (_isFadeIn) {
            noitemScaler.enabled = true;
            noitemScaler.duration = noitemScaleVal.durationIn;
            noitemScaler.delay = noitemScaleVal.delayIn;
            noitemScaler.animationCurve = noitemScaleVal.curveIn;
            noitemScaler.from = noitemScaleVal.start;
            noitemScaler.to = noitemScaleVal.end;
            noitemScaler.ResetToBeginning();
        } else {
            noitemScaler.enabled = true;
            noitemScaler.duration = noitemScaleVal.durationOut;
            noitemScaler.delay = noitemScaleVal.delayOut;
            noitemScaler.animationCurve = noitemScaleVal.curveOut;
            noitemScaler.from = noitemScaleVal.end;
            noitemScaler.to = noitemScaleVal.start;
            noitemScaler.ResetToBeginning();
        }
        noitemScaler.AddOnFinished(cb);
    }

    protected override void OnStartFinished() {
        StartCoroutine(FFPS_Finished());
    }

    /// <summary>
    /// Runs a frame after the move-in tween ends. The close buttons are wired only here, so they
    /// cannot be pressed during the fade-in.
    /// </summary>
    protected override IEnumerator FFPS_Finished() {
        yield return new WaitForEndOfFrame();
        btnHeadDisc.onClick = OnHeadDiscButtonClick;
        btnMainmap.onClick = OnMainmapButtonClick;

        if (countItems > 0) {
            mScrollView.UpdateScrollbars();
            myManager.AddDragScrollView(mScrollView);

            // The sell panel is created as a sibling under this panel's parent, and SetLayer moves
            // it and its children onto this panel's layer.
            sellPanel = FunctionBeta.CreatePrefab<GUISellInventoryMainPanel>(sellPanelPrefab, transform.parent);
            NGUITools.SetLayer(sellPanel.gameObject, gameObject.layer);
            sellPanel.FadeIn();
            // When there are items, input is re-enabled and onStartFinished is raised only after
            // the sell panel finishes its own fade-in.
            sellPanel.onStartFinished = delegate() {
                if (onStartFinished != null) onStartFinished();
                AllowClick(true);
            };

            sellPanel.onClicked = OnSellPanelClick;
            // The sort button is connected only when there is something to sort.
            headTitle.onSortButtonClicked = OnSortButtonClicked;
        } else {
            if (onStartFinished != null) onStartFinished();
            AllowClick(true);
        }
    }

    /// <summary>
    /// The handoff action, such as FadeBack on the main menu or the evolution panel's FadeIn, runs
    /// before Destroy. Destroy takes effect at the end of the frame, so the outer onCloseFinished
    /// still runs on a live object.
    /// </summary>
    protected override void OnCloseFinished() {
        if (onInsideCloseFinished != null) onInsideCloseFinished();
        Destroy(gameObject);
        if (onCloseFinished != null) onCloseFinished();
    }

    #endregion

    #region Items Function

    private void OnMusicianItemClick(GUIInventoryMusicianSlot _slot) {
        // Input stays off until the chosen branch finishes; each path below turns it back on,
        // directly or through a later dialog or popup.
        AllowClick(false);

        //normal dislay status
        if (statusPanel == StatusPanel.Display) {
            mySound.OkPlaySound(true);
            _slot.PlayButtonScaleOnTween(delegate() {
                OpenInfoItemTextbox(_slot);
            });
        }

        //select sell status
        if (statusPanel == StatusPanel.Sell) {
            // Bookmarked characters and those in the band or on a feat cannot be chosen for sale;
            // tapping them only re-enables input.
            if (!_slot.Value.IsBookmark && !_slot.IsInBand && !_slot.IsOnFeat) {
                _slot.PlayButtonScaleOnTween(delegate() {
                    // A tap toggles the selection: a selected slot is removed from the sell list,
                    // an unselected one is added unless CheckOverSell refuses.
                    if (_slot.IsOnSelecting) {
                        mySound.CancelPlaySound(true);
                        _slot.CancelSelected();
                        sellPanel.RemoveToSell(_slot.Value);
                        AllowClick(true);
                    } else {
                        mySound.OkPlaySound(true);
                        // When the limit is hit, the popup's onClosed is what turns input back on.
                        if (!CheckOverSell()) {
                            _slot.Select();
                            sellPanel.AddToSell(_slot.Value);
                            AllowClick(true);
                        }
                    }
                    // The confirm handler is set again on every toggle; OnSellPanelConfirm is the
                    // result either way.
                    sellPanel.onMusicianSellConfirm = OnSellPanelConfirm;
                });
            } else {
                AllowClick(true);
            }
        }
    }

    private bool CheckOverSell() {
        // At least one musician must remain. With 5 owned, the check is 4 >= 4 once four are
        // staged, so the fifth is refused. With 1 owned, 0 >= 0 refuses even the first.
        if (sellPanel.MusicianStocked.Count >= itemList.Count - 1) {
            AllowClick(false);
            PopupWindow msgPop = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_ONLY, true, true, 1);
            msgPop.HeaderLabel = "WARNING !";
            msgPop.DescriptionLabel = "don't sell all musician";
            msgPop.OKLabel = Localization.Get("ok_label");
            msgPop.CancelLabel = Localization.Get("cancel_label");
            msgPop.onClosed = delegate() {
                AllowClick(true);
            };
            return true;
        }
        return false;
    }

    /// <summary>
    /// Wired to each slot's onPressed. It opens the full card for the character, and input returns
    /// when that card closes.
    /// </summary>
    public void OpenProfile(Character _character) {
        AllowClick(false);
        mySound.OkPlaySound(true);
        GUIFullCardMainPanel fcPanel = myManager.CreateFullcard();
        fcPanel.onCloseFinished = delegate() {
            AllowClick(true);
        };
        fcPanel.FadeIn(_character);
    }

    /// <summary>
    /// Opens the info dialog for the tapped slot. Bookmark actions keep the dialog open and only
    /// lock or unlock its Sell button. Sell and Evolution close the dialog first and continue in
    /// OnCloseFinished.
    /// </summary>
    private void OpenInfoItemTextbox(GUIInventoryMusicianSlot _slot) {
        AllowClick(false);

        GUIMsgMainTextBox msg = myManager.CreateMessageTextBoxMainPanel();
        msg.FadeIn(_slot.Value, _slot.Image, null);
        msg.onSelect = delegate(bool conf, GUIDialogButtonType types) {
            if (conf) {
                // A bookmarked character cannot be sold, so Sell is locked at once.
                if (types == GUIDialogButtonType.Bookmark) {
                    msg.LockButton(GUIDialogButtonType.Sell);
                    msg.AllowClick(true);
                }

                // Unbookmarking frees Sell only for a character that is neither in the band nor on
                // a feat, the same rule used in sell mode.
                if (types == GUIDialogButtonType.UnBookmark) {
                    if (!_slot.IsInBand && !_slot.IsOnFeat)
                        msg.UnlockButton(GUIDialogButtonType.Sell);
                    msg.AllowClick(true);
                }

                if (types == GUIDialogButtonType.Sell) {
                    msg.FadeOut();
                    msg.onCloseFinished = delegate() {
                        OpenSellConfirmTextbox(_slot.Value);
                    };
                }

                if (types == GUIDialogButtonType.Evolution) {
                    msg.FadeOut();
                    msg.onCloseFinished = delegate() {
                        OnOpenEvolutionPanel(_slot);
                    };
                }

                if (types == GUIDialogButtonType.Cancel) {
                    msg.FadeOut();
                    msg.onCloseFinished = delegate() {
                        // The dialog's bookmark state is copied back to the slot and the inventory
                        // is flushed, so bookmark changes made in the dialog are kept.
                        _slot.IsBookmark = msg.IsBookmark;
                        DynamicSingleton<DataManager>.Instance.Inventory.Flush();
                        AllowClick(true);
                    };
                }
            } else {
                // When the dialog closes without confirming, only the close handler is set, and
                // the bookmark state is still copied and flushed once it finishes closing.
                msg.onCloseFinished = delegate() {
                    _slot.IsBookmark = msg.IsBookmark;
                    DynamicSingleton<DataManager>.Instance.Inventory.Flush();
                    AllowClick(true);
                };
            }
        };
    }

    /// <summary>
    /// Second step of selling from the info dialog: Ok sells this one character after the dialog
    /// has closed; Cancel or dismissing only restores input.
    /// </summary>
    private void OpenSellConfirmTextbox(Character _character) {
        AllowClick(false);

        GUIMsgMainTextBox msg = myManager.CreateMessageTextBoxMainPanel();
        msg.FadeIn(_character, GUIAlertType.Sell);
        msg.onSelect = delegate(bool conf, GUIDialogButtonType types) {
            if (conf) {
                if (types == GUIDialogButtonType.Ok) {
                    msg.FadeOut();
                    msg.onCloseFinished = delegate() {
                        OnSellCallback(_character, delegate() {
                            AllowClick(true);
                        });
                    };
                }


                if (types == GUIDialogButtonType.Cancel) {
                    msg.FadeOut();
                    msg.onCloseFinished = delegate() {
                        AllowClick(true);
                    };
                }
            } else {
                msg.onCloseFinished = delegate() {
                    AllowClick(true);
                };
            }
        };
    }

    /// <summary>
    /// The evolution panel is created and placed on this panel's layer now, but it fades in from
    /// onInsideCloseFinished, after this panel's move-out tween ends.
    /// </summary>
    private void OnOpenEvolutionPanel(GUIInventoryMusicianSlot _slot) {
        AllowClick(false);
        GUIInventoryMusicianEvolutionPanel evolutionPanel = myManager.InventoryMainPanel.CreateInventoryMusicianEvoPanel();
        NGUITools.SetLayer(evolutionPanel.gameObject, gameObject.layer);
        onInsideCloseFinished = delegate() {
            evolutionPanel.FadeIn(_slot.Value, _slot.Image);
        };
        FadeOut();
    }

    #endregion

    #region Sell Panel CallBack

    /// <summary>
    /// Cancelling the sell panel returns to Display mode and quitting it switches to Sell mode; the
    /// switch happens only after the sell panel's button move ends.
    /// </summary>
    private void OnSellPanelClick(GUISellInventoryMainPanel.ProcessType _type) {
        // Input stays off until the sell panel reports that its button move has ended.
        AllowClick(false);
        if (_type == GUISellInventoryMainPanel.ProcessType.Cancel) {
            sellPanel.onButtonMoveFinished = delegate() {
                statusPanel = StatusPanel.Display;
                AllowClick(true);
            };
        }

        if (_type == GUISellInventoryMainPanel.ProcessType.Quit) {
            sellPanel.onButtonMoveFinished = delegate() {
                statusPanel = StatusPanel.Sell;
                AllowClick(true);
            };
        }
    }

    /// <summary>
    /// A confirmed sale resets the sell panel, and the move back to Display happens when its button
    /// move ends. A declined sale clears the selected slots once the button move ends.
    /// </summary>
    private void OnSellPanelConfirm(bool _isConfirm, List<Character> _characters) {
        AllowClick(false);

        if (_isConfirm) {
            OnSellCallback(_characters, delegate() {
                sellPanel.onButtonMoveFinished = delegate() {
                    statusPanel = StatusPanel.Display;
                    AllowClick(true);
                };
                sellPanel.ResetToBeginning();
            });
        } else {
            sellPanel.onButtonMoveFinished = delegate() {
                statusPanel = StatusPanel.Display;
                CancelItemsSell();
                AllowClick(true);
            };
        }
    }

    #endregion

    #region Calling to DataManager and Web

    /// <summary>
    /// Wraps a single character in a one-item list so both sell paths share the list overload.
    /// </summary>
    private void OnSellCallback(Character _sell, Action _callback) {
        List<Character> sellTemp;

        List<Character> tempChar = new List<Character>();
        tempChar.Add(_sell);
        sellTemp = tempChar;

        OnSellCallback(sellTemp, _callback);
    }

    /// <summary>
    /// When an error is reported, a popup offers a retry: OK calls this method again with the same
    /// list and callback, and CANCEL only restores input without calling _callback. When no error
    /// is reported, the grid refresh runs before _callback.
    /// </summary>
    private void OnSellCallback(List<Character> _sell, Action _callback) {
        myManager.SellItems(_sell, delegate(string error, int coin) {
            if (error != null) {
                PopupWindow msgPop = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1);
                msgPop.HeaderLabel = "Sell Error :: " + error;
                msgPop.DescriptionLabel = "try again ?";
                msgPop.OKLabel = "OK";
                msgPop.CancelLabel = "CANCEL";
                // The choice is acted on in onClosed, so the retry or the restored input happens
                // only after the popup has finished closing.
                msgPop.onSelected = delegate(bool ok) {
                    msgPop.onClosed = delegate() {
                        if (ok) OnSellCallback(_sell, _callback);
                        else AllowClick(true);
                    };
                };
            } else {
                StartCoroutine(OnSellComplete(_callback));
            }
        }, true);
    }

    /// <summary>
    /// Waits a frame, then rebuilds the view from the inventory as it is after the sale.
    /// </summary>
    private IEnumerator OnSellComplete(Action _callback) {
        yield return new WaitForEndOfFrame();
        List<Character> newItem = DynamicSingleton<DataManager>.Instance.Inventory.FindAll();

        // GetInitialSort resets the stored filter to every type and genre, so sold characters
        // disappear and any earlier filter is dropped.
        List<Character> result = GetInitialSort(newItem);
        // The slot array keeps its original length, and slots past the new count are hidden.
        SetItemsNewAlinement(result);
        // Must follow the refill so countItems and itemList describe the inventory after the sale.
        ItemsChanged(newItem);

        bonusPanel.UpdateDescription();

        _callback();
    }

    #endregion

    #region Sort Items Function

    private void OnSortButtonClicked() {
        AllowClick(false);
        mySound.OkPlaySound(true);

        GUISortFilterTypes _sortType = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_Inventory_Sort_Key);

        // The stored ints are turned back into flag enums so the sort panel opens with the last
        // types and genres.
        MusicalInstrument _types = FunctionBeta.getEnum<MusicalInstrument>(lastMusicianType);
        Genre _genres = FunctionBeta.getEnum<Genre>(lastGenre);

        headTitle.OpenSortPanel(itemList, _sortType, _types, _genres, OnSortedCallback);
    }

    /// <summary>
    /// Cancelling the sort panel only restores input. Otherwise the grid slides out, is refilled,
    /// and slides back in, and input returns only after the slide-in ends.
    /// </summary>
    private void OnSortedCallback(GUISortResultData _result) {
        Debug.Log("Sort Callback Selected :" + _result.IsSelectedSort);
        if (!_result.IsSelectedSort) {
            AllowClick(true);
            return;
        }

        if (mNoitemLabel != null) {
            // Shrinks the no-item message first if it is showing, since the new result may contain
            // characters.
            if (noitemScaler.transform.localScale.y > 0) {
                PlayNoitemScaleOnTween(false);
            }
        }

        PlayWidgetMoveOnTween(false, delegate() {
            SetItemsAfterSorted(_result, delegate() {
                PlayWidgetMoveOnTween(true, delegate() {
                    Debug.Log("Sort Finished");
                    AllowClick(true);
                });
            });
        });
    }

    /// <summary>
    /// Saves the sort key as the enum's name under the key that SetValueOnStart, GetInitialSort and
    /// SetItemsNewAlinement read. The chosen types and genres are stored as ints for the next sort.
    /// </summary>
    private void SetItemsAfterSorted(GUISortResultData _result, Action _callback) {
        /*Set PlayerPrefs Musician_Inventory_Sort_Key*/
        PlayerPrefs.SetString(GUIPlayerPrefKey.Instance.Musician_Inventory_Sort_Key, _result.SortFilter.ToString());

        lastMusicianType = FunctionBeta.getEnumValue(_result.MusicianTypes);

        lastGenre = FunctionBeta.getEnumValue(_result.Genres);

        // A non-empty result in sell mode clears the selections on both the slots and the sell
        // panel, and the mode stays Sell. An empty result shows the message for the chosen filter
        // instead.
        if (_result.Characters.Count > 0) {
            if (statusPanel == StatusPanel.Sell) {
                CancelItemsSell();
                sellPanel.CancelItemsSell();
            }
        } else {
            NoitemSetText(_result.SortFilter);
            PlayNoitemScaleOnTween(true);
        }

        SetItemsNewAlinement(_result.Characters);
        mScrollView.ResetPosition();
        _callback();
    }

    /// <summary>
    /// Fills slots in list order and hides the rest. For example, with 10 slots and 3 characters,
    /// slots 0 to 2 are set and shown and slots 3 to 9 are hidden. Characters beyond the slot count
    /// are not shown.
    /// </summary>
    private void SetItemsNewAlinement(List<Character> _input) {
        GUISortFilterTypes _sortType = FunctionBeta.GetSortFilterType(GUIPlayerPrefKey.Instance.Musician_Inventory_Sort_Key);

        for (int i = 0; i < itemSlots.Length; i++) {
            if (i < _input.Count) {
                itemSlots[i].SetValueOnMusicianSlot(_input[i], cacheImages.GetSprite(_input[i]), mScrollPanel);
                itemSlots[i].gameObject.SetActive(true);
            } else {
                itemSlots[i].gameObject.SetActive(false);
            }
        }

        // Lays the grid out again after slots have been shown or hidden.
        mGrid.Reposition();
    }

    /// <summary>
    /// Clears only the slot highlights; callers that also need the sell panel's list emptied call
    /// sellPanel.CancelItemsSell separately.
    /// </summary>
    private void CancelItemsSell() {
        foreach (GUIInventoryMusicianSlot _sell in itemSlots) {
            if (_sell.IsOnSelecting) {
                _sell.CancelSelected();
            }
        }
    }

    private void ItemsChanged(List<Character> _newItem) {
        countItems = _newItem.Count;
        // With nothing left, the sort button is detached, and AllowClick's slot loop is skipped
        // from now on.
        if (countItems <= 0) {
            headTitle.onSortButtonClicked = null;
        }
        itemList = null;
        itemList = _newItem;
    }

    #endregion

}
