/*
 * Defines an enemy skill with an id, name, description, settable Enemy, attack effect name and
 * skill logo, run through a parameterless Execute.
 */
using UnityEngine;

public interface EnemySkill {
    #region Public Properties
    int Id { get; }
    string Name { get; }
    string Description { get; }
    Enemy Enemy { get; set; }
    string AttackEffectName { get; }
    #endregion

    string SkillLogo { get; }

    void Execute();
}
