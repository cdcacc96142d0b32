/*
 * Builds a scrolling store list with one slot per stamina kind, animates it in and out, and runs
 * the purchase flow for each slot. SetValueOnStart creates the slots off to one side and waits
 * briefly, then FadeIn tweens them in. When the last tween ends, FFPS_Finished moves the slots
 * into the grid, wires the shared head-disc, main-map and free-stone buttons, and enables clicks.
 * Leaving through the head disc, the main map or the stone shop collects the visible movers,
 * stores the next panel's opener in onInsideCloseFinished, and tweens out before OnCloseFinished
 * destroys the panel. A slot click turns input off, checks whether that stamina is full, confirms
 * the price, checks diamonds and then asks the manager to raise stamina, turning input back on at
 * the end of each path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIRaiseStaminasStorePanel : GUIBaseFadePanel {


    /// <summary>
    /// Only the first five slots get a mover at setup, so any slots past the fifth are not tweened
    /// in on the first fade.
    /// </summary>
    private const int MAX_MOVE = 5;


    public GUISlotScrollMoveValue slotMoveVal;
    public UIGrid mGrid;
    private UIScrollView mScrollView;
    public GameObject slotPrefab;
    private GUIRaiseStaminasStoreSlot[] itemSlots;
    private GUIFreeMelodianStoneButton btnFreeMs;
    private int countItems;
    /// <summary>
    /// Side the slots slide from or to; its int value is used directly as the off-screen x position
    /// in SetValueOnStart and PlaySlotOnTween.
    /// </summary>
    private GUIDirection mDirection;
    /// <summary>
    /// Tweens played together on a fade; the finish callback hangs on the last entry only.
    /// </summary>
    private List<TweenPosition> itemsMover = new List<TweenPosition>();
    private GUILeaderboardStaminaMainPanel leaderboardStaminaPanel;
    /// <summary>
    /// Set by the main-map click so FadeOut does not fade the leaderboard panel itself, because the
    /// store main panel is faded out instead.
    /// </summary>
    private bool isBackToMainmap = false;

    #region ANIMATOR

    /// <summary>
    /// FadeIn and FadeBack differ only in which side the slots start from before the same setup
    /// runs.
    /// </summary>
    public void FadeIn() {
        mDirection = GUIDirection.Right;
        SetValueOnStart();
    }

    public void FadeBack() {
        mDirection = GUIDirection.Left;
        SetValueOnStart();
    }

    /// <summary>
    /// Clicks are turned off and button handlers detached before the slots move out, so nothing can
    /// re-enter during the tween; the tween's end calls OnCloseFinished.
    /// </summary>
    public void FadeOut() {
        AllowClick(false);
        if (mScrollView.verticalScrollBar != null) mScrollView.verticalScrollBar.gameObject.SetActive(false);
        if (leaderboardStaminaPanel != null) {
            if (!isBackToMainmap) leaderboardStaminaPanel.FadeOut();
        }
        myManager.ClearDragScrollView();
        btnFreeMs.onClicked = null;
        btnHeadDisc.onClick = null;
        btnMainmap.onClick = null;
        PlayOnTween(false);
    }

    #endregion

    #region IMPLEMENT

    /// <summary>
    /// Runs after the delay in WaitForDataStreaming and returns its argument unchanged.
    /// </summary>
    protected override string FadeIn(string _msg) {
        leaderboardStaminaPanel.FadeIn();
        PlayOnTween(true);
        return _msg;
    }

    /// <summary>
    /// The old last mover's finish callback is cleared first so an earlier open or close callback
    /// cannot fire again. Only slots visible in the scroll panel are collected, because the list
    /// may have been scrolled since setup.
    /// </summary>
    private void GetNewMover() {
        if (itemsMover.Count > 0) itemsMover[itemsMover.Count - 1].onFinished.Clear();
        itemsMover.Clear();
        foreach (GUIRaiseStaminasStoreSlot slot in itemSlots) {
            if (slot.VerifyInvisibility(mScrollView.panel)) itemsMover.Add(slot.Mover);
        }
    }

    /// <summary>
    /// onInsideCloseFinished runs in OnCloseFinished, so the main menu panel fades back only after
    /// the slots have left.
    /// </summary>
    protected override void OnHeadDiscButtonClick() {
        isBackToMainmap = false;
        if (myManager.StoreMainPanel != null) {
            GUIStoreMainmenuPanel mPanel = myManager.StoreMainPanel.CreateStoreMainmenuPanel();
            onInsideCloseFinished = () => { mPanel.FadeBack(true); };
        }
        GetNewMover();
        mDirection = GUIDirection.Right;
        FadeOut();
    }

    protected override void OnMainmapButtonClick() {
        isBackToMainmap = true;
        if (myManager.StoreMainPanel != null) {
            myManager.StoreMainPanel.FadeOut();
            onInsideCloseFinished = () => { myManager.StoreMainPanel.OnCloseFinished(true); };
        }
        GetNewMover();
        mDirection = GUIDirection.Right;
        FadeOut();
    }


    public override void AllowClick(bool _isAllow) {
        // Unity's overloaded == reports a destroyed component as null, so calls arriving after
        // Destroy stop here.
        if (this == null) return; // Workaround For UIButton Error
        // itemSlots is still null if this runs before setup, so the slot loop is skipped and only
        // the shared buttons are changed.
        if (itemSlots != null) {
            foreach (GUIRaiseStaminasStoreSlot slot in itemSlots) {
                slot.AllowClick(_isAllow);
            }
        }
        btnHeadDisc.AllowClick(_isAllow);
        btnMainmap.AllowClick(_isAllow);
        btnFreeMs.AllowClick(_isAllow);
    }

    #endregion

    #region SETUP

    /// <summary>
    /// The shared buttons, sound and free-stone button are taken from the manager singleton on
    /// every start, because FadeOut cleared their handlers.
    /// </summary>
    protected override void SetValueOnStart() {
        myManager = GUIServiceBackgroundManager.Instance;
        btnHeadDisc = myManager.HeadDiscButton;
        btnMainmap = myManager.MainmapButton;
        headTitle = null;
        mySound = GUIMainSound.Instance;
        leaderboardStaminaPanel = myManager.CreateLeaderboardStaminaMainPanel(null);
        btnFreeMs = myManager.StoreMainPanel.btnFreeMS;
        // The slot count follows the enum, so its two names give two slots.
        string[] staminaTypes = Enum.GetNames(typeof (StaminaType));
        countItems = staminaTypes.Length;
        itemsMover.Clear();
        if (countItems > 0) {
            mScrollView = NGUITools.FindInParents<UIScrollView>(mGrid.gameObject);
            itemSlots = new GUIRaiseStaminasStoreSlot[countItems];
            // Slots stack downward from the grid's y by cellHeight, all at x = (int)mDirection;
            // for example y 0 and cellHeight 100 give slots at y 0 and -100.
            float py = mGrid.transform.localPosition.y;
            float oy = mGrid.cellHeight;
            float gx = (int) mDirection;
            for (int i = 0; i < itemSlots.Length; i++) {
                // Slots are parented to the scroll view while they tween, and they are moved into
                // the grid only in FFPS_Finished.
                itemSlots[i] = FunctionBeta.CreatePrefab<GUIRaiseStaminasStoreSlot>(this.slotPrefab, mScrollView.transform);
                itemSlots[i].name = (i + 1) + "_exchange slot";
                itemSlots[i].transform.localPosition = new Vector3(gx, py, 0f);
                StaminaType _type = (StaminaType) Enum.Parse(typeof (StaminaType), staminaTypes[i]);
                itemSlots[i].SetValue(_type);
                itemSlots[i].onClicked = OnItemClick;
                if (i < MAX_MOVE) itemsMover.Add(itemSlots[i].Mover);
                py -= oy;
            }
            transform.gameObject.SetActive(true);
            // A short wait of 0.135 seconds passes before FadeIn starts the tweens.
            StartCoroutine(WaitForDataStreaming(0.135f));
        } else {
            transform.gameObject.SetActive(true);
            StartCoroutine(WaitForDataStreaming(0.135f));
        }
    }

    protected override IEnumerator WaitForDataStreaming(float _time) {
        yield return new WaitForSeconds(_time);
        FadeIn("edit...01/10/58");
    }

    #endregion

    #region EVENT

    /// <summary>
    /// Fade-in ends in OnStartFinished and fade-out ends in OnCloseFinished.
    /// </summary>
    protected override void PlayOnTween(bool _isFadeIn) {
        if (_isFadeIn) {
            PlaySlotOnTween(true, mDirection,OnStartFinished);
        } else {
            PlaySlotOnTween(false, mDirection, OnCloseFinished);
        }
    }

    /// <summary>
    /// Each mover gets a rising delay, for example delayIn 0 and delaySpace 0.05 give 0, 0.05 and
    /// 0.1. The callback sits on the last mover, which starts last and so, with equal durations,
    /// ends last.
    /// </summary>
    protected override void PlaySlotOnTween(bool _isFadeIn, GUIDirection _direction, Action _callback) {
        TweenPosition firstEvent = itemsMover[itemsMover.Count - 1];
        // Old handlers are cleared so that only this fade's callback runs.
        if (firstEvent.onFinished.Count > 0) firstEvent.onFinished.Clear();
        EventDelegate.Callback finished = () => {
            if (_callback != null) _callback();
        };
        float gx = (int) _direction;
        if (_isFadeIn) {
            float delay = slotMoveVal.delayIn;
            foreach (TweenPosition slot in itemsMover) {
                slot.duration = slotMoveVal.durationIn;
                slot.delay = delay;
                slot.animationCurve = slotMoveVal.curveIn;
                // Fade-in slides from x = gx to x = 0, keeping the current y and z.
                slot.from = new Vector3(gx, slot.transform.localPosition.y, slot.transform.localPosition.z);
                slot.to = new Vector3(0f, slot.transform.localPosition.y, slot.transform.localPosition.z);
                slot.enabled = true;
                slot.ResetToBeginning();
                delay += slotMoveVal.delaySpace;
            }
        } else {
            float delay = slotMoveVal.delayOut;
            foreach (TweenPosition slot in itemsMover) {
                slot.duration = slotMoveVal.durationOut;
                slot.delay = delay;
                slot.animationCurve = slotMoveVal.curveOut;
                // Fade-out starts from wherever the slot is now, including its grid position, and
                // ends at x = gx.
                slot.from = slot.transform.localPosition;
                slot.to = new Vector3(gx, slot.transform.localPosition.y,
                    slot.transform.localPosition.z);
                slot.enabled = true;
                slot.ResetToBeginning();
                delay += slotMoveVal.delaySpace;
            }
        }
        // The callback is attached after the loop has reset every tween.
        firstEvent.SetOnFinished(finished);
    }

    protected override void OnStartFinished() {
        StartCoroutine(FFPS_Finished());
    }

    /// <summary>
    /// It waits for the end of the frame, then reparents the slots to the grid so Reposition lays
    /// them out, and registers the scroll view for dragging. The buttons are wired only here, so
    /// nothing is clickable before the fade-in ends.
    /// </summary>
    protected override IEnumerator FFPS_Finished() {
        yield return new WaitForEndOfFrame();
        if (countItems > 0) {
            foreach (GUIRaiseStaminasStoreSlot slot in itemSlots) {
                slot.transform.parent = mGrid.transform;
            }
            mGrid.Reposition();
            myManager.AddDragScrollView(mScrollView);
            mScrollView.UpdateScrollbars(true);
            mScrollView.verticalScrollBar.gameObject.SetActive(true);
        }

        btnHeadDisc.onClick = OnHeadDiscButtonClick;
        btnMainmap.onClick = OnMainmapButtonClick;
        btnFreeMs.onClicked = OnMsFreeClick;
        AllowClick(true);
        if (onStartFinished != null) onStartFinished();
    }

    /// <summary>
    /// The next panel's opener runs before Destroy, and the external onCloseFinished runs after it.
    /// </summary>
    protected override void OnCloseFinished() {
        if (onInsideCloseFinished != null) onInsideCloseFinished();
        Destroy(gameObject);
        if (onCloseFinished != null) onCloseFinished();
    }

    #endregion

    #region PRIVATE METHOD

    /// <summary>
    /// Clicks come back only when the reward-video callback runs.
    /// </summary>
    private void OnMsFreeClick(GUIFreeMelodianStoneButton _button) {
        AllowClick(false);
        _button.PlayButtonScaleOnTween(() => {
            myManager.StoreMainPanel.WatchRewardVideo(() => {
                AllowClick(true);
            });
        });
    }

    /// <summary>
    /// Each path turns clicks back on. A locked slot does so after its scale tween, a full stamina
    /// when the popup closes, and any other case through ConfirmCheckbox.
    /// </summary>
    private void OnItemClick(GUIRaiseStaminasStoreSlot _slot) {
        AllowClick(false);
        if (_slot.IsLocked) {
            mySound.DiscPlaySound(true);
            _slot.PlayOnceScaleOnTween(() => { AllowClick(true); });
        } else {
            mySound.OkPlaySound(true);
            _slot.PlayOnceScaleOnTween(() => {
                bool isFull = false;
                // Only the two enum values are handled; any other value throws.
                switch (_slot.Type) {
                    case StaminaType.Stage_Stamina:
                        isFull = Player.Instance.IsStaminaFull;
                        break;
                    case StaminaType.Leaderboard_Stamina:
                        isFull = Player.Instance.IsLeaderboardStaminaFull;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                if (isFull) {
                    PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_ONLY);
                    msg.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.stamina_full_head);
                    msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.stamina_full_text);
                    msg.onClosed = () => { AllowClick(true); };
                } else ConfirmCheckbox(_slot);
            });
        }
    }

    /// <summary>
    /// The price is shown with "#,0" grouping, so 1500 becomes "1,500".
    /// </summary>
    private void ConfirmCheckbox(GUIRaiseStaminasStoreSlot _slot) {
        int price = _slot.Price;
        PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL);
        string nameText = _slot.Type == StaminaType.Stage_Stamina
            ? LocalizeRuntimeMenu.Instance.blue_stamina_name
            : LocalizeRuntimeMenu.Instance.yellow_stamina_name;
        msg.HeaderLabel = Localization.Get(nameText);
        msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.stamina_conf_text)
            .Replace("{price}", price.ToString("#,0"));
        // The choice is recorded on select but acted on only once the popup has closed, so any
        // next popup opens after this one is gone.
        msg.onSelected = ok => {
            msg.onClosed = () => {
                if (ok) CheckDaimond(_slot);
                else {
                    AllowClick(true);
                }
            };
        };
    }

    /// <summary>
    /// A price equal to the diamond count is enough to buy. When diamonds are short, OK opens the
    /// stone shop and cancel turns clicks back on.
    /// </summary>
    private void CheckDaimond(GUIRaiseStaminasStoreSlot _slot) {
        if (_slot.Price > Player.Instance.Diamonds) {
            PopupWindow notif = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL);
            notif.HeaderLabel = Localization.Get("melodianstone_not_header");
            notif.DescriptionLabel = Localization.Get("melodianstone_not_text");
            notif.onSelected = ok => {
                if (ok) OpenMelodainStoneShop();
                else {
                    AllowClick(true);
                }
            };

        } else {
            switch (_slot.Type) {
                case StaminaType.Stage_Stamina:
                    RequestRaiseStageStamina();
                    break;
                case StaminaType.Leaderboard_Stamina:
                    RequestRaiseLeaderboardStamina();
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// The loading box is shown with float.MaxValue so it stays until the server callback. An error
    /// becomes the popup header, and OK retries by calling this method again, which makes a new
    /// loading box. On success the status bar is refreshed.
    /// </summary>
    private void RequestRaiseStageStamina() {
        GUIEvolutionLoading loadBox = myManager.CreateLoadingBox();
        loadBox.FadeIn(float.MaxValue, false);
        myManager.RaiseBlueStamina(_error => {
            loadBox.FadeOut();
            if (_error != null) {
                PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL);
                msg.HeaderLabel = _error;
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                msg.onSelected = ok => {
                    msg.onClosed = () => {
                        if (ok) {
                            RequestRaiseStageStamina();
                        } else {
                            AllowClick(true);
                        }
                    };
                };
            } else {
                myManager.PlayerStatusBar.UpdateValue();
                AllowClick(true);
            }
        });
    }

    /// <summary>
    /// This is the same flow as RequestRaiseStageStamina but goes through RaiseYellowStamina.
    /// </summary>
    private void RequestRaiseLeaderboardStamina() {
        GUIEvolutionLoading loadBox = myManager.CreateLoadingBox();
        loadBox.FadeIn(float.MaxValue, false);
        myManager.RaiseYellowStamina(_error => {
            loadBox.FadeOut();
            if (_error != null) {
                PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL);
                msg.HeaderLabel = _error;
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                msg.onSelected = ok => {
                    msg.onClosed = () => {
                        if (ok) {
                            RequestRaiseLeaderboardStamina();
                        } else {
                            AllowClick(true);
                        }
                    };
                };
            } else {
                myManager.PlayerStatusBar.UpdateValue();
                AllowClick(true);
            }
        });
    }

    /// <summary>
    /// If the shop is closed, a popup appears and clicks come back when it closes. Otherwise this
    /// panel is left the same way as with the head disc, and the stone panel fades back once the
    /// close has finished.
    /// </summary>
    private void OpenMelodainStoneShop() {
        if (myManager.StoreMainPanel.isMsShopClose) {
            PopupWindow msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_ONLY);
            msg.HeaderLabel = "MELODIAN STONE SHOP";
            msg.DescriptionLabel = "sorry is now close...";
            msg.onClosed = () => { AllowClick(true); };
        } else {
            #region IMPLEMENT
            if (myManager.StoreMainPanel != null) {
                GUIMelodianStoneStorePanel mPanel = myManager.StoreMainPanel.CreateMelodianStonePanel();
                onInsideCloseFinished = () => { mPanel.FadeBack(); };
            }
            GetNewMover();
            mDirection = GUIDirection.Right;
            FadeOut();
            #endregion
        }
    }

    #endregion

    #region ENUM

    /// <summary>
    /// The order of the names sets the slot order and the number in each slot's name.
    /// </summary>
    public enum StaminaType { Stage_Stamina, Leaderboard_Stamina }

    #endregion


}
