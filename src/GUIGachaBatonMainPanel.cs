/*
 * Plays a staged box-opening animation for a chosen box type, then reports completion through the
 * inherited start-finished callbacks. FadeIn(BatonBoxModel) loads the box textures and spawns a
 * hidden particle effect. After a short coroutine delay it calls the string FadeIn override, which
 * starts PlayOnTween(true). Each later stage is started by a polling coroutine that waits until
 * the previous tween or particle system passes a set fraction of its run, so the stages overlap
 * instead of running strictly one after another. Update spins two rings once the rings flags are
 * set, and LateUpdate keeps the particle effect's render queue just above the top effect panel.
 */
using System;
using UnityEngine;
using System.Collections;

/// <summary>
/// เป็นการทำงานร่วมกับ TweenAlpha
/// </summary>
public class GUIGachaBatonMainPanel : GUIBaseFadePanel
{
    #region [ Inner Class ]

    /// <summary>
    /// Settings for the two rings that Update spins; speed is scaled by curve evaluated over
    /// normalized time, so with the default linear curve it climbs from zero to the full value over
    /// duration seconds.
    /// </summary>
    [Serializable]
    public class InnerRingRotateValue
    {
        public float ringInSpeed = -20.0f; //default -
        public float ringOutSpeed = 20.0f; //default +
        public AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
        public float duration = 7.0f;
    }

