// Stand-in for the OneSignal push-notification SDK (plain stand-in, no push service): only the nested types
// that the project's OneSignalPlatform interface names.
using System.Collections.Generic;

public class OneSignal
{
    public enum LOG_LEVEL { }

    public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);
}
