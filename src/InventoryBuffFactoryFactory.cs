/*
 * Keeps one scene object whose component builds inventory buffs through an
 * InventoryBuffFactoryImpl. Get creates it on first use, and Awake builds the factory and
 * subscribes to four events. A language change replaces the factory with a new one, which reloads
 * its descriptions. The other events and CleanUp call Close, which unsubscribes and destroys the
 * object, and OnDestroy then closes the factory.
 */
using System;
using UnityEngine;

public static class InventoryBuffFactoryFactory {
	public static InventoryBuffFactory Get() {
		if (!Singleton<InventoryBuffFactoryHolder>.InstanceExists) {
			var gameObject = new GameObject("InventoryBuffFactoryHolder");
			gameObject.AddComponent<InventoryBuffFactoryHolder>();
		}
		
		return Singleton<InventoryBuffFactoryHolder>.Instance;
	}

	/// <summary>
	/// Does nothing when no holder exists.
	/// </summary>
	public static void CleanUp() {
		if (Singleton<InventoryBuffFactoryHolder>.InstanceExists) {
			Singleton<InventoryBuffFactoryHolder>.Instance.Close();
		}
	}
}

class InventoryBuffFactoryHolder : Singleton<InventoryBuffFactoryHolder>, InventoryBuffFactory, IEventListener {
	InventoryBuffFactory factory;
	
	void Awake() {
		factory = new InventoryBuffFactoryImpl();
		EventManager.instance.AddListener(this, Events.Data_Initialized);
		EventManager.instance.AddListener(this, Events.Inventory_Flushed);
		EventManager.instance.AddListener(this, Events.Empty_MainMap);
		EventManager.instance.AddListener(this, Events.ChangeLanguage);
	}
	
	protected override void OnDestroy() {
		base.OnDestroy();
		if (factory != null) {
			factory.Close();
		}
	}
	
	public bool HandleEvent(IEvent evt) {
		// Events are matched by comparing their name with the string form of the ChangeLanguage
		// member.
		if (evt.GetName().Equals(Events.ChangeLanguage.ToString())) {
			factory = new InventoryBuffFactoryImpl();
		}
		else {
			Close();
		}
		return false;
	}
	
	public Buff Get(InventoryBuffConfig config) {
		return factory.Get(config);
	}

	public void Close() {
		if (EventManager.InstanceExists) {
			EventManager.instance.DetachListener(this, Events.Data_Initialized);
			EventManager.instance.DetachListener(this, Events.Inventory_Flushed);
			EventManager.instance.DetachListener(this, Events.Empty_MainMap);
			EventManager.instance.DetachListener(this, Events.ChangeLanguage);
		}
		Destroy(gameObject);
	}
}
