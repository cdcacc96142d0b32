/*
 * Drives the store's main menu screen: it slides the menu icons in and out, sends icon clicks to
 * gacha purchases or sub-shop panels, and hands over to the next panel when it closes. Opening
 * runs FadeIn or FadeBack, and then SetValueOnStart resets the movers and initialises the icons. A
 * short coroutine then calls the string FadeIn, PlayOnTween and PlaySlotOnTween start the
 * staggered tweens, and FFPS_Finished binds the handlers and enables clicks. Closing goes FadeOut,
 * the out tweens, then OnCloseFinished, which runs onInsideCloseFinished, destroys the object and
 * raises onCloseFinished. Handlers set isForward, isBackward, mDirection and onInsideCloseFinished
 * before fading, and these decide where the stagger starts and whether the shared free stone
 * button moves too.
 */
using UnityEngine;
using System.Collections;
using System;

public class GUIStoreMainmenuPanel : GUIBaseFadePanel
{
    /// <summary>
    /// Tween setup for every moving part; the last entry of movers carries the completion callback
    /// in PlaySlotOnTween.
    /// </summary>
    public InnerMainMoveValue moveVal;
    public UIAnchor topAnchor;
    public UIAnchor bottomAnchor;
    public GUIStoreMainmenuIcon[] menuIcons;

    /// <summary>
    /// Created on the first purchase and reused by later purchases from this panel.
    /// </summary>
    private GUIEvolutionLoading evoLoadingPanel;
    /// <summary>
    /// Borrowed from StoreMainPanel in SetValueOnStart; its click handler is bound in FFPS_Finished
    /// and cleared in FadeOut.
    /// </summary>
    private GUIFreeMelodianStoneButton btnFreeMs;

    /// <summary>
    /// Set only by FadeIn; it delays the fade-in stagger by one delaySpace, slides the free stone
    /// button in and forwards start completion to StoreMainPanel.
    /// </summary>
    private bool isForward;
    /// <summary>
    /// When true on closing, the out stagger starts one delaySpace later and the free stone button
    /// slides out with the icons.
    /// </summary>
    private bool isBackward;
    /// <summary>
    /// Lets an entry through FadeBack slide the free stone button in, as a first entry does.
    /// </summary>
    private bool isADSRequired;
    public bool isInGameTutorial;
    /// <summary>
    /// Chooses whether icons enter from and leave to their left or their right positions.
    /// </summary>
    private GUIDirection mDirection;

    /// <summary>
    /// Raised right after the musician confirm popup is shown, before the player answers it.
    /// </summary>
    public Action OnClickMusicianGacha;
    public Action OnSuccessBoughtGacha;
    public Action OnErrorBoughtGacha;

    public void setEnableAllMenuIcons(bool status)
    {
        foreach (var item in menuIcons)
        {
            item.AllowClick(status);
        }
    }

    public void setEnableMusicianGachaSlot(bool status)
    {
        findMenu(MenuType.MusicianGacha).AllowClick(status);
    }

    public void setEnableBatonGachaSlot(bool status)
    {
        findMenu(MenuType.BatonGacha).AllowClick(status);
    }


    /// <summary>
    /// Linear scan that returns the first icon whose menu matches, or null when none does, so the
    /// setEnable methods and GetMusicianGachaSlotPos need an icon of that type in menuIcons.
    /// </summary>
    public GUIStoreMainmenuIcon findMenu(MenuType _type)
    {
       GUIStoreMainmenuIcon result= null;

        foreach (var _icon in menuIcons)
        {
            if(_icon.menu == _type)
            {
                result = _icon;
                break;
            }
        }

        return result;
    }

    public Vector3 GetMusicianGachaSlotPos()
    {
       return  findMenu(MenuType.MusicianGacha).transform.position;
    }

    /// <summary>
    /// First entry into the store menu: icons come in from their right positions and the free stone
    /// button slides in with them.
    /// </summary>
    public void FadeIn()
    {
        isForward = true;
        mDirection = GUIDirection.Right;

        SetValueOnStart();
    }

