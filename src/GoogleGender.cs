/// <summary>
/// Gender values, with Unknown as the zero and therefore default value.
/// </summary>
public enum GoogleGender
{
	Unknown,
	Male,
	Female
}
