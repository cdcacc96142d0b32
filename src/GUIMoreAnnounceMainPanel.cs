/*
 * Shows the announcement screen as a chain. It fades the background in, shows the daily
 * announcement panel if the data manager has announcements, then the event panel if any league,
 * daily, season or one-time event exists, then returns to the more menu. Each child panel's close
 * callback starts the next link. If at least one panel was shown, the screen fades out at once;
 * otherwise a no-announcement box scales in and a background click closes it. Closing fades the
 * background, shrinks the box if it is fully shown, runs the close callbacks and destroys the
 * object.
 */
using System;
using UnityEngine;

public class GUIMoreAnnounceMainPanel : MonoBehaviour
{
    public Transform widgetPanels;
    public TweenAlpha fadeBgAlpher;
    public TweenScale noAnnounceScaler;
    public GUIAlphaValue fadeBgAlphaVal;
    public GUIScaleValue noAnnounceScaleVal;
    public GUIOnButtonItemSelected btnBackground;
    public GameObject announcePanelPrefab;
    public GameObject eventPanelPrefab;

    public System.Action onStartFinished;
    public System.Action onCloseFinished;
    private System.Action onInsideCloseFinished;
    /// <summary>
    /// Number of child panels opened. Zero means the no-announcement box is shown instead of
    /// closing straight away.
    /// </summary>
    private int mDisplayCount;

    #region Method
    public void FadeIn()
    {
        SetValueOnStart();
    }

    public void FadeOut()
    {
        AllowClick(false);
        PlayOnTween(false);
    }

    public void AllowClick(bool _isAllow)
    {
        if (this == null)
            return;

        btnBackground.AllowClick(_isAllow);
    }

    private void SetValueOnStart()
    {
        // Starting values for both tweens. The no-announcement box stays at zero scale unless no
        // panel is shown.
        noAnnounceScaler.transform.localScale = Vector3.zero;
        fadeBgAlpher.GetComponent<UIRect>().alpha = 0f;

        base.transform.gameObject.SetActive(true);

        PlayOnTween(true);
        // Starts right after the background fade begins, not after it ends, so the chain overlaps
        // the fade.
        OpenAnnouncePanel();
    }

    private void OpenAnnouncePanel()
    {
        if (DynamicSingleton<DataManager>.Instance.HaveAnnouncements)
        {
            mDisplayCount++;

            GUIDailyAnnouncePanel announce = FunctionBeta.CreatePrefab<GUIDailyAnnouncePanel>(announcePanelPrefab, widgetPanels);
            NGUITools.SetLayer(announce.gameObject, gameObject.layer);
            announce.onCloseFinished = OpenEventPanel;

            // FadeIn is handed to InitSet as a callback, so the panel appears only when its setup
            // calls back.
            announce.InitSet(delegate { announce.FadeIn(); });
        }
        else
        {
            OpenEventPanel();
        }
    }

    private void OpenEventPanel()
    {
        string hasLeagueInfo = DynamicSingleton<DataManager>.Instance.League != null ? "Has League" : "Not Have League";
        Debug.Log("in coming event panel : " + hasLeagueInfo);

        DataManager lastData = DynamicSingleton<DataManager>.Instance;

        // Null or empty collections count as having no events, and any single source is enough to
        // show the panel.
        if (lastData.League != null || lastData.DailyEvent != null || (lastData.SeasonEvents != null && lastData.SeasonEvents.Count > 0) || (lastData.OneTimeEvents != null && lastData.OneTimeEvents.Count > 0))
        {
            mDisplayCount++;

            GUIDailyEventPanel eventPanel = FunctionBeta.CreatePrefab<GUIDailyEventPanel>(eventPanelPrefab, widgetPanels);
            NGUITools.SetLayer(eventPanel.gameObject, gameObject.layer);
            eventPanel.onCloseFinished = BackToMoreMenu;
            eventPanel.FadeIn();
        }
        else
        {
            BackToMoreMenu();
        }
    }

    /// <summary>
    /// When MoreMainPanel exists, a fresh main menu is created now, and its FadeBack is deferred
    /// until this screen's close finishes.
    /// </summary>
    private void BackToMoreMenu()
    {
        GUIMoreMainPanel newSingleton = Singleton<GUIServiceBackgroundManager>.Instance.MoreMainPanel;
        if (newSingleton != null)
        {
            GUIMoreMainMenuPanel mainMenu = newSingleton.CreateMainmenuPanel();
            onInsideCloseFinished = delegate { mainMenu.FadeBack(); };
        }

        if (mDisplayCount > 0)
        {
            FadeOut();
        }
        else
        {
            PlayNoAnnounceScaleOnTween(true, delegate
            {
                // Background clicks stay off until the box has finished scaling in.
                btnBackground.onClick = OnBackgroundButtonClick;
                AllowClick(true);
            });
        }
    }