    /// <summary>
    /// Return from a sub-panel or the gacha hall: icons come in from the left, and the free stone
    /// button moves in only when _isADSRequired is true.
    /// </summary>
    public void FadeBack(bool _isADSRequired = false)
    {
        isBackward = false;
        isADSRequired = _isADSRequired;
        mDirection = GUIDirection.Left;

        SetValueOnStart();
    }

    /// <summary>
    /// Blocks all clicks and unhooks the shared free stone button so it cannot call back into this
    /// panel while it tweens out and is destroyed.
    /// </summary>
    public void FadeOut()
    {
        AllowClick(false);
        btnFreeMs.onClicked = null;

        PlayOnTween(false);
    }

    /// <summary>
    /// Reached from WaitForDataStreaming; the string is returned unchanged.
    /// </summary>
    protected override string FadeIn(string _msg)
    {
        PlayOnTween(true);

        return _msg;
    }

    /// <summary>
    /// Clearing onClick first stops a second press from starting another close; StoreMainPanel is
    /// told to close as well once this panel's out tween ends.
    /// </summary>
    protected override void OnHeadDiscButtonClick()
    {
        btnHeadDisc.onClick = null;

        if (myManager.StoreMainPanel != null)
        {
            onInsideCloseFinished = ()=> {
               myManager.StoreMainPanel.OnCloseFinished(true);
            };
        }

        isBackward = true;
        mDirection = GUIDirection.Right;

        FadeOut();
    }


    protected override void OnMainmapButtonClick()
    {
        btnHeadDisc.onClick = OnMainmapButtonClick;

        if (myManager.StoreMainPanel != null)
        {
            onInsideCloseFinished = () => {
                myManager.StoreMainPanel.OnCloseFinished(true);
            };
        }

        isBackward = true;
        mDirection = GUIDirection.Right;

        FadeOut();
    }


    /// <summary>
    /// Unity's overloaded == treats a destroyed component as null, so calls that arrive after
    /// Destroy return early. This also toggles the store main panel and the free stone button, so
    /// btnFreeMs must already be set by SetValueOnStart.
    /// </summary>
    public override void AllowClick(bool _isAllow)
    {
        if(this == null)
        {
            return;
        }

        foreach (var _icon in menuIcons)
        {
            _icon.AllowClick(_isAllow);
        }

        if (btnHeadDisc != null)
            btnHeadDisc.AllowClick(_isAllow);

        if (btnMainmap != null)
            btnMainmap.AllowClick(_isAllow);

        if (myManager.StoreMainPanel != null)
            myManager.StoreMainPanel.AllowClick(_isAllow);

        btnFreeMs.AllowClick(_isAllow);
    }

    /// <summary>
    /// Requires myManager.StoreMainPanel to exist, because its free stone button is read here; it
    /// also registers this panel as the manager's current store menu.
    /// </summary>
    protected override void SetValueOnStart()
    {
        base.SetValueOnStart();

        myManager.StoreMainMenuPanel = this;

        // Puts every mover at the start point of the coming in tween, the same from positions
        // PlaySlotOnTween will use.
        this.ResetMenuMovers(mDirection);
        Camera mainCam = UICamera.mainCamera;
        topAnchor.uiCamera = mainCam;
        bottomAnchor.uiCamera = mainCam;
        btnFreeMs = myManager.StoreMainPanel.btnFreeMS;

        this.gameObject.SetActive(true);

        // Slot icons receive their menu type so they can show a gacha price; other icons
        // initialise without arguments.
        foreach (var _icon in menuIcons)
        {
            if(_icon is GUIStoreMainmenuSlot)
            {
                GUIStoreMainmenuSlot _slot = (GUIStoreMainmenuSlot)_icon;
                _slot.InitSet(_icon.menu);
            }
            else
            {
                _icon.InitSet();
            }
        }

        // The in tween starts 0.135 seconds after the panel is activated.
        this.StartCoroutine(this.WaitForDataStreaming(0.135f));
    }

