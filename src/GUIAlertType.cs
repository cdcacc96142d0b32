/// <summary>
/// Lists GUI alert kinds, implicitly numbered from Bonus at 0 to Reset_Band at 3.
/// </summary>
public enum GUIAlertType
{
    Bonus,
    Sell,
    Empty_Stat,
    Reset_Band
}
