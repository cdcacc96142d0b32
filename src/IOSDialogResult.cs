/// <summary>
/// Results of iOS dialogs, including the rate, remind and decline choices.
/// </summary>
public enum IOSDialogResult
{
	YES,
	NO,
	RATED,
	REMIND,
	DECLINED
}
