/*
 * Loads baton details in two passes. The first decrypts the upgrade level file and parses each
 * non-empty line as JSON into a temporary map keyed by level id. The second reads ten
 * '|'-separated fields per baton and resolves the last field to one of those levels, then drops
 * the temporary map.
 */
using System.Collections.Generic;
using System.IO;

public class FlatFileBatonDetailsRepository : BatonDetailsRepository
{
    public const string filename = "3UcTaqCi8q4JEz";
    public const string batonUpgradeLevelDetailsFilename = "0NIHakzljWk05x";
    private Dictionary<int, BatonDetails> data;

    public FlatFileBatonDetailsRepository()
    {
        string path = Keys.GetPathFilePath(batonUpgradeLevelDetailsFilename);
        
        string raw_batonUpgradeLevel = Player.DecryptFile(path);
        
        Dictionary<int, BatonUpgradeLevel> batonUpgradeLevels = new Dictionary<int, BatonUpgradeLevel>();
        using (StringReader reader = new StringReader(raw_batonUpgradeLevel))
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                if (!string.IsNullOrEmpty(line))
                {
                    BatonUpgradeLevel level = BatonUpgradeLevel.FromJson(line);
                    // Add throws on a duplicate level id, which stops the constructor.
                    batonUpgradeLevels.Add(level.Id, level);
                    
                }
            }
        }

        FieldSet[] fieldSetList = Player.ParseEncryptedFile(Keys.GetPathFilePath(filename), 10, '|');
        
        data = new Dictionary<int, BatonDetails>(fieldSetList.Length);
        
        for (int i = 0; i < fieldSetList.Length; i++)
        {
            // Fields 0 to 9 map in order to the members listed; field 9 must name a level id from
            // the first pass, or the indexer throws KeyNotFoundException.
            BatonDetails batonDetails = new BatonDetails()
            {
                id = fieldSetList[i].GetInt(0),
                uid = fieldSetList[i].GetString(1),
                name = fieldSetList[i].GetString(2),
                stars = fieldSetList[i].GetInt(3),
                weight = fieldSetList[i].GetInt(4),
                increaseAtk = fieldSetList[i].GetInt(5),
                increaseRec = fieldSetList[i].GetInt(6),
                increaseHp = fieldSetList[i].GetInt(7),
                increaseCritical = fieldSetList[i].GetFloat(8),
                batonUpgradeLevel = batonUpgradeLevels[fieldSetList[i].GetInt(9)]
            };
            // Unlike level ids, a repeated baton id simply overwrites, keeping the last row.
            data[batonDetails.id] = batonDetails;

        }
        batonUpgradeLevels.Clear();
        batonUpgradeLevels = null;
    }
    
    public BatonDetails FindByUid(string uid)
    {
        // A linear scan over all batons that returns the first uid match in dictionary order, or
        // null when none matches.
        foreach (int id in data.Keys)
        {
            if (data[id].uid.Equals(uid))
            {
                return data[id];
            }
        }

        return null;
    }
    
    public BatonDetails FindById(int id)
    {
        if (data.ContainsKey(id))
        {
            return data[id];
        }
        
        return null;
    }
    
    public List<BatonDetails> FindAll()
    {
        return new List<BatonDetails>(data.Values);
    }

    public void Close()
    {
        data.Clear();
        data = null;
    }
}
