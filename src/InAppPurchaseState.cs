/// <summary>
/// Store transaction states: purchased, failed, deferred or restored.
/// </summary>
public enum InAppPurchaseState
{
	Purchased,
	Failed,
	Deferred,
	Restored
}
