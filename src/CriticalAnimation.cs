/*
 * Singleton particle effect that other code starts through Play and that pauses and resumes along
 * with the game.
 */
using UnityEngine;

public class CriticalAnimation : Singleton<CriticalAnimation>, IEventListener
{
     private ParticleSystem particle;

    void Awake()
    {
        particle = particleSystem;
        EventManager.instance.AddListener(this, Events.GamePause);
    }

    #region IEventListener members

    public bool HandleEvent(IEvent evt)
    {
        bool paused = (bool)evt.GetData();
        if (paused)
        {
            if (particle.isPlaying)
            {
                particle.Pause();
            }
        }
        else
        {
            // Only a paused system resumes, so an effect that had finished or never started is not
            // replayed on unpause.
            if (particle.isPaused)
            {
                particle.Play();
            }
        }

        return false;
    }

    #endregion


    public void Play()
    {
        particle.Play();
    }
}
