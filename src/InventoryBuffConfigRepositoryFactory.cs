/*
 * Keeps one scene object whose component answers inventory buff config lookups through a flat-file
 * repository. Get creates it on first use, and Awake builds the repository and subscribes to three
 * reset events. Any of those events, or CleanUp, runs Close, which detaches the listeners and
 * destroys the object; OnDestroy then closes the repository.
 */
using UnityEngine;

public static class InventoryBuffConfigRepositoryFactory {
	public static InventoryBuffConfigRepository Get() {
		if (!Singleton<InventoryBuffConfigRepositoryHolder>.InstanceExists) {
			var gameObject = new GameObject("InventoryBuffConfigRepositoryHolder");
			gameObject.AddComponent<InventoryBuffConfigRepositoryHolder>();
		}

		return Singleton<InventoryBuffConfigRepositoryHolder>.Instance;
	}

	public static void CleanUp() {
		if (Singleton<InventoryBuffConfigRepositoryHolder>.InstanceExists) {
			Singleton<InventoryBuffConfigRepositoryHolder>.Instance.Close();
		}
	}
}

class InventoryBuffConfigRepositoryHolder : Singleton<InventoryBuffConfigRepositoryHolder>, InventoryBuffConfigRepository, IEventListener {
	InventoryBuffConfigRepository repo;
	
	void Awake() {
		repo = new FlatFileInventoryBuffConfigRepository();
		EventManager.instance.AddListener(this, Events.Data_Initialized);
		EventManager.instance.AddListener(this, Events.Inventory_Flushed);
		EventManager.instance.AddListener(this, Events.Empty_MainMap);
	}
	
	protected override void OnDestroy() {
		base.OnDestroy();
		if (repo != null) {
			repo.Close();
		}
	}
	
	/// <summary>
	/// There is no language branch here; every received event closes the holder.
	/// </summary>
	public bool HandleEvent(IEvent evt) {
		Close();
		return false;
	}
	
	public InventoryBuffConfig FindById(int id) {
		return repo.FindById(id);
	}

	/// <summary>
	/// Listeners are detached only while the event manager still exists.
	/// </summary>
	public void Close() {
		if (EventManager.InstanceExists) {
			EventManager.instance.DetachListener(this, Events.Data_Initialized);
			EventManager.instance.DetachListener(this, Events.Inventory_Flushed);
			EventManager.instance.DetachListener(this, Events.Empty_MainMap);
		}
		Destroy(gameObject);
	}
}
