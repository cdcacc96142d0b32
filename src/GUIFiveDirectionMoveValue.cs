using System;
using UnityEngine;

/// <summary>
/// Inspector values of a slide between a centre position and one to each of four sides.
/// </summary>
[Serializable]
public class GUIFiveDirectionMoveValue
{
    public Vector3 left;
    public Vector3 right;
    public Vector3 top;
    public Vector3 bottom;
    public Vector3 center;

    public float durationIn = 0.3f;
    public float durationOut = 0.3f;
    public float delayIn;
    public float delayOut;
    public AnimationCurve curveIn = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
    public AnimationCurve curveOut = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
}
