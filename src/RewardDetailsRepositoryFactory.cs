/*
 * Provides one shared reward details repository through a holder object, which Get creates when
 * none exists and which forwards FindById to a flat-file repository. The holder reacts to four
 * events. On a language change it swaps in a new flat-file repository. On the other three it
 * unsubscribes and destroys itself, as CleanUp also does.
 */
using UnityEngine;

public static class RewardDetailsRepositoryFactory {
    public static RewardDetailsRepository Get() {
        // Adding the component to the new, active object calls Awake right away, so Instance is
        // fully set up when returned.
        if (!Singleton<RewardDetailsRepositoryHolder>.InstanceExists) {
            GameObject holder = new GameObject("RewardDetailsRepositoryHolder");
            holder.AddComponent<RewardDetailsRepositoryHolder>();
        }
        return Singleton<RewardDetailsRepositoryHolder>.Instance;
    }

    public static void CleanUp() {
        if (Singleton<RewardDetailsRepositoryHolder>.InstanceExists) {
            Singleton<RewardDetailsRepositoryHolder>.Instance.Close();
        }
    }

}

class RewardDetailsRepositoryHolder : Singleton<RewardDetailsRepositoryHolder>, RewardDetailsRepository, IEventListener {
    private RewardDetailsRepository repo;
    
    private void Awake() {
        repo = new FlatFileRewardDetailsRepository();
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
            // Rebuilding the inner repository makes lookups reflect the newly chosen language.
            repo = new FlatFileRewardDetailsRepository();
        }
        else {
            Close();    
        }
        return false;
    }

    public RewardDetails FindById(int id) {
        return repo.FindById(id);
    }

    public void Close() {
        // The guard avoids reaching for an event manager that is already gone, for example while
        // the scene unloads.
        if (EventManager.InstanceExists) {
            EventManager.instance.DetachListener(this, Events.Data_Initialized);
            EventManager.instance.DetachListener(this, Events.Inventory_Flushed);
            EventManager.instance.DetachListener(this, Events.Empty_MainMap);
            EventManager.instance.DetachListener(this, Events.ChangeLanguage);
        }
        // The object is removed at the end of the frame; its OnDestroy then closes the inner
        // repository.
        Destroy(gameObject);
    }
}
