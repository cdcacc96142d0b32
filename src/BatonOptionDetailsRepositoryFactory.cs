/*
 * Supplies baton option description text through a lazily created holder GameObject that wraps a
 * flat-file repository. Get creates the holder if it is missing, and lookups go to
 * FindDescriptionById on the wrapped repository. A language change reloads that repository in
 * place, while the data, inventory and main-map events or CleanUp destroy the holder.
 */
using UnityEngine;

public static class BatonOptionDetailsRepositoryFactory {
	
	public static BatonOptionDetailsRepository Get() {
		if (!Singleton<BatonOptionDetailsRepositoryHolder>.InstanceExists) {
			GameObject go = new GameObject("BatonOptionDetailsRepositoryHolder");
			go.AddComponent<BatonOptionDetailsRepositoryHolder>();
		}
		return Singleton<BatonOptionDetailsRepositoryHolder>.Instance;
	}
	
	public static void CleanUp() {
        if (Singleton<BatonOptionDetailsRepositoryHolder>.InstanceExists) {
            Singleton<BatonOptionDetailsRepositoryHolder>.Instance.Close();
        }
    }
			
}

/// <summary>
/// BatonOptionFactoryImpl fetches this holder in its constructor to look up option descriptions.
/// </summary>
internal class BatonOptionDetailsRepositoryHolder : Singleton<BatonOptionDetailsRepositoryHolder>, BatonOptionDetailsRepository , IEventListener {

	private BatonOptionDetailsRepository repo;
	
	public BatonOptionDetailsRepositoryHolder() {}

    private void Awake() {
		repo = new FlatFileBatonOptionDetailsRepository();
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.Inventory_Flushed);
		EventManager.instance.AddListener(this, Events.Empty_MainMap);
		EventManager.instance.AddListener(this, Events.ChangeLanguage);
    }

    protected override void OnDestroy() {
		base.OnDestroy();
		if(repo != null) repo.Close();
    }
	
	public bool HandleEvent(IEvent evt){
		// Events are told apart by comparing the event name with the string form of the enum
		// member.
		if (evt.GetName().Equals(Events.ChangeLanguage.ToString())) {
			repo = new FlatFileBatonOptionDetailsRepository();
		} else {
			Close();
		}
		return false;
	}

	public string FindDescriptionById(int id) {
		return repo.FindDescriptionById(id);
	}
	
	public void Close(){
		if(EventManager.InstanceExists){
			EventManager.instance.DetachListener(this, Events.Data_Initialized);
			EventManager.instance.DetachListener(this, Events.Inventory_Flushed);
			EventManager.instance.DetachListener(this, Events.Empty_MainMap);
			EventManager.instance.DetachListener(this, Events.ChangeLanguage);
		}
		// OnDestroy runs after the deferred Destroy and closes the wrapped repository.
		Destroy(this.gameObject);
	}
}
