/*
 * Keeps one scene object whose component serves item details lookups (by id, by uid, by row, or
 * all at once) through a flat-file repository. Get creates it on first use, and Awake builds the
 * repository and subscribes to four events. A language change swaps in a newly built repository.
 * Any other subscribed event, or CleanUp, calls Close, which unsubscribes and destroys the object,
 * and OnDestroy then closes the repository in use.
 */
using System.Collections.Generic;
using UnityEngine;

public static class ItemDetailsRepositoryFactory {
	public static ItemDetailsRepository Get() {
		if (!Singleton<ItemDetailsRepositoryHolder>.InstanceExists) {
			var gameObject = new GameObject("ItemDetailsRepositoryHolder");
			gameObject.AddComponent<ItemDetailsRepositoryHolder>();
		}

		return Singleton<ItemDetailsRepositoryHolder>.Instance;
	}

	public static void CleanUp() {
		if (Singleton<ItemDetailsRepositoryHolder>.InstanceExists) {
			Singleton<ItemDetailsRepositoryHolder>.Instance.Close();
		}
	}
}

class ItemDetailsRepositoryHolder : Singleton<ItemDetailsRepositoryHolder>, ItemDetailsRepository, IEventListener {
	ItemDetailsRepository repo;

	void Awake() {
		repo = new FlatFileItemDetailsRepository();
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
		// Only the ChangeLanguage event keeps the holder alive.
		if (evt.GetName().Equals(Events.ChangeLanguage.ToString())) {
			repo = new FlatFileItemDetailsRepository();
		}
		else {
			Close();
		}
		return false;
	}

	public ItemDetails FindById(int id) {
		return repo.FindById(id);
	}
	
	public ItemDetails FindByUid(string uid) {
		return repo.FindByUid(uid);
	}

	public List<ItemDetails> FindAll() {
		return repo.FindAll();
	}

	public void Close() {
		// Listener removal is skipped once the event manager no longer exists, but the object is
		// destroyed either way.
		if (EventManager.InstanceExists) {
			EventManager.instance.DetachListener(this, Events.Data_Initialized);
			EventManager.instance.DetachListener(this, Events.Inventory_Flushed);
			EventManager.instance.DetachListener(this, Events.Empty_MainMap);
			EventManager.instance.DetachListener(this, Events.ChangeLanguage);
		}

		Destroy(gameObject);
	}

	public List<ItemDetails> FindByRow(int row) {
		return repo.FindByRow(row);
	}
	
	public int RowsCount() {
		return repo.RowsCount();
	}
}
