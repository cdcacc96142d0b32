/*
 * Maps reward config ids to gift box titles read from a 2-field encrypted file, using the
 * localization entry for the id over the file's title when one exists. FindById returns null for
 * an unknown id, and Close releases the map.
 */
using System.Collections.Generic;

public class FlatFileRewardConfigDetailsRepository : RewardConfigDetailsRepository
{
	public const string filename = "2I1ae7tzwZ";

	private Dictionary<int, RewardConfigDetails> data;

	public FlatFileRewardConfigDetailsRepository()
	{
		string filepath = Keys.GetPathFilePath(filename);
		FieldSet[] rawData = Player.ParseEncryptedFile(filepath, 2, '|');
		this.data = new Dictionary<int, RewardConfigDetails>(rawData.Length);
		Dictionary<int, string> localizeTitles = Player.ParseLocalizeFile (filename, '|');
		for (int i = 0; i < rawData.Length; i++)
		{
			int id = rawData [i].GetInt (0); 
			string title;
			if (!localizeTitles.TryGetValue (id, out title))
			{
				title = rawData [i].GetString (1);
			}
			RewardConfigDetails details = new RewardConfigDetails
			{
				Id = id,
				GiftBoxTitle = title
			};
			// Add throws ArgumentException if the file repeats an id.
			this.data.Add(details.Id, details);
		}
	}

	public RewardConfigDetails FindById(int id)
	{
		if (this.data.ContainsKey(id))
		{
			return this.data[id];
		}
		return null;
	}

	#region Closeable implementation
	public void Close()
	{
		// A repeated Close does nothing because data is already null.
		if (this.data != null)
		{
			this.data.Clear();
			this.data = null;
		}
	}
	#endregion
}
