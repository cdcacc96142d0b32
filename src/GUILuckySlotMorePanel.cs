/*
 * Runs the lucky slot screen: a scaled-in panel whose red button the player drags down a scroll
 * view to spend chips on a spin. SetValueOnStart wires the manager's buttons and the drag
 * callback, then scales the panel in after a short wait; when that tween ends, the three gauges
 * start normal play and input opens. A finished drag does one of three things: springs the button
 * back, shows a no-chips popup, or springs it to the bottom and starts the machine with the gauges
 * in final mode. The machine's finish or error resets everything. Either header button scales the
 * panel out, runs the close callbacks and destroys the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUILuckySlotMorePanel : MonoBehaviour
{
    #region Category
    [Serializable]
    public class InnerScaleValue
    {
        public float durationIn = 0f;
        public float durationOut = 0f;
        public AnimationCurve curveIn;
        public AnimationCurve curveOut;
        public float delayIn = 0f;
        public float delayOut = 0f;
    }
    #endregion

    #region Variable Inspector
    public TweenScale mainScaled;
    public InnerScaleValue scVal;
    public UIScrollView redButtonScrollView;
    public GUIFinalMachineLuckySlotMotion machineMotion;
    public UILabel descriptLabel;
    public Transform guideArrowPanel;
    public AudioSource redScrollAudio;

    public GUIGuageLuckySlot topPinGuage;
    public GUIGuageLuckySlot middlePinGuage;
    public GUIGuageLuckySlot bottomPinGuage;

    /// <summary>
    /// Share of the drag travel the button must pass to count as a pull. The default 75 gives a
    /// threshold of 126 units.
    /// </summary>
    public float finalDistancePercent = 75f;
    #endregion

    #region Normal Variable
    private GUIServiceBackgroundManager myManager;
    private GUIHeadDiscEvent btnHeadDisc;
    private GUIOnBackToMainmap btnMainmap;
    private GUIHeadTitleBarMainPanel headTitleBar;
    /// <summary>
    /// Counts drag-end notices since the last reset. Only the first one is acted on, which locks
    /// out repeats while a spring or spin is running.
    /// </summary>
    private int countedDragFinished = 0;
    private float finalTargetPos = 0;

    public System.Action onStartFinished;
    public System.Action onCloseFinished;
    private System.Action onInsideCloseFinished;

    /// <summary>
    /// Rest and fully pulled y positions of the scroll panel.
    /// </summary>
    private const float Start_Pos = -3f;
    private const float Target_Pos = -165f;
    #endregion

    #region Method
    /// <summary>
    /// Runs after WaitForDataStreaming's delay: creates and fades in the head title bar, then
    /// starts the scale-in tween. Returns its argument unchanged.
    /// </summary>
    private string FadeIn(string _trueFade)
    {
        headTitleBar = myManager.CreateHeadTitlebar();
        headTitleBar.FadeIn(GUIHeadTitleBarMainPanel.PanelType.LuckySlot, false);

        PlayOnTween(true);

        return _trueFade;
    }

    public void FadeIn()
    {
        SetValueOnStart();
    }

    /// <summary>
    /// Blocks clicks and unhooks both header buttons before scaling out, so a second close can't
    /// start. OnCloseFinished runs when the tween ends.
    /// </summary>
    public void FadeOut()
    {
        AllowClick(false);
        btnHeadDisc.onClick = null;
        btnMainmap.onClick = null;

        PlayOnTween(false);
        headTitleBar.FadeOut();
    }

    /// <summary>
    /// If both MoreMainPanel and StoreMainPanel exist, both menus are created, but only the store
    /// menu's FadeBack is kept, because it is assigned last.
    /// </summary>
    private void OnHeadDiscButtonClick()
    {
        btnHeadDisc.onClick = null;

        if (myManager.MoreMainPanel != null)
        {
            GUIMoreMainMenuPanel mainMenu = myManager.MoreMainPanel.CreateMainmenuPanel();
            onInsideCloseFinished = delegate { mainMenu.FadeBack(); };
        }

        if (myManager.StoreMainPanel != null)
        {
            GUIStoreMainmenuPanel mainMenu = myManager.StoreMainPanel.CreateStoreMainmenuPanel();
            onInsideCloseFinished = delegate { mainMenu.FadeBack(false); };
        }

        FadeOut();
    }

    /// <summary>
    /// As with the head disc button, the store panel's OnCloseFinished is the one kept when both
    /// panels exist.
    /// </summary>
    private void OnMainmapButtonClick()
    {
        if (myManager.MoreMainPanel != null)
        {
            onInsideCloseFinished = delegate 
            { 
                myManager.MoreMainPanel.OnCloseFinished(true); 
            };
        }

        if (myManager.StoreMainPanel != null)
        {
            onInsideCloseFinished = delegate 
            { 
                myManager.StoreMainPanel.OnCloseFinished(true); 
            };
        }
        FadeOut();
    }

    public void AllowClick(bool _isAllow)
    {
        // Unity's overloaded equality makes this true once the object has been destroyed, so late
        // callbacks return here.
        if (this == null)
            return;

        if (btnHeadDisc != null)
            btnHeadDisc.AllowClick(_isAllow);

        if (btnMainmap != null)
            btnMainmap.AllowClick(_isAllow);

        // Every child of the scroll view is expected to carry a collider.
        for (int i = 0; i < redButtonScrollView.transform.childCount; i++)
        {
            redButtonScrollView.transform.GetChild(i).collider.enabled = _isAllow;
        }

        // The panel's own collider is always the opposite of the rest, enabled exactly while the
        // buttons are blocked.
        base.collider.enabled = !_isAllow;
    }

    private void SetValueOnStart()
    {
        myManager = Singleton<GUIServiceBackgroundManager>.Instance;

        btnHeadDisc = myManager.HeadDiscButton;
        btnMainmap = myManager.MainmapButton;

        // (|-3| + |-165|) × 75/100 = 168 × 0.75 = 126.
        finalTargetPos = (Mathf.Abs(Start_Pos) + Mathf.Abs(Target_Pos)) * (finalDistancePercent / 100);
        redButtonScrollView.onDragFinished = NotifyOnRedButtonDragFinished;
        descriptLabel.text = Localization.Get(LocalizeRuntimeMenu.Instance.insert_chip).Replace("{price}", DynamicSingleton<DataManager>.Instance.SpinChipsPrice.ToString("#,0"));

        mainScaled.transform.localScale = Vector3.zero;
        // The object must be active before StartCoroutine, which Unity refuses on an inactive
        // object.
        base.transform.gameObject.SetActive(true);
        base.StartCoroutine(WaitForDataStreaming(.19f));
    }

    private IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);

        FadeIn("Start!");
    }

    /// <summary>
    /// Clearing earlier onFinished entries stops a fade-out from also firing OnStartFinished.
    /// ResetToBeginning restarts the tween from its new from value after the delay.
    /// </summary>
    private void PlayOnTween(bool _isFadeIn)
    {
        if (mainScaled.onFinished.Count > 0)
            mainScaled.onFinished.Clear();

        EventDelegate.Callback callback_onFinished;

        if (_isFadeIn)
        {
            mainScaled.enabled = true;
            mainScaled.duration = scVal.durationIn;
            mainScaled.animationCurve = scVal.curveIn;
            mainScaled.delay = scVal.delayIn;
            mainScaled.from = Vector3.zero;
            mainScaled.to = Vector3.one;
            mainScaled.ResetToBeginning();

            callback_onFinished = new EventDelegate.Callback(OnStartFinished);
        }
        else
        {
            mainScaled.enabled = true;
            mainScaled.duration = scVal.durationOut;
            mainScaled.animationCurve = scVal.curveOut;
            mainScaled.delay = scVal.delayOut;
            mainScaled.from = Vector3.one;
            mainScaled.to = Vector3.zero;
            mainScaled.ResetToBeginning();

            callback_onFinished = new EventDelegate.Callback(OnCloseFinished);
        }

        mainScaled.AddOnFinished(callback_onFinished);
    }

    /// <summary>
    /// Runs once the scale-in ends. The gauges begin normal motion first, which is also what caches
    /// their transforms; then the header buttons get their handlers, and input opens last.
    /// </summary>
    private void OnStartFinished()
    {
        topPinGuage.NormalPlay();
        middlePinGuage.NormalPlay();
        bottomPinGuage.NormalPlay();

        collider.enabled = false;
        btnHeadDisc.onClick = OnHeadDiscButtonClick;
        btnMainmap.onClick = OnMainmapButtonClick;

        if (onStartFinished != null)
            onStartFinished();

        AllowClick(true);
    }

    /// <summary>
    /// The external callback runs first, then the one chosen by a header button, and then the
    /// object is destroyed.
    /// </summary>
    private void OnCloseFinished()
    {
        if (onCloseFinished != null)
            onCloseFinished();

        if (onInsideCloseFinished != null)
            onInsideCloseFinished();

        Destroy(base.gameObject);
    }

    private void NotifyOnRedButtonDragFinished()
    {
        countedDragFinished++;

        if (countedDragFinished > 1)
            return;

        AllowClick(false);

        // Example: with the panel at y = -100, the distance is 3 + 100 = 103, which is below 126,
        // so the button springs back and input reopens.
        float distance = Mathf.Abs(Start_Pos) + Mathf.Abs(redButtonScrollView.panel.transform.localPosition.y);

        if (distance < finalTargetPos)
        {
            RedReversePosition(false, delegate
            {
                countedDragFinished = 0;
                AllowClick(true);
            });
        }
        else
        {
            Debug.Log("Your Chips :" + Player.Instance.Chips);

            #region Chip Checker
            int thatChipsPrice = DynamicSingleton<DataManager>.Instance.SpinChipsPrice;

            // A short pull and a pull without enough chips both end with countedDragFinished
            // zeroed and input reopened. Only the spin path leaves that to ResetToBegin.
            if (Player.Instance.Chips < thatChipsPrice)
            {
                #region Callback/Close SpinButton Click
                RedReversePosition(true, delegate
                {
                    #region Popup Show
                    PopupWindow thePopup = PopupWindow.Show(NGUITools.GetRoot(this.gameObject), PopupWindow.Layout.OK_ONLY, true, true, 1, false);
                    thePopup.HeaderLabel = Localization.Get(LocalizeRuntimeMenu.Instance.chip_no_more_head);
                    thePopup.DescriptionLabel = Localization.Get(LocalizeRuntimeMenu.Instance.chip_no_more_text);
                    // Only closing the popup springs the button back up and reopens input.
                    thePopup.onClosed = delegate
                    {
                        RedReversePosition(false, delegate
                        {
                            countedDragFinished = 0;
                            AllowClick(true);
                        });
                    };
                    #endregion
                });
                #endregion
            }
            else
            {
                #region Callback/Close SpinButton Click
                RedReversePosition(true, delegate
                {
                    redScrollAudio.Play();
                    guideArrowPanel.gameObject.SetActive(false);
                    FinalStart();
                });
                #endregion
            }
            #endregion
        }
    }

    /// <summary>
    /// Springs the scroll panel to the bottom with strength 35 when _isOverLimit, otherwise back to
    /// rest with strength 8. _callback runs when the spring settles and must not be null.
    /// </summary>
    private void RedReversePosition(bool _isOverLimit, System.Action _callback)
    {
        Vector3 thatValue;
        float flSpeed = 0f;

        if (_isOverLimit)
        {
            thatValue = new Vector3(0, Target_Pos, 0f);
            flSpeed = 35f;
        }
        else
        {
            thatValue = new Vector3(0, Start_Pos, 0f);
            flSpeed = 8f;
        }

        SpringPanel.Begin(redButtonScrollView.panel.gameObject, thatValue, flSpeed).onFinished = delegate { _callback(); };
    }



    /// <summary>
    /// Clipping is switched off for the spin and restored in ResetToBegin. Both onErrorSelected
    /// outcomes and onFinished end the same way: the guide arrow is shown and ResetToBegin runs.
    /// </summary>
    private void FinalStart()
    {
        redButtonScrollView.panel.clipping = UIDrawCall.Clipping.None;
        descriptLabel.gameObject.SetActive(false);

        topPinGuage.FinalPlay();
        middlePinGuage.FinalPlay();
        bottomPinGuage.FinalPlay();

        machineMotion.Play();
        machineMotion.onErrorSelected = delegate(bool ok)
        {
            if (ok)
            {
                Debug.Log("Error Server " + ok);
                guideArrowPanel.gameObject.SetActive(true);
                ResetToBegin();
            }
            else
            {
                Debug.Log("Error Server " + ok);
                guideArrowPanel.gameObject.SetActive(true);
                ResetToBegin();
            }
        };
        machineMotion.onFinished = delegate
        {
            guideArrowPanel.gameObject.SetActive(true);
            ResetToBegin();
        };
    }

    /// <summary>
    /// Restores the clipping FinalStart removed and springs the button home. Only when the spring
    /// settles does it reset the machine's icon to the chip sprite, show the price text, return the
    /// gauges to normal play and reopen input.
    /// </summary>
    private void ResetToBegin()
    {
        redButtonScrollView.panel.clipping = UIDrawCall.Clipping.AlphaClip;

        RedReversePosition(false, delegate
        {
            machineMotion.itemSprite.spriteName = machineMotion.ChipSpriteName;
            descriptLabel.gameObject.SetActive(true);

            topPinGuage.NormalPlay();
            middlePinGuage.NormalPlay();
            bottomPinGuage.NormalPlay();

            countedDragFinished = 0;
            AllowClick(true);
        });
    }
    #endregion
}
