using System;
using UnityEngine;

/// <summary>
/// Inspector values of a single position tween played with its own style.
/// </summary>
[Serializable]
public class GUIMoveOnceValue
{
    public UITweener.Style style = UITweener.Style.Once;
    public float duration = 0.3f;
    public float delay;
    public AnimationCurve curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
    public Vector3 to = Vector3.zero;
}
