/// <summary>
/// Numbers real-time message delivery explicitly as Reliable at 0 or Unreliable at 1.
/// </summary>
public enum GP_RTM_MessageType
{
    Reliable = 0,
    Unreliable = 1
}
