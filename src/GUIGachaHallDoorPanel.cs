/*
 * Opens a door scene element in step with an external camera tween. InitSet stores that
 * TweenPosition and two progress thresholds, then starts coroutines that poll its tweenFactor each
 * frame. When the door threshold is reached, both curtains shrink and slide and the backdoor
 * fades, each tween rebuilt from its serialized Inner*Value settings, and the fade's completion
 * raises onFinished. Separately, the effect threshold activates the effect copy that Start builds
 * from effectPrefab inside effectLayerPanel. A panel set up with InitSetFinalDoor skips the
 * curtain step and so never raises onFinished; ResetToBegin restores the closed look and CloseDoor
 * destroys the object.
 */
using System;
using System.Collections;
using UnityEngine;
using Object = UnityEngine.Object;

public class GUIGachaHallDoorPanel : MonoBehaviour
{
    #region Private Variables

    /// <summary>
    /// Fraction of the camera tween (tweenFactor, 0 to 1) at which the curtains start opening; with
    /// the default 0.75 they open once the camera is three quarters of the way along. InitSet
    /// overwrites it.
    /// </summary>
    private float openDoorPercent = 0.75f;
    /// <summary>
    /// Camera tween fraction at which the effect is switched on; the default 0.15 is reached well
    /// before the default door threshold, so the effect appears before the curtains move.
    /// </summary>
    private float openEffectPercent = 0.15f;

    #endregion

    #region Inherited Variables

    /// <summary>
    /// Each Play*OnTween method copies timing, curve and endpoints from the matching serialized
    /// value below into one of these tweens before restarting it.
    /// </summary>
    public TweenAlpha backdoorAlpher;
    public TweenScale leftCurtainScaler;
    public TweenScale rightCurtainScaler;
    public TweenPosition leftCurtainMover;
    public TweenPosition rightCurtainMover;

    public InnerAlphaValue backdoorAlphaVal;
    public InnerScaleValue leftCurtainScaleVal;
    public InnerScaleValue rightCurtainScaleVal;
    public InnerPositionValue leftCurtainMoveVal;
    public InnerPositionValue rightCurtainMoveVal;

    public UIPanel effectLayerPanel;
    public Transform effectPrefab;
    /// <summary>
    /// Scene copy of effectPrefab made by CreateEffect; it stays null when no prefab is assigned,
    /// and PlayEffect and CloseEffect check for that.
    /// </summary>
    private Transform effect;

    /// <summary>
    /// Cached in Start; CloseDoor destroys nothing while it is still null.
    /// </summary>
    private Transform mTrans;

    /// <summary>
    /// Camera tween whose tweenFactor gates both thresholds; InitSet must assign it before
    /// CameraDetecting polls it.
    /// </summary>
    private TweenPosition relateCameraMover;

    /// <summary>
    /// Set only by InitSetFinalDoor; when true, PlayOnTween starts the effect coroutine but not the
    /// curtain one.
    /// </summary>
    private bool isLastDoor = false;

    #endregion

    #region Public Getter Setter

    public bool IsLastDoor
    {
        get { return isLastDoor; }
    }

    #endregion

    #region Delegates

    /// <summary>
    /// Raised by OnFinished when the backdoor fade completes.
    /// </summary>
    public Action onFinished;

    #endregion

    #region Unity Callbacks

    /// <summary>
    /// Builds the hidden effect copy before the thresholds can switch it on.
    /// </summary>
    void Start()
    {
        mTrans = transform;
        if (effectPrefab != null)
        {
            CreateEffect();
        }
    }

    #endregion

    #region Public Inherited Methods

    /// <summary>
    /// Stores the thresholds and the camera tween, then starts watching it at once; a second call
    /// starts another pair of coroutines alongside any still running.
    /// </summary>
    public void InitSet(TweenPosition _cameraMover, float _doorPercent, float _effectPercent)
    {
        openEffectPercent = _effectPercent;
        openDoorPercent = _doorPercent;
        relateCameraMover = _cameraMover;
        SetValueOnStart();
    }

