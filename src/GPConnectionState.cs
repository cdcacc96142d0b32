/// <summary>
/// Represents the various states of connection to the Google Play Game Services.
/// </summary>

public enum GPConnectionState
{
    /// <summary>
    /// Ordered from unconfigured to connected, numbered zero to three.
    /// </summary>
    STATE_UNCONFIGURED = 0,
    STATE_DISCONNECTED = 1,
    STATE_CONNECTING = 2,
    STATE_CONNECTED = 3
}
