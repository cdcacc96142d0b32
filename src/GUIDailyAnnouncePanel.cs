/*
 * Builds and animates the daily announcement popup. InitSet hides the panel, creates one content
 * blog per DataManager announcement under the table, then shows the panel again and lays the table
 * out two frames later. The first finished reposition resets the scroll view, restores the scaler
 * and fires the InitSet callback once. FadeIn then waits briefly and plays the scale and alpha
 * tweens, and enables the OK button when the scale tween ends. Pressing OK animates the button,
 * fades the panel out, destroys it and raises onCloseFinished.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using CodeStage.AntiCheat.ObscuredTypes;


public class GUIDailyAnnouncePanel : GUIBaseFadePanel
{
    public TweenScale mainScaler;
    public TweenAlpha mainAlpher;
    public GUIScaleValue mainScaleVal;
    public GUIAlphaValue mainAlphaVal;

    public UITable mTable;  // main table on scroll view panel
    UIScrollView mScrollView;

    public GUIOnMouse2dArea btnOk;
    TweenScale btnOkScaler;

    public GameObject imageContentBlogPrefab;
    GUIDailyAnnounceImageContentBlog[] contentBlogs;

    /// <summary>
    /// Number of consecutive frames AdjustAfterLoaded repositions the table after an image loads;
    /// zero or less means no repositioning.
    /// </summary>
    public int repositionFrameCount = 3;

    /// <summary>
    /// True while the scroll view has vertical momentum. The OK button handlers ignore input then,
    /// so lifting a finger after a scroll does not count as a tap.
    /// </summary>
    bool isDragingScroll = false;

    Action onSettingFinished;

    // After Datamanager init complete  
    public void InitSet(Action _setFinished)
    {
        // Invoked once from OnTableRepositionFinished after the first layout, then cleared.
        onSettingFinished = _setFinished;
        transform.gameObject.SetActive(false);
        SetValueOnStart();
    }

    void Update()
    {
        if (mScrollView != null)
        {
            // Any non-zero vertical momentum, in either direction, counts as dragging.
            if (Mathf.Abs(mScrollView.currentMomentum.y) > 0f)
            {
                isDragingScroll = true;
            }
            else
            {
                isDragingScroll = false;
            }
        }
    }

    public void FadeIn()
    {
        // WaitForDataStreaming waits 0.135 s and then calls the protected FadeIn(string) overload.
        StartCoroutine(WaitForDataStreaming(0.135f));
    }
    protected override string FadeIn(string _msg)
    {     
        // Only starts the opening tweens; the message is returned unchanged.
        PlayOnTween(true);

        return _msg;
    }

    public void FadeOut()
    {
        // Input is blocked first so OK cannot fire again during the closing tweens. The panel is
        // destroyed in OnCloseFinished when the scale tween ends.
        AllowClick(false);
        PlayOnTween(false);
        if (headTitle != null)
        {
            Destroy(headTitle.gameObject);
        }
    }

    /// <summary>
    /// This and OnMainmapButtonClick are overridden with empty bodies, so this panel takes no
    /// action for those buttons.
    /// </summary>
    protected override void OnHeadDiscButtonClick()
    {
    }

    protected override void OnMainmapButtonClick()
    {
    }

    public override void AllowClick(bool _isAllow)
    {
        // Unity's overloaded == reports a destroyed component as null, so a call that arrives
        // after Destroy returns here instead of touching btnOk.
        if (this == null)
        {
            return;
        }
        btnOk.AllowClick(_isAllow);
    }

    protected override void SetValueOnStart()
    {
        myManager = GUIServiceBackgroundManager.Instance;

        mySound = GUIMainSound.Instance;

        mTable.enabled = false;

        SetOkButton();

        // Parked at x 850 while the table is laid out; OnTableRepositionFinished moves it back to
        // the origin.
        mainScaler.transform.localPosition = new Vector3(850f, 0.0f, 0.0f);

        // The nearest UIScrollView above the table. Update, OnTableRepositionFinished and
        // FFPS_Finished all use it.
        mScrollView = NGUITools.FindInParents<UIScrollView>(mTable.gameObject);

        List<Announcement> anounce = DynamicSingleton<DataManager>.Instance.Announcements;

        Debug.Log("Announcements Data Count: " + anounce.Count);


        contentBlogs = new GUIDailyAnnounceImageContentBlog[anounce.Count];

        for (int k = 0; k < contentBlogs.Length; k++)
        {
            contentBlogs[k] = FunctionBeta.CreatePrefab<GUIDailyAnnounceImageContentBlog>(imageContentBlogPrefab, mTable.transform);
            contentBlogs[k].name = (k + 1) + "_Announcement Content Blog";
            contentBlogs[k].SetValueOnAnnouncementBlog(anounce[k], mTable);
            // Each loaded image starts its own relayout coroutine, so several images arriving
            // close together run overlapping coroutines.
            contentBlogs[k].onLoadImageFinished = () =>
            {
                StartCoroutine(AdjustAfterLoaded());
            };

            // The last blog hides its gold bar and all the others show it. With three
            // announcements, blogs 0 and 1 show it and blog 2 hides it.
            if (k >= contentBlogs.Length - 1)
            {
                contentBlogs[k].CloseGoldBar();
            }
            else
            {
                contentBlogs[k].ShowGoldBar();
            }
        }

        // Reduce GPU on start
        var contentPanelWidget = mainAlpher.GetComponent<UIRect>();
        contentPanelWidget.alpha = 0;

        transform.gameObject.SetActive(true);

        // Started only after the object is active again, since Unity cannot start a coroutine on
        // an inactive GameObject.
        StartCoroutine(AdjustAnchor());
    }

    IEnumerator AdjustAnchor()
    {
        // Two end-of-frame waits let the new blogs exist for two frames before the table measures
        // them.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        // The handler is set before Reposition so that this reposition's completion reaches
        // OnTableRepositionFinished.
        mTable.onReposition = OnTableRepositionFinished;
        mTable.repositionNow = true;
        mTable.Reposition();
    }

    protected override IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);

        FadeIn("daily reward (daily event)...03/06/58");
    }

    // Return Texture2D for gui block image callback  
    void AnnouncementImageLoader(string _url, Action<Texture2D> _callback)
    {
        Debug.Log("request announcement url: " + _url);
        DynamicSingleton<DataManager>.Instance.GetImage(_url, (string error, Texture2D texture) =>
        {
            if (error == null)
            {
                _callback(texture);

                mTable.repositionNow = true;
                mTable.Reposition();
            }
            else
            {
                _callback(null);
            }
        });
    }

    void OnTableRepositionFinished()
    {
        mScrollView.ResetPosition();

        // Puts the scaler at mainScaleVal.start, the value the fade-in tween starts from, so the
        // opening begins without a jump.
        mainScaler.transform.localScale = mainScaleVal.start;
        mainScaler.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);

        if(onSettingFinished != null)
        {
            onSettingFinished();
            // Both are cleared inside the check, so later repositions neither rerun this handler
            // nor call the setup callback a second time.
            mTable.onReposition = null;
            onSettingFinished = null;
        }

        Debug.Log("On Reward Table Reposition!!");
    }

    //GUIOnMouse2dArea set minmap button events here
    void SetOkButton()
    {
        var btnOkWidget = btnOk.GetComponent<UIWidget>();

        // Pressing inside tints the button gray, and pressing outside or releasing restores white.
        // Only a release inside the area clicks. All four handlers do nothing while the list is
        // scrolling.
        btnOk.onMouseDownInArea = delegate()
        {
            if (isDragingScroll == false)
            {
                btnOkWidget.color = Color.gray;                
            }
        };

        btnOk.onMouseDownOutSideArea = delegate()
        {
            if (isDragingScroll == false)
            {
                btnOkWidget.color = Color.white;
            }
        };

        btnOk.onMouseUp = delegate()
        {
            if (isDragingScroll == false)
            {                
                btnOkWidget.color = Color.white;
            }
        };

        btnOk.onMouseUpInArea = delegate()
        {
            if (isDragingScroll == false)
            {
                OnOKButtonClick();
            }
        };
    }

    protected override void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            // Only the scale tween carries a completion callback; the alpha tween runs alongside
            // it without one.
            PlayMainScaleOnTween(true, OnStartFinished);
            PlayMainAlphaOnTween(true);
        }
        else
        {
            PlayMainScaleOnTween(false, OnCloseFinished);
            PlayMainAlphaOnTween(false);
        }
    }

    #region ----------------- Play Scale & Alph manualy Tweenners ----------------
    void PlayMainScaleOnTween(bool _isFadeIn, Action _callback = null)
    {
        // Clearing the old finish handlers first stops the previous direction's callback, such as
        // OnStartFinished, from also firing when this tween ends.
        if (mainScaler.onFinished.Count > 0)
        {
            mainScaler.onFinished.Clear();
        }

        EventDelegate.Callback finisedCallback = () =>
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
            // Fade-in grows from mainScaleVal.start to unit scale and fade-out shrinks from unit
            // scale to mainScaleVal.end. ResetToBeginning restarts the tween from its from value,
            // keeping its delay.
            mainScaler.from = mainScaleVal.start;
            mainScaler.to = new Vector3(1.0f, 1.0f, 1.0f);
            mainScaler.ResetToBeginning();
        }
        else
        {
            mainScaler.enabled = true;
            mainScaler.duration = mainScaleVal.durationOut;
            mainScaler.delay = mainScaleVal.delayOut;
            mainScaler.animationCurve = mainScaleVal.curveOut;
            mainScaler.from = new Vector3(1.0f, 1.0f, 1.0f);
            mainScaler.to = mainScaleVal.end;
            mainScaler.ResetToBeginning();
        }

        mainScaler.AddOnFinished(finisedCallback);
    }

    void PlayMainAlphaOnTween(bool _isFadeIn, Action _callback = null)
    {
        if (mainAlpher.onFinished.Count > 0)
        {
            mainAlpher.onFinished.Clear();
        }

        EventDelegate.Callback finisedCallback = () =>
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
            // Alpha runs from mainAlphaVal.start to fully opaque on fade-in, and from opaque to
            // mainAlphaVal.end on fade-out.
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

        mainAlpher.AddOnFinished(finisedCallback);
    }
    #endregion

    //To after finished  
    protected override void OnStartFinished()
    {        
        StartCoroutine(FFPS_Finished());
    }

    protected override IEnumerator FFPS_Finished()
    {
        // Waits for the end of the frame in which the tween finished, then refreshes the
        // scrollbars, enables OK and raises onStartFinished.
        yield return new WaitForEndOfFrame();

        mScrollView.UpdateScrollbars(true);

        AllowClick(true);

        if (onStartFinished != null)
        {
            onStartFinished();
        }        
    }

    IEnumerator AdjustAfterLoaded()
    {
        // Repositions once per frame for repositionFrameCount frames; with the default of 3,
        // Reposition runs on three consecutive frames.
        int mCount = repositionFrameCount;
        while (mCount > 0)
        {
            mTable.repositionNow = true;
            mTable.Reposition();
            mCount--;

            yield return null;
        }
    }

    protected override void OnCloseFinished()
    {
        if (onInsideCloseFinished != null)
        {
            onInsideCloseFinished();
        }

        // Unity delays Destroy to the end of the frame, so onCloseFinished still runs. The daily
        // box panel sets it to open the reward step.
        Destroy(gameObject);

        if (onCloseFinished != null)
        {
            onCloseFinished();
        }
    }

    void OnOKButtonClick()
    {
        // Disabled before the button animation plays, so repeated taps cannot start a second
        // fade-out.
        AllowClick(false);

        mySound.OkPlaySound(true);

        PlayOKButtonScaleOnTween(() =>
        {
            FadeOut();
        });
    }

    void PlayOKButtonScaleOnTween(Action _callback = null)
    {
        // The button's TweenScale is looked up on first use and cached.
        if (btnOkScaler == null)
        {
            btnOkScaler = btnOk.GetComponent<TweenScale>();
        }

        if (btnOkScaler.onFinished.Count > 0)
        {
            btnOkScaler.onFinished.Clear();
        }

        EventDelegate.Callback finisedCallback = () =>
        {
            if (_callback != null)
                _callback();
        };        

        btnOkScaler.enabled = true;
        // Replays the button's TweenScale with its own configured values; FadeOut starts when it
        // finishes.
        btnOkScaler.ResetToBeginning();

        btnOkScaler.AddOnFinished(finisedCallback);
    }


}
