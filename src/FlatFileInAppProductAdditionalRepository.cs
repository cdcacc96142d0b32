/*
 * Loads per-product names and descriptions once, at construction, into an id-keyed dictionary. For
 * each id, text from the two localization maps wins, and the file's own columns are the fallback.
 * Later lookups are plain dictionary reads that log a warning and return null for unknown ids.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlatFileInAppProductAdditionalRepository : InAppProductAdditionalRepository
{
    public const string filename = "Bc3Z7dzwm7";
    public const string localizeNameFilename = "8p6eDTs14p";
    public const string localizeDescriptionFilename = "k4sBk1KOr6";

    private Dictionary<int, InAppProductAdditional> data;

    public FlatFileInAppProductAdditionalRepository()
    {
        Dictionary<int, string> localizeNameMap = Player.ParseLocalizeFile(localizeNameFilename, '|');
        Dictionary<int, string> localizeDescriptionMap = Player.ParseLocalizeFile(localizeDescriptionFilename, '|');

        string filepath = Keys.GetPathFilePath(filename);
        // Rows are read by field index as id, fallback name and fallback description.
        FieldSet[] fieldsList = Player.ParseEncryptedFile(filepath, 3, '|');
        this.data = new Dictionary<int, InAppProductAdditional>(fieldsList.Length);
        for (int i = 0; i < fieldsList.Length; i++)
        {
            FieldSet fields = fieldsList[i];
            int id = fields.GetInt(0);
            string name;
            // Localization is chosen per field. For example, an id found in the name map but not
            // in the description map gets the localized name and the file's description.
            if (!localizeNameMap.TryGetValue(id, out name)){
                name = fields.GetString(1);
            }
            string description;
            if (!localizeDescriptionMap.TryGetValue(id, out description))
            {
                description = fields.GetString(2);
            }
            InAppProductAdditional inAppProductAdditional = new InAppProductAdditional()
            {
                Id = id,
                Name = name,
                Description = description
            };
            // Dictionary.Add throws on a repeated id, so a duplicate row aborts construction.
            this.data.Add(id, inAppProductAdditional);
        }
    }

    public InAppProductAdditional FindById(int id)
    {
        if (data.ContainsKey(id))
        {
            return data[id];
        }
        Debug.LogWarning("InAppProductAdditional is missing!!, id:" + id);
        return null;
    }
}
