using UnityEngine;


public enum GUISortFilterTypes
{
    /// <summary>
    /// Explicit values zero to twenty without gaps; Sort is zero.
    /// </summary>
    Sort = 0,
    Name = 1,
    Times = 2,
    Bookmark = 3,
    Type = 4,
    Genre = 5,
    Reputation = 6,
    Hp = 7,
    Rec = 8,
    Atk = 9,
    Cri = 10,
    Evolution = 11,
    Option = 12,
    Level = 13,
    LevelUp = 14,
    Soul = 15,
    Facebook = 16,
    LevelPlayer = 17,
    First = 18,
    Last = 19,
    None = 20,
}
