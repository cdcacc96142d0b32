/*
 * Maps reward ids to gift box names read from a 2-field encrypted file, preferring the localized
 * name for the id when one exists. FindById returns null for an id that is not loaded, and Close
 * releases the map.
 */
using System.Collections.Generic;

public class FlatFileRewardDetailsRepository : RewardDetailsRepository
{
	public const string filename = "47M0WQ4bs6";

	private Dictionary<int, RewardDetails> data;

	public FlatFileRewardDetailsRepository()
	{
		string filepath = Keys.GetPathFilePath(filename);
		FieldSet[] rawData = Player.ParseEncryptedFile(filepath, 2, '|');
		this.data = new Dictionary<int, RewardDetails>(rawData.Length);
		Dictionary<int, string> localizeNames = Player.ParseLocalizeFile (filename, '|');
		for (int i = 0; i < rawData.Length; i++)
		{
			int id = rawData [i].GetInt (0);
			string name;
			if (!localizeNames.TryGetValue (id, out name))
			{
				name = rawData [i].GetString (1);
			}
			RewardDetails details = new RewardDetails
			{
				Id = id,
				GiftBoxName = name
			};
			// Add throws ArgumentException if the file repeats an id.
			this.data.Add(details.Id, details);
		}
	}

	public RewardDetails FindById(int id)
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
		if (this.data != null)
		{
			this.data.Clear();
			this.data = null;
		}
	}
	#endregion
}
