// Stand-in for the OneSignal push-notification SDK (plain stand-in, no push service): only the nested types
// that the project's OneSignalPlatform interface names.
using System.Collections.Generic;

public class OneSignal
{
    public enum LOG_LEVEL { NONE, FATAL, ERROR, WARN, INFO, DEBUG, VERBOSE }

    public delegate void NotificationReceived(string message, Dictionary<string, object> additionalData, bool isActive);
}
