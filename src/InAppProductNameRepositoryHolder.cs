/*
 * Singleton component that serves localized product names from a flat-file repository created in
 * Awake. When the language changes, the repository is rebuilt so the names are re-read. Any other
 * subscribed event closes the holder, which unsubscribes from all four events and destroys its
 * game object.
 */
using UnityEngine;
using System;

class InAppProductNameRepositoryHolder : Singleton<InAppProductNameRepositoryHolder>, InAppProductNameRepository, IEventListener
{
    private InAppProductNameRepository repo;

    private void Awake() 
    {
        repo = new FlatFileInAppProductNameRepository();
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
        // Events are matched by name against the enum value's string form.
        if (evt.GetName().Equals(Events.ChangeLanguage.ToString()))
        {
            repo = new FlatFileInAppProductNameRepository();
        }
        else
        {
            Close();
        }
        return false;
    }

    public string FindNameById(int id)
    {
        // Forwarded unchanged, so a missing id logs a warning and yields null.
        return repo.FindNameById(id);
    }

    public void Close()
    {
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