    protected override IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);
        this.FadeIn("store date...25/5/58");
    }

    private void ResetMenuMovers(GUIDirection _direction)
    {
        // Movers with isUpAdnDown ignore the direction and always use their bottom position. Each
        // tween is disabled first so it cannot move the object off the position just set.
        foreach (var _inner in moveVal.movers)
        {
            TweenPosition _tween = _inner.tweener;
            Vector3 _pos = _direction == GUIDirection.Right ? _inner.right : _inner.left;
            if (_inner.isUpAdnDown) _pos = _inner.bottom;

            _tween.enabled = false;
            _tween.transform.localPosition = _pos;
        }
    }

    /// <summary>
    /// On fade-in the icons tween with OnStartFinished as completion. The free stone button is
    /// driven through StoreMainPanel with the first mover's duration and curve, so it keeps pace
    /// with the leading icon.
    /// </summary>
    protected override void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            PlaySlotOnTween(true, mDirection, OnStartFinished);

            if (isForward || isADSRequired)
            {
                myManager.StoreMainPanel.SetFreeMsMoveValue(moveVal.movers[0].durationIn, 0f, moveVal.movers[0].curveIn);
                myManager.StoreMainPanel.PlayFreeMsMoveOnTween(true);
            }
            headTitle.FadeIn(GUIHeadTitleBarMainPanel.PanelType.Store);
        }
        else
        {
            if (isBackward)
            {
                myManager.StoreMainPanel.SetFreeMsMoveValue(moveVal.movers[0].durationOut, 0f, moveVal.movers[0].curveOut);
                myManager.StoreMainPanel.PlayFreeMsMoveOnTween(false);
            }

            PlaySlotOnTween(false, mDirection, OnCloseFinished);

            headTitle.FadeOut();
        }
    }

    /// <summary>
    /// Each mover's delay is a base plus its own delayIn or delayOut, and the base grows by
    /// delaySpace per mover. With delaySpace 0.07, three movers and zero own delays, a forward
    /// fade-in gives 0.07, 0.14 and 0.21; any other fade-in gives 0, 0.07 and 0.14.
    /// </summary>
    protected override void PlaySlotOnTween(bool _isFadeIn, GUIDirection _direction, Action _callback = null)
    {
        TweenPosition _temp = moveVal.movers[moveVal.movers.Length - 1].tweener;
        // Callbacks left from an earlier run are removed so only this run's callback fires.
        if (_temp.onFinished.Count > 0) _temp.onFinished.Clear();
        EventDelegate.Callback _mTween = delegate
        {
            if (_callback != null) _callback();
        };

        if (_isFadeIn)
        {
            float _delayAll = isForward ? moveVal.delaySpace : 0f;
            foreach (var _inner in moveVal.movers)
            {
                TweenPosition _tween = _inner.tweener;
                float _delay = _delayAll + _inner.delayIn;
                Vector3 _from = _direction == GUIDirection.Right ? _inner.right : _inner.left;
                if (_inner.isUpAdnDown) _from = _inner.bottom;
                Vector3 _to = _inner.center;

                _tween.duration = _inner.durationIn;
                _tween.delay = _delay;
                _tween.animationCurve = _inner.curveIn;
                _tween.from = _from;
                _tween.to = _to;
                _tween.enabled = true;
                // ResetToBeginning restarts from the from position even if this tween has already
                // run.
                _tween.ResetToBeginning();

                _delayAll += moveVal.delaySpace;
            }

        }
        else
        {
            float _delayAll = isBackward ? moveVal.delaySpace : 0f;
            foreach (var _inner in moveVal.movers)
            {
                TweenPosition _tween = _inner.tweener;
                float _delay = _delayAll + _inner.delayOut;
                Vector3 _from = _inner.center;
                Vector3 _to = _direction == GUIDirection.Right ? _inner.right : _inner.left;
                if (_inner.isUpAdnDown) _to = _inner.bottom;

                _tween.duration = _inner.durationOut;
                _tween.delay = _delay;
                _tween.animationCurve = _inner.curveOut;
                _tween.from = _from;
                _tween.to = _to;
                _tween.enabled = true;
                _tween.ResetToBeginning();

                _delayAll += moveVal.delaySpace;
            }

        }

        // The callback is attached after all movers are set up and fires when the last mover's
        // tween finishes.
        _temp.SetOnFinished(_mTween);
    }

    protected override void OnStartFinished()
    {
        StartCoroutine(FFPS_Finished());
    }

    /// <summary>
    /// Waits until the end of the frame after the in tween before binding handlers, so icons
    /// respond only once they have arrived.
    /// </summary>
    protected override IEnumerator FFPS_Finished()
    {
        yield return new WaitForEndOfFrame();

        foreach (var _icon in menuIcons)
        {
            _icon.onClicked = OnMenuIconClick;
            _icon.PlayEffect();
        }

        btnHeadDisc.onClick = OnHeadDiscButtonClick;
        btnMainmap.onClick = OnMainmapButtonClick;
        btnFreeMs.onClicked = OnMsFreeClick;

        if (isForward)
        {
            myManager.StoreMainPanel.OnStartFinished();
        }

        //check popup
        if(myManager.StoreMainPanel.RandomSellPopupPanel != null)
        {
            // If a random sell popup exists, enabling clicks and onStartFinished wait until it
            // closes; this replaces any onCloseFinished it had.
            myManager.StoreMainPanel.RandomSellPopupPanel.onCloseFinished = ()=> 
            {
                AllowClick(true);
                if (onStartFinished != null) onStartFinished();
            };
        }
        else
        {
            AllowClick(true);
            if (onStartFinished != null) onStartFinished();
        }

        // Counts how many times the store menu has finished opening.
        myManager.StoreCountTime++;
    }

    /// <summary>
    /// The order matters: onInsideCloseFinished, which usually fades in the next panel, runs before
    /// Destroy. Unity applies Destroy at the end of the frame, so onCloseFinished still runs
    /// afterwards.
    /// </summary>
    protected override void OnCloseFinished()
    {
        if (onInsideCloseFinished != null)
            onInsideCloseFinished();

        Destroy(this.gameObject);

        if (onCloseFinished != null)
            onCloseFinished();
    }

    /// <summary>
    /// Clicks stay blocked through the bounce and the rewarded video and come back only in the
    /// video's callback.
    /// </summary>
    private void OnMsFreeClick(GUIFreeMelodianStoneButton _button)
    {
        AllowClick(false);

        _button.PlayButtonScaleOnTween(() =>
        {
            myManager.StoreMainPanel.WatchRewardVideo(()=> 
            {
                AllowClick(true);
            });
        });
    }

    /// <summary>
    /// Every click first blocks all input, so each branch must either re-enable clicks or move to
    /// another panel. Locked icons play the disc sound and bounce, then unblock input.
    /// </summary>
    private void OnMenuIconClick(GUIStoreMainmenuIcon _icon)
    {
        AllowClick(false);

        if (_icon.IsLocked == true)
        {
            mySound.DiscPlaySound(true);

            _icon.PlayButtonScaleOnTween(() => {
                AllowClick(true);
            });
        }
        else
        {
            mySound.OkPlaySound();

            _icon.PlayButtonScaleOnTween(() => {
                // Icon effects stop before any branch runs, including branches that stay on this
                // panel.
                this.CloseMenusEffect();

                switch (_icon.menu)
                {
                    case MenuType.MusicianGacha:
                        this.OnSelectSealCard();
                        break;
                    case MenuType.BatonGacha:
                        this.OnSelectBatonCard();
                        break;
                    case MenuType.MS_Stone:
                        this.OpenMelodianStoneMenuPanel();
                        break;
                    case MenuType.OZ_Coin:
                        this.OpenExchangeCoinMenuPanel();
                        break;
                    case MenuType.Random_Items:
                        this.OpenRandomSellPanel();
                        break;
                    case MenuType.Stamina:
                        this.OpenFillAllStaminaPanel();
                        break;
                    case MenuType.Promotion:
                        this.OnSelectedPromotion();
                        break;
                    case MenuType.LuckySlot:
                        this.OnSelectedLuckySlot();
                        break;
                    // Clicks are re-enabled here because no panel follows.
                    default:
                        Debug.Log("case not match!!");
                        AllowClick(true);
                        break;
                }
            });
        }
    }

    private void CloseMenusEffect()
    {
        foreach (var _icon in menuIcons)
        {
            _icon.CloseEffects();
        }
    }

    /// <summary>
    /// With the shop closed, an OK popup is shown and clicks return when it closes. Otherwise the
    /// stone panel is created now but faded in only after this menu's out tween, with icons leaving
    /// to the left.
    /// </summary>
    private void OpenMelodianStoneMenuPanel()
    {
        if (myManager.StoreMainPanel.isMsShopClose)
        {
            PopupWindow popup = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_ONLY, true, true, 1, false);
            popup.HeaderLabel = "MELODIAN STONE SHOP";
            popup.DescriptionLabel = "sorry is now close...";
            popup.onClosed = ()=> 
            {
                AllowClick(true);
            };
        }
        else
        {
            if (myManager.StoreMainPanel != null)
            {
                GUIMelodianStoneStorePanel mPanel = myManager.StoreMainPanel.CreateMelodianStonePanel();
                onInsideCloseFinished = () =>
                {
                    mPanel.FadeIn();
                };
            }

            isBackward = true;
            mDirection = GUIDirection.Left;

            FadeOut();
        }
    }

    /// <summary>
    /// Keeps whatever direction mDirection last held; the new panel fades in from
    /// onInsideCloseFinished once this menu has closed.
    /// </summary>
    private void OpenExchangeCoinMenuPanel()
    {
        GUIStoreExchangeCoinPanel mPanel = myManager.StoreMainPanel.CreateExchangePanel();
        onInsideCloseFinished = () =>
        {
            mPanel.FadeIn();
        };

        isBackward = true;

        FadeOut();
    }

    private void OpenRandomSellPanel()
    {
        GUIRandomSellStorePanel mPanel = myManager.StoreMainPanel.CreateRandomItemPanel();
        onInsideCloseFinished = () =>
        {
            mPanel.FadeIn();
        };

        isBackward = true;

        FadeOut();
    }

    private void OpenFillAllStaminaPanel()
    {
        GUIRaiseStaminasStorePanel mPanel = myManager.StoreMainPanel.CreateRaiseStaminasPanel();
        onInsideCloseFinished = () =>
        {
            mPanel.FadeIn();
        };

        isBackward = true;

        FadeOut();
    }
        
    #region Inventory Capacity OverFlow
    /// <summary>
    /// Over the weight limit, the warning box's OK or cancel returns clicks to this menu. Its
    /// Inventory button closes the box, then this menu, tells StoreMainPanel to close with false
    /// and fades in the inventory. Under the limit, _callback runs at once.
    /// </summary>
    private void CheckInventoryWeight(Action _callback)
    {
        if (DynamicSingleton<DataManager>.Instance.Inventory.GetWeight() > Player.Instance.MaxWeight)
        {
            GUIMsgMainTextBox msg = myManager.CreateMessageTextBoxMainPanel();
            msg.FadeIn(GUIWarningType.Weight_Overflow);
            msg.onSelect = (conf, types) =>
            {
                if (conf)
                {
                    if (types == GUIDialogButtonType.Ok)
                    {
                        msg.FadeOut();
                        msg.onCloseFinished = () =>
                        {
                            AllowClick(true);
                        };
                    }

                    if (types == GUIDialogButtonType.Inventory)
                    {
                        msg.FadeOut();
                        msg.onCloseFinished = () =>
                        {
                            GUIInventoryMainPanel inventory = myManager.CreateInventoryMainPanel();
                            onInsideCloseFinished = () =>
                            {
                                if (myManager.StoreMainPanel != null)
                                    myManager.StoreMainPanel.OnCloseFinished(false);

                                inventory.FadeIn();
                            };

                            isBackward = true;
                            FadeOut();
                        };
                    }
                }
                else
                {

                    msg.FadeOut();
                    msg.onCloseFinished = () =>
                    {
                        AllowClick(true);
                    };
                }
            };
        }
        else
        {
            _callback();
        }
    }
    #endregion


    /// <summary>
    /// With fewer diamonds than StoreItemDiamondsPrice, the stone popup's OK opens the stone shop;
    /// otherwise the confirm popup is shown. The answer picks which action goes on onClosed, so the
    /// next step starts after the popup has closed.
    /// </summary>
    private void OnSelectSealCard()
    {
        if (Player.Instance.Diamonds < DynamicSingleton<DataManager>.Instance.StoreItemDiamondsPrice)
        {
            PopupWindow msgPop = PopUpMelodianStone();
            msgPop.onSelected = (ok) =>
            {
                if (ok)
                {
                    msgPop.onClosed = () => {
                        OpenMelodianStoneMenuPanel();
                    };
                }
                else
                {
                    msgPop.onClosed = () =>
                    {
                        AllowClick(true);
                    };
                }
            };
        }
        else
        {
            PopupWindow conPopup = PopUpSealcardConfirm();

            if(OnClickMusicianGacha != null)
            {
                OnClickMusicianGacha();
            }

            conPopup.onSelected = (cok) => 
            {
                if(cok)
                {
                    conPopup.onClosed = () =>
                    {
                        LoadRandomCardPanel(MenuType.MusicianGacha);
                    };
                }
                else
                {
                    conPopup.onClosed = () =>
                    {
                        AllowClick(true);
                    };
                }
            };
        }
    }

    /// <summary>
    /// Same flow as OnSelectSealCard, using StoreBatonDiamondsPrice and the baton confirm popup,
    /// without raising OnClickMusicianGacha.
    /// </summary>
    private void OnSelectBatonCard()
    {
        if (Player.Instance.Diamonds < DynamicSingleton<DataManager>.Instance.StoreBatonDiamondsPrice)
        {
            PopupWindow msgPop = PopUpMelodianStone();
            msgPop.onSelected = (ok) =>
            {
                if (ok)
                {
                    msgPop.onClosed = () => {
                        OpenMelodianStoneMenuPanel();
                    };
                }
                else
                {
                    msgPop.onClosed = () =>
                    {
                        AllowClick(true);
                    };
                }
            };

        }
        else
        {
            PopupWindow conPopup = PopUpBatonConfirm();
            conPopup.onSelected = (cok) =>
            {
                if (cok)
                {
                    conPopup.onClosed = () =>
                    {
                        LoadRandomCardPanel(MenuType.BatonGacha);
                    };
                }
                else
                {
                    conPopup.onClosed = () =>
                    {
                        AllowClick(true);
                    };
                }
            };
        }
    }

    /// <summary>
    /// isBackward is false here, so the free stone button stays put while the icons leave to the
    /// left.
    /// </summary>
    private void OnSelectedLuckySlot()
    {
        GUILuckySlotMorePanel mPanel = myManager.StoreMainPanel.CreateLuckySlotPanel();
        onInsideCloseFinished = () =>
        {
            mPanel.FadeIn();
        };

        isBackward = false;
        mDirection = GUIDirection.Left;

        FadeOut();
    }

    private void OnSelectedPromotion()
    {
        GUIPromotionStorePanel mPanel = myManager.StoreMainPanel.CreatePromotionPanel();
        onInsideCloseFinished = () =>
        {
            mPanel.FadeIn();
        };

        isBackward = true;
        mDirection = GUIDirection.Left;

        FadeOut();
    }

    #region message box functional

    private PopupWindow PopUpMelodianStone()
    {
        PopupWindow popup = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
        popup.HeaderLabel = Localization.Get("melodianstone_not_header");
        popup.DescriptionLabel = Localization.Get("melodianstone_not_text");

        return popup;
    }

    private PopupWindow PopUpSealcardConfirm()
    {
        // During the in-game tutorial the confirm popup offers OK only.
        PopupWindow.Layout _layout = (isInGameTutorial == true) ? PopupWindow.Layout.OK_ONLY : PopupWindow.Layout.OK_CANCEL;

        PopupWindow popup = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), _layout, true, true, 1, false);
        popup.HeaderLabel = Localization.Get("card_ms_header");
        string cod = Localization.Get("card_ms_text");
        // The "#,0" format groups thousands, so a price of 1500 reads "1,500".
        popup.DescriptionLabel = cod.Replace("{price}", DynamicSingleton<DataManager>.Instance.StoreItemDiamondsPrice.ToString("#,0"));

        return popup;
    }

    private PopupWindow PopUpBatonConfirm()
    {
        PopupWindow popup = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
        popup.HeaderLabel = Localization.Get("baton_ms_header");
        popup.DescriptionLabel = Localization.Get("baton_ms_text").Replace("{price}", DynamicSingleton<DataManager>.Instance.StoreBatonDiamondsPrice.ToString("#,0"));

        return popup;
    }

    /// <summary>
    /// The header shows the raw error text from the purchase callback.
    /// </summary>
    private PopupWindow PopUpError(string _errorMessage = "")
    {
        PopupWindow popup = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_CANCEL, true, true, 1, false);
        popup.HeaderLabel = _errorMessage;
        popup.DescriptionLabel = Localization.Get("try_again_message");

        return popup;
    }

    #endregion

    /// <summary>
    /// The loading box covers the wait for the purchase and is faded out in OnBuyStoreItem or
    /// OnBuyStoreBaton. Only MusicianGacha and BatonGacha start a purchase.
    /// </summary>
    private void LoadRandomCardPanel(MenuType _card)
    {
        if (evoLoadingPanel == null)
        {
            GameObject evoLoadObj = Resources.Load(ResourcePathBeta.Instance.Evo_Loading_Box_Prefab) as GameObject;
            evoLoadingPanel = FunctionBeta.CreatePrefab<GUIEvolutionLoading>(evoLoadObj, this.gameObject);

        }

        evoLoadingPanel.FadeIn(float.MaxValue, true);

        if (_card == MenuType.MusicianGacha)
        {
            DynamicSingleton<DataManager>.Instance.BuyStoreItem(this.OnBuyStoreItem);
        }
            

        if (_card == MenuType.BatonGacha)
        {
            DynamicSingleton<DataManager>.Instance.BuyStoreBaton(this.OnBuyStoreBaton);
        }
            
    }

    /// <summary>
    /// On error, OK retries the same purchase through LoadRandomCardPanel and cancel returns
    /// clicks; in the tutorial the popup is an OK-only window with no labels set. On success the
    /// status bar refreshes and this menu fades out. The gacha hall then fades in with the new
    /// character after the out tween, with the main sound lowered.
    /// </summary>
    private void OnBuyStoreItem(string _error, Character _character)
    {
        if (evoLoadingPanel != null) evoLoadingPanel.FadeOut();

        if (_error != null)
        {
             PopupWindow msgPop = null;

          if (isInGameTutorial)
            {//using for skip button in tutorial mode
                PopupWindow.Layout _layout = PopupWindow.Layout.OK_ONLY;
                msgPop = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), _layout, true, true, 1, false);

            }
            else
            {
                msgPop = PopUpError(_error);
            }
           
            msgPop.onSelected = (ok) =>
            {
                if(OnErrorBoughtGacha != null)
                {
                    OnErrorBoughtGacha();
                }

                if (ok)
                {
                    msgPop.onClosed = () => {
                        LoadRandomCardPanel(MenuType.MusicianGacha);
                    };
                }
                else
                {
                    msgPop.onClosed = () =>
                    {
                        AllowClick(true);
                    };
                }
            };
        }
        else
        {
            myManager.PlayerStatusBar.UpdateValue();

            if(OnSuccessBoughtGacha != null)
            {
                OnSuccessBoughtGacha();
            }

            GUIGachaHallMainPanel gachaPanel = myManager.CreateGachaHallPanel();
            onInsideCloseFinished = () =>
            {
                myManager.SleepMainSound(0.15f, 0f);

                // When the hall closes, OnOpenGachaHallFinished builds a new menu, because this
                // one has been destroyed by then.
                gachaPanel.onCloseFinished = OnOpenGachaHallFinished;
                gachaPanel.FadeIn(_character, _character.Class);
            };

            this.FadeOut();
        }
    }

    /// <summary>
    /// Mirrors OnBuyStoreItem for batons, but the hall's close builds the new menu inline and
    /// leaves the main sound alone.
    /// </summary>
    private void OnBuyStoreBaton(string _error, Baton _baton, BatonBoxModel _box)
    {
        if (evoLoadingPanel != null) evoLoadingPanel.FadeOut();

        if (_error != null)
        {
            PopupWindow msgPop = PopUpError(_error);
            msgPop.onSelected = (ok) =>
            {
                if (ok)
                {
                    msgPop.onClosed = () => {
                        LoadRandomCardPanel(MenuType.BatonGacha);
                    };
                }
                else
                {
                    msgPop.onClosed = () =>
                    {
                        AllowClick(true);
                    };
                }
            };

        }
        else
        {
            myManager.PlayerStatusBar.UpdateValue();
            GUIGachaHallMainPanel gachaPanel = myManager.CreateGachaHallPanel();
            onInsideCloseFinished = () =>
            {
                gachaPanel.onCloseFinished = () =>
                {
                    GUIStoreMainmenuPanel mPanel = myManager.StoreMainPanel.CreateStoreMainmenuPanel();
                    mPanel.FadeBack(false);
                };
                gachaPanel.FadeIn(_baton, _box);
            };

            this.FadeOut();
        }
    }

    /// <summary>
    /// Brings back a fresh store menu through FadeBack without the free stone slide, and raises the
    /// main sound that was lowered before the gacha hall.
    /// </summary>
    private void OnOpenGachaHallFinished()
    {
        GUIStoreMainmenuPanel mPanel = myManager.StoreMainPanel.CreateStoreMainmenuPanel();
        mPanel.FadeBack(false);

        myManager.WakeUpMainSound(0.1f, 0.05f);
    }

    /// <summary>
    /// Inspector data for the slide animation; delaySpace is the extra delay added per mover in the
    /// stagger.
    /// </summary>
    [Serializable]
    public class InnerMainMoveValue
    {
        public InnerMoveValue[] movers;
        public float delaySpace = 0.07f;
    }

    /// <summary>
    /// Tween settings per object: left, center, right and bottom are local positions. With
    /// isUpAdnDown set, the object moves between bottom and center whatever the direction.
    /// </summary>
    [Serializable]
    public class InnerMoveValue
    {
        public TweenPosition tweener;
        public float durationIn = 0.35f;
        public float durationOut = 0.35f;
        public float delayIn;
        public float delayOut;
        public AnimationCurve curveIn;
        public AnimationCurve curveOut;
        public Vector3 left = Vector3.zero;
        public Vector3 center = Vector3.zero;
        public Vector3 right = Vector3.zero;
        public Vector3 bottom = Vector3.zero;
        public bool isUpAdnDown;
    }

    /// <summary>
    /// Matched against each icon's menu field by findMenu and by the switch in OnMenuIconClick.
    /// </summary>
    public enum MenuType
    {
        MusicianGacha,
        BatonGacha,
        MS_Stone,
        OZ_Coin,
        Random_Items,
        Stamina,
        Promotion,
        LuckySlot
    }
}
