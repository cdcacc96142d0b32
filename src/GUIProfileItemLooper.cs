/*
 * Holds a reference to a profile image widget and declares a Type enum; it has no behaviour of its
 * own.
 */
using UnityEngine;

using System;

public class GUIProfileItemLooper : MonoBehaviour
{
    public enum Type
    {
        Texture2d,
        Sprite2d,
        Sprites,
    }

    public UIWidget profileImage;
}
