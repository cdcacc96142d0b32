/*
 * Lengthens the combo fade time by adding the configured seconds to the game builder's
 * ExtraComboFadeTime.
 */
using System.Collections.Generic;

[SerializeAll]
public class IncreaseComboFadeTimeOption : BaseBatonOption
{
    float seconds;

    protected IncreaseComboFadeTimeOption ()
    {
    }

    public IncreaseComboFadeTimeOption (int id, int detailsId, string description, List<ConfigParameter> configParameters, SkillContext context)
        : base (id, detailsId, description, configParameters)
    {
        if (!context.TryGet<float> ("seconds", out seconds)) {
            SkillContext.LogParameterMissing ("seconds");
        }
    }

    public override void Execute (GameDataBuilder gameDataBuilder, PlayerDataBuilder playerDataBuilder, EnemyDataBuilder enemyDataBuilder, GameContext gameContext)
    {
        // Skipped when there is no game builder. Several options add up: two 0.5 s options give 1
        // s.
        if (gameDataBuilder != null) {
            gameDataBuilder.ExtraComboFadeTime += seconds;
        }
    }
}
