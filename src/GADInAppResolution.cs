/// <summary>
/// Lists in-app resolution outcomes: success at 0, then failure, invalid product and cancelled.
/// </summary>
public enum GADInAppResolution
{
	RESOLUTION_SUCCESS,
	RESOLUTION_FAILURE,
	RESOLUTION_INVALID_PRODUCT,
	RESOLUTION_CANCELLED
}
