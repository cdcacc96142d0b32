/*
 * Singleton component that serves additional product text from a flat-file repository created in
 * Awake. A language change rebuilds the repository so that the text is re-read for the new
 * language. Any other subscribed event closes the holder, which unsubscribes from all four events
 * and destroys the game object. Lookups are forwarded unchanged, so an unknown id still yields
 * null.
 */
using UnityEngine;
using System;

class InAppProductAdditionalRepositoryHolder : Singleton<InAppProductAdditionalRepositoryHolder>, InAppProductAdditionalRepository, IEventListener
{
    private InAppProductAdditionalRepository repo;

    private void Awake() 
    {
        repo = new FlatFileInAppProductAdditionalRepository();
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.Inventory_Flushed);
        EventManager.instance.AddListener(this, Events.Empty_MainMap);
        EventManager.instance.AddListener(this, Events.ChangeLanguage);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    public bool HandleEvent(IEvent evt)
    {
        // Events are matched by comparing the event's name with the enum value's string form.
        if (evt.GetName().Equals(Events.ChangeLanguage.ToString()))
        {
            repo = new FlatFileInAppProductAdditionalRepository();
        }
        else
        {
            Close();
        }
        return false;
    }

    public InAppProductAdditional FindById(int id)
    {
        return repo.FindById(id);
    }

    public void Close()
    {
        // Unsubscribing is skipped when the event manager is already gone, but the object is
        // destroyed either way.
        if (EventManager.InstanceExists)
        {
            EventManager.instance.DetachListener(this, Events.Data_Initialized);
            EventManager.instance.DetachListener(this, Events.Inventory_Flushed);
            EventManager.instance.DetachListener(this, Events.Empty_MainMap);
            EventManager.instance.DetachListener(this, Events.ChangeLanguage);
        }
        GameObject.Destroy(this.gameObject);
    }

}
