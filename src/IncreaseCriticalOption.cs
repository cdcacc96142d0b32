/*
 * Adds a critical bonus read from the "percent" parameter, both to the baton's ExtraCritical
 * through ApplyBonus and to the player builder's ExtraCri in Execute.
 */
using System.Collections.Generic;

public class IncreaseCriticalOption : BaseBatonOption, IncreaseStatusOption
{
    /// <summary>
    /// Marked for serialization one by one, since the class has no SerializeAll attribute.
    /// </summary>
    [SerializeThis]
    float percent;
    protected IncreaseCriticalOption ()
    {

    }

    public IncreaseCriticalOption (int id, int detailsId, string descrition, List<ConfigParameter> configParameters, SkillContext context)
        : base (id, detailsId, descrition, configParameters)
    {
        if (!context.TryGet<float> ("percent", out percent)) {
            SkillContext.LogParameterMissing ("percent");
        }
    }

    public void ApplyBonus (Baton baton)
    {
        baton.ExtraCritical += percent;
    }

    public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        playerDataBuilder.ExtraCri += percent;
    }
}
