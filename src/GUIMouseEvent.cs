/*
 * Numbers the mouse down variants 0 to 2 and the mouse up variants 3 to 5.
 */
using UnityEngine;

public enum GUIMouseEvent
{
    MouseDown = 0,
    MouseDownOver = 1,
    MouseDownOut = 2,
    MouseUp = 3,
    MouseUpOver = 4,
    MouseUpOut = 5
}
