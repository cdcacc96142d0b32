/// <summary>
/// Looks up buff configurations by integer id and offers a Close call.
/// </summary>
public interface BuffConfigRepository
{
    BuffConfig FindById(int id);
    void Close();
}