    /// <summary>
    /// Marks the panel as the final door before InitSet runs, so the door threshold of 0 passed
    /// here never opens curtains.
    /// </summary>
    public void InitSetFinalDoor(TweenPosition _cameraMover, float _effectPercent)
    {
        isLastDoor = true;
        InitSet(_cameraMover, 0, _effectPercent);
    }

    #endregion

    #region Private Inherited Methods

    private void SetValueOnStart()
    {
        PlayOnTween();
    }

    /// <summary>
    /// Polls the camera tween once per frame. The check comes before the yield, so the callback
    /// runs one frame after tweenFactor first reaches _percent. If the factor is already past it,
    /// the first check succeeds inside StartCoroutine and the callback still waits one frame.
    /// </summary>
    private IEnumerator CameraDetecting(float _percent, Action _callback)
    {
        var mFinish = false;
        while (!mFinish)
        {
            if (relateCameraMover.tweenFactor >= _percent)
            {
                mFinish = true;
            }
            yield return null;
        }
        _callback();
    }

    /// <summary>
    /// Same polling pattern, driven by a particle system's playback position: time 1.5 of a 3
    /// second duration gives 0.5. With a zero duration the ratio is infinite or NaN, and NaN never
    /// satisfies the comparison.
    /// </summary>
    private IEnumerator EffectDetecting(ParticleSystem _effect, float _percent, Action _callback)
    {
        var mFinish = false;
        while (!mFinish)
        {
            var mPercent = _effect.time / _effect.duration;
            if (mPercent >= _percent)
            {
                mFinish = true;
            }
            yield return null;
        }
        _callback();
    }

    /// <summary>
    /// Starts two independent watchers on the same camera tween; their callbacks fire in the order
    /// the thresholds are crossed, not the order they are started here.
    /// </summary>
    private void PlayOnTween()
    {
        if (!isLastDoor)
        {
            StartCoroutine(CameraDetecting(openDoorPercent, () =>
            {
                // All five tweens start in the same frame. Only the backdoor fade carries the
                // OnFinished callback, so its delay plus duration decides when onFinished fires.
                PlayLeftCurtainScaleOnTween();
                PlayRightCurtainScaleOnTween();
                PlayLeftCurtainMoveOnTween();
                PlayRightCurtainMoveOnTween();
                PlayBackdoorAlphaOnTween(OnFinished);
            }));
        }
        StartCoroutine(CameraDetecting(openEffectPercent, () =>
        {
            PlayEffect();
        }));
    }

    #endregion

    #region Alpha Animation

    private void PlayBackdoorAlphaOnTween(Action _callback = null)
    {
        // Clearing first removes callbacks added by an earlier play, since AddOnFinished below
        // appends and would otherwise run the old callbacks again.
        if (backdoorAlpher.onFinished.Count > 0)
        {
            backdoorAlpher.onFinished.Clear();
        }

        EventDelegate.Callback mCallback = () =>
        {
            if (_callback != null)
            {
                _callback();
            }
            return;
        };

        // Enabling and resetting restarts the tween from its from value with the new settings,
        // even if it already ran to completion.
        backdoorAlpher.enabled = true;
        backdoorAlpher.duration = backdoorAlphaVal.duration;
        backdoorAlpher.delay = backdoorAlphaVal.delay;
        backdoorAlpher.animationCurve = backdoorAlphaVal.curve;

        backdoorAlpher.from = backdoorAlphaVal.from;
        backdoorAlpher.to = backdoorAlphaVal.to;
        backdoorAlpher.ResetToBeginning();
        backdoorAlpher.AddOnFinished(mCallback);
    }

    #endregion

    #region Scale Animation

