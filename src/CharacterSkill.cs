/*
 * Defines an active character skill with an id, name, description and a settable Character;
 * GetAction yields its action.
 */
using System;

public interface CharacterSkill {
    #region Public Properties
    int Id { get; }
    string Name { get; }
    String Description { get; }
    Character Character { get; set; }
    #endregion

    SkillCharacterAction GetAction();
}
