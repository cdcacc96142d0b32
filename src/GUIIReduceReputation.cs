/*
 * Exposes a read-only integer Reputation.
 */
using UnityEngine;


public interface GUIIReduceReputation
{
    int Reputation { get; }
}
