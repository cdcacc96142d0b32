/// <summary>
/// Contract for building event details from an id and end time.
/// </summary>
public interface EventDetailsFactory
{
    EventDetails Get(int id, long endTime);
    void Close();
}
