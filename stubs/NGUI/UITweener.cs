// Stand-in for NGUI's UITweener and its tweens TweenPosition, TweenScale, TweenRotation, TweenAlpha,
// TweenColor, TweenVolume and TweenTransform (plain stand-in, nothing is drawn): a tween runs through
// delay + duration on the engine's clock, writes its value each update and, with style Once, disables
// itself and runs onFinished.
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Style { Once, Loop, PingPong }

    private static UITweener current;

    public Style style = Style.Once;
    public AnimationCurve animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
    public bool ignoreTimeScale = true;
    public float delay;
    public float duration = 1f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    private bool mStarted;
    private float mWait;
    private float mDuration;
    private float mAmountPerDelta = 1000f;
    private float mFactor;

    /// <summary>Factor change per second: 1 / duration, negative while playing in reverse.</summary>
    public float amountPerDelta
    {
        get
        {
            if (mDuration != duration)
            {
                mDuration = duration;
                mAmountPerDelta = Mathf.Abs(duration > 0f ? 1f / duration : 1000f) * Mathf.Sign(mAmountPerDelta);
            }
            return mAmountPerDelta;
        }
    }

    public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp01(value); } }

    private void Start()
    {
        Update();
    }

    /// <summary>
    /// Waits out the delay (counted from the first update after a start), then moves the factor by
    /// amountPerDelta and applies it.
    /// </summary>
    private void Update()
    {
        float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        if (!mStarted)
        {
            mStarted = true;
            mWait = delay;
        }
        else if (mWait > 0f)
        {
            mWait -= delta;
        }
        if (mWait > 0f) return;

        mFactor += amountPerDelta * delta;
        if (style == Style.Loop)
        {
            if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
        }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f)
            {
                mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
                mAmountPerDelta = -mAmountPerDelta;
            }
            else if (mFactor < 0f)
            {
                mFactor = -mFactor;
                mFactor -= Mathf.Floor(mFactor);
                mAmountPerDelta = -mAmountPerDelta;
            }
        }

        if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor, true);
            enabled = false;
            if (current != this) Finish();
        }
        else
        {
            Sample(mFactor, false);
        }
    }

    /// <summary>
    /// Runs onFinished. Callbacks run from a fresh list, so what they add lands there; the non-one-shot
    /// callbacks that ran are added back after them.
    /// </summary>
    private void Finish()
    {
        UITweener before = current;
        current = this;
        List<EventDelegate> ran = onFinished;
        onFinished = new List<EventDelegate>();
        EventDelegate.Execute(ran);
        foreach (EventDelegate ed in ran)
        {
            if (ed != null && !ed.oneShot) EventDelegate.Add(onFinished, ed, ed.oneShot);
        }
        current = before;
    }

    private void OnDisable()
    {
        mStarted = false;
    }

    public void SetOnFinished(EventDelegate.Callback del)
    {
        EventDelegate.Set(onFinished, del);
    }

    public void AddOnFinished(EventDelegate.Callback del)
    {
        EventDelegate.Add(onFinished, del);
    }

    public void Sample(float factor, bool isFinished)
    {
        float val = Mathf.Clamp01(factor);
        OnUpdate(animationCurve != null ? animationCurve.Evaluate(val) : val, isFinished);
    }

    public void PlayForward()
    {
        Play(true);
    }

    public void PlayReverse()
    {
        Play(false);
    }

    public void Play(bool forward)
    {
        mAmountPerDelta = Mathf.Abs(amountPerDelta);
        if (!forward) mAmountPerDelta = -mAmountPerDelta;
        enabled = true;
        Update();
    }

    /// <summary>Back to the start of the current direction: factor 0 forward, 1 in reverse.</summary>
    public void ResetToBeginning()
    {
        mStarted = false;
        mFactor = amountPerDelta < 0f ? 1f : 0f;
        Sample(mFactor, false);
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    /// <summary>Gets or adds the T on the object and starts it forward from factor 0 as a Once tween.</summary>
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        comp.mStarted = false;
        comp.duration = duration;
        comp.mFactor = 0f;
        comp.mAmountPerDelta = Mathf.Abs(comp.amountPerDelta);
        comp.style = Style.Once;
        comp.animationCurve = new AnimationCurve(new Keyframe(0f, 0f, 0f, 1f), new Keyframe(1f, 1f, 1f, 0f));
        comp.enabled = true;
        return comp;
    }

    /// <summary>A Begin with no duration jumps to the end without running onFinished.</summary>
    protected static T Finished<T>(T comp, float duration) where T : UITweener
    {
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
        return comp;
    }
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;
    public bool worldSpace;

    public Transform cachedTransform { get { return transform; } }

    public Vector3 value
    {
        get { return worldSpace ? transform.position : transform.localPosition; }
        set
        {
            if (worldSpace) transform.position = value;
            else transform.localPosition = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = from * (1f - factor) + to * factor;
    }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition comp = Begin<TweenPosition>(go, duration);
        comp.from = comp.value;
        comp.to = pos;
        return Finished(comp, duration);
    }
}

