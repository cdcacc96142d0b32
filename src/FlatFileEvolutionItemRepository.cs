/*
 * At construction, builds a map from character id to the items and counts that character needs,
 * from 3-field rows (character id, item id, count). A private item repository turns each item id
 * into ItemDetails and is closed once all rows are read.
 */
using System.Collections.Generic;

public class FlatFileEvolutionItemRepository : EvolutionItemRepository
{
	public const string evolutionItemFilename = "zl1LymtvlvKQ8Y";

	private Dictionary<int, List<ItemGroup>> data;
	
	public FlatFileEvolutionItemRepository() : base()
	{
		ItemDetailsRepository itemDetailsRepo  = new FlatFileItemDetailsRepository();
		string evolutionItemFilePath = Keys.GetPathFilePath(evolutionItemFilename);
		FieldSet[] rawEvolutionData = Player.ParseEncryptedFile(evolutionItemFilePath, 3, '|');
		this.data = new Dictionary<int, List<ItemGroup>>();
		for (int i = 0; i < rawEvolutionData.Length; i++)
		{
			int characterId = rawEvolutionData[i].GetInt(0);
			// For an unknown item id, FindById logs an error and returns null, so the group is
			// stored with null itemDetails.
			ItemDetails itemDetails = itemDetailsRepo.FindById(rawEvolutionData[i].GetInt(1));
			int number = rawEvolutionData[i].GetInt(2);
			// Rows for one character need not be adjacent; they accumulate in file order.
			if (!this.data.ContainsKey(characterId))
			{
				this.data[characterId] = new List<ItemGroup>();
			}
			this.data[characterId].Add(new ItemGroup
			{
				itemDetails = itemDetails,
				number = number
			});
		}
		itemDetailsRepo.Close();
	}

	#region implemented abstract members of Repository
	/// <summary>
	/// Returns the stored list itself rather than a copy, or null when the character has no rows.
	/// </summary>
	public List<ItemGroup> FindByCharacterDetails (CharacterDetails characterDetails)
	{
		if (this.data.ContainsKey(characterDetails.id))
		{
			return this.data[characterDetails.id];
		}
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
