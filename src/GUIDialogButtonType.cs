/// <summary>
/// Numbers dialog button kinds explicitly and without gaps, from Bookmark at 0 to Accept at 13.
/// </summary>
public enum GUIDialogButtonType
{
    Bookmark = 0,
    UnBookmark = 1,
    Ok = 2,
    Sell = 3,
    Confirm = 4,
    Select = 5,
    Profile = 6,
    Levelup = 7,
    Evolution = 8,
    Cancel = 9,
    Inventory = 10,
    Consume = 11,
    Buy = 12,
    Accept = 13
}
