/// <summary>
/// Handles a single IEvent and reports the outcome as a bool.
/// </summary>
public interface IEventListener
{
	bool HandleEvent(IEvent evt);
}
