/*
 * Reads character skill configs by id or all at once, with a Close call.
 */
using System.Collections.Generic;

public interface CharacterSkillConfigRepository
{
    CharacterSkillConfig FindById(int id);
    List<CharacterSkillConfig> FindAll();
    void Close();
}
