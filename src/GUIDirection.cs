/// <summary>
/// Gives each direction a signed number: Left and Right are minus and plus 850, Bottom and Top are
/// minus and plus 950, and Center is 0.
/// </summary>
public enum GUIDirection
{
    Left = -850,
    Center = 0,
    Right = 850,
    Top = 950,
    Bottom = -950
}
