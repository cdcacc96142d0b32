/*
 * Finds character details by uid, by numeric id, by parent, or all at once, and keeps three
 * obsolete evolution lookups that work on Character objects.
 */
using System;
using System.Collections.Generic;

public interface CharacterDetailsRepository
{
    CharacterDetails FindByUid(string uid);
    CharacterDetails FindById(int id);
    /// <summary>
    /// includeNoCardDrop defaults to false, so callers may leave it out.
    /// </summary>
    List<CharacterDetails> FindAll(bool includeNoCardDrop = false);
    CharacterDetails FindByParent(CharacterDetails parent);
    /// <summary>
    /// The Obsolete attribute makes every call to this member and the next two raise a compiler
    /// warning.
    /// </summary>
    [Obsolete] List<Character> FindEvolutions(Character character);
    [Obsolete] int CountEvolutions(Character character);
    [Obsolete] Character FindRegress(Character character);
    void Close();
}
