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
