/*
 * Reads baton box records into a dictionary keyed by id. Each record has three '|'-separated
 * fields: an id, a name and a BatonBoxModel enum name that EnumHelper parses.
 */
using System.Collections.Generic;

public class FlatFileBatonBoxDetailsRepository : BatonBoxDetailsRepository
{
    public const string filename = "ShmhwOVG8j";

    Dictionary<int, BatonBoxDetails> data;

    public FlatFileBatonBoxDetailsRepository()
    {
        string path = Keys.GetPathFilePath(filename);
        FieldSet[] fieldSetList = Player.ParseEncryptedFile(path, 3, '|');
        data = new Dictionary<int, BatonBoxDetails>(fieldSetList.Length);

        for (int i = 0; i < fieldSetList.Length; i++)
        {
            BatonBoxDetails batonBoxDetails = new BatonBoxDetails()
            {
                Id = fieldSetList[i].GetInt(0),
                Name = fieldSetList[i].GetString(1),
                BatonBoxModel = EnumHelper.Parse<BatonBoxModel>(fieldSetList[i].GetString(2))
            };

            // Uses Add rather than the indexer, so a duplicate id in the file throws and stops
            // construction.
            data.Add(batonBoxDetails.Id, batonBoxDetails);
        }
    }

    public List<BatonBoxDetails> FindAll()
    {
        return new List<BatonBoxDetails>(data.Values);
    }

    public BatonBoxDetails FindById(int id)
    {
        // There is no existence check, so an unknown id throws KeyNotFoundException instead of
        // returning null.
        return data[id];
    }

    public void Close()
    {
        if(data != null)
        {
            data.Clear();
            data = null;
        }
    }
}
