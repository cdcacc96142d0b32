using System;
using UnityEngine;

/// <summary>
/// Inspector values of a button's press bounce: scales from "from" to "to" and back.
/// </summary>
[Serializable]
public class GUIPingpongScaleValue
{
    public float duration = 0.1f;
    public float delay;
    public AnimationCurve curve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
    public Vector3 from = Vector3.one;
    public Vector3 to = new Vector3(0.85f, 0.85f, 0.85f);
}
