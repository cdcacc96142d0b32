/// <summary>
/// Maps an int product id to its name string.
/// </summary>
public interface InAppProductNameRepository
{
	string FindNameById(int id);
}
