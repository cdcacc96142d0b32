/// <summary>
/// Offers the same reliable or unreliable choice for packages, implicitly numbered 0 and 1.
/// </summary>
public enum GP_RTM_PackageType
{
    RELIABLE,
    UNRELIABLE
}
