/*
 * Keeps one lazily created holder around BatonOptionFactoryImpl, so building options reuses the
 * same details lookup. Get creates the holder GameObject when it is missing. The data, inventory
 * and main-map events or CleanUp destroy it, and OnDestroy then closes the wrapped factory.
 */
using UnityEngine;

public static class BatonOptionFactoryFactory {

	public static BatonOptionFactory Get() {
		if (!Singleton<BatonOptionFactoryHolder>.InstanceExists){
			GameObject go = new GameObject("BatonOptionFactoryHolder");
			go.AddComponent<BatonOptionFactoryHolder>();
		}
		return Singleton<BatonOptionFactoryHolder>.Instance;
	}
	
	public static void CleanUp() {
        if (Singleton<BatonOptionFactoryHolder>.InstanceExists) {
            Singleton<BatonOptionFactoryHolder>.Instance.Close();
        }
    }
	
}

internal class BatonOptionFactoryHolder : Singleton<BatonOptionFactoryHolder>, BatonOptionFactory , IEventListener {

	private BatonOptionFactory factory;
	
	public BatonOptionFactoryHolder() {}

    private void Awake() {
		// Building the impl also fetches, and may create, the baton option details holder.
		factory = new BatonOptionFactoryImpl();
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.Inventory_Flushed);
		EventManager.instance.AddListener(this, Events.Empty_MainMap);
    }

    protected override void OnDestroy() {
		base.OnDestroy();
		if(factory != null) factory.Close();
    }
	
	/// <summary>
	/// There is no ChangeLanguage subscription here; descriptions come from the details holder,
	/// which reloads its own repository in place on that event.
	/// </summary>
	public bool HandleEvent(IEvent evt){
		Close();
		return false;
	}

	public BatonOption Get(BatonOptionConfig config) {
		return factory.Get(config);
	}
	
	public void Close(){
		if(EventManager.InstanceExists){
			EventManager.instance.DetachListener(this, Events.Data_Initialized);
			EventManager.instance.DetachListener(this, Events.Inventory_Flushed);
			EventManager.instance.DetachListener(this, Events.Empty_MainMap);
		}
		Destroy(this.gameObject);
	}
}
