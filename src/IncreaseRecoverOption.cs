/*
 * Adds a flat recovery bonus from the "rec" parameter: ApplyBonus feeds the baton's ExtraRec, and
 * Execute adds the same amount to the player builder's ExtraRec.
 */
using System.Collections.Generic;

public class IncreaseRecoverOption : BaseBatonOption, IncreaseStatusOption
{
    [SerializeThis]
    int rec;
    protected IncreaseRecoverOption ()
    {

    }

    public IncreaseRecoverOption (int id, int detailsId, string descrition, List<ConfigParameter> configParameters, SkillContext context)
        : base (id, detailsId, descrition, configParameters)
    {
        // A missing rec is only logged, and construction continues.
        if (!context.TryGet<int> ("rec", out rec)) {
            SkillContext.LogParameterMissing ("rec");
        }
    }

    public void ApplyBonus (Baton baton)
    {
        baton.ExtraRec += rec;
    }

    public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        playerDataBuilder.ExtraRec += rec;
    }
}
