/*
 * Stops the candle particles while the field walk animation plays and restarts them when it ends.
 * Awake subscribes to the animation's start and finish listeners, so fieldWalkAnimation must be
 * assigned before Awake runs.
 */
using UnityEngine;

public class CandleEffectController : BaseMonoBehaviour
{
    public FieldWalkAnimation fieldWalkAnimation;

    private ParticleSystem cachedParticle;

    private void Awake()
    {
        cachedParticle = particleSystem;
        fieldWalkAnimation.onAnimationFinishedListeners += this.onAnimationFinished;
        fieldWalkAnimation.onAnimationStartedListeners += this.onAnimationStarted;
    }

    private void onAnimationStarted()
    {
        Debug.Log("Stop Candle");
        cachedParticle.Stop();
    }

    private void onAnimationFinished()
    {
        Debug.Log("Start Candle");
        cachedParticle.Play();
    }
}
