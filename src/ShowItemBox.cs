/*
 * Animates an item popup that shows a sprite, a name and a quantity, with an optional backdrop
 * that can fade on its own. Before each play, durations, delays, curves and endpoints are copied
 * from GUIAlphaValue settings into shared TweenAlpha components, so one tween serves both
 * directions. The object hides itself in Awake and becomes active again in FadeIn. When the
 * closing scale tween finishes, its callback deactivates the object and rewinds both scale tweens
 * for the next open.
 */
using UnityEngine;
using System;

public class ShowItemBox : MonoBehaviour {

    public GUIAlphaValue mainAlphaVal;
    public GUIAlphaValue backDropAlphaVal;
    public TweenAlpha alpha;
    public TweenAlpha backDropAlpha;
    public GameObject backDrop;

    public UI2DSprite itemSprite;
    public UILabel itemName;
    public UILabel itemQuantity;
    public UIAnchor anchor;
    
    /// <summary>
    /// Index 0 is played on open and index 1 on close, in the order that GetComponents returns them
    /// from ShowItemPanel, so that child needs at least two TweenScale components.
    /// </summary>
    TweenScale[] tweenScales;

    /// <summary>
    /// An event that will invoke when the opening animation is finished.
    /// </summary>
    public Action OnStartFinished;
    /// <summary>
    /// An event that will invoke when the closing animation is finished.
    /// </summary>
    public Action OnCloseFinished;

    void Awake()
    {
        tweenScales = transform.FindChild("ShowItemPanel").GetComponents<TweenScale>();
        // The box stays hidden until FadeIn reactivates the object, which has to happen before its
        // tweens can run.
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Fades the box in.
    /// </summary>
    /// <param name="isShowBackDrop">If set to <c>true</c> it will show backdrop.</param>
    public void FadeIn(bool isShowBackDrop)
    {
        if (!gameObject.activeSelf) gameObject.SetActive(true);

        if (isShowBackDrop)
        {
            backDrop.SetActive(true);
            backDropAlpha.enabled = true;
            
            backDropAlpha.duration = backDropAlphaVal.durationIn;
            backDropAlpha.delay = backDropAlphaVal.delayIn;
            backDropAlpha.animationCurve = backDropAlphaVal.curveIn;
            
            backDropAlpha.from = backDropAlphaVal.start;
            backDropAlpha.to = backDropAlphaVal.end;

            backDropAlpha.ResetToBeginning();
        }

        alpha.duration = mainAlphaVal.durationIn;
        alpha.delay = mainAlphaVal.delayIn;
        alpha.animationCurve = mainAlphaVal.curveIn;

        alpha.from = mainAlphaVal.start;
        // The main fade always ends fully opaque, whereas the backdrop ends at its configured end
        // value.
        alpha.to = 1;
        alpha.enabled = true;
        
        alpha.ResetToBeginning();
        tweenScales[0].PlayForward();
            
        // The lambda reads OnStartFinished only when the tween ends, so a handler assigned after
        // FadeIn is called still fires.
        tweenScales[0].SetOnFinished(() => {
            if (OnStartFinished != null)
                OnStartFinished();
        });
    }

    /// <summary>
    /// Fade in the only backdrop.
    /// </summary>
    public void BackDropFadeIn()
    {
        backDrop.SetActive(true);
        backDropAlpha.enabled = true;
        
        backDropAlpha.duration = backDropAlphaVal.durationIn;
        backDropAlpha.delay = backDropAlphaVal.delayIn;
        backDropAlpha.animationCurve = backDropAlphaVal.curveIn;
        
        backDropAlpha.from = backDropAlphaVal.start;
        backDropAlpha.to = backDropAlphaVal.end;
        
        backDropAlpha.ResetToBeginning();
    }

    /// <summary>
    /// Fade out only the backdrop
    /// </summary>
    public void BackDropFadeOut()
    {
        // Skips the fade when the backdrop is not active, so no tween is started on an inactive
        // object.
        if (backDrop.activeSelf)
        {
            backDropAlpha.enabled = true;

            backDropAlpha.duration = backDropAlphaVal.durationOut;
            backDropAlpha.delay = backDropAlphaVal.delayOut;
            backDropAlpha.animationCurve = backDropAlphaVal.curveOut;

            // From and to are swapped relative to the fade-in, so the backdrop returns to its
            // start value.
            backDropAlpha.from = backDropAlphaVal.end;
            backDropAlpha.to = backDropAlphaVal.start;

            backDropAlpha.ResetToBeginning();
        }
    }

    /// <summary>
    /// Fades the box out.
    /// </summary>
    /// <param name="isBackDropFade">isBackDropFade if backdrop is faded.</param>
    public void FadeOut(bool isBackDropFade)
    {
        if (isBackDropFade && backDrop.activeSelf)
        {
            backDropAlpha.enabled = true;

            backDropAlpha.duration = backDropAlphaVal.durationOut;
            backDropAlpha.delay = backDropAlphaVal.delayOut;
            backDropAlpha.animationCurve = backDropAlphaVal.curveOut;

            backDropAlpha.from = backDropAlphaVal.end;
            backDropAlpha.to = backDropAlphaVal.start;

            backDropAlpha.ResetToBeginning();
        }

        alpha.duration = mainAlphaVal.durationOut;
        alpha.delay = mainAlphaVal.delayOut;
        alpha.animationCurve = mainAlphaVal.curveOut;

        // Fades from fully opaque to the configured end value, mirroring FadeIn, which stops at 1.
        alpha.from = 1;
        alpha.to = mainAlphaVal.end;
        alpha.enabled = true;
        alpha.ResetToBeginning();
        tweenScales[1].PlayForward();

        tweenScales[1].SetOnFinished(() =>
        {
            if (OnCloseFinished != null)
                OnCloseFinished();
            // Deactivating the object hides the box only after subscribers have run. Rewinding
            // both scale tweens restores the starting scale so that the next FadeIn plays from the
            // beginning.
            gameObject.SetActive(false);
            tweenScales[0].ResetToBeginning();
            tweenScales[1].ResetToBeginning();
        });
    }
}
