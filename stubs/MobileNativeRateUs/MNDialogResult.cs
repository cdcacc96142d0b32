// The plug-in's own result enum (Mobile Native Pop Ups), moved here from src/ so that the stand-in can name it.
/// <summary>
/// The first five members share their values 0 to 4 with IOSDialogResult; CLOSED adds 5.
/// </summary>
public enum MNDialogResult
{
	YES,
	NO,
	RATED,
	REMIND,
	DECLINED,
	CLOSED
}
