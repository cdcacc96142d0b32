/*
 * Adds a flat HP bonus: ApplyBonus raises the baton's ExtraHp, and Execute raises the player
 * builder's ExtraHp at battle setup.
 */
using System.Collections.Generic;

public class IncreaseHpOption : BaseBatonOption, IncreaseStatusOption
{
    [SerializeThis]
    int hp;
    protected IncreaseHpOption ()
    {

    }

    public IncreaseHpOption (int id, int detailsId, string descrition, List<ConfigParameter> configParameters, SkillContext context)
        : base (id, detailsId, descrition, configParameters)
    {
        if (!context.TryGet<int> ("hp", out hp)) {
            SkillContext.LogParameterMissing ("hp");
        }
    }

    public void ApplyBonus (Baton baton)
    {
        baton.ExtraHp += hp;
    }

    public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        // Assumes a non-null playerDataBuilder; there is no guard here.
        playerDataBuilder.ExtraHp += hp;
    }
}
