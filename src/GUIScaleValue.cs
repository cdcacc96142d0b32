using System;
using UnityEngine;

/// <summary>
/// Inspector values of a scale tween: fade in plays start to end, fade out end to start.
/// </summary>
[Serializable]
public class GUIScaleValue
{
    public Vector3 start = Vector3.zero;
    public Vector3 end = Vector3.one;

    public float durationIn = 0.3f;
    public float durationOut = 0.3f;
    public float delayIn;
    public float delayOut;
    public AnimationCurve curveIn = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
    public AnimationCurve curveOut = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
}
