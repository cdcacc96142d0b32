/// <summary>
/// Looks up a product's additional data by its int id.
/// </summary>
public interface InAppProductAdditionalRepository
{
	InAppProductAdditional FindById(int id);
}
