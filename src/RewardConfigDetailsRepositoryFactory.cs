/*
 * Hands out one shared reward config repository. It lives on a scene object that the first Get
 * call creates, and lookups go to a flat-file repository inside it. A language change builds a new
 * inner repository. Data initialization, an inventory flush or an empty main map each make the
 * holder close and destroy its game object. CleanUp runs that same close on demand.
 */
using UnityEngine;

public static class RewardConfigDetailsRepositoryFactory {
    public static RewardConfigDetailsRepository Get() {
        // AddComponent on a new, active object runs Awake at once, so the inner repository and the
        // four subscriptions exist before Instance is read.
        if (!Singleton<RewardConfigDetailsRepositoryHolder>.InstanceExists) {
            GameObject holder = new GameObject("RewardConfigDetailsRepositoryHolder");
            holder.AddComponent<RewardConfigDetailsRepositoryHolder>();
        }
        return Singleton<RewardConfigDetailsRepositoryHolder>.Instance;
    }

    public static void CleanUp() {
        if (Singleton<RewardConfigDetailsRepositoryHolder>.InstanceExists) {
            Singleton<RewardConfigDetailsRepositoryHolder>.Instance.Close();
        }
    }

}

class RewardConfigDetailsRepositoryHolder : Singleton<RewardConfigDetailsRepositoryHolder>, RewardConfigDetailsRepository, IEventListener {
    private RewardConfigDetailsRepository repo;

    private void Awake() {
        repo = new FlatFileRewardConfigDetailsRepository();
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
            // A new flat-file repository is built so later lookups read the data again after the
            // language switch.
            repo = new FlatFileRewardConfigDetailsRepository();
        }
        else {
            Close();
        }
        return false;
    }

    public RewardConfigDetails FindById(int id) {
        return repo.FindById(id);
    }

    /// <summary>
    /// Detaching is skipped when the event manager no longer exists, as can happen during teardown.
    /// </summary>
    public void Close() {
        if (EventManager.InstanceExists) {
            EventManager.instance.DetachListener(this, Events.Data_Initialized);
            EventManager.instance.DetachListener(this, Events.Inventory_Flushed);
            EventManager.instance.DetachListener(this, Events.Empty_MainMap);
            EventManager.instance.DetachListener(this, Events.ChangeLanguage);
        }
        // Unity defers Destroy to the end of the frame, so lookups still work until then;
        // OnDestroy then closes whichever inner repository is current.
        Destroy(gameObject);
    }
}
