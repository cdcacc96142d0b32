/// <summary>
/// Returns a baton option's description for an integer id, and offers Close.
/// </summary>
public interface BatonOptionDetailsRepository
{
    string FindDescriptionById(int id);
    void Close();
}
