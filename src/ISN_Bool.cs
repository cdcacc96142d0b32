/// <summary>
/// A yes/no enum in which Yes is zero, so Yes is the default value.
/// </summary>
public enum ISN_Bool
{
	Yes,
	No
}
