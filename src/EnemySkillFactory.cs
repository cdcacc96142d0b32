/// <summary>
/// Creates an EnemySkill from an enemy skill config, and has a Close call.
/// </summary>
public interface EnemySkillFactory
{
    EnemySkill Get(EnemySkillConfig config);
    void Close();
}
