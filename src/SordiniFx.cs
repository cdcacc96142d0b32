/*
 * Particle effect that plays each time an enemy is attacked and is wiped and stopped when an enemy
 * special-attack effect starts. On enemy death it unsubscribes from all three events, so it stays
 * idle afterwards.
 */
using UnityEngine;

public class SordiniFx : BaseMonoBehaviour, IEventListener {
    private ParticleSystem cachedParticle;

    void Start() {
        EventManager.instance.AddListener(this, Events.Enemy_Special_Attack_Effect_Started);
        EventManager.instance.AddListener(this, Events.Enemy_Attacked);
        EventManager.instance.AddListener(this, Events.Enemy_Death);
        cachedParticle = particleSystem;
    }

    public bool HandleEvent(IEvent evt) {
        Events e = EnumHelper.Parse<Events>(evt.GetName());
        switch (e) {
            case Events.Enemy_Special_Attack_Effect_Started:
                // Clearing before stopping removes the particles already alive, not just further
                // emission.
                cachedParticle.Clear();
                cachedParticle.Stop();
                break;

            case Events.Enemy_Attacked:
                cachedParticle.Play();
                break;

            case Events.Enemy_Death:
                EventManager.instance.DetachListener(this, Events.Enemy_Special_Attack_Effect_Started);
                EventManager.instance.DetachListener(this, Events.Enemy_Attacked);
                EventManager.instance.DetachListener(this, Events.Enemy_Death);
                break;
        }

        return false;
    }
}
