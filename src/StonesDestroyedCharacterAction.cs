using UnityEngine;

/// <summary>
/// Action run for a group of stones that vanished without combining.
/// </summary>
public interface StonesDestroyedCharacterAction
{
    void Execute(Vector3[] destroyPositions);
}
