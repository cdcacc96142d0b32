/*
 * A centred dialogue box that fades and scales in and out. Each call reconfigures the single
 * TweenAlpha from GUIAlphaValue's in or out settings and restarts it. On the way in it fades from
 * start to 1, and on the way out from 1 to end. TweenScale 0 or 1 on the "TextBoxCenterScale"
 * child plays alongside and signals completion.
 */
using UnityEngine;

public class TextBoxCenter : BaseMonoBehaviour
{
    public GUIAlphaValue mainAlphaVal;
    public TweenAlpha alpha;
    public UILabel characterName;
    public UILabel conversation;
    public UIAnchor anchor;
    private TweenScale[] tweenScales;

    void Awake()
    {
        tweenScales = transform.FindChild("TextBoxCenterScale").GetComponents<TweenScale>();
        gameObject.SetActive(false);
    }

    public System.Action OnStartFinished;
    public System.Action OnCloseFinished;

    public void FadeIn()
    {
        if (!gameObject.activeSelf)
            gameObject.SetActive(true);

        // One alpha tween serves both directions, so duration, delay, curve and range are all
        // rewritten on each call.
        alpha.duration = mainAlphaVal.durationIn;
        alpha.delay = mainAlphaVal.delayIn;
        alpha.animationCurve = mainAlphaVal.curveIn;
        alpha.from = mainAlphaVal.start;
        alpha.to = 1;
        alpha.enabled = true;
        // Resetting restarts the fade from the new from value even if a previous fade was mid-way.
        alpha.ResetToBeginning();

        tweenScales[0].PlayForward();
        // Completion follows the scale tween rather than the alpha tween, so with a longer alpha
        // duration or delay the callback can fire before the fade ends.
        tweenScales[0].SetOnFinished(delegate ()
        {
            if (OnStartFinished != null)
                OnStartFinished();
        });
    }

    public void FadeOut()
    {

        // Fade-out uses the out settings and runs from fully opaque down to mainAlphaVal.end.
        alpha.duration = mainAlphaVal.durationOut;
        alpha.delay = mainAlphaVal.delayOut;
        alpha.animationCurve = mainAlphaVal.curveOut;
        alpha.from = 1;
        alpha.to = mainAlphaVal.end;
        alpha.enabled = true;
        alpha.ResetToBeginning();

        tweenScales[1].PlayForward();
        tweenScales[1].SetOnFinished(delegate ()
        {
            if (OnCloseFinished != null)
                OnCloseFinished();
            // The box deactivates only after OnCloseFinished has run.
            gameObject.SetActive(false);
        });
    }
}
