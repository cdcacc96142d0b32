/// <summary>
/// Reports whether an object has finished initializing.
/// </summary>
public interface Initializable
{
	bool IsInitialized { get; }
}
