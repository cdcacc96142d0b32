/*
 * Loads every buff configuration once, at construction, from the file at Keys.BuffConfigFilepath.
 * The text comes from Player.DecryptFile, and each non-empty line holds one JSON object, parsed
 * into a BuffConfig with its id, template and parameter sets. Configs are kept in a dictionary
 * keyed by id. FindById returns a match or logs a warning and returns null. Close clears the
 * dictionary and sets it to null, so it has to be the last call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SimpleJSON;

public class FlatFileBuffConfigRepository : BuffConfigRepository {
    private Dictionary<int, BuffConfig> configs;

    public FlatFileBuffConfigRepository() {
        string path = Keys.BuffConfigFilepath;

        string dataStr = Player.DecryptFile(path);
        using (StringReader sr = new StringReader(dataStr)) {
            configs = new Dictionary<int, BuffConfig>();
            string str;
            while ((str = sr.ReadLine()) != null) {
                // Blank lines between records are skipped.
                if (string.IsNullOrEmpty(str)) {
                    continue;
                }
                var godNode = SimpleJSON.JSON.Parse(str);
                var config = new BuffConfig();
                config.id = godNode["id"].AsInt;
                config.template = EnumHelper.Parse<BuffTemplate>((string)godNode["skillTemplate"]);
                // When there are no parameter sets, config.parameterSets is left as BuffConfig
                // initialises it.
                if (godNode["parameterSets"].Count > 0) {
                    config.parameterSets = new List<List<ConfigParameter>>(godNode["parameterSets"].Count);
                    foreach (SimpleJSON.JSONNode parameterSet in godNode["parameterSets"].AsArray) {
                        // Empty inner sets are dropped, so the file's [[a],[],[b]] becomes two
                        // lists and later positions shift.
                        if (parameterSet.Count > 0) {
                            var parameters = new List<ConfigParameter>(parameterSet.Count);
                            foreach (SimpleJSON.JSONNode parameter in parameterSet.AsArray) {
                                parameters.Add(DataManager.ParseConfigParameter(parameter));
                            }
                            config.parameterSets.Add(parameters);
                        }
                    }
                }

                // A repeated id overwrites the earlier line's config.
                configs[config.id] = config;
            }
        }
    }

    public BuffConfig FindById(int id) {
        // Returns null instead of throwing when the id is unknown.
        if (configs.ContainsKey(id)) {
            return configs[id];
        }
        UnityEngine.Debug.LogWarning("Buff Config Not Found");
        return null;
    }

    public void Close() {
        configs.Clear();
        configs = null;
    }
}
