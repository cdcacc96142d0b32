/*
 * Runs a store screen and its rewarded-video flow. FadeIn registers the panel with the background
 * manager and makes sure a Chartboost object exists. If the store countdown has run out, it first
 * fetches a random-shop list, then builds the main menu and, when items came back, a random-sell
 * popup. Child panels are built from prefabs under widgetPanels on demand and cached in fields
 * exposed by read-only properties. A rewarded video goes WatchRewardVideo → RequestRewardVideo →
 * an ad close or fail event → the stored cb_callback → a server reward claim, with the shared
 * loading box and completion flag linking the steps.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GUIStoreMainPanel : MonoBehaviour, GUIIFadeMainPanel
{
    /// <summary>
    /// Tween settings for the free button. Fade-in moves it from start to end and fade-out from end
    /// to start, so with the defaults it slides 850 units along x in 0.55 seconds.
    /// </summary>
    [System.Serializable]
    public class InnerFreeMsValue
    {
        public float delay;
        public AnimationCurve curve;
        public float duration = 0.55f;
        public Vector3 start = new Vector3(850f, 0f, 0f);
        public Vector3 end = new Vector3(0f, 0f, 0f);
    }

    private const string CHARTBOOST_PATH = "GUI/Chartboost/Prefab/Chartboost";
    /// <summary>
    /// Read each time PlayFreeMsMoveOnTween runs, so changes made through SetFreeMsMoveValue apply
    /// to the next slide.
    /// </summary>
    public InnerFreeMsValue freeMsMoveVal;
    public Transform widgetPanels;
    public GUIFreeMelodianStoneButton btnFreeMS;
    /// <summary>
    /// Stays null until the daily-request callback in SetValueOnStart copies it from
    /// btnFreeMS.Mover, so PlayFreeMsMoveOnTween only works after that callback has run.
    /// </summary>
    private TweenPosition freeMsMover;
    public UIAnchor topAnchor;
    public GameObject menuPrefab;
    public GameObject melodianStonePanelPrefab;
    public GameObject exchangePanelPrefab;
    public GameObject randomItemPanelPrefab;
    public GameObject raiseStaminasPanelPrefab;
    public GameObject luckySlotPanelPreafb;
    public GameObject promotionPanelPrefab;
    public GameObject itemPackPopupPanelPrefab;
    public GameObject promotionPackPopupPanelPrefab;
    public GameObject randomSellPopupPanelPrefab;
    public GameObject rewardPrizePrefab;
    /// <summary>
    /// Each field holds the most recently created panel of its kind; calling the matching Create
    /// method again overwrites the reference.
    /// </summary>
    private GUIStoreMainmenuPanel storeMainmenuPanel;
    private GUIMelodianStoneStorePanel melodianStonePanel;
    private GUIStoreExchangeCoinPanel exchangePanel;
    private GUIRandomSellStorePanel randomItemPanel;
    private GUIRaiseStaminasStorePanel raiseStaminasPanel;
    private GUILuckySlotMorePanel luckySlotPanel;
    private GUIPromotionStorePanel promotionPanel;
    private GUIItemPackPopupPanel itemPackPopupPanel;
    private GUIPromotionPackPopupPanel promotionPackPopupPanel;
    private GUIRandomSellPopupPanel randomSellPopupPanel;
    public bool isMsShopClose;
    /// <summary>
    /// Shared by the video session step, the cb_callback outcome and the reward claims, each of
    /// which fades it out on its own exit path.
    /// </summary>
    private GUIEvolutionLoading loading;
    /// <summary>
    /// Set by RequestRewardVideo, run by the close or fail-to-load handler, and set back to null
    /// after its body runs, so a second event finds nothing to call.
    /// </summary>
    private Action<String> cb_callback;
    /// <summary>
    /// Reset to false before every video is shown and set true only by the complete event;
    /// cb_callback uses it to choose between claiming a reward and ending the flow.
    /// </summary>
    private bool isDisplayRewardVideoComplete;
    /// <summary>
    /// Quantity reported by the complete event, used as the chip amount of the claimed reward.
    /// </summary>
    private int adsRewardNumber;

    /// <summary>
    /// Raised at the end of OnStartFinished.
    /// </summary>
    public Action onStartFinished { get; set; }

    /// <summary>
    /// Raised by OnCloseFinished with its to-main-map flag.
    /// </summary>
    public Action<bool> onCloseFinished { get; set; }

    #region PublicMethods

    /// <summary>
    /// Every Create method works the same way: it instantiates the prefab under widgetPanels and
    /// moves its whole hierarchy onto this panel's layer so the same UI camera draws it. It then
    /// caches the result and returns it.
    /// </summary>
    public GUIStoreMainmenuPanel CreateStoreMainmenuPanel()
    {
        storeMainmenuPanel = FunctionBeta.CreatePrefab<GUIStoreMainmenuPanel>(menuPrefab, widgetPanels);
        NGUITools.SetLayer(storeMainmenuPanel.gameObject, gameObject.layer);
        return storeMainmenuPanel;
    }

    public GUIMelodianStoneStorePanel CreateMelodianStonePanel()
    {
        melodianStonePanel = FunctionBeta.CreatePrefab<GUIMelodianStoneStorePanel>(melodianStonePanelPrefab, widgetPanels);
        NGUITools.SetLayer(melodianStonePanel.gameObject, gameObject.layer);
        return melodianStonePanel;
    }

    public GUIStoreExchangeCoinPanel CreateExchangePanel()
    {
        exchangePanel = FunctionBeta.CreatePrefab<GUIStoreExchangeCoinPanel>(exchangePanelPrefab, widgetPanels);
        NGUITools.SetLayer(exchangePanel.gameObject, gameObject.layer);
        return exchangePanel;
    }

    public GUIRandomSellStorePanel CreateRandomItemPanel()
    {
        randomItemPanel = FunctionBeta.CreatePrefab<GUIRandomSellStorePanel>(randomItemPanelPrefab, widgetPanels);
        NGUITools.SetLayer(randomItemPanel.gameObject, gameObject.layer);
        return randomItemPanel;
    }

    public GUILuckySlotMorePanel CreateLuckySlotPanel()
    {
        luckySlotPanel = FunctionBeta.CreatePrefab<GUILuckySlotMorePanel>(luckySlotPanelPreafb, widgetPanels);
        NGUITools.SetLayer(luckySlotPanel.gameObject, gameObject.layer);
        return luckySlotPanel;
    }

    public GUIRaiseStaminasStorePanel CreateRaiseStaminasPanel()
    {
        raiseStaminasPanel = FunctionBeta.CreatePrefab<GUIRaiseStaminasStorePanel>(raiseStaminasPanelPrefab, widgetPanels);
        NGUITools.SetLayer(raiseStaminasPanel.gameObject, gameObject.layer);
        return raiseStaminasPanel;
    }

    public GUIPromotionStorePanel CreatePromotionPanel()
    {
        promotionPanel = FunctionBeta.CreatePrefab<GUIPromotionStorePanel>(promotionPanelPrefab, widgetPanels);
        NGUITools.SetLayer(promotionPanel.gameObject, gameObject.layer);
        return promotionPanel;
    }

    public GUIItemPackPopupPanel CreateItemPackPopupPanel()
    {
        itemPackPopupPanel = FunctionBeta.CreatePrefab<GUIItemPackPopupPanel>(itemPackPopupPanelPrefab, widgetPanels);
        NGUITools.SetLayer(itemPackPopupPanel.gameObject, gameObject.layer);
        return itemPackPopupPanel;
    }

    public GUIPromotionPackPopupPanel CreatePromotionPackPopupPanel()
    {
        promotionPackPopupPanel = FunctionBeta.CreatePrefab<GUIPromotionPackPopupPanel>(promotionPackPopupPanelPrefab, widgetPanels);
        NGUITools.SetLayer(promotionPackPopupPanel.gameObject, gameObject.layer);
        return promotionPackPopupPanel;
    }

    public GUIRandomSellPopupPanel CreateRandomSellPopupPanel()
    {
        randomSellPopupPanel = FunctionBeta.CreatePrefab<GUIRandomSellPopupPanel>(randomSellPopupPanelPrefab, widgetPanels);
        NGUITools.SetLayer(randomSellPopupPanel.gameObject, gameObject.layer);
        return randomSellPopupPanel;
    }

    /// <summary>
    /// Visible content appears later, once the daily request in SetValueOnStart has answered.
    /// </summary>
    public void FadeIn()
    {
        SetValueOnStart();
    }

    /// <summary>
    /// Only slides the free button back to its start position, with no finish callback; the panel
    /// itself is not hidden or destroyed here.
    /// </summary>
    public void FadeOut()
    {
        PlayFreeMsMoveOnTween(false);
    }

    /// <summary>
    /// Clears earlier finish listeners so only this call's callback fires, copies the timing
    /// values, and restarts the tween from its beginning. With the defaults, fade-in goes from
    /// (850,0,0) to (0,0,0) after the configured delay, and fade-out does the reverse.
    /// </summary>
    public void PlayFreeMsMoveOnTween(bool _isFadeIn, Action _callback = null)
    {
        if (freeMsMover.onFinished.Count > 0)
        {
            freeMsMover.onFinished.Clear();
        }
        EventDelegate.Callback finishCallback = new EventDelegate.Callback(delegate
        {
            if (_callback != null)
                _callback();
        });
        freeMsMover.duration = freeMsMoveVal.duration;
        freeMsMover.delay = freeMsMoveVal.delay;
        freeMsMover.animationCurve = freeMsMoveVal.curve;
        if (_isFadeIn)
        {
            freeMsMover.@from = freeMsMoveVal.start;
            freeMsMover.to = freeMsMoveVal.end;
            freeMsMover.enabled = true;
            freeMsMover.ResetToBeginning();
        }
        else
        {
            freeMsMover.@from = freeMsMoveVal.end;
            freeMsMover.to = freeMsMoveVal.start;
            freeMsMover.enabled = true;
            freeMsMover.ResetToBeginning();
        }
        freeMsMover.AddOnFinished(finishCallback);
    }

    /// <summary>
    /// A null argument keeps the current value; for example, SetFreeMsMoveValue(0.3f, null) changes
    /// only the duration and leaves the delay and curve as they were.
    /// </summary>
    public void SetFreeMsMoveValue(float? _duration, float? _delay, AnimationCurve _curve = null)
    {
        freeMsMoveVal.duration = _duration.HasValue ? _duration.Value : freeMsMoveVal.duration;
        freeMsMoveVal.delay = _delay.HasValue ? _delay.Value : freeMsMoveVal.delay;
        freeMsMoveVal.curve = _curve != null ? _curve : freeMsMoveVal.curve;
    }

    public GUIMelodianStoneStorePanel MelodianStonePanel { get { return melodianStonePanel; } }

    public GUIStoreMainmenuPanel StoreMainmenuPanel { get { return storeMainmenuPanel; } }

    public GUIStoreExchangeCoinPanel ExchangePanel { get { return exchangePanel; } }

    public GUIRandomSellStorePanel RandomItemPanel { get { return randomItemPanel; } }

    public GUIRaiseStaminasStorePanel RaiseStaminasPanel { get { return raiseStaminasPanel; } }

    public GUILuckySlotMorePanel LuckySlotPanel { get { return luckySlotPanel; } }

    public GUIPromotionStorePanel PromotionPanel { get { return promotionPanel; } }

    public GUIItemPackPopupPanel ItemPackPopupPanel { get { return itemPackPopupPanel; } }

    public GUIPromotionPackPopupPanel PromotionPackPopupPanel { get { return promotionPackPopupPanel; } }

    public GUIRandomSellPopupPanel RandomSellPopupPanel { get { return randomSellPopupPanel; } }

    #endregion

    #region PrivateMethods

    /// <summary>
    /// Registers this panel as the manager's StoreMainPanel before anything else, then prepares the
    /// ad SDK and anchor camera. The visible UI is built only inside the daily-request callback.
    /// </summary>
    private void SetValueOnStart()
    {
        GUIServiceBackgroundManager _manager = Singleton<GUIServiceBackgroundManager>.Instance;
        _manager.StoreMainPanel = this;

        CreateChartBoots();
        // The top anchor lays out against the main UI camera.
        topAnchor.uiCamera = UICamera.mainCamera;

        RequestStartedDaily((_items) =>
        {
            // Before the menu appears, the button is initialised, its mover is placed at the start
            // position and it is locked.
            btnFreeMS.Init();
            freeMsMover = btnFreeMS.Mover;
            freeMsMover.transform.localPosition = freeMsMoveVal.start;
            btnFreeMS.Lock();
            var _menu = CreateStoreMainmenuPanel();
            NGUITools.SetLayer(_menu.gameObject, gameObject.layer);
            transform.gameObject.SetActive(true);
            // _items is null when the countdown has not run out or when no fetch happened, so the
            // popup appears only for a freshly fetched list.
            if (_items != null)
            {
                var _popup = CreateRandomSellPopupPanel();
                _popup.FadeIn(_items);
            }
            _menu.FadeIn();
        });
    }

    /// <summary>
    /// Fetches the random-shop list only when StoreCountTime is zero or below; otherwise it calls
    /// back at once with null, which tells the caller to skip the popup.
    /// </summary>
    private void RequestStartedDaily(Action<List<RandomShopItem>> _callback)
    {
        if (Singleton<GUIServiceBackgroundManager>.Instance.StoreCountTime <= 0)
        {
            GUIEvolutionLoading box = Singleton<GUIServiceBackgroundManager>.Instance.CreateLoadingBox();
            // The loading box stays up until the response handler calls FadeOut.
            box.FadeIn(float.MaxValue, false);

            DynamicSingleton<DataManager>.Instance.GetRandomShopItem((_error, _items) =>
            {
                box.FadeOut();
                if (_error != null)
                {
                    box.FadeOut();
                    var msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true);
                    msg.HeaderLabel = _error;
                    msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                    // onClosed is set inside onSelected, so the choice acts only after the popup
                    // has closed. OK retries with the same callback, and cancel closes the whole
                    // store with the to-main-map flag set.
                    msg.onSelected = (ok) =>
                    {
                        msg.onClosed = delegate
                        {
                            if (ok)
                                RequestStartedDaily(_callback);
                            else
                                OnCloseFinished(true);
                        };
                    };
                }
                else
                {
                    if (_callback != null)
                        _callback(_items);
                }
            });
        }
        else
        {
            if (_callback != null)
                _callback(null);
        }
    }

    #endregion

    /// <summary>
    /// Loads and instantiates the SDK prefab from Resources only when no Chartboost component
    /// exists in the scene, so reopening the store does not add a second one.
    /// </summary>
    private void CreateChartBoots()
    {
        var CBaddFilter = (ChartboostSDK.Chartboost)GameObject.FindObjectOfType(typeof(ChartboostSDK.Chartboost));
        if (CBaddFilter == null)
        {
            var _obj = Resources.Load(CHARTBOOST_PATH) as GameObject;
            GameObject.Instantiate(_obj);
        }
    }

    #region ChartBoost

    /// <summary>
    /// Opens a server reward session behind the loading box. An error shows a retry popup whose
    /// cancel calls _callback directly. On success the session id goes to RequestRewardVideo, whose
    /// result string is ignored, and _callback runs when that flow ends.
    /// </summary>
    public void WatchRewardVideo(Action _callback)
    {
        loading = Singleton<GUIServiceBackgroundManager>.Instance.CreateLoadingBox();
        loading.FadeIn(float.MaxValue, false);
        DynamicSingleton<DataManager>.Instance.NewAdsRewardSession((_error, _id) =>
        {
            if (_error != null)
            {
                loading.FadeOut();
                var msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true);
                msg.HeaderLabel = _error;
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                msg.onSelected = (ok) =>
                {
                    msg.onClosed = delegate
                    {
                        if (ok)
                            WatchRewardVideo(_callback);
                        else
                        {
                            if (_callback != null)
                                _callback();
                        }
                    };
                };
            }
            else
            {
                RequestRewardVideo(_id, (req_error) =>
                {
                    if (_callback != null)
                        _callback();
                });
            }
        });
    }

    /// <summary>
    /// Builds the outcome handler first, then subscribes to the SDK events, clears the completion
    /// flag and shows the video. The handler has three paths: an error string gives a retry popup
    /// for the same session; no error after completion claims the reward; no error without
    /// completion ends the flow with null.
    /// </summary>
    private void RequestRewardVideo(string _sessionId, Action<String> _callback)
    {
        cb_callback = (_error) =>
        {
            if (_error != null)
            {
                loading.FadeOut();
                var msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true);
                msg.HeaderLabel = "Fails : " + _error.ToString();
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                msg.onSelected = (ok) =>
                {
                    msg.onClosed = delegate
                    {
                        if (ok)
                            RequestRewardVideo(_sessionId, _callback);
                        else
                        {
                            AllowClick(true);
                            if (_callback != null)
                                _callback(null);
                        }
                    };
                };
            }
            else if (isDisplayRewardVideoComplete)
            {
                ReceiveAdsFreeReward(_sessionId, _callback);
            }
            else
            {
                loading.FadeOut();
                AllowClick(true);
                if (_callback != null)
                    _callback(null);
            }
            cb_callback = null;
        };

        // Each handler unsubscribes itself when it fires, so each subscription answers one event
        // of its kind.
        ChartboostSDK.Chartboost.didCacheRewardedVideo += OnCacheRewardedVideo;
        ChartboostSDK.Chartboost.didCompleteRewardedVideo += OnCompleteRewardedVideo;
        ChartboostSDK.Chartboost.didCloseRewardedVideo += OnCloseRewardedVideo;
        ChartboostSDK.Chartboost.didDismissRewardedVideo += OnDismissRewardedVideo;
        ChartboostSDK.Chartboost.didDisplayRewardedVideo += OnDisplayRewardedVideo;
        ChartboostSDK.Chartboost.didClickRewardedVideo += OnClickRewardedVideo;
        ChartboostSDK.Chartboost.didFailToLoadRewardedVideo += OnFailToLoadRewardedVideo;
        // Cleared before showing so a completion left over from an earlier video cannot trigger a
        // reward.
        isDisplayRewardVideoComplete = false;

        ChartboostSDK.Chartboost.showRewardedVideo(ChartboostSDK.CBLocation.Default);
    }

    /// <summary>
    /// Also asks the background manager to lower the main sound through SleepMainSound.
    /// </summary>
    private void OnCacheRewardedVideo(ChartboostSDK.CBLocation _location)
    {
        ChartboostSDK.Chartboost.didCacheRewardedVideo -= OnCacheRewardedVideo;
        Singleton<GUIServiceBackgroundManager>.Instance.SleepMainSound(0.15f, 0);
        Debug.Log("OnCacheRewardedVideo :" + _location);
    }

    private void OnClickRewardedVideo(ChartboostSDK.CBLocation _location)
    {
        ChartboostSDK.Chartboost.didClickRewardedVideo -= OnClickRewardedVideo;
        Debug.Log("OnClickRewardedVideo :" + _location);
    }

    private void OnDisplayRewardedVideo(ChartboostSDK.CBLocation _location)
    {
        ChartboostSDK.Chartboost.didDisplayRewardedVideo -= OnDisplayRewardedVideo;
        Debug.Log("OnDisplayRewardedVideo :" + _location);
    }

    /// <summary>
    /// Records the reward quantity and marks the video as watched; the stored cb_callback reads
    /// both when it runs.
    /// </summary>
    private void OnCompleteRewardedVideo(ChartboostSDK.CBLocation _location, int _quantity)
    {
        ChartboostSDK.Chartboost.didCompleteRewardedVideo -= OnCompleteRewardedVideo;
        adsRewardNumber = _quantity;
        isDisplayRewardVideoComplete = true;
        Debug.Log("OnCompleteRewardedVideo :" + _location + " Quantity :" + _quantity);
    }

    private void OnDismissRewardedVideo(ChartboostSDK.CBLocation _location)
    {
        ChartboostSDK.Chartboost.didDismissRewardedVideo -= OnDismissRewardedVideo;
        Debug.Log("OnDismissRewardedVideo :" + _location);
    }

    /// <summary>
    /// Passes null as the error, so the outcome depends only on isDisplayRewardVideoComplete: a
    /// reward claim after completion, or a plain exit otherwise.
    /// </summary>
    private void OnCloseRewardedVideo(ChartboostSDK.CBLocation _location)
    {
        ChartboostSDK.Chartboost.didCloseRewardedVideo -= OnCloseRewardedVideo;
        if (cb_callback != null)
            cb_callback(null);
        Debug.Log("Recheck chartboost location " + _location + " has reward video: " + ChartboostSDK.Chartboost.hasRewardedVideo(_location));
        Debug.Log("OnCloseRewardedVideo :" + _location);
    }

    /// <summary>
    /// Passes the SDK error text into cb_callback, which leads to the retry popup.
    /// </summary>
    private void OnFailToLoadRewardedVideo(ChartboostSDK.CBLocation _location, ChartboostSDK.CBImpressionError _error)
    {
        ChartboostSDK.Chartboost.didFailToLoadRewardedVideo -= OnFailToLoadRewardedVideo;
        if (cb_callback != null)
            cb_callback(_error.ToString());
        Debug.Log("OnFailToLoadRewardedVideo :" + _location + " error :" + _error.ToString());
    }

    /// <summary>
    /// Creates a new loading box only when the field is null, then claims the chip reward for the
    /// session.
    /// </summary>
    private void ReceiveAdsFreeReward(string _sessionId, Action<String> _callback)
    {
        if (loading == null)
        {
            loading = Singleton<GUIServiceBackgroundManager>.Instance.CreateLoadingBox();
            loading.FadeIn(float.MaxValue, false);
        }
        RequestAdsChipReward(_sessionId, _callback);
    }

    /// <summary>
    /// Claims the chips from the server. On error, OK retries and cancel passes the error string to
    /// _callback. On success, it locks or unlocks the free button depending on whether another
    /// video is available at the default location. It then shows a prize panel and, once that
    /// closes, refreshes the chip and status bars before calling _callback with null.
    /// </summary>
    private void RequestAdsChipReward(string _sessionId, Action<String> _callback)
    {
        DynamicSingleton<DataManager>.Instance.GetAdsChipsReward(_sessionId, (_error) =>
        {
            if (_error != null)
            {
                loading.FadeOut();
                var msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true);
                msg.HeaderLabel = _error;
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                msg.onSelected = (ok) =>
                {
                    msg.onClosed = delegate
                    {
                        if (ok)
                            RequestAdsChipReward(_sessionId, _callback);
                        else
                        {
                            if (_callback != null)
                                _callback(_error);
                        }
                    };
                };
            }
            else
            {
                if (!ChartboostSDK.Chartboost.hasRewardedVideo(ChartboostSDK.CBLocation.Default))
                {
                    btnFreeMS.Lock();
                    btnFreeMS.StopMassScale();
                }
                else
                {
                    btnFreeMS.UnLocked();
                    btnFreeMS.PlayMassScale();
                }

                List<IReward> adsReward = new List<IReward>();
                // A single chip reward sized by the reported quantity; for example, a quantity of
                // 5 gives one GUISampleReward of 5 chips.
                adsReward.Add(new GUISampleReward(adsRewardNumber, GiftBoxType.CHIPS, null));
                SpriteProviderFactory.Instance.GetSpriteProvider(adsReward, (_image) =>
                {
                    loading.FadeOut();
                    var pal = FunctionBeta.CreatePrefab<GUIRewardPrizeDisplayPanel>(rewardPrizePrefab, gameObject);
                    // Both handlers are set before InitSet, so they are in place when the panel
                    // initialises and later closes.
                    pal.onInitialized = () =>
                    {
                        pal.FadeIn();
                    };
                    pal.onCloseFinished = () =>
                    {
                        Singleton<GUIServiceBackgroundManager>.Instance.HeadTitleBar.UpdateChipsRemaining();
                        Singleton<GUIServiceBackgroundManager>.Instance.PlayerStatusBar.UpdateValue();
                        if (_callback != null)
                            _callback(null);
                    };

                    pal.InitSet(adsReward[0], _image.GetSprite(adsReward[0]), true);
                });
            }
        });
    }

    /// <summary>
    /// Same flow as RequestAdsChipReward but through GetAdsReward, with a fixed reward of one
    /// diamond, and only the player status bar is refreshed on close.
    /// </summary>
    private void RequestAdsMsReward(string _sessionId, Action<String> _callback)
    {
        DynamicSingleton<DataManager>.Instance.GetAdsReward(_sessionId, (_error) =>
        {
            if (_error != null)
            {
                loading.FadeOut();
                var msg = PopupWindow.Show(NGUITools.GetRoot(gameObject), PopupWindow.Layout.OK_CANCEL, true);
                msg.HeaderLabel = _error;
                msg.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.try_again);
                msg.onSelected = (ok) =>
                {
                    msg.onClosed = delegate
                    {
                        if (ok)
                            RequestAdsMsReward(_sessionId, _callback);
                        else
                        {
                            if (_callback != null)
                                _callback(_error);
                        }
                    };
                };
            }
            else
            {
                if (!ChartboostSDK.Chartboost.hasRewardedVideo(ChartboostSDK.CBLocation.Default))
                {
                    btnFreeMS.Lock();
                    btnFreeMS.StopMassScale();
                }
                else
                {
                    btnFreeMS.UnLocked();
                    btnFreeMS.PlayMassScale();
                }

                List<IReward> adsReward = new List<IReward>();
                // The amount is fixed at 1 here and does not use adsRewardNumber.
                adsReward.Add(new GUISampleReward(1, GiftBoxType.DIAMONDS, null));
                SpriteProviderFactory.Instance.GetSpriteProvider(adsReward, (_image) =>
                {
                    loading.FadeOut();
                    var pal = FunctionBeta.CreatePrefab<GUIRewardPrizeDisplayPanel>(rewardPrizePrefab, gameObject);
                    pal.onInitialized = () =>
                    {
                        pal.FadeIn();
                    };
                    pal.onCloseFinished = () =>
                    {
                        Singleton<GUIServiceBackgroundManager>.Instance.PlayerStatusBar.UpdateValue();
                        if (_callback != null)
                            _callback(null);
                    };

                    pal.InitSet(adsReward[0], _image.GetSprite(adsReward[0]), true);
                });
            }
        });
    }

    #endregion

    public void AllowClick(bool _isAllow)
    {

    }

    /// <summary>
    /// Checks with a null callback whether a reward video is available for the free button, then
    /// raises onStartFinished.
    /// </summary>
    public void OnStartFinished()
    {
        btnFreeMS.VerifyRewardVideo(null);
        AllowClick(true);
        if (onStartFinished != null)
            onStartFinished();
    }

    /// <summary>
    /// Unity's Destroy takes effect at the end of the frame, so the onCloseFinished listeners still
    /// run while the object exists. The flag is passed through unchanged; the daily-request cancel
    /// path passes true.
    /// </summary>
    public void OnCloseFinished(bool _isToMainmap)
    {
        Destroy(gameObject);
        if (onCloseFinished != null)
            onCloseFinished(_isToMainmap);
    }


}
