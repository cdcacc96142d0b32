/*
 * Drives the store shortcut icon. A position tween slides it in and out, a press-scale component
 * and sprite tints give button feedback, and Animation components swing the chains and the symbol.
 * FadeIn must run first: it caches the scale component, copies its settings and wires the mouse
 * handlers before sliding in. When the slide-in ends, the notification dot is updated and
 * onStartFinished is raised. A release inside the area starts the scale component's click and
 * hands it the onClicked invocation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIStoreMainShortcutIcon : MonoBehaviour
{
    public GUIMainShortcutIcons.IconType iconType = GUIMainShortcutIcons.IconType.Store;

    public TweenPosition iconMove;
    public GUIMoveValue iconVal;

    public Animation symbolAnimer;
    public Animation[] chainAnimers;

    public GameObject notificationDot;
    public UISprite[] iconSprites;
    public UILabel nameLabel;

    public GUIOnMouse2dArea btnOnMouse;

    public GUITransformScaleMouseActiveValue scaleVal;  // On Button Scale
    GUITransformScaleOnMouseActive scaleActive;

    public float swingDuration = 1f;
    public float swingDelay = 0.3f;

    //set value
    public void FadeIn()
    {
        // GUITransformScaleOnMouseActive is looked up on the first FadeIn and reused afterwards.
        if (scaleActive == null)
        {
            scaleActive = GetComponent<GUITransformScaleOnMouseActive>();
        }

        // Copied on every FadeIn, so changes to scaleVal take effect the next time the icon fades
        // in.
        SetScaleValue();

        SetOn2dMouse();
        // Stops any running swing so the icon slides in at rest; PlaySwing starts it again.
        StopSwing();
        PlayOnTween(true);
    }

    void SetScaleValue()
    {
        scaleActive.pressScale = scaleVal.pressScale;
        scaleActive.pressDuration = scaleVal.pressDuration;
        scaleActive.pressCurve = scaleVal.pressCurve;
        scaleActive.pressDelay = scaleVal.pressDelay;

        scaleActive.releaseScale = scaleVal.releaseScale;
        scaleActive.releaseDuration = scaleVal.releaseDuration;
        scaleActive.releaseCurve = scaleVal.releaseCurve;
        scaleActive.releaseDelay = scaleVal.releaseDelay;
    }

    public void FadeOut()
    {
        PlayOnTween(false);
    }

    void PlayOnTween(bool _isFadeIn)
    {
        PlayIconMove(_isFadeIn);
    }


    void PlayIconMove(bool _isFadeIn)
    {
        // clrear before fade finished   
        if (iconMove.onFinished.Count > 0)
        {
            // Without clearing, the slide-in's OnStartFinished and the slide-out's OnEndFinished
            // would pile up on the same tween.
            iconMove.onFinished.Clear();
        }

        EventDelegate.Callback finisedCallback;

        if (_isFadeIn)
        {
            iconMove.enabled = true;
            iconMove.duration = iconVal.durationIn;
            iconMove.delay = iconVal.delayIn;
            iconMove.animationCurve = iconVal.curveIn;
            // Slide-in runs from iconVal.start to iconVal.end, and slide-out reverses the same two
            // points, so the icon ends where it began.
            iconMove.from = iconVal.start;
            iconMove.to = iconVal.end;
            iconMove.ResetToBeginning();

            finisedCallback = OnStartFinished;
        }
        else
        {
            iconMove.enabled = true;
            iconMove.duration = iconVal.durationOut;
            iconMove.delay = iconVal.delayOut;
            iconMove.animationCurve = iconVal.curveOut;
            iconMove.from = iconVal.end;
            iconMove.to = iconVal.start;
            iconMove.ResetToBeginning();

            finisedCallback = OnEndFinished;
        }

        iconMove.AddOnFinished(finisedCallback);
    }

    // ------------ Set On GUIMouse Method ------------ //   
    // Set the functions located in the 2D mouse area
    void SetOn2dMouse()
    {
        // Pressing inside clears the releasing flag and grays the icon. Pressing outside clears
        // the pressing flag and restores the colours. Lifting inside restores the colours and
        // clicks.
        btnOnMouse.onMouseDownInArea = () =>
        {
            scaleActive.IsMouseReleasing = false;
            OnItemPress();
        };

        btnOnMouse.onMouseDownOutSideArea = () =>
        {
            scaleActive.IsMousePressing = false;
            OnItemRelease();
        };

        btnOnMouse.onMouseUpInArea = () =>
        {
            DropItem(false);
            OnItemClick();
        };
    }

    public void AllowClick(bool _isAllow)
    {
        btnOnMouse.AllowClick(_isAllow);
    }

    void OnItemPress()
    {
        // Tints only when the scale component is not already flagged as pressing, so repeated
        // press events do not repeat the tint.
        if (scaleActive.IsMousePressing == false)
        {
            DropItem(true);
        }

        scaleActive.OnGUIMousePress();
    }

    void OnItemRelease()
    {
        // Mirror of OnItemPress: colours are restored only when the component is not already
        // flagged as releasing.
        if (scaleActive.IsMouseReleasing == false)
        {
            DropItem(false);
        }

        scaleActive.OnGUIMouseRelease();
    }

    /// <summary>
    /// When true, every icon sprite and the name label's effect colour turn gray; when false, all
    /// turn back to white.
    /// </summary>
    public void DropItem(bool _isDroped)
    {
        if(_isDroped)
        {
            foreach(UISprite iconSprite in iconSprites)
            {
                iconSprite.color = Color.gray;
            }
            nameLabel.effectColor = Color.gray;
        }
        else
        {
            foreach (UISprite iconSprite in iconSprites)
            {
                iconSprite.color = Color.white;
            }
            nameLabel.effectColor = Color.white;
        }
    }


    void OnItemClick()
    {
        scaleActive.OnGUIMouseClick();

        Action act = () =>
        {
            if (onClicked != null)
                onClicked();
        };

        // Assigns rather than adds, replacing any earlier handler, so onClicked runs once each
        // time the scale component invokes this finish action.
        scaleActive.onFinished = act;
    }

    // ------------ End 2D Mouse Methods ------------ //

    // Execute data func after complete main shortcut icon fadein
    void OnStartFinished()
    {
        // The dot shows when the store countdown is zero or below, and hides while time remains.
        if (Singleton<GUIServiceBackgroundManager>.Instance.StoreCountTime <= 0)
        {
            notificationDot.SetActive(true);
        }
        else
        {
            notificationDot.SetActive(false);
        }
        
        if (onStartFinished != null)
        {
            onStartFinished();
        }
    }

    void OnEndFinished()
    {
        if (onEndFinished != null)
        {
            onEndFinished();
        }
    }

    //------------------START--SWING METHOD----------------------//
    void PlaySwingOnTweenners()
    {
        foreach (Animation chainAnimer in chainAnimers)
        {                  
            chainAnimer.Play();
        }

        symbolAnimer.Play();
    }

    public void PlaySwing()
    {
        // Waits swingDelay seconds, 0.3 by default, then plays every chain animation and the
        // symbol animation.
        StartCoroutine(WaitForSwingDelay());
    }

    public void StopSwing()
    {
        foreach (Animation chainAnimer in chainAnimers)
        {
            chainAnimer.Stop();
        }

        symbolAnimer.Stop();
    }

    IEnumerator WaitForSwingDelay()
    {
        yield return new WaitForSeconds(swingDelay);

        PlaySwingOnTweenners();
    }
    //------------------END--SWING METHOD----------------------//

    public void ResetToBegin()
    {
        // Jumps straight to the slide-in start point, with no tween and no callbacks.
        iconMove.transform.localPosition = iconVal.start;
    }
    //------------------------------------ global value------------------------------------//
    public Action onClicked;
    public Action onStartFinished;
    public Action onEndFinished;
}
