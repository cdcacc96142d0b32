/*
 * Builds a snapshot of which characters, batons and phantom keys sit in decks, and converts it to
 * and from JSON. GetFromInventory fills it from an Inventory. ToJSON writes an object with
 * characters, batons and phantomKeys arrays, and FromJSON reads that same shape back. The
 * character and baton sets dedupe entries by item id, so a repeated id keeps its first entry and
 * drops later ones rather than merging them.
 */
using System.Collections.Generic;
using SimpleJSON;
using UnityEngine;

public class DecksUpdate
{
	public HashSet<CharacterDecksUpdate> characters = new HashSet<CharacterDecksUpdate>();
	public HashSet<BatonDecksUpdate> batons = new HashSet<BatonDecksUpdate>();
	public HashSet<PhantomKeyDecksUpdate> phantomKeys = new HashSet<PhantomKeyDecksUpdate>();

	public static DecksUpdate FromJSON(string json){
		var node = JSON.Parse(json);

		DecksUpdate decksUpdate = new DecksUpdate();
		// An empty array skips the loop and leaves the set empty.
		if (node["characters"].Count > 0){
			foreach(JSONNode characterNode in node["characters"].AsArray){
				var characterDecksUpdate = new CharacterDecksUpdate();
				
				characterDecksUpdate.character = characterNode["character"].AsInt;
				if (characterNode["deckPositions"].Count > 0){
					foreach(JSONNode deckPositionNode in characterNode["deckPositions"].AsArray){
						// Each position node is written back to text so that DeckPosition.FromJson
						// can parse it.
						characterDecksUpdate.deckPositions.Add(DeckPosition.FromJson(deckPositionNode.ToString()));
					}
				}
				// If the same character id appears twice, Add keeps the first entry and drops the
				// second, along with its positions.
				decksUpdate.characters.Add(characterDecksUpdate);
			}
		}

		if (node["batons"].Count > 0){
			foreach(JSONNode batonNode in node["batons"].AsArray){
				var batonDecksUpdate = new BatonDecksUpdate();
				
				batonDecksUpdate.baton = batonNode["baton"].AsInt;
				if (batonNode["decks"].Count > 0){
					foreach(JSONNode deckNode in batonNode["decks"].AsArray){
						// Deck ids are read as ints; repeated ids in the array collapse into one
						// in the HashSet.
						batonDecksUpdate.decks.Add(deckNode.AsInt);
					}
				}
				decksUpdate.batons.Add(batonDecksUpdate);
			}
		}

		if (node["phantomKeys"].Count > 0){
			foreach(JSONNode phantomKeyNode in node["phantomKeys"].AsArray){
				var phantomKeyDecksUpdate = new PhantomKeyDecksUpdate();
				
				phantomKeyDecksUpdate.phantomKey = phantomKeyNode["phantomKey"].AsInt;
				if (phantomKeyNode["decks"].Count > 0){
					foreach(JSONNode deckNode in phantomKeyNode["decks"].AsArray){
						phantomKeyDecksUpdate.decks.Add(deckNode.AsInt);
					}
				}
				decksUpdate.phantomKeys.Add(phantomKeyDecksUpdate);
			}
		}

		return decksUpdate;
	}

	/// <summary>
	/// Fills a fresh update from the inventory's in-deck characters, batons and phantom keys. Each
	/// entry takes its deck data from the item itself through the Create methods.
	/// </summary>
	public static DecksUpdate GetFromInventory(Inventory inventory){
		var decksUpdate = new DecksUpdate();

		var characters = inventory.FindAllCharactersInAnyDecks();	
		for (int i = 0; i < characters.Count; i++){
			Character character = characters[i];
			var characterUpdate = CharacterDecksUpdate.Create(character);
			decksUpdate.characters.Add(characterUpdate);
		}

		var batons = inventory.FindBatonsInAnyDecks();	
		for (int i = 0; i < batons.Count; i++){
			Baton baton = batons[i];
			var batonDecksUpdate = BatonDecksUpdate.Create(baton);
			decksUpdate.batons.Add(batonDecksUpdate);
		}

		var phantomKeys = inventory.FindAllPhantomKeysInAnyDecks();
		for (int i = 0; i < phantomKeys.Count; i++){
			PhantomKey phantomKey = phantomKeys[i];
			var phantomKeyDecksUpdate = PhantomKeyDecksUpdate.Create(phantomKey);
			decksUpdate.phantomKeys.Add(phantomKeyDecksUpdate);
		}
		return decksUpdate;
	}

	public string ToJSON(){
		// Starts with all three arrays present, so each key is written even when its set is empty.
		var node = JSON.Parse("{characters:[],batons:[],phantomKeys:[]}");
		foreach (var characterUpdate in characters){
			var updateNode = JSON.Parse("{}");
			updateNode.Add("character", new JSONData(characterUpdate.character));
			// The empty array is added first so that the loop below can append to it by name.
			updateNode.Add("deckPositions", JSON.Parse("[]"));
			foreach(var position in characterUpdate.deckPositions){
				Debug.Log(position.ToJson());
				// Each position is written to text and parsed back into a node so it can be nested
				// in the array.
				updateNode["deckPositions"].Add(JSON.Parse(position.ToJson()));
			}
			node["characters"].Add(updateNode);
		}

		foreach (var batonUpdate in batons){
			var updateNode = JSON.Parse("{}");
			updateNode.Add("baton", new JSONData(batonUpdate.baton));
			updateNode.Add("decks", JSON.Parse("[]"));
			foreach(var deck in batonUpdate.decks){
				updateNode["decks"].Add(new JSONData(deck));
			}
			node["batons"].Add(updateNode);
		}

		foreach (var phantomKeyUpdate in phantomKeys){
			var updateNode = JSON.Parse("{}");
			updateNode.Add("phantomKey", new JSONData(phantomKeyUpdate.phantomKey));
			updateNode.Add("decks", JSON.Parse("[]"));
			foreach(var deck in phantomKeyUpdate.decks){
				updateNode["decks"].Add(new JSONData(deck));
			}
			node["phantomKeys"].Add(updateNode);
		}

		// Entries come out in HashSet enumeration order, which is not guaranteed to match
		// insertion order.
		return node.ToString();
	}
}
