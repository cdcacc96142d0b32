/// <summary>
/// Enumerates character skill templates with implicit values in declaration order, from
/// EnemyTimeScaleCustomizer at 0 to AtkRecCriIncreaseSpecial at 30. Adding a member anywhere but
/// the end shifts every later number.
/// </summary>
public enum CharacterSkillTemplate
{
    EnemyTimeScaleCustomizer,
    Shock,
    IncreaseAttack,
    Chilling,
    LifeSteal,
    DirectHeal,
    AutoRecovery,
    DefendUp,
    DefendUpEx,
    RecUp,
    PhantomKeyCdPlus,
    SelfAttack,
    IncreaseCriticalRateAndScale,
    FeaturingPowerCollectionUp,
    SilencePassive,
    RecAndAttackUp,
    ShockAndUnActiveSkill,
    TurnLevel1ToHeartStone,
    SameGenreIncreaseAttack,
    SelfAttackPlusExtraComboAttack,
    TurnLevel1ToLevel3Stone,
    DamageInPercentToPhantomAndCharacter,
    ChangeHeartToLevel2Stone,
    InstantKill,
    DebuffAndFreeze,
    DebuffAndSilentPassive,
    ChangeGenre,
    DurationPlusInSecond,
    CopyCat,
    IncreaseComboTime,
    AtkRecCriIncreaseSpecial
}
