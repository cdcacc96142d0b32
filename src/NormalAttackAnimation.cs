/*
 * Plays the attack particle effect for the given instrument. It also pauses or resumes all four
 * particle systems when a GamePause event arrives. It only starts listening in Start, so pause
 * events sent before that are missed.
 */
using System;
using UnityEngine;

public class NormalAttackAnimation : Singleton<NormalAttackAnimation>, IEventListener {
    public ParticleSystem stringParticle;
    public ParticleSystem windParticle;
    public ParticleSystem percussionParticle;
    public ParticleSystem keyboardParticle;

    public void Start() {
        EventManager.instance.AddListener(this, Events.GamePause);
    }

    public bool HandleEvent(IEvent evt) {
        // The event data must be a boxed bool: true pauses and false resumes. Any other data fails
        // at this cast.
        bool isPaused = (bool)evt.GetData();
        if (isPaused) {
            PauseParticles(stringParticle, windParticle, percussionParticle, keyboardParticle);
        } else {
            ResumeParticles(stringParticle, windParticle, percussionParticle, keyboardParticle);
        }

        return false;
    }

    /// <summary>
    /// Only systems that are playing are paused, and only paused ones are resumed, so a resume
    /// never restarts an effect that had already stopped.
    /// </summary>
    private void PauseParticles(params ParticleSystem[] particles) {
        foreach (ParticleSystem particle in particles) {
            if (particle.isPlaying) {
                particle.Pause();
            }
        }
    }

    private void ResumeParticles(params ParticleSystem[] particles) {
        foreach (ParticleSystem particle in particles) {
            if (particle.isPaused) {
                particle.Play();
            }
        }
    }

    /// <summary>
    /// Any instrument other than the four listed, such as Mystery, plays no effect.
    /// </summary>
    public void Play(MusicalInstrument type) {
        switch (type) {
            case MusicalInstrument.String: stringParticle.Play(); break;
            case MusicalInstrument.Keyboard: keyboardParticle.Play(); break;
            case MusicalInstrument.Percussion: percussionParticle.Play(); break;
            case MusicalInstrument.Wind: windParticle.Play(); break;
        }
    }
}
