/*
 * Loads enemy definitions from one encrypted file of 13-field pipe-delimited rows into an id-keyed
 * dictionary. Each name comes from the localization file when it has an entry for the id, and from
 * column 2 otherwise. FindAll, FindByUid and FindById all read from that dictionary, and Close
 * releases it.
 */
using System.Collections.Generic;

public class FlatFileEnemyDetailsRepository : EnemyDetailsRepository
{
	public const string filename = "aBG6ZjKZ73Y3PP";
	/// <summary>
	/// Enemy uids above 10000 are left out of FindAll by default. The character threshold is 9999,
	/// so uid 10000 is kept here but dropped there.
	/// </summary>
	private const int NO_CARD_DROP_AFTER = 10000;
	private Dictionary<int, EnemyDetails> data;

	public FlatFileEnemyDetailsRepository()
	{
		string filepath = Keys.GetPathFilePath(filename);
		FieldSet[] rawData = Player.ParseEncryptedFile(filepath, 13, '|');
		this.data = new Dictionary<int, EnemyDetails>(rawData.Length);
		Dictionary<int, string> localizeEnemyNames = Player.ParseLocalizeFile (filename, '|');
		for (int i = 0; i < rawData.Length; i++)
		{
			int id = rawData[i].GetInt (0);
			string name;
			if (!localizeEnemyNames.TryGetValue (id, out name))
			{
				name = rawData [i].GetString (2);
			}
			EnemyDetails enemyDetails = new EnemyDetails
			{
				id = id,
				uid = rawData[i].GetString (1),
				name = name,
				sell = rawData[i].GetInt (3),
				weight = rawData[i].GetInt (4),
				positiveBuffId = rawData[i].GetInt (5),
				negativeBuffId = rawData[i].GetInt (6),
				appearEffect = rawData[i].GetString (7),
				appearEffectDelay = rawData[i].GetFloat (8),
				attackEffectName = rawData [i].GetString (9),
				auraEffectName = rawData [i].GetString (10),
				durability = rawData[i].GetInt (11),
				maxLevel = rawData [i].GetInt (12)
			};
			// A repeated id overwrites the earlier row.
			this.data[enemyDetails.id] = enemyDetails;
		}
	}

	/// <summary>
	/// Returns a new list, filtered and then sorted ascending by numeric uid. A non-numeric uid
	/// throws during filtering when includeNoCardDrop is false; during sorting it compares as equal
	/// and logs a warning.
	/// </summary>
	public List<EnemyDetails> FindAll(bool includeNoCardDrop = false)
	{
		List<EnemyDetails> details = new List<EnemyDetails>(data.Values);
		if (!includeNoCardDrop)
		{
			details.RemoveAll(o => int.Parse(o.uid) > NO_CARD_DROP_AFTER);
		}
		details.Sort((EnemyDetails x, EnemyDetails y) => {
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
	/// Returns the first ordinal uid match in dictionary order, or null.
	/// </summary>
	public EnemyDetails FindByUid (string uid)
	{
		foreach (int key in this.data.Keys)
		{
			if (this.data[key].uid.Equals(uid))
			{
				return this.data[key];
			}
		}
		return null;
	}

	public EnemyDetails FindById(int id)
	{
		if (this.data.ContainsKey(id))
		{
			return this.data[id];
		}
		return null;
	}

	public void Close()
	{
		this.data.Clear();
		this.data = null;
	}
}
