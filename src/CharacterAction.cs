/*
 * Defines a character action that runs against a combined position given as a Vector3.
 */
using UnityEngine;


public interface CharacterAction
{
    void Execute(Vector3 combinedPosition);
}
