/*
 * Loads every inventory buff config in the constructor from a decrypted text file with one JSON
 * object per line, and serves them by id until Close empties the table.
 */
using System;
using System.Collections.Generic;
using SimpleJSON;

public class FlatFileInventoryBuffConfigRepository : InventoryBuffConfigRepository
{
    private Dictionary<int, InventoryBuffConfig> configs;
    public FlatFileInventoryBuffConfigRepository() {
        string configPath = Keys.InventoryBuffConfigFilepath;
        string filePath = Player.DecryptFile(configPath);
        // DecryptFile's result is read as text through a StringReader, and each non-empty line is
        // parsed on its own.
        using (System.IO.StringReader reader = new System.IO.StringReader(filePath)) {
            configs = new Dictionary<int, InventoryBuffConfig>();
            string line;
            while ((line = reader.ReadLine()) != null) {
                if (!String.IsNullOrEmpty(line)) {
                    JSONNode jsonNode = JSON.Parse(line);
                    InventoryBuffConfig config = new InventoryBuffConfig();

                    config.id = jsonNode["id"].AsInt;
                    config.skillTemplate = EnumHelper.Parse<InventoryBuffTemplate>((string)jsonNode["skillTemplate"]);
                    config.parameters = DataManager.ParseConfigParameters(jsonNode);

                    // The indexer write means a repeated id keeps the config from the later line.
                    configs[config.id] = config;
                }
            }
        }
    }
    public InventoryBuffConfig FindById(int id) {
        // Throws KeyNotFoundException for an unknown id; after Close the table is null, so every
        // lookup fails.
        return configs[id];
    }
    public void Close() {
        configs.Clear();
        configs = null;
    }
}
