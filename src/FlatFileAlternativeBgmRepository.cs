/*
 * Builds a map from id to AlternativeBgm using an encrypted file with two '|'-separated fields per
 * record: the id and the default name. The displayed name comes from the localization file of the
 * same name when that file has an entry for the id, and otherwise falls back to the default name.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlatFileAlternativeBgmRepository : AlternativeBgmRepository
{
    public const string filename = "7Vy101h3hN";
    private Dictionary<int, AlternativeBgm> data;

    public FlatFileAlternativeBgmRepository()
    {
        string path = Keys.GetPathFilePath(filename);        
        FieldSet[] fieldSetList = Player.ParseEncryptedFile(path, 2, '|');
        data = new Dictionary<int, AlternativeBgm>(fieldSetList.Length);
        Dictionary<int, string> localizedData = Player.ParseLocalizeFile(filename, '|');
        
        for (int i = 0; i < fieldSetList.Length; i++)
        {
            int id = fieldSetList[i].GetInt(0);
            string name;
            string defaultName = fieldSetList[i].GetString(1);
            if (!localizedData.TryGetValue(id, out name)) {
                name = defaultName;
            }

            AlternativeBgm alternativeBgm = new AlternativeBgm()
            {
                Id = id,
                DefaultName = defaultName,
                Name = name
            };

            // The indexer overwrites, so a repeated id keeps the last record.
            data[alternativeBgm.Id] = alternativeBgm;
        }
    }

    #region implemented abstract members of AlternativeBgmRepository

    public List<AlternativeBgm> FindAll()
    {
        return new List<AlternativeBgm>(data.Values);
    }

    public List<AlternativeBgm> FindAllByRegion(Region region)
    {
        // The region is ignored; this always returns an empty list.
        return new List<AlternativeBgm>(0);
    }

    public AlternativeBgm FindById(int id)
    {
        if (data.ContainsKey(id))
        {
            return data[id];
        }
        
        // A missing id is logged as an error and yields null instead of throwing.
        Debug.LogError("AlternativeBgm id:" + id + " is missing");
        return null;
    }
    #endregion

    public void Close()
    {
        if(data != null)
        {
            data.Clear();
            data = null;
        }
    }
}
