/// <summary>
/// States a Google purchase can be in: purchased, canceled or refunded.
/// </summary>
public enum GooglePurchaseState
{
	PURCHASED,
	CANCELED,
	REFUNDED
}
