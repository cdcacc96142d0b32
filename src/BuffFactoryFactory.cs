/*
 * Provides buffs through a lazily created holder that wraps BuffFactoryImpl and forwards
 * Get(config, phantomKeyLevel) to it. Get creates the holder GameObject when it is missing. A
 * language change replaces the wrapped factory with a new one. The data, inventory and main-map
 * events or CleanUp destroy the holder, and OnDestroy then closes the factory.
 */
using UnityEngine;

public static class BuffFactoryFactory {

	public static BuffFactory Get() {
		if (!Singleton<BuffFactoryHolder>.InstanceExists){
			GameObject go = new GameObject("BuffFactoryHolder");
			go.AddComponent<BuffFactoryHolder>();
		}
		return Singleton<BuffFactoryHolder>.Instance;
	}
	
	public static void CleanUp() {
        if (Singleton<BuffFactoryHolder>.InstanceExists) {
            Singleton<BuffFactoryHolder>.Instance.Close();
        }
    }
			
}

internal class BuffFactoryHolder : Singleton<BuffFactoryHolder>, BuffFactory , IEventListener {

	private BuffFactory factory;
	
	public BuffFactoryHolder(){}

    private void Awake() {
		factory = new BuffFactoryImpl();
		EventManager.instance.AddListener(this, Events.ChangeLanguage);
        EventManager.instance.AddListener(this, Events.Data_Initialized);
        EventManager.instance.AddListener(this, Events.Inventory_Flushed);
		EventManager.instance.AddListener(this, Events.Empty_MainMap);
    }

    protected override void OnDestroy() {
		base.OnDestroy();
		if(factory != null) factory.Close();
    }
	
	public bool HandleEvent(IEvent evt){
		if (evt.GetName().Equals(Events.ChangeLanguage.ToString())) { 
			// Later Get calls go to this new factory, since the field is read on each call.
			factory = new BuffFactoryImpl();
		} else {
			Close();
		}
		return false;
	}

	public Buff Get(BuffConfig config, int phantomKeyLevel) {
		return factory.Get(config, phantomKeyLevel);
	}
	
	public void Close(){
		if(EventManager.InstanceExists){
			// Detaches the same four events that Awake registered.
			EventManager.instance.DetachListener(this, Events.ChangeLanguage);
			EventManager.instance.DetachListener(this, Events.Data_Initialized);
			EventManager.instance.DetachListener(this, Events.Inventory_Flushed);
			EventManager.instance.DetachListener(this, Events.Empty_MainMap);
		}
		Destroy(this.gameObject);
	}
}
