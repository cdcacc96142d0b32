using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's event bus. Listeners register per event name. TriggerEvent delivers at once;
/// QueueEvent delivers on a later frame, in the order queued. Listeners get an event in the order
/// they registered, and one that returns true from HandleEvent consumes it, so the later ones don't
/// get it. The manager outlives scene loads, and listeners that were destroyed are dropped.
/// </summary>
public class EventManager : MonoBehaviour
{
    private static EventManager current;

    private readonly Dictionary<string, List<IEventListener>> listeners = new Dictionary<string, List<IEventListener>>();
    private readonly Queue<KeyValuePair<int, IEvent>> queue = new Queue<KeyValuePair<int, IEvent>>();

    /// <summary>
    /// The live manager; one is created when there is none.
    /// </summary>
    public static EventManager instance
    {
        get
        {
            if (current == null)
            {
                current = FindObjectOfType<EventManager>();
                if (current == null)
                {
                    current = new GameObject("EventManager").AddComponent<EventManager>();
                }
            }
            return current;
        }
    }

    /// <summary>
    /// Whether a manager is live, without creating one.
    /// </summary>
    public static bool InstanceExists
    {
        get
        {
            return current != null;
        }
    }

    private void Awake()
    {
        if (current == null)
        {
            current = this;
        }
        SceneLoader.DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// False when the listener is already registered for the event.
    /// </summary>
    public bool AddListener(IEventListener listener, string eventName)
    {
        List<IEventListener> list;
        if (!listeners.TryGetValue(eventName, out list))
        {
            list = new List<IEventListener>();
            listeners.Add(eventName, list);
        }
        if (IndexOf(list, listener) >= 0)
        {
            return false;
        }
        list.Add(listener);
        return true;
    }

    /// <summary>
    /// False when the listener was not registered for the event.
    /// </summary>
    public bool DetachListener(IEventListener listener, string eventName)
    {
        List<IEventListener> list;
        if (!listeners.TryGetValue(eventName, out list))
        {
            return false;
        }
        int index = IndexOf(list, listener);
        if (index < 0)
        {
            return false;
        }
        list.RemoveAt(index);
        return true;
    }

    public bool HaveListeners(string eventName)
    {
        List<IEventListener> list;
        return listeners.TryGetValue(eventName, out list) && list.Exists(listener => !IsDestroyed(listener));
    }

    public void QueueEvent(IEvent evt)
    {
        queue.Enqueue(new KeyValuePair<int, IEvent>(Time.frameCount, evt));
    }

    /// <summary>
    /// Listeners added while the event is handled don't get it; ones detached meanwhile don't either.
    /// </summary>
    public void TriggerEvent(IEvent evt)
    {
        List<IEventListener> list;
        if (!listeners.TryGetValue(evt.GetName(), out list))
        {
            return;
        }
        foreach (IEventListener listener in list.ToArray())
        {
            int index = IndexOf(list, listener);
            if (index < 0)
            {
                continue;
            }
            if (IsDestroyed(listener))
            {
                list.RemoveAt(index);
                continue;
            }
            if (listener.HandleEvent(evt))
            {
                break;
            }
        }
    }

    /// <summary>
    /// Delivers the events queued before this frame; those queued meanwhile wait for the next one.
    /// </summary>
    private void Update()
    {
        int frame = Time.frameCount;
        while (queue.Count > 0 && queue.Peek().Key < frame)
        {
            TriggerEvent(queue.Dequeue().Value);
        }
    }

    /// <summary>
    /// By reference, since some listeners count every instance of their class as equal.
    /// </summary>
    private static int IndexOf(List<IEventListener> list, IEventListener listener)
    {
        return list.FindIndex(item => ReferenceEquals(item, listener));
    }

    private static bool IsDestroyed(IEventListener listener)
    {
        Object unityObject = listener as Object;
        return (object)unityObject != null && unityObject == null;
    }
}
