/*
 * Loads item definitions from an encrypted file of 8-field rows, taking names and descriptions
 * from their own localization files when those have an entry for the id. Next to the id
 * dictionary, it groups items into rows: consecutive lines that share the sequence value in column
 * 6 form one row, in file order. Lookups go through the dictionary, while RowsCount and FindByRow
 * expose the grouping.
 */
using System.Collections.Generic;
using System;

public class FlatFileItemDetailsRepository : ItemDetailsRepository
{
	public const string filename = "o39QMFYikFyxTz";
	public const string nameLocalizeFilename = "N77srOTShm";
	public const string descriptionLocalizeFilename = "TSCSK187AR";

	private Dictionary<int, ItemDetails> data;
	/// <summary>
	/// Outer list in file order; each inner list holds the items of one run of equal sequence
	/// values.
	/// </summary>
	private List<List<ItemDetails>> rows;

	public FlatFileItemDetailsRepository()
	{
		string filepath = Keys.GetPathFilePath(filename);
		FieldSet[] rawData = Player.ParseEncryptedFile(filepath, 8, '|');
		Dictionary<int, string> nameLocalizeStrings = Player.ParseLocalizeFile (nameLocalizeFilename, '|');
		Dictionary<int, string> descriptionLocalizeStrings = Player.ParseLocalizeFile (descriptionLocalizeFilename, '|');
		this.data = new Dictionary<int, ItemDetails>(rawData.Length);
		this.rows = new List<List<ItemDetails>>();

		// These starting values make the first line open row 0 for any ordinary sequence value.
		int tmpRow = -1;
		int tmpSequence = int.MinValue;
		for (int i = 0; i < rawData.Length; i++)
		{
			int id = rawData[i].GetInt (0);
			string name;
			if (!nameLocalizeStrings.TryGetValue (id, out name))
			{
				name = rawData [i].GetString (2);
			}
			string shortDescription;
			if (!descriptionLocalizeStrings.TryGetValue (id, out shortDescription))
			{
				shortDescription = rawData[i].GetString(3);
			}
			this.data[id] = new ItemDetails
			{
				id = id,
				uid = rawData[i].GetString (1),
				name = name,
				description = shortDescription, 
				weight = rawData[i].GetInt (4),
				sell = rawData[i].GetInt (5)
			};

			int sequence = rawData[i].GetInt (6);
			// Only a change from the previous line starts a new row, so sequences 1,1,2,1 give
			// three rows: [a,b], [c], [d].
			if (tmpSequence != sequence)
			{
				this.rows.Add(new List<ItemDetails>());
				tmpRow++;
				tmpSequence = sequence;
			}
			this.rows [tmpRow].Add(this.data[id]);
		}
	}

	#region ItemDetailsRepository implementation

	/// <summary>
	/// Logs an error and returns null when the id is unknown.
	/// </summary>
	public ItemDetails FindById (int id)
	{
		if (this.data.ContainsKey(id))
		{
			return this.data[id];
		}
		UnityEngine.Debug.LogError("item details not found, id:" + id);
		return null;
	}

	public List<ItemDetails> FindAll ()
	{
		// A new list in dictionary enumeration order, not in file order.
		return new List<ItemDetails>(this.data.Values);
	}

	public ItemDetails FindByUid (string uid)
	{
		foreach (ItemDetails details in this.data.Values)
		{
			if (details.uid.Equals (uid))
			{
				return details;
			}
		}
		return null;
	}

	#endregion

	#region Closeable implementation
	
	/// <summary>
	/// Only data is cleared, and rows keeps its items, so RowsCount and FindByRow still answer
	/// after Close.
	/// </summary>
	public void Close()
	{
		this.data.Clear ();
		this.data = null;
	}

	#endregion

	#region ItemBoxDetailsRepositoryTemplate implementation
		
	public int RowsCount ()
	{
		return this.rows.Count;
	}

	/// <summary>
	/// Returns the inner list itself; row must lie between 0 and RowsCount()-1, or the indexer
	/// throws ArgumentOutOfRangeException.
	/// </summary>
	public List<ItemDetails> FindByRow(int row)
	{
		return this.rows [row];
	}

	#endregion
}
