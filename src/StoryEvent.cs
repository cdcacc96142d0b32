/// <summary>
/// When an in-stage conversation plays; parsed by name from the story files. NONE is the default.
/// </summary>
public enum StoryEvent
{
	NONE,
	BEFORE_BATTLE,
	BEFORE_ENEMY,
	AFTER_ENEMY,
	AFTER_BATTLE,
}
