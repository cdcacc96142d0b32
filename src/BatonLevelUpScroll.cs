/*
 * Gives the chance that a scroll of this level upgrades a given baton.
 */
using UnityEngine;

public class BatonLevelUpScroll : ItemGroup
{
    public int level;

    public BatonLevelUpScroll ()
    {
    }

    public float GetSuccessRate (Baton baton)
    {
        // Returns the SuccessRate of the first entry whose ScrollLevel equals level; 0 at max
        // level or when no entry matches.
        if (!baton.IsLevelMax) {
            BatonUpgradeLevel exp = baton.Details.batonUpgradeLevel;
            for (int i = 0; i < exp.SuccessRates.Count; i++) {
                if (exp.SuccessRates [i].ScrollLevel == level) {
                    return exp.SuccessRates [i].SuccessRate; 
                }
            }
        }

        return 0;
    }
}
