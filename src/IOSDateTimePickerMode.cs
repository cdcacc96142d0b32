/// <summary>
/// iOS date-time picker modes numbered from 1, so zero matches no member.
/// </summary>
public enum IOSDateTimePickerMode
{
	Time = 1,
	Date = 2,
	DateAndTime = 3,
	CountdownTimer = 4
}
