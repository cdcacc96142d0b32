/*
 * Exposes settable callbacks for start finished and close finished; the close callback takes a
 * bool.
 */
using UnityEngine;
using System;

public interface GUIIFadeMainPanel
{
    System.Action onStartFinished { get; set; }
    System.Action<bool> onCloseFinished { get; set; }
}
