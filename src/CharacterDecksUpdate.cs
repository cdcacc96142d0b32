/*
 * Pairs a character id with that character's deck positions. Equals and GetHashCode look only at
 * the id, so a set of these keeps at most one entry per character and ignores the positions when
 * deduplicating.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class CharacterDecksUpdate
{
	public int character;
	public HashSet<DeckPosition> deckPositions = new HashSet<DeckPosition>();

	public static CharacterDecksUpdate Create(Character character){
		return new CharacterDecksUpdate() { 
			character = character.Id, 
			deckPositions = character.DeckPositions, 
		};
	}

	public override int GetHashCode() {
		// Only the character id goes into the hash, matching Equals, so equal updates always hash
		// alike.
		return Hash.HashObject(17, character);
	}

	public override bool Equals(System.Object obj)
	{
		if (ReferenceEquals(this, obj)) {
	      return true;
	    }

	    if (obj != null && obj is CharacterDecksUpdate){
	      CharacterDecksUpdate update = (CharacterDecksUpdate) obj;
	      return update.character.Equals(character);
	    }

	    return false;
	}
	
}
