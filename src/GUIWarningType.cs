/// <summary>
/// Lists three warning kinds, implicitly numbered 0 to 2.
/// </summary>
public enum GUIWarningType
{
    Weight_Overflow,
    Stamina_Empty,
    Reset_Band
}