    private void PlayLeftCurtainScaleOnTween(Action _callback = null)
    {
        if (leftCurtainScaler.onFinished.Count > 0)
        {
            leftCurtainScaler.onFinished.Clear();
        }

        EventDelegate.Callback mCallback = () =>
        {
            if (_callback != null)
            {
                _callback();
            }
            return;
        };

        leftCurtainScaler.enabled = true;
        leftCurtainScaler.duration = leftCurtainScaleVal.duration;
        leftCurtainScaler.delay = leftCurtainScaleVal.delay;
        leftCurtainScaler.animationCurve = leftCurtainScaleVal.curve;

        leftCurtainScaler.from = leftCurtainScaleVal.from;
        leftCurtainScaler.to = leftCurtainScaleVal.to;
        leftCurtainScaler.ResetToBeginning();
        leftCurtainScaler.AddOnFinished(mCallback);
    }

    private void PlayRightCurtainScaleOnTween(Action _callback = null)
    {
        if (rightCurtainScaler.onFinished.Count > 0)
        {
            rightCurtainScaler.onFinished.Clear();
        }

        EventDelegate.Callback mCallback = () =>
        {
            if (_callback != null)
            {
                _callback();
            }
            return;
        };

        rightCurtainScaler.enabled = true;
        rightCurtainScaler.duration = rightCurtainScaleVal.duration;
        rightCurtainScaler.delay = rightCurtainScaleVal.delay;
        rightCurtainScaler.animationCurve = rightCurtainScaleVal.curve;

        rightCurtainScaler.from = rightCurtainScaleVal.from;
        rightCurtainScaler.to = rightCurtainScaleVal.to;
        rightCurtainScaler.ResetToBeginning();
        rightCurtainScaler.AddOnFinished(mCallback);
    }

    #endregion

    #region Move Animation

    private void PlayLeftCurtainMoveOnTween(Action _callback = null)
    {
        if (leftCurtainMover.onFinished.Count > 0)
        {
            leftCurtainMover.onFinished.Clear();
        }

        EventDelegate.Callback mCallback = () =>
        {
            if (_callback != null)
            {
                _callback();
            }
            return;
        };

        leftCurtainMover.enabled = true;
        leftCurtainMover.duration = leftCurtainMoveVal.duration;
        leftCurtainMover.delay = leftCurtainMoveVal.delay;
        leftCurtainMover.animationCurve = leftCurtainMoveVal.curve;

        // Only the x coordinate comes from the serialized value; y is the curtain's current y and
        // z is forced to 0. For example, from -100 to -400 at y 20 tweens (-100,20,0) to
        // (-400,20,0).
        leftCurtainMover.from = new Vector3(leftCurtainMoveVal.from, leftCurtainMover.transform.localPosition.y, 0);
        leftCurtainMover.to = new Vector3(leftCurtainMoveVal.to, leftCurtainMover.transform.localPosition.y, 0);
        leftCurtainMover.ResetToBeginning();
        leftCurtainMover.AddOnFinished(mCallback);
    }

    private void PlayRightCurtainMoveOnTween(Action _callback = null)
    {
        if (rightCurtainMover.onFinished.Count > 0)
        {
            rightCurtainMover.onFinished.Clear();
        }

        EventDelegate.Callback mCallback = () =>
        {
            if (_callback != null)
            {
                _callback();
            }
            return;
        };

        rightCurtainMover.enabled = true;
        rightCurtainMover.duration = rightCurtainMoveVal.duration;
        rightCurtainMover.delay = rightCurtainMoveVal.delay;
        rightCurtainMover.animationCurve = rightCurtainMoveVal.curve;

        // Mirrors the left curtain: x comes from the settings, the current y is kept and z is set
        // to 0.
        rightCurtainMover.from = new Vector3(rightCurtainMoveVal.from, rightCurtainMover.transform.localPosition.y, 0);
        rightCurtainMover.to = new Vector3(rightCurtainMoveVal.to, rightCurtainMover.transform.localPosition.y, 0);
        rightCurtainMover.ResetToBeginning();
        rightCurtainMover.AddOnFinished(mCallback);
    }

    #endregion

    #region Effect Implement

