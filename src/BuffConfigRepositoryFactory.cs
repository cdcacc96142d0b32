/*
 * Holds a lazily created holder GameObject that wraps a flat-file BuffConfig repository and
 * answers FindById through it. Get creates the holder when none exists. The data, inventory and
 * main-map events or CleanUp destroy it.
 */
using UnityEngine;

public static class BuffConfigRepositoryFactory {

	public static BuffConfigRepository Get() {
		if (!Singleton<BuffConfigRepositoryHolder>.InstanceExists){
			GameObject go = new GameObject("BuffConfigRepositoryHolder");
			go.AddComponent<BuffConfigRepositoryHolder>();
		}
		return Singleton<BuffConfigRepositoryHolder>.Instance;
	}
	
	public static void CleanUp() {
        if (Singleton<BuffConfigRepositoryHolder>.InstanceExists) {
            Singleton<BuffConfigRepositoryHolder>.Instance.Close();
        }
    }
			
}

internal class BuffConfigRepositoryHolder : Singleton<BuffConfigRepositoryHolder>, BuffConfigRepository , IEventListener {

	private BuffConfigRepository repo;
	
	public BuffConfigRepositoryHolder() {}

    private void Awake() {
		// Loading happens in Awake, which the AddComponent call in Get runs immediately.
		repo = new FlatFileBuffConfigRepository();
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.Inventory_Flushed);
		EventManager.instance.AddListener(this, Events.Empty_MainMap);
    }

    protected override void OnDestroy() {
		base.OnDestroy();
		if(repo != null) repo.Close();
    }
	
	/// <summary>
	/// Every subscribed event closes the holder, unlike the holders that reload on ChangeLanguage;
	/// always returns false.
	/// </summary>
	public bool HandleEvent(IEvent evt){
		Close();
		return false;
	}

	public BuffConfig FindById(int id) {
		return repo.FindById(id);
	}
	
	public void Close(){
		if(EventManager.InstanceExists){
			EventManager.instance.DetachListener(this, Events.Data_Initialized);
			EventManager.instance.DetachListener(this, Events.Inventory_Flushed);
			EventManager.instance.DetachListener(this, Events.Empty_MainMap);
		}
		// The GameObject is destroyed at the end of the frame, and OnDestroy then closes the
		// wrapped repository.
		Destroy(this.gameObject);
	}
	
}
