/// <summary>
/// Enumerates enemy skill templates with implicit numbering. The blank line after Shield is only
/// spacing, so Shield is 0, Angry is 1 and the last member, MultipleAttacks, is 37.
/// </summary>
public enum EnemySkillTemplate
{
    Shield,

    Angry,
    ReduceRecoverPercent,
    ReduceSkillDurationPercent,
    MinimumStoneCombine,
    PhantomMask1,
    PhantomMask2,
    PhantomMask3,
    ReturnDamage,
    DecreaseComboDuration,
    RandomAttackCoolDownTime,
    ReverseMovement,
    SnowObstacle,
    PhantomTouch,
    LoveIsTruePower,
    HeartAttack,
    SuddentAttack,
    DamageIncreaseEachAttack,
    DamagePerSecond,
    OverRecAttackOnly,
    OnlyLv3StoneCanAttack,
    RandomGenre,
    HealInSecond,
    DamageInPercent,
    Poison,
    FeverDrop,
    FeverBeat,
    HardLock,
    GravityReverse,
    Silent,
    Stun,
    Unpass,
    RubbishStone,
    DegradedStone,
    StickyStones,
    StickyGum,
    RunAway,
    MultipleAttacks
}
