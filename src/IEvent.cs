/// <summary>
/// A named event carrying an untyped data object, read through two getters.
/// </summary>
public interface IEvent
{
	string GetName();
	object GetData();
}
