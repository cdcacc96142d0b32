using System;

/// <summary>
/// Utility class for date time
/// </summary>
internal static class DateTimeUtils
{
    private static readonly DateTime Jan1St1970 = new DateTime
         (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    /// <summary>
    /// Get milliseconds since Jan1S1st1970
    /// </summary>
    public static long Millis
    {
        get
        {
            // The cast truncates fractional milliseconds.
            return (long) (DateTime.UtcNow - Jan1St1970).TotalMilliseconds;
        }
    }

    /// <summary>
    /// Convert a DateTime from unix timestamp
    ///      0: 1, 1, 1970
    ///           0
    ///         < 0 : <= 1, 1, 1970
    ///         > 0 : >= 1, 1, 1970
    /// </summary>
    /// <param name="unixTimeStamp">milliseconds since Jan1S1st1970</param>
	public static DateTime UnixTimeStampToDateTime(long unixTimeStamp)
	{
        // Unix timestamp is milliseconds past epoch
        DateTime dateTime = Jan1St1970;
        // The result is converted to local time. Input 0 gives midnight 1970-01-01 UTC, shown in
        // the local zone.
        dateTime = dateTime.AddMilliseconds(unixTimeStamp).ToLocalTime();
        return dateTime;
	}
}
