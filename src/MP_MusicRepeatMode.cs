/// <summary>
/// Repeat modes in which Default, distinct from None, is the zero value.
/// </summary>
public enum MP_MusicRepeatMode
{
	Default,
	None,
	One,
	All
}
