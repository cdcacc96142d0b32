/*
 * Adds a flat attack bonus in two places: ApplyBonus raises the baton's ExtraAtk, and Execute
 * raises the player builder's ExtraAtk at battle setup.
 */
using System.Collections.Generic;

public class IncreaseAttackOption : BaseBatonOption, IncreaseStatusOption
{
    [SerializeThis]
    int atk;

    protected IncreaseAttackOption ()
    {

    }

    public IncreaseAttackOption (int id, int detailsId, string descrition, List<ConfigParameter> configParameters, SkillContext context)
        : base (id, detailsId, descrition, configParameters)
    {
        if (!context.TryGet<int> ("atk", out atk)) {
            SkillContext.LogParameterMissing ("atk");
        }
    }

    public void ApplyBonus (Baton baton)
    {
        baton.ExtraAtk += atk;
    }

    public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        // There is no null check, so playerDataBuilder must be non-null here.
        playerDataBuilder.ExtraAtk += atk;
    }
}
