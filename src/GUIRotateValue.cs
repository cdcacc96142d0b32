using System;
using UnityEngine;

/// <summary>
/// Inspector values of a rotation tween (Euler angles): fade in plays start to end, fade out end to start.
/// </summary>
[Serializable]
public class GUIRotateValue
{
    public Vector3 start;
    public Vector3 end;

    public float durationIn = 0.3f;
    public float durationOut = 0.3f;
    public float delayIn;
    public float delayOut;
    public AnimationCurve curveIn = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
    public AnimationCurve curveOut = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
}
