/*
 * Turns one skill config, or a list of them, into character skills, and has a Close call.
 */
using System.Collections.Generic;

public interface CharacterSkillFactory
{
    CharacterSkill Get(CharacterSkillConfig config);
    List<CharacterSkill> GetAll(List<CharacterSkillConfig> configs);
    void Close();
}
