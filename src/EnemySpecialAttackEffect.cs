/*
 * Particle effect that pauses with its children while the shock skill is active, resumes when it
 * ends, and deactivates itself on enemy death. Listeners are added in OnEnable and removed in
 * OnDisable, so only enabled instances get events and the death deactivation also detaches them.
 * Awake must cache the event manager first.
 */
using System;
using Ixrovel.SymphonicPuzzle;
using UnityEngine;

public class EnemySpecialAttackEffect : BaseMonoBehaviour, IEventListener {
	public float delay;

	private EventManager eventManager;
	private ParticleSystem cachedParticleSystem;

	private void Awake() {
		eventManager = EventManager.instance;
		cachedParticleSystem = particleSystem;
	}

	private void OnEnable() {
		eventManager.AddListener(this, Events.Enemy_Death);
		eventManager.AddListener(this, Events.Skill_Shock_Activated);
		eventManager.AddListener(this, Events.Skill_Shock_UnActivated);
	}

	private void OnDisable() {
		if (eventManager != null) {
			eventManager.DetachListener(this, Events.Enemy_Death);
			eventManager.DetachListener(this, Events.Skill_Shock_Activated);
			eventManager.DetachListener(this, Events.Skill_Shock_UnActivated);
		}
	}

	#region IEventListener implementation

	public bool HandleEvent(IEvent evt) {
		switch ((Events)Enum.Parse(typeof(Events), evt.GetName())) {
			case Events.Skill_Shock_Activated:
				cachedParticleSystem.Pause(true);
				break;
			case Events.Skill_Shock_UnActivated:
				cachedParticleSystem.Play(true);
				break;
			case Events.Enemy_Death:
				gameObject.SetActive(false);
				break;
		}

		return false;
	}

	#endregion
}
