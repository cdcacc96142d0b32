/// <summary>
/// Lets callers register, detach and query EventManager listeners by an Events value, passing
/// e.ToString() as the key to the string-based overloads and returning their results unchanged.
/// </summary>
public static class EventManagerExtensions {
	public static bool AddListener(this EventManager manager, IEventListener listener, Events e) {
		return manager.AddListener(listener, e.ToString());
	}

	public static bool DetachListener(this EventManager manager, IEventListener listener, Events e) {
		return manager.DetachListener(listener, e.ToString());
	}

	public static bool HaveListeners(this EventManager manager, Events e) {
		return manager.HaveListeners(e.ToString());
	}
}
