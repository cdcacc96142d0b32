/// <summary>
/// Increase battle status
/// </summary>
public interface IncreaseStatusOption
{
	/// <summary>
	/// The bonus is applied per Baton passed in.
	/// </summary>
	void ApplyBonus(Baton baton);
}
