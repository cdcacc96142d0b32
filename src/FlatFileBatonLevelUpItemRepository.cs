/*
 * Groups the items needed for each level-up, read from an encrypted file with three '|'-separated
 * fields: the level, an item id resolved through the item details repository, and a count. The
 * class is marked Obsolete.
 */
using System.Collections.Generic;

[System.Obsolete]
public class FlatFileBatonLevelUpItemRepository : BatonLevelUpItemRepository
{
    public const string filename = "0NIHakzljWk05x";
    private Dictionary<int, List<ItemGroup>> data;

    public FlatFileBatonLevelUpItemRepository()
    {
        string path = Keys.GetPathFilePath(filename);
        FieldSet[] fieldSetList = Player.ParseEncryptedFile(path, 3, '|');
        ItemDetailsRepository itemDetailsRepository = ItemDetailsRepositoryFactory.Get();
        data = new Dictionary<int, List<ItemGroup>>();
        for (int i = 0; i < fieldSetList.Length; i++)
        {
            ItemDetails itemDetails = itemDetailsRepository.FindById(fieldSetList[i].GetInt(1));
            ItemGroup itemGroup = new ItemGroup()
            {
                itemDetails = itemDetails,
                number = fieldSetList[i].GetInt(2)
            };
            int level = fieldSetList[i].GetInt(0);
            // The first row for a level creates its list; later rows append, keeping file order.
            if (!data.ContainsKey(level)) 
                data[level] = new List<ItemGroup>();
            data[level].Add(itemGroup);
        }
    }

    public List<ItemGroup> FindByLevel(int level)
    {
        if (data.ContainsKey(level))
        {
            // Returns the stored list itself, so changes made by a caller show up in later
            // lookups; an unknown level gets a new empty list.
            return data[level];
        }
        return new List<ItemGroup>(0);
    }

    public void Close()
    {
        data.Clear();
        data = null;
    }
}
