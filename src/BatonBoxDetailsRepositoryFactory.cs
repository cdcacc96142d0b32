/*
 * Provides a lazily created, scene-level BatonBoxDetails repository. Get builds a holder
 * GameObject when none exists, the holder loads a flat-file repository in Awake and forwards
 * FindAll and FindById to it, and any of its three subscribed events, or CleanUp, tears the holder
 * down.
 */
using UnityEngine;

public static class BatonBoxDetailsRepositoryFactory {

	public static BatonBoxDetailsRepository Get() {
		if (!Singleton<BatonBoxDetailsRepositoryHolder>.InstanceExists) {
			GameObject go = new GameObject("BatonBoxDetailsRepositoryHolder");
			// AddComponent runs Awake at once, so the repository is loaded and the listeners are
			// registered before Instance is returned.
			go.AddComponent<BatonBoxDetailsRepositoryHolder>();
		}
		return Singleton<BatonBoxDetailsRepositoryHolder>.Instance;
	}
	
	public static void CleanUp() {
        if (Singleton<BatonBoxDetailsRepositoryHolder>.InstanceExists) {
            Singleton<BatonBoxDetailsRepositoryHolder>.Instance.Close();
        }
    }
	
}

internal class BatonBoxDetailsRepositoryHolder : Singleton<BatonBoxDetailsRepositoryHolder>, BatonBoxDetailsRepository , IEventListener {

	private BatonBoxDetailsRepository repo;
	
	public BatonBoxDetailsRepositoryHolder() {}

    private void Awake() {
		repo = new FlatFileBatonBoxDetailsRepository();
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.Inventory_Flushed);
		EventManager.instance.AddListener(this, Events.Empty_MainMap);
    }

    protected override void OnDestroy() {
		base.OnDestroy();
		if(EventManager.InstanceExists){
			EventManager.instance.DetachListener(this, Events.Data_Initialized);
			EventManager.instance.DetachListener(this, Events.Inventory_Flushed);
			EventManager.instance.DetachListener(this, Events.Empty_MainMap);
		}
		if(repo != null) repo.Close();
    }
	
	/// <summary>
	/// Any subscribed event closes the holder and discards the loaded data; always returns false.
	/// </summary>
	public bool HandleEvent(IEvent evt){
		Close();
		return false;
	}

	public System.Collections.Generic.List<BatonBoxDetails> FindAll() {
		return repo.FindAll();
	}

	public BatonBoxDetails FindById(int id) {
		return repo.FindById(id);
	}
	
	public void Close(){
		if(EventManager.InstanceExists){
			EventManager.instance.DetachListener(this, Events.Data_Initialized);
			EventManager.instance.DetachListener(this, Events.Inventory_Flushed);
			EventManager.instance.DetachListener(this, Events.Empty_MainMap);
		}
		// Destroy is deferred to the end of the frame, and OnDestroy then closes the wrapped
		// repository.
		Destroy(this.gameObject);
	}
}
