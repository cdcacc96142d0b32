/*
 * Abstract base for panels that fade in and out. Subclasses supply the fade, button handlers,
 * click gating and finish hooks, while SetValueOnStart pulls the shared head disc and mainmap
 * buttons, a title bar and the sound manager from singletons. The tween hooks here do nothing
 * until a subclass overrides them.
 */
using System;
using UnityEngine;
using System.Collections;

public abstract class GUIBaseFadePanel : MonoBehaviour 
{
    protected GUIServiceBackgroundManager myManager;
    protected GUIHeadDiscEvent btnHeadDisc;
    protected GUIHeadTitleBarMainPanel headTitle;
    protected GUIOnBackToMainmap btnMainmap;
    protected GUIMainSound mySound;

    public Action onStartFinished;
    public Action onCloseFinished;
    protected Action onInsideCloseFinished;

    protected abstract string FadeIn (string _msg);
    protected abstract void OnHeadDiscButtonClick ();
    protected abstract void OnMainmapButtonClick  ();
    public abstract void AllowClick(bool _isAllow);
    protected abstract void OnStartFinished ();
    protected abstract IEnumerator FFPS_Finished ();
    protected abstract void OnCloseFinished();

    /// <summary>
    /// Call this before touching myManager, btnHeadDisc, btnMainmap, headTitle or mySound, since
    /// they stay null until it runs; each call invokes CreateHeadTitlebar again.
    /// </summary>
    protected virtual void SetValueOnStart ()
    {
        myManager    = Singleton<GUIServiceBackgroundManager>.Instance;
        btnHeadDisc  = myManager.HeadDiscButton;
        btnMainmap   = myManager.MainmapButton;
        headTitle    = myManager.CreateHeadTitlebar();
        mySound      = Singleton<GUIMainSound>.Instance;
    }

    /// <summary>
    /// Default only waits _time seconds, and it pauses nothing unless run as a coroutine.
    /// </summary>
    protected virtual IEnumerator WaitForDataStreaming (float _time)
    {
        yield return new WaitForSeconds(_time);
    }

    /// <summary>
    /// Empty defaults, so a subclass overrides only the tweens it uses; callbacks passed to these
    /// base versions are never invoked.
    /// </summary>
    protected virtual void PlayOnTween (bool _isFadeIn) { return; }

    protected virtual void PlaySlotOnTween (bool _isFadeIn, Action _callback = null) { return; }
    protected virtual void PlaySlotOnTween (bool _isFadeIn, GUIDirection _direction, Action _callback = null) { return; }
    protected virtual void PlayScaleOnTween (bool _isFadeIn,  Action _callback = null) { return; }
    protected virtual void PlayScaleOnTween (bool _isFadeIn, GUIDirection _direction, Action _callback = null) { return; }
}
