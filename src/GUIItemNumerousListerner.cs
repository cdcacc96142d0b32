/*
 * Runs against a UIPanel and UIWidget pair and returns a bool result.
 */
using UnityEngine;

public interface GUIItemNumerousListerner
{
    bool Execute(UIPanel _panel, UIWidget _widget);
}
