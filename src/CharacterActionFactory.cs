/*
 * Produces character actions from an array of combination infos or from a destroyed stone group.
 * It also exposes recovery filters as an event and sets timed damage multipliers keyed by a string
 * id.
 */
using System;
using UnityEngine;

public interface CharacterActionFactory
{
    event RecoveryFilter recoveryFilters;
    void SetTransientDamageMultipler(String id, float multipler, float duration);
    CharacterAction[] Get(CombinationInfo[] infoes);
    StonesDestroyedCharacterAction Get(StoneGroup destroyedGroup);
}
