/*
 * Switches the emergency light particles on the boolean carried by Warning_Sound and GameOver
 * events.
 */
using UnityEngine;

public class EmergencyLight : BaseMonoBehaviour, IEventListener
{
    void Start()
    {
        EventManager.instance.AddListener(this, Events.Warning_Sound);
        EventManager.instance.AddListener(this, Events.GameOver);
    }

    #region IEventListener members

    public bool HandleEvent(IEvent evt)
    {
        bool paused = (bool)evt.GetData();
        // A GameOver carrying true stops the light and one carrying false leaves it running;
        // Warning_Sound plays it on true and stops it on false.
        if (evt.GetName().Equals(Events.GameOver.ToString()))
        {
            if (paused)
            {
                particleSystem.Stop();
            }
        }
        else
        {
            if (paused)
            {
                particleSystem.Play();
            }
            else
            {
                particleSystem.Stop();
            }
        }

        return false;
    }

    #endregion

}
