/// <summary>
/// Shuffle modes in which Default, distinct from Off, is the zero value.
/// </summary>
public enum MP_MusicShuffleMode
{
	Default,
	Off,
	Songs,
	Albums
}
