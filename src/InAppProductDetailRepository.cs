/// <summary>
/// Looks up in-app product details by int id.
/// </summary>
public interface InAppProductDetailRepository
{
	InAppProductDetail FindById(int id);
}
