/// <summary>
/// Lists the baton option kinds by name. With no explicit values, each member's number is its
/// position from zero, so IncreaseCritical is 0 and WhenYouHpReduceAtkWillIncrease is 23; inserting
/// a member shifts every later number.
/// </summary>
public enum BatonOptionTemplate
{
    IncreaseCritical,
    IncreaseAttack,
    IncreaseRecover,
    IncreaseHp,
    IncreaseComboFadeTime,
    StoneTypeChancesCustomizer,
    HpDrain,
    BlockDamage,
    DeactivatePhantomkeyNegative,
    CustomGameTime,
    CustomFeverComboStep,
    CustomGameStatusPercent,
    RandomPercentTime,
    CustomStonesForSkill,
    HeartAttackPercent,
    CriticalAttackWillEffect,
    MultiplierDamageByCombo,
    GenreControl,
    GenreGameStatusPercent,
    GenreMultiplierDamage,
    MysteriesGameStatusPercent,
    RandomPercentAtacktWillMiniShock,
    WhenEnemyDiePlayerHpWillFull,
    WhenYouHpReduceAtkWillIncrease,
}
