/// <summary>
/// Enumerates buff templates with implicit values from zero in declaration order. The blank lines
/// only group members, and numbering runs on across them: CustomFeverComboStep is 6,
/// AttackPercentAfterCombo is 7, FeverDecreased is 18 and ExtraDropBaton is 28.
/// </summary>
public enum BuffTemplate {
    CustomGameStatusPercent,
    CustomGameTime,
    StoneTypeChancesCustomizer,
    RecoveryForFever,
    CustomStonesForSkill,
    CustomFeverBrokenStep,
    CustomFeverComboStep,

    AttackPercentAfterCombo,
    AttackPercentBeforeCombo,
    HpDrain,
    AutoRecovery,
    DeathProtection,
    DecreaseRangeEnemySkill,
    IncreasePlayerSkill,
    DecreasePercentEnemySkill,
    SilencePercentEnemySkill,
    DecreaseUnPassEnemySkill,
    ReflectEnemyDamage,

    FeverDecreased,
    ExtraFeaturingPoint,
    FeverDecreasedWillBack,
    DeathProtectionForFever,
    FullCriticalPlayer,
    FeverDecreaseByLevel,
    DecreaseGooeyEnemySkill,
    DecreaseGumEnemySkill,
    ExtraDropPhantomKey,
    ExtraDropItem,
    ExtraDropBaton
}
