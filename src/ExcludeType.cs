/*
 * Numbers exclusion kinds explicitly: None is 0, the four instrument families run from 1 to 4, and
 * Recover is 5.
 */
using System;


public enum ExcludeType
{
    None = 0,
    Percussion = 1,
    String = 2,
    Keyboard = 3,
    Wind = 4,
    Recover = 5,
}