    /// <summary>
    /// Instantiates effectPrefab under effectLayerPanel and re-applies the prefab's own local
    /// position, rotation and scale to the copy, so it sits relative to that panel as it was placed
    /// in the prefab.
    /// </summary>
    private void CreateEffect()
    {
        if (effectPrefab == null)
        {
            return;
        }

        var mPosition = effectPrefab.localPosition;
        var mRotation = effectPrefab.localRotation;
        var mScale = effectPrefab.localScale;
        // Read before the child is added, then used below to draw the effect 10 queue slots past
        // the panel's starting render queue; for example, 3000 gives 3010.
        var mQueue = effectLayerPanel.startingRenderQueue;
        var objEffect = NGUITools.AddChild(effectLayerPanel.gameObject, effectPrefab.gameObject);
        objEffect.transform.parent = effectLayerPanel.transform;
        objEffect.transform.localPosition = mPosition;
        objEffect.transform.localRotation = mRotation;
        objEffect.transform.localScale = mScale;

        // Reuses a FixedRenderQueueGUI already on the copy or adds one, so the queue can be set in
        // either case.
        var mFixedQueue = objEffect.GetComponent<FixedRenderQueueGUI>();
        if (mFixedQueue == null)
        {
            mFixedQueue = objEffect.AddComponent<FixedRenderQueueGUI>();
        }
        mFixedQueue.queue = mQueue + 10;
        // Kept inactive until PlayEffect runs at the effect threshold.
        objEffect.SetActive(false);
        effect = objEffect.transform;
    }

    #endregion

    #region Delegate Implements

    private void OnFinished()
    {
        if (onFinished != null)
        {
            onFinished();
        }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Snaps the visuals back to the closed state: full alpha, unit scale, and each curtain at its
    /// from x with its current y. It does not disable the tweens.
    /// </summary>
    public void ResetToBegin()
    {
        backdoorAlpher.GetComponent<UIWidget>().alpha = 1;
        leftCurtainScaler.transform.localScale = Vector3.one;
        rightCurtainScaler.transform.localScale = Vector3.one;
        leftCurtainMover.transform.localPosition = new Vector3(leftCurtainMoveVal.from, leftCurtainMover.transform.localPosition.y, 0);
        rightCurtainMover.transform.localPosition = new Vector3(rightCurtainMoveVal.from, rightCurtainMover.transform.localPosition.y, 0);
        CloseEffect();
    }

    private void PlayEffect()
    {
        if (effect != null)
        {
            effect.gameObject.SetActive(true);
        }
    }

    public void CloseEffect()
    {
        if (effect == null)
        {
            return;
        }
        effect.gameObject.SetActive(false);
    }

    /// <summary>
    /// Destroys the GameObject this panel sits on, which also ends its running coroutines.
    /// </summary>
    public void CloseDoor()
    {
        if (mTrans != null)
        {
            Object.Destroy(mTrans.gameObject);
        }
    }

    #endregion

    #region Serializable

    /// <summary>
    /// Settings for a curtain scale tween; the defaults shrink x from 1 to 0 over one second on a
    /// linear curve and leave y and z at 1.
    /// </summary>
    [Serializable]
    public class InnerScaleValue
    {
        public float delay;
        public float duration = 1f;
        public AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

        public Vector3 from = new Vector3(1, 1, 1);
        public Vector3 to = new Vector3(0, 1, 1);
    }

    /// <summary>
    /// Settings for a curtain slide; from and to are local x values only, combined with the
    /// curtain's y in the Move methods.
    /// </summary>
    [Serializable]
    public class InnerPositionValue
    {
        public float delay;
        public float duration = 1f;
        public AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

        public float from;
        public float to;
    }

    /// <summary>
    /// Settings for the backdoor fade; the defaults go from 1 to 0 over one second after a 0.25
    /// second delay, and Range keeps both ends between 0 and 1 in the Inspector.
    /// </summary>
    [Serializable]
    public class InnerAlphaValue
    {
        public float delay = 0.25f;
        public float duration = 1;

        [Range(0, 1f)]
        public float to;
        public AnimationCurve curve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1));

        [Range(0, 1f)]
        public float from = 1;
    }

    #endregion
}
