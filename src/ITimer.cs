/// <summary>
/// A pausable clock with an adjustable time scale and a read-only frame delta.
/// </summary>
public interface ITimer
{
	bool pause { get; set; }

	float timeScale { get; set; }

	float deltaTime { get; }
}
