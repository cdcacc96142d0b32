/// <summary>
/// Player sex choices, where None comes last, so the zero default is Male.
/// </summary>
public enum Sex
{
	Male,
	Female,
	None
}
