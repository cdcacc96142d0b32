using UnityEngine;

/// <summary>
/// The phantom key page of the hall of the orchestra. The head bar shows its counts: the keys
/// collected and all the keys there are.
/// </summary>
public class GUIMoreShowViewHallPhantomkeyPanel : MonoBehaviour
{
    public static int TotalPhantomKey;
    public static int NumberOfPhantomKey;
}
