/*
 * Serves background-music entries from a flat-file repository held inside a singleton component,
 * and puts the inspector-configured default tracks ahead of them when listing. The repository is
 * created on wake, and three events are subscribed at the same time. Any of those events calls
 * Close, which unsubscribes and destroys the game object. OnDestroy then closes the inner
 * repository.
 */
using System.Collections.Generic;
using UnityEngine;

public class AlternativeBgmRepositoryHolder : DynamicSingleton<AlternativeBgmRepositoryHolder>, AlternativeBgmRepository, IEventListener
{

    public DefaultBgmMapping[] defaultBmgs;

    private AlternativeBgmRepository repo;

    protected override void OnAwake()
    {
        repo = new FlatFileAlternativeBgmRepository();
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.Inventory_Flushed);
        EventManager.instance.AddListener(this, Events.Empty_MainMap);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (repo != null)
        {
            repo.Close();
        }
    }

    public bool HandleEvent(IEvent evt)
    {
        Close();
        return false;
    }

    public List<AlternativeBgm> FindAll()
    {
        List<AlternativeBgm> repoBgms = repo.FindAll();
        int counter = 0;
        // Walking backwards while inserting at index 0 keeps the defaults in array order ahead of
        // the repository entries. Ids count down from -1: with three defaults, the last gets -1,
        // the middle -2 and the first -3, so each id is distinct.
        for (int i = defaultBmgs.Length - 1; i >= 0; i--)
        {
            DefaultBgmMapping mapping = defaultBmgs[i];
            repoBgms.Insert(0, mapping.CreateAlternativeBgm(--counter)); // must be unique
        }
        return repoBgms;
    }

    public List<AlternativeBgm> FindAllByRegion(Region region)
    {
        List<AlternativeBgm> repoBgms = repo.FindAll();
        // Only the first default whose region matches is prepended, always with id -1. The
        // repository entries that follow are not filtered by region.
        for (int i = 0; i < defaultBmgs.Length; i++)
        {
            DefaultBgmMapping mapping = defaultBmgs[i];
            if (mapping.region == region)
            {
                repoBgms.Insert(0, mapping.CreateAlternativeBgm(-1));
                break;
            }
        }
        return repoBgms;
    }

    public AlternativeBgm FindById(int id)
    {
        return repo.FindById(id);
    }

    public void Close()
    {
        if (EventManager.InstanceExists)
        {
            EventManager.instance.DetachListener(this, Events.Data_Initialized);
            EventManager.instance.DetachListener(this, Events.Inventory_Flushed);
            EventManager.instance.DetachListener(this, Events.Empty_MainMap);
        }
        GameObject.Destroy(this.gameObject);
    }

}
