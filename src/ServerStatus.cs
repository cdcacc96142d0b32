/// <summary>
/// Server states: ready, new patch available, or maintenance.
/// </summary>
public enum ServerStatus
{
	READY,
	NEW_PATCH_AVAILABLE,
	MAINTENANCE
}
