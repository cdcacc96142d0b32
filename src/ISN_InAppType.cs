/// <summary>
/// Whether an in-app product is consumable or non-consumable.
/// </summary>
public enum ISN_InAppType
{
	Consumable,
	NonConsumable
}
