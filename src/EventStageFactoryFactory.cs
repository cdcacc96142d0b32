/*
 * Keeps one scene object whose component forwards event stage requests to an
 * EventStageFactoryImpl. Get creates it on first use, and Awake builds the factory and subscribes
 * to three reset events. It does not listen for language changes, and any event it receives closes
 * it. Closing detaches the listeners and destroys the object, and OnDestroy then closes the
 * factory.
 */
using UnityEngine;

public static class EventStageFactoryFactory {
	public static EventStageFactory Get() {
		if (!Singleton<EventStageFactoryHolder>.InstanceExists) {
			var gameObject = new GameObject("EventStageFactoryHolder");
			gameObject.AddComponent<EventStageFactoryHolder>();
		}
		
		return Singleton<EventStageFactoryHolder>.Instance;
	}
}

class EventStageFactoryHolder : Singleton<EventStageFactoryHolder>, EventStageFactory, IEventListener {
	EventStageFactory factory;

	void Awake() {
		factory = new EventStageFactoryImpl();
		EventManager.instance.AddListener(this, Events.Data_Initialized);
		EventManager.instance.AddListener(this, Events.Inventory_Flushed);
		EventManager.instance.AddListener(this, Events.Empty_MainMap);
	}

	protected override void OnDestroy() {
		base.OnDestroy();
		if (factory != null) {
			factory.Close();
		}
	}

	/// <summary>
	/// The event is not inspected; each of the three subscribed events leads to Close.
	/// </summary>
	public bool HandleEvent(IEvent evt) {
		Close();
		return false;
	}

	public EventStage Get(SimpleJSON.JSONNode node, StageType stageType, EventDetails eventDetails) {
		return factory.Get(node, stageType, eventDetails);
	}

	public EventStage Get(int id, int sequence, StageType stageType, EventDetails eventDetails) {
		return factory.Get(id, sequence, stageType, eventDetails);
	}

	public void Close() {
		if (EventManager.InstanceExists) {
			EventManager.instance.DetachListener(this, Events.Data_Initialized);
			EventManager.instance.DetachListener(this, Events.Inventory_Flushed);
			EventManager.instance.DetachListener(this, Events.Empty_MainMap);
		}

		Destroy(gameObject);
	}
}
