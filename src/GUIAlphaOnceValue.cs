using System;
using UnityEngine;

/// <summary>
/// Inspector values of a single alpha tween played with its own style.
/// </summary>
[Serializable]
public class GUIAlphaOnceValue
{
    public UITweener.Style style = UITweener.Style.Once;
    public float duration = 0.3f;
    public float delay;
    public AnimationCurve curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
    public float from = 0f;
    public float to = 1f;
}
