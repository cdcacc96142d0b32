/*
 * Component holding the music clips that a boss theme prefab provides.
 */
using UnityEngine;

public class ThemeSource : BaseMonoBehaviour {

    public AudioClip[] bgms;

}