public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;

    public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = from * (1f - factor) + to * factor;
    }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale comp = Begin<TweenScale>(go, duration);
        comp.from = comp.value;
        comp.to = scale;
        return Finished(comp, duration);
    }
}

public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Quaternion value { get { return transform.localRotation; } set { transform.localRotation = value; } }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Quaternion.Euler(from * (1f - factor) + to * factor);
    }
}

public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    private UIRect mRect;
    private float mAlpha = 1f;

    /// <summary>The UIRect whose alpha this tween drives (null when the object has none).</summary>
    public UIRect cachedRect
    {
        get
        {
            if (mRect == null) mRect = GetComponent<UIRect>();
            return mRect;
        }
    }

    public float value
    {
        get { return cachedRect != null ? mRect.alpha : mAlpha; }
        set
        {
            mAlpha = value;
            if (cachedRect != null) mRect.alpha = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Mathf.Lerp(from, to, factor);
    }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha comp = Begin<TweenAlpha>(go, duration);
        comp.from = comp.value;
        comp.to = alpha;
        return Finished(comp, duration);
    }
}

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    private Color mColor = Color.white;

    public Color value
    {
        get
        {
            // Only a UIWidget's color is driven in this stub; without one the value is only kept
            // in mColor. NGUI's TweenColor also tints a renderer's material or a Light.
            UIWidget widget = GetComponent<UIWidget>();
            return widget != null ? widget.color : mColor;
        }
        set
        {
            mColor = value;
            UIWidget widget = GetComponent<UIWidget>();
            if (widget != null) widget.color = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Color.Lerp(from, to, factor);
    }
}

public class TweenVolume : UITweener
{
    public float from = 1f;
    public float to = 1f;

    public float value
    {
        get
        {
            AudioSource source = GetComponent<AudioSource>();
            return source != null ? source.volume : 0f;
        }
        set
        {
            AudioSource source = GetComponent<AudioSource>();
            if (source != null) source.volume = value;
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Mathf.Lerp(from, to, factor);
    }
}

public class TweenTransform : UITweener
{
    public Transform from;
    public Transform to;

    private bool mCaptured;
    private Vector3 mPos;
    private Quaternion mRot;
    private Vector3 mScale;

    /// <summary>Moves position, rotation and scale from `from` (or where the object stood at the start) to `to`.</summary>
    protected override void OnUpdate(float factor, bool isFinished)
    {
        if (to == null) return;
        if (!mCaptured)
        {
            mCaptured = true;
            mPos = transform.position;
            mRot = transform.rotation;
            mScale = transform.localScale;
        }
        Vector3 pos = from != null ? from.position : mPos;
        Quaternion rot = from != null ? from.rotation : mRot;
        Vector3 scale = from != null ? from.localScale : mScale;
        transform.position = pos * (1f - factor) + to.position * factor;
        transform.localScale = scale * (1f - factor) + to.localScale * factor;
        transform.rotation = Quaternion.Slerp(rot, to.rotation, factor);
    }
}
