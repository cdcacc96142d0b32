/// <summary>
/// Google Analytics hit types, such as page views, events and transactions.
/// </summary>
public enum GoogleAnalyticsHitType
{
	PAGEVIEW,
	APPVIEW,
	EVENT,
	
	TRANSACTION,
	ITEM,
	SOCIAL,
	EXCEPTION,
	TIMING
}
