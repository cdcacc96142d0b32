using System;
using UnityEngine;

/// <summary>
/// Inspector values of the slide of a row of slots; each slot starts delaySpace after the one before.
/// </summary>
[Serializable]
public class GUISlotScrollMoveValue
{
    public float delaySpace = 0.05f;

    public float durationIn = 0.3f;
    public float durationOut = 0.3f;
    public float delayIn;
    public float delayOut;
    public AnimationCurve curveIn = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
    public AnimationCurve curveOut = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
}
