/// <summary>
/// Music player states: stopped, playing, paused, interrupted, or seeking in either direction.
/// </summary>
public enum MP_MusicPlaybackState
{
	Stopped,
	Playing,
	Paused,
	MPMInterrupted,
	SeekingForward,
	SeekingBackward
}
