/*
 * Produces a levelled-up baton without changing the one passed in.
 */
using UnityEngine;

public class BatonLevelUpCalculatorImpl : BatonLevelUpCalculator
{
    public BatonLevelUpCalculatorImpl ()
    {
    }

    public Baton LevelUp (Baton baton, int batonMaxLevel = 10)
    {
        // Below batonMaxLevel (default 10) a new Baton one level higher is built from the same
        // data with isNew false; otherwise the same instance is returned.
        if (baton.Level < batonMaxLevel) {
            return new Baton(baton.Id,
                baton.Details,
                baton.StartAtk,
                baton.StartRec,
                baton.StartHp,
                baton.Level + 1,
                baton.Sell,
                baton.StartCritical,
                baton.FixedOption,
                baton.Options,
                baton.Decks,
                baton.CreatedDate,
                baton.IsBookmark,
                false);
        }
        return baton;
    }
}
