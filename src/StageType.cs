/// <summary>
/// The kind of a stage; its name is part of stage cache keys, so renaming a value orphans them.
/// </summary>
public enum StageType
{
	Normal,
	SideStory,
	DailyEvent,
	SeasonEvent,
	OneTimeEvent,
	UnlockableEvent,
	WorldBoss,
	Debug,
	GameTutorial,
}
