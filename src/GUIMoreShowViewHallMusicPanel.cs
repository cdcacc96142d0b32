using UnityEngine;

/// <summary>
/// The music page of the hall of the orchestra. The head bar shows its counts: the pieces
/// unlocked and all the pieces there are.
/// </summary>
public class GUIMoreShowViewHallMusicPanel : MonoBehaviour
{
    public static int TotalMusic;
    public static int NumberOfMusic;
}
