/*
 * Loads character definitions from two encrypted pipe-delimited files into an id-keyed dictionary
 * when the repository is constructed, then serves lookups from that dictionary. The constructor
 * first builds a map from set id to set name. It then parses 23-field character rows, taking each
 * name from the localization file when it has an entry for the id. A final pass copies each
 * parent's uid onto its child. Lookups by id use the dictionary directly, while lookups by uid or
 * by parent scan every entry; Close empties and drops the dictionary, so it must be the last call
 * on the instance.
 */
using System;
using System.Collections.Generic;
using CodeStage.AntiCheat.ObscuredTypes;

public class FlatFileCharacterDetailsRepository : CharacterDetailsRepository
{		
	public const string filename = "6an5SXfGNovWMO";
	public const string setDetailsFilename = "oh4HNn02LU";
	/// <summary>
	/// Uids above this value mark characters that do not drop as cards, and FindAll removes them by
	/// default; uid "10000" is dropped while "9999" is kept.
	/// </summary>
	private const int NO_CARD_DROP_AFTER = 9999;

	/// <summary>
	/// Keyed by the id column (field 0); a later row with the same id replaces the earlier one
	/// because the constructor stores through the indexer.
	/// </summary>
	private Dictionary<int, CharacterDetails> data;
	
	public FlatFileCharacterDetailsRepository()
	{	
		string setDetailsFilePath = Keys.GetPathFilePath (setDetailsFilename);
		// Each set row has two fields: the numeric set id and the set name.
		FieldSet[] rawSetDetailsData = Player.ParseEncryptedFile(setDetailsFilePath, 2, '|');
		Dictionary<int, string> setIdMapping = new Dictionary<int, string> (rawSetDetailsData.Length);
		for (int i = 0; i < rawSetDetailsData.Length; i++)
		{
			// Add throws ArgumentException if the set file repeats an id.
			setIdMapping.Add (rawSetDetailsData[i].GetInt (0), rawSetDetailsData[i].GetString (1));
		}

		string filepath = Keys.GetPathFilePath(filename);
		FieldSet[] rawData = Player.ParseEncryptedFile(filepath, 23, '|');
		data = new Dictionary<int, CharacterDetails>(rawData.Length);
		// Localized names are keyed by character id and read from the file named like the data
		// file.
		Dictionary<int, string> localizeCharacterNames = Player.ParseLocalizeFile (filename, '|');
		for (int i = 0; i < rawData.Length; i++)
		{
			int setId = rawData[i].GetInt (22);
			string set = null;
			// A set id of zero or below, or one absent from the set file, leaves set null.
			if (setId > 0 && setIdMapping.ContainsKey(setId))
			{
				set = setIdMapping[setId];
			}
			int id = rawData [i].GetInt (0);
			string name;
			// Column 2 is used only when the localization file has no entry for this id.
			if (!localizeCharacterNames.TryGetValue (id, out name))
			{
				name = rawData [i].GetString (2);
			}
			CharacterDetails characterDetails = new CharacterDetails
			{
				id = id,
				uid = rawData [i].GetString (1),
				name = name,
				musicianType = EnumHelper.Parse <MusicalInstrument> (rawData[i].GetString (3)),
				stars = rawData[i].GetInt (4),
				maxLevel = rawData[i].GetInt (5),
				skillId = rawData[i].GetInt (6),
				parentId = rawData[i].GetInt (7),
				sell = rawData[i].GetInt (8),
				evolvePrice = rawData[i].GetInt (9),
				minHp = rawData[i].GetInt (10),
				minAtk = rawData[i].GetInt (11),
				minRec = rawData[i].GetInt (12),
				minCritical = rawData[i].GetFloat (13),
				maxHp = rawData[i].GetInt (14),
				maxAtk = rawData[i].GetInt (15),
				maxRec = rawData[i].GetInt (16),
				maxCritical = rawData[i].GetFloat (17),
				weight = rawData[i].GetInt (18),
				inventoryBuffId = rawData[i].GetInt (19),
				characterClass = EnumHelper.Parse <CharacterClass> (rawData[i].GetString (20)),
				age = EnumHelper.Parse <Age> (rawData[i].GetString (21)),
				set = set
			};
			this.data[characterDetails.id] = characterDetails;
		}

		// Parent uids are resolved only after every row is loaded, because a child row may come
		// before its parent in the file.
		foreach (CharacterDetails details in this.data.Values)
		{
			assignParentUid(details);
		}
	}
	
	#region CharacterDetailsRepository implementation

	/// <summary>
	/// Scans the entries in dictionary order and returns the first whose uid is equal under
	/// ordinal, case-sensitive comparison; returns null when none match.
	/// </summary>
	public CharacterDetails FindByUid(string uid)
	{
		foreach (int key in data.Keys)
		{
			if (data[key].uid.Equals(uid))
			{
				return data[key];
			}
		}
		return null;
	}
	
	public CharacterDetails FindById (int id)
	{
		if (data.ContainsKey (id))
		{
			return data [id];
		}
		return null;
	}

	/// <summary>
	/// parentUid stays unset when parentId is zero or below, or names no loaded character.
	/// </summary>
	private void assignParentUid(CharacterDetails details)
	{
		if (details.parentId > 0 && data.ContainsKey(details.parentId))
		{
			details.parentUid = data[details.parentId].uid;
		}
	}

	/// <summary>
	/// Returns a new list, so callers may change it freely. When includeNoCardDrop is false, every
	/// uid must parse as an int or int.Parse throws. The sort is ascending by numeric uid, so "12"
	/// comes before "105". A pair with a non-numeric uid compares as equal and logs a warning.
	/// </summary>
	public List<CharacterDetails> FindAll(bool includeNoCardDrop = false)
	{
		List<CharacterDetails> details = new List<CharacterDetails>(data.Values);
		if (!includeNoCardDrop)
		{
			details.RemoveAll(o => int.Parse(o.uid) > NO_CARD_DROP_AFTER);
		}
		details.Sort((CharacterDetails x, CharacterDetails y) => {
			int u;
			int v;
			if (int.TryParse(x.uid, out u) && int.TryParse(y.uid, out v))
			{
				return u - v;
			}
			else
			{
				UnityEngine.Debug.LogWarning("cannot sort character details by uid as integer");
				return 0;
			}
		});
		return details;
	}

	/// <summary>
	/// Returns only the first child found in dictionary order whose parentId equals parent.id, or
	/// null; other children of the same parent are not reported.
	/// </summary>
	public CharacterDetails FindByParent(CharacterDetails parent) {
		foreach(CharacterDetails child in data.Values) {
			if (child.parentId.Equals(parent.id)) {
				return child;
			}
		}
		return null;
	}

	[Obsolete]
	public Character FindRegress(Character character) {
		return null;
	}

	[Obsolete]
	public int CountEvolutions(Character character) {
		return 0;
	}
	
	[Obsolete]
	public List<Character> FindEvolutions(Character character) {
		return null;
	}
	
	#endregion
	
	#region Closeable implementation
	
	public void Close()
	{
		this.data.Clear ();
		this.data = null;
	}
	
	#endregion	
}
