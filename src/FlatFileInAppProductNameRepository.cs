/*
 * Builds an id-to-name map at construction from an encrypted two-field file, preferring the
 * localized name whenever one exists for the id. Unknown ids log a warning and return null.
 */
using UnityEngine;
using System.Collections.Generic;

public class FlatFileInAppProductNameRepository : InAppProductNameRepository
{
    public const string filename = "hXz8zcT112";

    private Dictionary<int, string> data;

    public FlatFileInAppProductNameRepository()
    {
        string filepath = Keys.GetPathFilePath(filename);
        // The localization map is parsed from the bare filename, while the data file is first
        // resolved through Keys.GetPathFilePath.
        Dictionary<int, string> localizeNameMap = Player.ParseLocalizeFile(filename, '|');
        FieldSet[] fieldsList = Player.ParseEncryptedFile(filepath, 2, '|');
        this.data = new Dictionary<int, string>(fieldsList.Length);
        for (int i = 0; i < fieldsList.Length; i++)
        {
            int id = fieldsList[i].GetInt(0);
            string name;
            if ( ! localizeNameMap.TryGetValue(id, out name)){
                name = fieldsList[i].GetString(1);
            }
            // Dictionary.Add throws on a repeated id, so duplicate rows abort construction.
            this.data.Add(id, name);
        }
    }

    public string FindNameById(int id)
    {
        if (data.ContainsKey(id))
        {
            return data[id];
        }
        Debug.LogWarning("InAppProduct name is missing!!, id:" + id);
        return null;
    }
}
