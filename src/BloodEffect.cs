/*
 * Fades the object in over half of duration, fades it out over the other half, then destroys it; a
 * duration of 1 gives 0.5 s each way.
 */
using UnityEngine;

public class BloodEffect : BaseMonoBehaviour
{
    public float duration;

    void Start()
    {
        TweenAlpha.Begin(gameObject, duration / 2, 1).SetOnFinished(new EventDelegate.Callback(Chain));
    }

    void Chain()
    {
        TweenAlpha.Begin(gameObject, duration / 2, 0).SetOnFinished(new EventDelegate.Callback(OnFinished));
    }

    void OnFinished()
    {
        Destroy(gameObject);
    }
}
