/*
 * Maps baton option ids to description text read from an encrypted file with two '|'-separated
 * fields. Uses the localized entry from the file of the same name when there is one, and otherwise
 * the file's own text.
 */
using System.Collections.Generic;

public class FlatFileBatonOptionDetailsRepository : BatonOptionDetailsRepository
{
    public const string batonOptionDetailsFilename = "FWZrpe7fArgV90";
    private Dictionary<int, string> data;

    public FlatFileBatonOptionDetailsRepository()
    {
        string path = Keys.GetPathFilePath(batonOptionDetailsFilename);
        FieldSet[] fieldSetList = Player.ParseEncryptedFile(path, 2, '|');
        data = new Dictionary<int, string>(fieldSetList.Length);

        Dictionary<int, string> localizedList = Player.ParseLocalizeFile(batonOptionDetailsFilename, '|');
        foreach (var fieldSet in fieldSetList)
        {
            int id = fieldSet.GetInt(0);
            string description;
            if (!localizedList.TryGetValue(id, out description))
            {
                description = fieldSet.GetString(1);
            }
            // Assignment through the indexer, so a repeated id keeps the last description.
            data[id] = description;
        }
    }

    #region implemented abstract members of BatonOptionDetailsRepository
    public string FindDescriptionById(int id)
    {
        if (data.ContainsKey(id))
        {
            return data[id];
        }
        // Unknown ids return null instead of throwing, so callers must check the result.
        return null;
    }
    #endregion

    public void Close()
    {
        data.Clear();
        data = null;
    }
}