    /// <summary>
    /// Marked Serializable so the derived classes carry these fields into the
    /// inspector.
    /// </summary>
    [Serializable]
    public class InnerOneTweenValue
    {
        public float delay = 0.0f;
        public float duration = 1.0f;
        public AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));
    }

    /// <summary>
    /// Scale settings for boxScaler; SetValueOnStart also snaps the box to from before any tween
    /// runs, so from is the size shown while waiting.
    /// </summary>
    [Serializable]
    public class InnerBoxScaleValue : InnerOneTweenValue
    {
        public Vector3 from = new Vector3(0.0f, 0.0f, 0.0f);
        public Vector3 to = new Vector3(1.0f, 1.0f, 1.0f);
    }

    /// <summary>
    /// Alpha settings for the white box overlay, played once the box scale passes
    /// trueBoxOpenPercent; the defaults fade it from opaque to transparent.
    /// </summary>
    [Serializable]
    public class InnerBoxAlphaValue : InnerOneTweenValue
    {
        [Range(0.0f, 1.0f)]
        public float from = 1.0f;
        [Range(0.0f, 1.0f)]
        public float to = 0.0f;
    }

    /// <summary>
    /// Position settings for coverboxMover, played when the box scale tween finishes.
    /// </summary>
    [Serializable]
    public class InnerPositionValue : InnerOneTweenValue
    {
        public Vector3 from = new Vector3(0.0f, 0.0f, 0.0f);
        public Vector3 to = new Vector3(1.0f, 1.0f, 1.0f);
    }

    #endregion

    #region Field;

    /// <summary>
    /// Box type chosen in FadeIn; SetValueOnBoxType picks the textures from it.
    /// </summary>
    private BatonBoxModel box;

    public bool testPlayOnAwake = false; //default false
    public TweenAlpha blackBgAlpher;
    public TweenScale boxScaler;
    public TweenAlpha whiteBoxAlpher;
    public TweenPosition coverboxMover;
    /// <summary>
    /// Fraction of the black background tween at which the rings start and the particle effect is
    /// shown.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float effectOpenPercent = 0.7f;
    /// <summary>
    /// Fraction of the particle system's duration, measured by its elapsed time, at which the box
    /// scale tween starts.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float whiteBoxOpenPercent = 0.7f;
    /// <summary>
    /// Fraction of the box scale tween at which the white box fade starts.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float trueBoxOpenPercent = 0.7f;
    /// <summary>
    /// Fraction of the cover move tween at which OnStartFinished runs, so with a value below 1
    /// completion is reported before the cover stops moving.
    /// </summary>
    [Range(0.0f, 1.0f)]
    public float finalPercent = 0.55f;
    public InnerRingRotateValue ringsValue;
    public GUIAlphaValue blackBgAlphaVal;
    public InnerBoxScaleValue boxScaleVal;
    public InnerBoxAlphaValue whiteAlphaVal;
    public InnerPositionValue coverboxVal;
    public Transform ringOut;
    public Transform ringIn;
    public UITexture trueCoverBoxTexture;
    public UITexture trueBoxTexture;
    public UIPanel topEffectLayer;
    public GameObject openedEffectPrefab;

    /// <summary>
    /// Instance under topEffectLayer made by CreateEffect; it stays null with no prefab, and then
    /// PlayEffect does nothing and VerifyEffect completes at once.
    /// </summary>
    private ParticleSystem mOpenedEffect;

    private bool isPlay;
    private bool isPlayRingOut;
    private bool isPlayRingIn;

    /// <summary>
    /// Normalized ring time: it grows by deltaTime / duration each frame, so it reaches 1 after
    /// ringsValue.duration seconds.
    /// </summary>
    private float ringCountTime;

    /// <summary>
    /// Set by the first PlayEffect; from then on LateUpdate refreshes cacheRender every frame.
    /// </summary>
    private bool isUpdateEffectLayer = false;
    private FixedRenderQueueGUI cacheRender;


    #endregion

    private void Start()
    {
        // Lets the panel preview itself as an epic box without an outside caller.
        if (testPlayOnAwake)
        {
            FadeIn(BatonBoxModel.EPIC_BOX);
        }
    }

    private void Update()
    {
        if (isPlay)
        {
            ringCountTime += Time.deltaTime / ringsValue.duration;
            float evaluter = ringsValue.curve.Evaluate(ringCountTime);

            if (isPlayRingIn)
            {
                float speedIn = ringsValue.ringInSpeed * evaluter;
                // The angle applied this frame is speed times curve times (deltaTime + 1) squared:
                // with ringInSpeed -20, curve value 0.5 and deltaTime 0.02, speedIn is -10,
                // degreeIn -10.2 and the ring turns -10.404 degrees.
                float degreeIn = (Time.deltaTime + 1) * speedIn;
                ringIn.Rotate(new Vector3(0, 0, degreeIn) * (Time.deltaTime + 1));
            }
            if (isPlayRingOut)
            {
                float speedOut = ringsValue.ringOutSpeed * evaluter;
                float degreeOut = (Time.deltaTime + 1) * speedOut;
                ringOut.Rotate(new Vector3(0, 0, degreeOut) * (Time.deltaTime + 1));
            }
        }
    }

    /// <summary>
    /// Entry point for showing the panel; the animation itself starts later from the
    /// WaitForDataStreaming coroutine.
    /// </summary>
    public void FadeIn(BatonBoxModel _box)
    {
        box = _box;
        SetValueOnStart();
    }

    public void FadeOut()
    {
        AllowClick(false);

        PlayOnTween(false);
    }

    /// <summary>
    /// Called by WaitForDataStreaming after the delay; returns its message unchanged.
    /// </summary>
    protected override string FadeIn(string _msg)
    {
        PlayOnTween(true);
        return _msg;
    }

    protected override void OnHeadDiscButtonClick()
    {

    }

    protected override void OnMainmapButtonClick()
    {

    }

    public override void AllowClick(bool _isAllow)
    {
        if (this == null)
        {
            return;
        }
    }

    protected override void SetValueOnStart()
    {
        mySound = GUIMainSound.Instance;

        SetValueOnBoxType();

        // Shrinks the box to its starting scale now so it does not appear at full size during the
        // delay before the scale tween runs.
        boxScaler.transform.localScale = boxScaleVal.from;

        CreateEffect();

        // Activation has to come before StartCoroutine, because Unity cannot start a coroutine on
        // an inactive GameObject.
        transform.gameObject.SetActive(true);
        StartCoroutine(WaitForDataStreaming(0.135f));
    }

    protected override IEnumerator WaitForDataStreaming(float _time)
    {
        yield return new WaitForSeconds(_time);

        FadeIn("edit...20/08/58");
    }

    private void SetValueOnBoxType()
    {
        var resource = ResourcePathBeta.Instance;

        // EPIC_BOX uses the violet textures and any value without a case throws, so each box type
        // needs an entry here; Resources.Load cast with as gives null if the asset is missing or
        // is not a texture.
        switch (box)
        {
            case BatonBoxModel.COPPER_BOX:
                trueCoverBoxTexture.mainTexture = Resources.Load(resource.GH_BATON_COPPER_COVER_TEXTURE) as Texture2D;
                trueBoxTexture.mainTexture = Resources.Load(resource.GH_BATON_COPPER_BOX_TEXTURE) as Texture2D;
                break;
            case BatonBoxModel.SILVER_BOX:
                trueCoverBoxTexture.mainTexture = Resources.Load(resource.GH_BATON_SILVER_COVER_TEXTURE) as Texture2D;
                trueBoxTexture.mainTexture = Resources.Load(resource.GH_BATON_SILVER_BOX_TEXTURE) as Texture2D;
                break;
            case BatonBoxModel.GOLD_BOX:
                trueCoverBoxTexture.mainTexture = Resources.Load(resource.GH_BATON_GOLD_COVER_TEXTURE) as Texture2D;
                trueBoxTexture.mainTexture = Resources.Load(resource.GH_BATON_GOLD_BOX_TEXTURE) as Texture2D;
                break;
            case BatonBoxModel.EPIC_BOX:
                trueCoverBoxTexture.mainTexture = Resources.Load(resource.GH_BATON_VIOLET_COVER_TEXTURE) as Texture2D;
                trueBoxTexture.mainTexture = Resources.Load(resource.GH_BATON_VIOLET_BOX_TEXTURE) as Texture2D;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

    }

    protected override void PlayOnTween(bool _isFadeIn)
    {
        // Stage chain: when the black background reaches effectOpenPercent the rings spin and the
        // effect shows; when the effect reaches whiteBoxOpenPercent the box scales; box scale at
        // trueBoxOpenPercent starts the white fade, and its finish starts the cover move, whose
        // passing finalPercent calls OnStartFinished.
        if (_isFadeIn)
        {
            /////FADE IN
            UITweener tween = blackBgAlpher;
            PlayBlackBgAlphaOnTween(true);

            StartCoroutine(VerifyTweening(tween, effectOpenPercent, () =>
            {
                //! Logic play when finish
                isPlayRingOut = true;
                isPlayRingIn = true;
                isPlay = true;

                ////force to play effect!!! Particle Burst
                PlayEffect(mOpenedEffect);

                StartCoroutine(VerifyEffect(mOpenedEffect, whiteBoxOpenPercent, () =>
                {
                    // Reassigning the captured local makes the VerifyTweening below watch the box
                    // scale instead of the background.
                    tween = boxScaler; //ให้กล่องขยายใหญ่
                    PlayBoxScaleOnTween(() =>
                    {
                        PlayCoverBoxMoveOnTween();
                        //! ให้กล่องทำงาน move
                        StartCoroutine(VerifyTweening(coverboxMover, finalPercent, OnStartFinished));
                    });

                    StartCoroutine(VerifyTweening(tween, trueBoxOpenPercent, () =>
                    {
                        PlayWhiteBoxAlphaOnTween();
                    }));
                }));
            }));
        }
        else
        {

        }


    }

    private void LateUpdate()
    {
        if (isUpdateEffectLayer)
        {
            UpdateLayer();
        }
    }

    private void CreateEffect()
    {
        if (openedEffectPrefab == null)
        {
            return;
        }

        // The prefab's transform is read first because NGUITools.AddChild gives the new child a
        // reset local transform; these values are reapplied afterwards.
        Vector3 eff_openedpos = openedEffectPrefab.transform.localPosition;
        Quaternion eff_openedrot = openedEffectPrefab.transform.localRotation;
        Vector3 eff_openedsc = openedEffectPrefab.transform.localScale;

        Transform trans_opend = NGUITools.AddChild(topEffectLayer.gameObject, openedEffectPrefab).transform;
        // Putting the effect on this panel's layer lets the same camera draw it.
        NGUITools.SetLayer(trans_opend.gameObject, this.gameObject.layer);
        trans_opend.transform.localPosition = eff_openedpos;
        trans_opend.transform.localRotation = eff_openedrot;
        trans_opend.transform.localScale = eff_openedsc;
        mOpenedEffect = trans_opend.gameObject.GetComponent<ParticleSystem>();

        // Kept inactive until PlayEffect so the particles do not start early.
        trans_opend.gameObject.SetActive(false);
    }


    private void PlayEffect(ParticleSystem _effect)
    {
        if (_effect != null)
        {
            cacheRender = _effect.gameObject.GetComponent<FixedRenderQueueGUI>();
            if (cacheRender == null)
            {
                cacheRender = _effect.gameObject.AddComponent<FixedRenderQueueGUI>();
            }

            // Queues the particles one slot above their parent panel's starting queue, e.g. a
            // starting queue of 3000 gives 3001, so they draw after that panel starts.
            cacheRender.queue = NGUITools.FindInParents<UIPanel>(_effect.gameObject).startingRenderQueue + 1;
            cacheRender.Resetting();

            _effect.gameObject.SetActive(true);
            if (!isUpdateEffectLayer)
            {
                isUpdateEffectLayer = true;
            }
        }
    }

    private void CloseEffect(ParticleSystem _effect)
    {
        if (_effect != null)
        {

            _effect.gameObject.SetActive(false);
        }
    }

    private void UpdateLayer()
    {
        // Runs every LateUpdate against topEffectLayer, so the effect follows that panel if its
        // starting queue changes; it relies on cacheRender, which PlayEffect sets before enabling
        // this.
        cacheRender.queue = topEffectLayer.startingRenderQueue + 1;
        cacheRender.Resetting();
    }

    private void PlayBlackBgAlphaOnTween(bool _isFadeIn, Action _callback = null)
    {
        // Clearing first stops callbacks from earlier plays firing again, so only this call's
        // callback runs when the tween ends.
        if (blackBgAlpher.onFinished.Count > 0)
        {
            blackBgAlpher.onFinished.Clear();
        }

        EventDelegate.Callback act4 = delegate
        {
            if (_callback != null)
            {
                _callback();
            }
        };


        // Fade-out swaps start and end and uses the out timings, so it plays the fade-in in
        // reverse.
        if (_isFadeIn)
        {
            blackBgAlpher.enabled = true;
            blackBgAlpher.duration = blackBgAlphaVal.durationIn;
            blackBgAlpher.delay = blackBgAlphaVal.delayIn;
            blackBgAlpher.animationCurve = blackBgAlphaVal.curveIn;
            blackBgAlpher.from = blackBgAlphaVal.start;
            blackBgAlpher.to = blackBgAlphaVal.end;
            blackBgAlpher.ResetToBeginning();

        }
        else
        {
            blackBgAlpher.enabled = true;
            blackBgAlpher.duration = blackBgAlphaVal.durationOut;
            blackBgAlpher.delay = blackBgAlphaVal.delayOut;
            blackBgAlpher.animationCurve = blackBgAlphaVal.curveOut;
            blackBgAlpher.from = blackBgAlphaVal.end;
            blackBgAlpher.to = blackBgAlphaVal.start;
            blackBgAlpher.ResetToBeginning();
        }

        blackBgAlpher.AddOnFinished(act4);
    }

    /// <summary>
    /// Polls once per frame; the callback runs on the frame after tweenFactor first reaches
    /// _percent, and the coroutine keeps waiting as long as the tween stays below it.
    /// </summary>
    private IEnumerator VerifyTweening(UITweener _tween, float _percent, Action _callback)
    {
        bool mFinish = false;

        while (!mFinish)
        {
            if (_tween.tweenFactor >= _percent)
            {
                mFinish = true;
            }
            yield return null;
        }

        //this must be a delegation
        _callback();
    }

    /// <summary>
    /// Progress is elapsed time over duration, e.g. 1.4 s of a 2 s system is 0.7; a null effect
    /// skips the loop and runs the callback at once, and an effect destroyed while waiting ends the
    /// wait the same way.
    /// </summary>
    private IEnumerator VerifyEffect(ParticleSystem _effect, float _percent, Action _callback)
    {
        bool mFinish = false;

        while (!mFinish && _effect != null)
        {
            float mPassed = _effect.time / _effect.duration;

            if (mPassed >= _percent)
            {
                mFinish = true;
            }
            // return no value = next frame
            yield return null;
        }

        //this must be a delegation
        _callback();
    }

    private void PlayBoxScaleOnTween(Action _callback = null)
    {
        if (boxScaler.onFinished.Count > 0)
        {
            boxScaler.onFinished.Clear();
        }

        EventDelegate.Callback act3 = delegate
        {
            if (_callback != null)
            {
                _callback();
            }
        };

        boxScaler.duration = boxScaleVal.duration;
        boxScaler.delay = boxScaleVal.delay;
        boxScaler.animationCurve = boxScaleVal.curve;
        boxScaler.from = boxScaleVal.from;
        boxScaler.to = boxScaleVal.to;

        boxScaler.enabled = true;
        // Values are set before ResetToBeginning so the reset starts the box at the new from
        // value.
        boxScaler.ResetToBeginning();

        // SetOnFinished replaces the callback list instead of appending, so after the Clear above
        // it has the same result as AddOnFinished in the other helpers.
        boxScaler.SetOnFinished(act3);
    }

    private void PlayWhiteBoxAlphaOnTween(Action _callback = null)
    {
        if (whiteBoxAlpher.onFinished.Count > 0)
        {
            whiteBoxAlpher.onFinished.Clear();
        }

        EventDelegate.Callback act2 = delegate
        {
            if (_callback != null)
            {
                _callback();
            }
        };

        whiteBoxAlpher.duration = whiteAlphaVal.duration;
        whiteBoxAlpher.delay = whiteAlphaVal.delay;
        whiteBoxAlpher.animationCurve = whiteAlphaVal.curve;
        whiteBoxAlpher.from = whiteAlphaVal.from;
        whiteBoxAlpher.to = whiteAlphaVal.to;

        whiteBoxAlpher.enabled = true;
        whiteBoxAlpher.ResetToBeginning();

        whiteBoxAlpher.AddOnFinished(act2);
    }

    private void PlayCoverBoxMoveOnTween(Action _callback = null)
    {
        if (coverboxMover.onFinished.Count > 0)
        {
            coverboxMover.onFinished.Clear();
        }

        EventDelegate.Callback act = delegate
        {
            if (_callback != null)
            {
                _callback();
            }
        };

        coverboxMover.duration = coverboxVal.duration;
        coverboxMover.delay = coverboxVal.delay;
        coverboxMover.animationCurve = coverboxVal.curve;
        coverboxMover.from = coverboxVal.from;
        coverboxMover.to = coverboxVal.to;

        coverboxMover.enabled = true;
        coverboxMover.ResetToBeginning();

        coverboxMover.AddOnFinished(act);
    }

    protected override void OnStartFinished()
    {
        // Completion is deferred to a coroutine so the callbacks run at the end of this frame.
        StartCoroutine(FFPS_Finished());
    }

    override protected IEnumerator FFPS_Finished()
    {
        yield return new WaitForEndOfFrame();

        AllowClick(true);

        if (onStartFinished != null) onStartFinished();

        Debug.Log("gacha baton start finished");

    }

    protected override void OnCloseFinished()
    {
        if (onInsideCloseFinished != null) onInsideCloseFinished();
        // Destroy takes effect only at the end of the frame, so onCloseFinished below still runs;
        // the inside callback always fires before it.
        Destroy(gameObject);
        if (onCloseFinished != null) onCloseFinished();
    }


}
