using System;
using UnityEngine;

/// <summary>
/// Inspector values of GUITransformScaleOnMouseActive: the scale held while pressed and the one
/// restored on release.
/// </summary>
[Serializable]
public class GUITransformScaleMouseActiveValue
{
    public Vector3 pressScale = new Vector3(0.85f, 0.85f, 0.85f);
    public Vector3 releaseScale = Vector3.one;
    public float pressDuration = 0.28f;
    public float releaseDuration = 0.28f;
    public float pressDelay;
    public float releaseDelay;
    public AnimationCurve pressCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
    public AnimationCurve releaseCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
}
