/// <summary>
/// Looks up the details for a Region value.
/// </summary>
public interface RegionDetailsRepository
{
	RegionDetails FindByRegion(Region region);
}
