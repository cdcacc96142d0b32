/// <summary>
/// Rises with severity, so each level compares above all quieter ones.
/// </summary>
public enum GPLogLevel
{
    /// <summary> Log level verbose.</summary>
    VERBOSE = 0,

    /// <summary> Log level info.</summary>
    INFO = 1,

    /// <summary> Log level warning.</summary>
    WARNING = 2,

    /// <summary> Log level error.</summary>
    ERROR = 3
}
