/*
 * Returns the item groups linked to given character details, plus a Close call.
 */
using System.Collections.Generic;

public interface EvolutionItemRepository
{
    List<ItemGroup> FindByCharacterDetails(CharacterDetails characterDetails);
    void Close();
}
