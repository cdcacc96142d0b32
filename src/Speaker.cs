/// <summary>
/// Who talks in a story conversation; parsed by name from the story files, and the name is part of
/// the portrait resource path.
/// </summary>
public enum Speaker
{
	Player,
	Player_Head,
	Graven,
	Graven_Head,
	Phantom_Key,
	Jack,
	Toong,
}
