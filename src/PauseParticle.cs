/*
 * Pauses and resumes this object's particle system and its audio while the game is paused or a
 * skill activation animation plays, driven by EventManager events. Listeners are added on enable
 * and detached on disable. Awake caches the particle, its GameObject and its original layer. With
 * disappear set, the object moves to the TransparentFX layer while paused and returns to that
 * cached layer on resume.
 */
using UnityEngine;

public class PauseParticle : BaseMonoBehaviour, IEventListener
{
	public bool disappear;

	private ParticleSystem cachedParticle;

	private EventManager eventManager;

	private GameObject cachedObject;

	private int objLayer;

	private void Awake()
	{
		this.eventManager = EventManager.instance;
		this.cachedParticle = base.particleSystem;
		this.cachedObject = this.cachedParticle.gameObject;
		this.objLayer = this.cachedObject.layer;
	}

	private void OnEnable()
	{
		this.eventManager.AddListener(this, Events.GamePause);
		this.eventManager.AddListener(this, Events.Skill_Activated_Animation_Started);
		this.eventManager.AddListener(this, Events.Skill_Activated_Animation_Finished);
	}

	public bool HandleEvent(IEvent evt)
	{
		Events events = EnumHelper.Parse<Events>(evt.GetName());
		switch (events)
		{
		case Events.Skill_Activated_Animation_Started:
			this.Pause();
			break;
		case Events.Skill_Activated_Animation_Finished:
			this.Resume();
			break;
		case Events.GamePause:
		{
			// GamePause carries a bool: true pauses and false resumes.
			bool c = (bool)evt.GetData();
			if (c)
			{
				this.Pause();
			}
			else
			{
				this.Resume();
			}
			break;
		}
		}
		return false;
	}

	private void Pause()
	{
		// Only a playing particle is paused. A stopped one is left alone, and because Resume acts
		// only on a paused particle, it will not restart a stopped one.
		if (this.cachedParticle.isPlaying)
		{
			UnityEngine.Debug.Log("Pause Particle: " + base.name);
			this.cachedParticle.Pause();
			if (base.audio != null)
			{
				base.audio.Pause();
			}
			if (this.disappear)
			{
				NGUITools.SetLayer(this.cachedObject, LayerMask.NameToLayer("TransparentFX"));
			}
		}
	}

	private void Resume()
	{
		// The original layer is restored before Play so the particle is visible again once it
		// resumes.
		if (this.cachedParticle.isPaused)
		{
			if (this.disappear)
			{
				NGUITools.SetLayer(this.cachedObject, this.objLayer);
			}
			this.cachedParticle.Play();
			if (base.audio != null)
			{
				base.audio.Play();
			}
		}
	}

	private void OnDisable()
	{
		if (this.eventManager != null)
		{
			this.eventManager.DetachListener(this, Events.GamePause);
			this.eventManager.DetachListener(this, Events.Skill_Activated_Animation_Started);
			this.eventManager.DetachListener(this, Events.Skill_Activated_Animation_Finished);
		}
	}
}
