/*
 * Keeps a lazily created holder that wraps a flat-file BatonDetails repository and forwards id,
 * uid and list lookups to it. Get creates the holder GameObject when none exists. The holder
 * reloads its repository on a language change and destroys itself on the other three subscribed
 * events or on CleanUp.
 */
using UnityEngine;

public static class BatonDetailsRepositoryFactory {

	public static BatonDetailsRepository Get() {
		if (!Singleton<BatonDetailsRepositoryHolder>.InstanceExists) {
			GameObject go = new GameObject("BatonDetailsRepositoryHolder");
			go.AddComponent<BatonDetailsRepositoryHolder>();
		}
		return Singleton<BatonDetailsRepositoryHolder>.Instance;
	}
	
	public static void CleanUp() {
        if (Singleton<BatonDetailsRepositoryHolder>.InstanceExists) {
            Singleton<BatonDetailsRepositoryHolder>.Instance.Close();
        }
    }
		
}

internal class BatonDetailsRepositoryHolder : Singleton<BatonDetailsRepositoryHolder>, BatonDetailsRepository , IEventListener {

	private BatonDetailsRepository repo;
	
	public BatonDetailsRepositoryHolder() {}

    private void Awake() {
		repo = new FlatFileBatonDetailsRepository();
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.Inventory_Flushed);
		EventManager.instance.AddListener(this, Events.Empty_MainMap);
		// Unlike the data, inventory and main-map events, ChangeLanguage keeps the holder alive
		// and only swaps in a freshly loaded repository.
		EventManager.instance.AddListener(this, Events.ChangeLanguage);
    }

    protected override void OnDestroy() {
		base.OnDestroy();
		if(repo != null) repo.Close();
    }
	
	public bool HandleEvent(IEvent evt){
		if (evt.GetName().Equals(Events.ChangeLanguage.ToString())) {
			// Callers already holding this holder see the reloaded data on their next lookup,
			// because every lookup reads the repo field.
			repo = new FlatFileBatonDetailsRepository();
		} else {
			Close();
		}
		return false;
	}

	public BatonDetails FindById(int id) {
		return repo.FindById(id);
	}

    public BatonDetails FindByUid(string uid) {
        return repo.FindByUid(uid);
    }

	public System.Collections.Generic.List<BatonDetails> FindAll() {
		return repo.FindAll();
	}

	public void Close(){
		if(EventManager.InstanceExists){
			EventManager.instance.DetachListener(this, Events.Data_Initialized);
			EventManager.instance.DetachListener(this, Events.Inventory_Flushed);
			EventManager.instance.DetachListener(this, Events.Empty_MainMap);
			EventManager.instance.DetachListener(this, Events.ChangeLanguage);
		}
		// OnDestroy closes the repo once the deferred Destroy completes.
		Destroy(this.gameObject);
	}

}
