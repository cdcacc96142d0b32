/*
 * Keeps one scene object whose component forwards event details requests to an
 * EventDetailsFactoryImpl. Get creates the holder when none exists, and Awake builds the factory
 * and subscribes to four events. A language change builds a new factory, so its tables are
 * reparsed with the localization data. Any other subscribed event closes the holder by
 * unsubscribing and destroying its object, and OnDestroy then closes the factory.
 */
using System;
using UnityEngine;

public static class EventDetailsFactoryFactory {
	public static EventDetailsFactory Get() {
		if (!Singleton<EventDetailsFactoryHolder>.InstanceExists) {
			var gameObject = new GameObject("EventDetailsFactoryHolder");
			gameObject.AddComponent<EventDetailsFactoryHolder>();
		}
		
		return Singleton<EventDetailsFactoryHolder>.Instance;
	}
}

class EventDetailsFactoryHolder : Singleton<EventDetailsFactoryHolder>, EventDetailsFactory, IEventListener {
	EventDetailsFactory factory;

	void Awake() {
		factory = new EventDetailsFactoryImpl();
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

	/// <summary>
	/// Returns false for every event, whichever branch runs.
	/// </summary>
	public bool HandleEvent(IEvent evt) {
		if (evt.GetName().Equals(Events.ChangeLanguage.ToString())) {
			factory = new EventDetailsFactoryImpl();
		}
		else {
			Close();
		}
		return false;
	}

	public EventDetails Get(int id, long endTime) {
		return factory.Get(id, endTime);
	}
	
	public void Close() {
		// Unsubscribing is skipped when the event manager no longer exists.
		if (EventManager.InstanceExists) {
			EventManager.instance.DetachListener(this, Events.Data_Initialized);
			EventManager.instance.DetachListener(this, Events.Inventory_Flushed);
			EventManager.instance.DetachListener(this, Events.Empty_MainMap);
			EventManager.instance.DetachListener(this, Events.ChangeLanguage);
		}

		Destroy(gameObject);
	}
}
