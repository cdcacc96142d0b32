/*
 * Lazily creates one scene object whose component answers enemy details lookups by forwarding them
 * to a flat-file repository. Get makes the holder on first use, and Awake builds the repository
 * and subscribes to four events. A language change swaps in a newly built repository. Any other
 * subscribed event, or CleanUp, runs Close, which unsubscribes and destroys the object, and
 * OnDestroy then closes the repository.
 */
using System.Collections.Generic;
using UnityEngine;

public static class EnemyDetailsRepositoryFactory {
	public static EnemyDetailsRepository Get() {
		// The holder component is built only when no instance exists yet; later calls reuse it.
		if (!Singleton<EnemyDetailsRepositoryHolder>.InstanceExists) {
			var gameObject = new GameObject("EnemyDetailsRepositoryHolder");
			gameObject.AddComponent<EnemyDetailsRepositoryHolder>();
			Debug.Log("create: " + gameObject.name);
		}
		return Singleton<EnemyDetailsRepositoryHolder>.Instance;
	}

	public static void CleanUp() {
		if (Singleton<EnemyDetailsRepositoryHolder>.InstanceExists) {
			Singleton<EnemyDetailsRepositoryHolder>.Instance.Close();
		}
	}
}

class EnemyDetailsRepositoryHolder : Singleton<EnemyDetailsRepositoryHolder>, EnemyDetailsRepository, IEventListener {
	EnemyDetailsRepository repo;

	void Awake() {
		repo = new FlatFileEnemyDetailsRepository();
		EventManager.instance.AddListener(this, Events.ChangeLanguage);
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

	public bool HandleEvent(IEvent evt) {
		// Events are told apart by comparing the event's name to the enum member's name.
		if (evt.GetName().Equals(Events.ChangeLanguage.ToString())) {
			repo = new FlatFileEnemyDetailsRepository();
		}
		else {
			Close();
		}
		return false;
	}

	public List<EnemyDetails> FindAll(bool includeNoCardDrop=false) {
		return repo.FindAll(includeNoCardDrop);
	}

	public EnemyDetails FindById(int id) {
		return repo.FindById(id);
	}
	
	public EnemyDetails FindByUid(string uid) {
		return repo.FindByUid(uid);
	}
	
	public void Close() {
		Debug.Log("EnemyDetailsRepositoryHolder.Close()");
		if (EventManager.InstanceExists) {
			EventManager.instance.DetachListener(this, Events.ChangeLanguage);
			EventManager.instance.DetachListener(this, Events.Data_Initialized);
			EventManager.instance.DetachListener(this, Events.Inventory_Flushed);
			EventManager.instance.DetachListener(this, Events.Empty_MainMap);
		}

		Destroy(gameObject);
	}
}
