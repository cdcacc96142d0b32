/// <summary>
/// Receives the cure amount by ref, so a filter can change it in place.
/// </summary>
public delegate void RecoveryFilter(ref int cure);
