/*
 * Serializable record pairing a phantom key id with its deck ids, where equality and hashing use
 * only the id.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class PhantomKeyDecksUpdate
{
    public int phantomKey;
    public HashSet<int> decks = new HashSet<int>();

    public static PhantomKeyDecksUpdate Create(PhantomKey phantomKey)
    {
        return new PhantomKeyDecksUpdate
        {
            phantomKey = phantomKey.Id,
            decks = phantomKey.Decks
        };
    }

    /// <summary>
    /// Hash and Equals both depend on phantomKey alone, so a HashSet keeps one update per key and
    /// ignores later ones with different decks.
    /// </summary>
    public override int GetHashCode()
    {
        return 59 + phantomKey;
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(this, obj))
        {
            return true;
        }

        if (obj != null && obj is PhantomKeyDecksUpdate)
        {
            var update = (PhantomKeyDecksUpdate)obj;
            return update.phantomKey == phantomKey;
        }

        return false;
    }
}
