/// <summary>
/// Write-only price text and value setters feed Build, which produces a T for the given product
/// details.
/// </summary>
public interface IProductBuilder<T>
{
	InAppProductDetail InAppProductDetail { get; }
	string Price { set; }
	float PriceValue { set; }
	T Build();
}
