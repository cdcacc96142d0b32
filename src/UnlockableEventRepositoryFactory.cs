/*
 * Supplies one shared repository of unlocked events through a holder object. Get creates the
 * holder on first use. The holder forwards FindAllUnlocked to a flat-file repository built from
 * the event details and event stage factories. A language change rebuilds that inner repository
 * with freshly fetched factories. Data initialization, an inventory flush or an empty main map
 * make the holder unsubscribe and destroy its game object, and CleanUp triggers the same close.
 */
using UnityEngine;

public static class UnlockableEventRepositoryFactory {
    public static UnlockableEventRepository Get() {
        // AddComponent on the fresh, active object invokes Awake immediately, so the repository
        // and its subscriptions are ready when Instance is returned.
        if (!Singleton<UnlockableEventRepositoryHolder>.InstanceExists) {
            GameObject holder = new GameObject("UnlockableEventRepositoryHolder");
            holder.AddComponent<UnlockableEventRepositoryHolder>();
        }
        return Singleton<UnlockableEventRepositoryHolder>.Instance;
    }

    public static void CleanUp() {
        if (Singleton<UnlockableEventRepositoryHolder>.InstanceExists) {
            Singleton<UnlockableEventRepositoryHolder>.Instance.Close();
        }
    }

}

class UnlockableEventRepositoryHolder : Singleton<UnlockableEventRepositoryHolder>, UnlockableEventRepository, IEventListener {
    private UnlockableEventRepository repo;

    private void Awake() {
        // The two factories are fetched at construction and kept by the flat-file repository; a
        // rebuild fetches them again.
        repo = new FlatFileUnlockableEventRepository(EventDetailsFactoryFactory.Get(), EventStageFactoryFactory.Get());
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.Inventory_Flushed);
        EventManager.instance.AddListener(this, Events.Empty_MainMap);
        EventManager.instance.AddListener(this, Events.ChangeLanguage);
    }

    protected override void OnDestroy() {
        base.OnDestroy();
        if (repo != null) {
            repo.Close();
        }
    }

    public bool HandleEvent(IEvent evt) {
        if (evt.GetName().Equals(Events.ChangeLanguage.ToString())) {
            // Rebuilt rather than reused, so event lookups made after the language switch read the
            // data anew.
            repo = new FlatFileUnlockableEventRepository(EventDetailsFactoryFactory.Get(), EventStageFactoryFactory.Get());
        }
        else {
            Close();
        }
        return false;
    }

    public System.Collections.Generic.List<EventDetails> FindAllUnlocked(StageRepository stageRepository) {
        // The stage repository is passed through unchanged; the unlocked-event rule lives in the
        // inner repository.
        return repo.FindAllUnlocked(stageRepository);
    }

    public void Close() {
        // Skips detaching when the event manager no longer exists, so closing during teardown does
        // not reach a missing manager.
        if (EventManager.InstanceExists) {
            EventManager.instance.DetachListener(this, Events.Data_Initialized);
            EventManager.instance.DetachListener(this, Events.Inventory_Flushed);
            EventManager.instance.DetachListener(this, Events.Empty_MainMap);
            EventManager.instance.DetachListener(this, Events.ChangeLanguage);
        }
        // Destruction happens at the end of the frame; the OnDestroy override then closes the
        // inner repository.
        Destroy(gameObject);
    }
}
