/// <summary>
/// Extends PassiveSkill with a flag telling whether the skill is immune to silent.
/// </summary>
public interface EnemyPassiveSkill : PassiveSkill
{
    #region Properties
    bool ImmuneToSilent { get; }
    #endregion
}
