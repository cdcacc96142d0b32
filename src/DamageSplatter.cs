/*
 * Plays a splatter particle burst when the player takes damage or dies; the event is not
 * inspected, so both events look the same. Listeners are added in Start, so events raised before
 * Start are not seen.
 */
using UnityEngine;

public class DamageSplatter : BaseMonoBehaviour, IEventListener
{
    private ParticleSystem cachedParticleSystem;

    private void Start()
    {
        cachedParticleSystem = particleSystem;
        EventManager.instance.AddListener(this, Events.Player_Death);
        EventManager.instance.AddListener(this, Events.Player_TakeDamage);
    }

    #region IEventListener

    public bool HandleEvent(IEvent evt)
    {
        cachedParticleSystem.Play();
        return false;
    }

    #endregion
}