    private void OnBackgroundButtonClick()
    {
        // Cancels the sound through GUIMainSound before closing.
        Singleton<GUIMainSound>.Instance.CancelPlaySound(true);
        FadeOut();
    }

    private void PlayOnTween(bool _isFadeIn)
    {
        if (_isFadeIn)
        {
            PlayBgAlphaOnTween(true, OnStartFinished);
        }
        else
        {
            PlayBgAlphaOnTween(false, OnCloseFinished);

            // Shrinks the box only when it is fully shown, with y scale at least 1; otherwise it
            // stays at its current scale.
            if (noAnnounceScaler.transform.localScale.y >= 1f)
                PlayNoAnnounceScaleOnTween(false);
        }
    }

    private void PlayBgAlphaOnTween(bool _isFadeIn, System.Action _callback = null)
    {
        // Clearing old listeners keeps fade-in and fade-out callbacks from stacking. The wrapper
        // tolerates a null _callback.
        if (fadeBgAlpher.onFinished.Count > 0)
            fadeBgAlpher.onFinished.Clear();

        EventDelegate.Callback callback_onFinished = delegate
        {
            if (_callback != null)
                _callback();
        };

        if (_isFadeIn)
        {
            fadeBgAlpher.enabled = true;
            fadeBgAlpher.duration = fadeBgAlphaVal.durationIn;
            fadeBgAlpher.delay = fadeBgAlphaVal.delayIn;
            fadeBgAlpher.animationCurve = fadeBgAlphaVal.curveIn;
            fadeBgAlpher.from = fadeBgAlphaVal.start;
            fadeBgAlpher.to = 1f;

            fadeBgAlpher.ResetToBeginning();
        }
        else
        {
            fadeBgAlpher.enabled = true;
            fadeBgAlpher.duration = fadeBgAlphaVal.durationOut;
            fadeBgAlpher.delay = fadeBgAlphaVal.delayOut;
            fadeBgAlpher.animationCurve = fadeBgAlphaVal.curveOut;
            fadeBgAlpher.from = 1f;
            fadeBgAlpher.to = fadeBgAlphaVal.end;

            fadeBgAlpher.ResetToBeginning();
        }

        fadeBgAlpher.AddOnFinished(callback_onFinished);
    }

    private void PlayNoAnnounceScaleOnTween(bool _isFadeIn, System.Action _callback = null)
    {
        // Same listener clearing as the background fade, so a shrink can't fire the scale-in's
        // callback.
        if (noAnnounceScaler.onFinished.Count > 0)
            noAnnounceScaler.onFinished.Clear();

        EventDelegate.Callback callback_onFinished = delegate
        {
            if (_callback != null)
                _callback();
        };

        if (_isFadeIn)
        {
            noAnnounceScaler.enabled = true;
            noAnnounceScaler.duration = noAnnounceScaleVal.durationIn;
            noAnnounceScaler.delay = noAnnounceScaleVal.delayIn;
            noAnnounceScaler.animationCurve = noAnnounceScaleVal.curveIn;
            noAnnounceScaler.from = noAnnounceScaleVal.start;
            noAnnounceScaler.to = Vector3.one;

            noAnnounceScaler.ResetToBeginning();
        }
        else
        {
            noAnnounceScaler.enabled = true;
            noAnnounceScaler.duration = noAnnounceScaleVal.durationOut;
            noAnnounceScaler.delay = noAnnounceScaleVal.delayOut;
            noAnnounceScaler.animationCurve = noAnnounceScaleVal.curveOut;
            noAnnounceScaler.from = Vector3.one;
            noAnnounceScaler.to = noAnnounceScaleVal.end;
        
            noAnnounceScaler.ResetToBeginning();
        }

        noAnnounceScaler.AddOnFinished(callback_onFinished);
    }

    private void OnStartFinished()
    {
        if (onStartFinished != null)
            onStartFinished();
    }

    /// <summary>
    /// The inner callback runs before Destroy and the external one after it. Unity defers Destroy
    /// to the end of the frame, so this method still completes.
    /// </summary>
    public void OnCloseFinished()
    {
        if (onInsideCloseFinished != null)
            onInsideCloseFinished();

        Destroy(base.gameObject);

        if (onCloseFinished != null)
            onCloseFinished();
    }
    #endregion
}
