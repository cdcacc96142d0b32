using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The loading box shown while a request runs. It fades in, stays for the given time (float.MaxValue
/// keeps it until FadeOut) and destroys itself once faded out.
/// </summary>
public class GUIEvolutionLoading : MonoBehaviour
{
    public TweenAlpha mainAlpha;
    public GUIAlphaValue alphaVal = new GUIAlphaValue();
    /// <summary>
    /// The evolution effect, shown only when FadeIn is asked for it.
    /// </summary>
    public GameObject effectPanel;

    /// <summary>
    /// Raised once the box has faded in.
    /// </summary>
    public Action onInit;

    private Action onClosed;
    private bool isFadeOut;

    /// <summary>
    /// Shows the box for _duration seconds; _callback runs when it has closed.
    /// </summary>
    public void FadeIn(float _duration = float.MaxValue, bool _isShowEffect = false, Action _callback = null)
    {
        onClosed = _callback;
        isFadeOut = false;

        if (effectPanel != null)
            effectPanel.SetActive(_isShowEffect);

        gameObject.SetActive(true);

        PlayAlphaOnTween(true, delegate
        {
            if (onInit != null)
                onInit();

            if (_duration < float.MaxValue && !isFadeOut)
                StartCoroutine(WaitForClose(_duration));
        });
    }

    public void FadeOut()
    {
        // A box closes once, even when both its timer and its caller ask.
        if (this == null || isFadeOut)
            return;

        isFadeOut = true;
        PlayAlphaOnTween(false, OnCloseFinished);
    }

    private IEnumerator WaitForClose(float _time)
    {
        yield return new WaitForSeconds(_time);
        FadeOut();
    }

    private void OnCloseFinished()
    {
        if (onClosed != null)
            onClosed();

        Destroy(gameObject);
    }

    private void PlayAlphaOnTween(bool _isFadeIn, Action _callback)
    {
        if (mainAlpha.onFinished.Count > 0)
            mainAlpha.onFinished.Clear();

        EventDelegate.Callback callback = delegate { _callback(); };

        mainAlpha.enabled = true;
        mainAlpha.duration = _isFadeIn ? alphaVal.durationIn : alphaVal.durationOut;
        mainAlpha.delay = _isFadeIn ? alphaVal.delayIn : alphaVal.delayOut;
        mainAlpha.animationCurve = _isFadeIn ? alphaVal.curveIn : alphaVal.curveOut;
        mainAlpha.from = _isFadeIn ? alphaVal.start : alphaVal.end;
        mainAlpha.to = _isFadeIn ? alphaVal.end : alphaVal.start;
        mainAlpha.ResetToBeginning();
        mainAlpha.AddOnFinished(callback);
    }
}
