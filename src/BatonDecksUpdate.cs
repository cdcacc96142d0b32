/*
 * Carries one baton's id and its set of deck ids. Equals and GetHashCode use only the id, so a
 * HashSet of these keeps one entry per baton.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class BatonDecksUpdate
{
	public int baton;
	public HashSet<int> decks = new HashSet<int>();

	public static BatonDecksUpdate Create(Baton baton){
		return new BatonDecksUpdate() { 
			baton = baton.Id, 
			decks = baton.Decks, 
		};
	}

	public override int GetHashCode() {
		// Example: baton 7 hashes to 60, which fits Equals comparing only baton.
		return 53 + baton;
	}

	public override bool Equals(System.Object obj)
	{
		if (ReferenceEquals(this, obj)) {
	      return true;
	    }

	    if (obj != null && obj is BatonDecksUpdate){
	      BatonDecksUpdate update = (BatonDecksUpdate) obj;
	      return update.baton == this.baton;
	    }

	    return false;
	}
	
}
