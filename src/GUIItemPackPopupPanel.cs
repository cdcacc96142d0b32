/*
 * Shows a popup that lists reward slots, opens it with scale and alpha tweens and destroys it when
 * closed. FadeIn stores the rewards and the extra amounts. Once the sprite provider answers, it
 * builds one slot per reward, plus optional reputation and daily stone slots, waits briefly and
 * starts the opening tweens. When the opening scale tween ends, the scroll bars are refreshed, the
 * OK button is enabled and onStartFinished fires. Pressing OK disables clicks, plays a sound and a
 * button tween, then runs the closing tweens, after which the panel destroys its GameObject and
 * calls onCloseFinished.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUIItemPackPopupPanel : MonoBehaviour
{
    public TweenScale mainScaler = null;
    public TweenAlpha mainAlpher = null;
    public TweenScale noitemScaler = null;

    //design value
    public GUIScaleValue mainScaleVal = null;
    public GUIAlphaValue mainAlphaVal = null;
    public GUIScaleValue noitemScaleVal = null;
    public UILabel descriptionLabel = null;
    public GUIOnMouse2dArea btnOk = null;
    public UITable mTable = null;
    /// <summary>
    /// Found among the table's parents only when there are slots; otherwise it stays null and
    /// Update skips drag tracking.
    /// </summary>
    private UIScrollView mScrollView = null;
    private TweenScale btnOkScaler = null;
    public UILabel dailyMsLabel;

    //slot value
    public GameObject itemPrefab = null;
    private GUIItemPackPopupSlot[] itemSlots = null;
    protected GUIMainSound mySound = null;

    //core value
    private List<IReward> itemList = null;
    /// <summary>
    /// Number of rewards, plus one each for the reputation and daily stone slots when their amounts
    /// are positive.
    /// </summary>
    private int countItems = 0;
    /// <summary>
    /// True while the scroll view still has vertical momentum. The OK button handlers ignore input
    /// then, so a scroll that ends over the button does not press it.
    /// </summary>
    protected bool isDragingScroll = false;
    private int extraReputation = 0;
    private int dailyMelodianStone = 0;

    //callback
    public Action onStartFinished = null;
    public Action onCloseFinished = null;

    #region Update
    void Update()
    {
        if (mScrollView != null)
        {
            if (Mathf.Abs(mScrollView.currentMomentum.y) > 0F)
            {
                this.isDragingScroll = true;
            }
            else
            {
                this.isDragingScroll = false;
            }
        }
    }
    #endregion

    #region Fade InOut

    public void FadeIn(ItemPack _pack, string _description = "")
    {
        this.FadeIn(_pack.rewards, _description);
    }

    /// <summary>
    /// _items must not be null, since its Count is read later. A zero or negative _extraRepuation
    /// or _dailyMelodianStone adds no slot.
    /// </summary>
    protected void FadeIn(List<IReward> _items, string _description = "", int _extraRepuation = 0, int _dailyMelodianStone = 0)
    {
        this.itemList = _items;
        this.descriptionLabel.text = _description;
        this.extraReputation = _extraRepuation;
        this.dailyMelodianStone = _dailyMelodianStone;

        SetValueOnStart();
    }
    /// <summary>
    /// Clicks are disabled first so the OK button cannot start a second close.
    /// </summary>
    public void FadeOut()
    {
        AllowClick(false);
        PlayOnTween(false);
    }
    private string FadeIn(string _msg)
    {
        this.PlayOnTween(true);
        return _msg;
    }

    /// <summary>
    /// this == null is Unity's destroyed-object check, so a call after the panel is destroyed does
    /// nothing.
    /// </summary>
    public virtual void AllowClick(bool _isAllow)
    {
        if (this == null)
        {
            return;
        }

        this.btnOk.AllowClick(_isAllow);
    }
    #endregion

    #region Set Start Value
    /// <summary>
    /// The panel is activated at alpha 0 and the no-item label at scale 0, so nothing is visible
    /// until the tweens run.
    /// </summary>
    private void SetValueOnStart()
    {
        this.mySound = Singleton<GUIMainSound>.Instance;
        this.noitemScaler.transform.localScale = Vector3.zero;
        this.noitemScaler.gameObject.GetComponent<UILabel>().text = "\"" + Localization.Get(LocalizeRuntimeMenu.Instance.no_item) + "\"";
        this.mainAlpher.GetComponent<UIRect>().alpha = 0F;
        this.transform.gameObject.SetActive(true);

        this.SetOkButton();

        // Example: 2 rewards, extraReputation 50 and dailyMelodianStone 3 give countItems 4.
        int extraRepuationCount = this.extraReputation > 0 ? 1 : 0;
        int dailyMsCount = this.dailyMelodianStone > 0 ? 1 : 0;
        this.countItems = this.itemList.Count + extraRepuationCount + dailyMsCount;

        if (countItems > 0)
        {
            this.mScrollView = NGUITools.FindInParents<UIScrollView>(this.mTable.gameObject);
            itemSlots = new GUIItemPackPopupSlot[countItems];

            // Slots are built only inside the sprite provider callback, so the opening waits until
            // the sprites are ready.
            SpriteProviderFactory.Instance.GetSpriteProvider(this.itemList, delegate(RewardSpriteProvider images)
            {
                for (int i = 0; i < itemSlots.Length; i++)
                {
                    itemSlots[i] = FunctionBeta.CreatePrefab<GUIItemPackPopupSlot>(this.itemPrefab, this.mTable.transform);
                    this.itemSlots[i].name = (i + 1) + "_Item Random Slot";

                    // Slot order is reputation, then daily stone, then rewards. In the example,
                    // index 0 is reputation and 1 is daily stone, and indexes 2 and 3 map to
                    // rewards 0 and 1 after subtracting the two special slots.
                    if (i == 0 && extraRepuationCount > 0)
                    {
                        this.itemSlots[i].SetValueOnExtraReputationSlot(this.extraReputation);
                    }
                    else if (i == (0 + extraRepuationCount) && dailyMsCount > 0)
                    {
                        this.itemSlots[i].SetValueOnDailyMelodianStoneSlot(this.dailyMelodianStone);
                        // The description label is moved under the table and named from the daily
                        // slot's number with a .1 suffix, so it joins the slots the table lays
                        // out.
                        this.dailyMsLabel.gameObject.SetActive(true);
                        this.dailyMsLabel.text = Localization.Get("daily_ms_desc");
                        this.dailyMsLabel.transform.parent = this.mTable.transform;
                        this.dailyMsLabel.name = (i + 1) + ".1_Item Random Slot";
                    }
                    else
                    {
                        var _i = i - (extraRepuationCount + dailyMsCount);
                        this.itemSlots[i].SetValueOnProductPackSlot(this.itemList[_i], images.GetSprite(itemList[_i]));
                    }
                }
                // Lays out the table before the opening tweens start.
                this.mTable.repositionNow = true;
                this.mTable.Reposition();

                // Both paths wait 0.135 seconds before opening, so an empty pack opens with the
                // same timing.
                StartCoroutine(WaitForDataStreaming(0.135F));
            });
        }
        else
        {
            StartCoroutine(WaitForDataStreaming(0.135F));
        }
    }
    private IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);
        this.FadeIn("edit...17/11/58");
    }

    /// <summary>
    /// Pressing inside tints the button grey, pressing outside or releasing restores white, and
    /// releasing inside runs OnOKButtonClick. Every handler does nothing while the scroll view is
    /// moving.
    /// </summary>
    protected virtual void SetOkButton()
    {
        UIWidget btnOkWidget = this.btnOk.GetComponent<UIWidget>();
        this.btnOk.onMouseDownInArea = delegate()
        {
            if (this.isDragingScroll) return;
            btnOkWidget.color = Color.gray;
        };
        this.btnOk.onMouseDownOutSideArea = delegate()
        {
            if (this.isDragingScroll) return;
            btnOkWidget.color = Color.white;
        };
        this.btnOk.onMouseUp = delegate()
        {
            if (this.isDragingScroll) return;
            btnOkWidget.color = Color.white;
        };
        this.btnOk.onMouseUpInArea = delegate()
        {
            if (this.isDragingScroll) return;
            this.OnOKButtonClick();
        };
        this.btnOk.gameObject.SetActive(true);
    }
    #endregion

    #region Main Fade InOut With Tween
    private void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            this.PlayMainScaleOnTween(true, OnStartFinished);
            this.PlayMainAlphaOnTween(true, null);
        }
        else
        {
            this.PlayMainScaleOnTween(false, OnCloseFinished);
            this.PlayMainAlphaOnTween(false, null);
        }
    }
    /// <summary>
    /// Earlier finish handlers are cleared so only this call's _callback runs. Opening goes from
    /// mainScaleVal.start to scale 1, and closing goes from 1 to mainScaleVal.end, each with its
    /// own duration, delay and curve.
    /// </summary>
    private void PlayMainScaleOnTween(bool _isFadeIn, Action _callback = null)
    {
        if (this.mainScaler.onFinished.Count > 0)
        {
            this.mainScaler.onFinished.Clear();
        }
        EventDelegate.Callback eCallback = delegate()
        {
            if (_callback != null) _callback();
        };

        if (_isFadeIn)
        {
            this.mainScaler.duration = this.mainScaleVal.durationIn;
            this.mainScaler.delay = this.mainScaleVal.delayIn;
            this.mainScaler.animationCurve = this.mainScaleVal.curveIn;
            this.mainScaler.from = this.mainScaleVal.start;
            this.mainScaler.to = Vector3.one;
            this.mainScaler.enabled = true;
            this.mainScaler.ResetToBeginning();
        }
        else
        {
            this.mainScaler.duration = this.mainScaleVal.durationOut;
            this.mainScaler.delay = this.mainScaleVal.delayOut;
            this.mainScaler.animationCurve = this.mainScaleVal.curveOut;
            this.mainScaler.from = Vector3.one;
            this.mainScaler.to = this.mainScaleVal.end;
            this.mainScaler.enabled = true;
            this.mainScaler.ResetToBeginning();
        }
        this.mainScaler.SetOnFinished(eCallback);
    }
    /// <summary>
    /// Same pattern for alpha: opening ends at 1 and closing starts at 1. PlayOnTween gives no
    /// callback here, so only the scale tween drives what happens next.
    /// </summary>
    private void PlayMainAlphaOnTween(bool _isFadeIn, Action _callback = null)
    {
        if (this.mainAlpher.onFinished.Count > 0)
        {
            this.mainAlpher.onFinished.Clear();
        }
        EventDelegate.Callback eCallback = delegate()
        {
            if (_callback != null) _callback();
        };

        if (_isFadeIn)
        {
            this.mainAlpher.duration = this.mainAlphaVal.durationIn;
            this.mainAlpher.delay = this.mainAlphaVal.delayIn;
            this.mainAlpher.animationCurve = this.mainAlphaVal.curveIn;
            this.mainAlpher.from = this.mainAlphaVal.start;
            this.mainAlpher.to = 1F;
            this.mainAlpher.enabled = true;
            this.mainAlpher.ResetToBeginning();
        }
        else
        {
            this.mainAlpher.duration = this.mainAlphaVal.durationOut;
            this.mainAlpher.delay = this.mainAlphaVal.delayOut;
            this.mainAlpher.animationCurve = this.mainAlphaVal.curveOut;
            this.mainAlpher.from = 1F;
            this.mainAlpher.to = this.mainAlphaVal.end;
            this.mainAlpher.enabled = true;
            this.mainAlpher.ResetToBeginning();
        }
        this.mainAlpher.SetOnFinished(eCallback);
    }
    private void PlayNoItemScaleOnTween(bool _isFadeIn, Action _callback = null)
    {
        if (this.noitemScaler.onFinished.Count > 0)
        {
            this.noitemScaler.onFinished.Clear();
        }
        EventDelegate.Callback eCallback = delegate()
        {
            if (_callback != null) _callback();
        };

        if (_isFadeIn)
        {
            this.noitemScaler.duration = this.noitemScaleVal.durationIn;
            this.noitemScaler.delay = this.noitemScaleVal.delayIn;
            this.noitemScaler.animationCurve = this.noitemScaleVal.curveIn;
            this.noitemScaler.from = this.noitemScaleVal.start;
            this.noitemScaler.to = this.noitemScaleVal.end;
            this.noitemScaler.enabled = true;
            this.noitemScaler.ResetToBeginning();
        }
        else
        {
            this.noitemScaler.duration = this.noitemScaleVal.durationOut;
            this.noitemScaler.delay = this.noitemScaleVal.delayOut;
            this.noitemScaler.animationCurve = this.noitemScaleVal.curveOut;
            this.noitemScaler.from = this.noitemScaleVal.end;
            this.noitemScaler.to = this.noitemScaleVal.start;
            this.noitemScaler.enabled = true;
            this.noitemScaler.ResetToBeginning();
        }
        this.noitemScaler.SetOnFinished(eCallback);
    }
    #endregion

    #region Callback
    private void OnStartFinished()
    {
        this.StartCoroutine(FFPS_Finished());
    }
    /// <summary>
    /// Waits for the end of the frame, then refreshes the scroll bars only when slots exist, since
    /// mScrollView is set only then. Clicks are enabled only now that the opening has finished.
    /// </summary>
    private IEnumerator FFPS_Finished()
    {
        yield return new WaitForEndOfFrame();

        if (this.countItems > 0)
        {
            this.mScrollView.UpdateScrollbars(true);
        }
        AllowClick(true);

        if (this.onStartFinished != null)
        {
            this.onStartFinished();
        }
    }
    /// <summary>
    /// Unity carries out Destroy at the end of the frame, so onCloseFinished runs while the panel
    /// still exists.
    /// </summary>
    private void OnCloseFinished()
    {
        GameObject.Destroy(this.gameObject);

        if (onCloseFinished != null)
        {
            this.onCloseFinished();
        }
    }
    #endregion

    #region Delete Items
    private void DeleteItems()
    {
        if (itemSlots != null)
        {
            foreach (GUIItemPackPopupSlot item in this.itemSlots)
            {
                GameObject.Destroy(item.gameObject);
            }
            itemSlots = null;
        }
    }
    #endregion

    #region On Control
    /// <summary>
    /// Clicks are disabled at once so more releases during the button tween cannot queue more
    /// closes; the fade-out starts when that tween ends.
    /// </summary>
    private void OnOKButtonClick()
    {
        AllowClick(false);
        this.mySound.OkPlaySound(true);

        this.PlayOKButtonScaleOnTween(this.btnOk, delegate()
        {
            this.FadeOut();
        });
    }
    /// <summary>
    /// The TweenScale from the first button passed in is cached and reused. The tween keeps its own
    /// from, to and timing and is only restarted here.
    /// </summary>
    protected void PlayOKButtonScaleOnTween(GUIOnMouse2dArea _btn, Action _callback = null)
    {
        if (btnOkScaler == null)
        {
            btnOkScaler = _btn.gameObject.GetComponent<TweenScale>();
        }

        if (btnOkScaler.onFinished.Count > 0)
        {
            btnOkScaler.onFinished.Clear();
        }
        EventDelegate.Callback eCallback = delegate()
        {
            if (_callback != null) _callback();
        };

        btnOkScaler.enabled = true;
        btnOkScaler.ResetToBeginning();
        btnOkScaler.AddOnFinished(eCallback);
    }
    #endregion
}
