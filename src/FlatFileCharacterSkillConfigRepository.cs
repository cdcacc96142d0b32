/*
 * Reads every character skill config at construction from a decrypted text file holding one JSON
 * object per line, keyed by id. Lookups are then served from that in-memory dictionary until Close
 * empties and drops it.
 */
using System.IO;
using System.Collections.Generic;

public class FlatFileCharacterSkillConfigRepository : CharacterSkillConfigRepository
{
	private Dictionary<int, CharacterSkillConfig> configs;

	public FlatFileCharacterSkillConfigRepository()
	{
		string path = Keys.CharacterSkillConfigFilepath;
		string text = Player.DecryptFile(path);
		using(StringReader reader = new StringReader(text))
		{
			configs = new Dictionary<int, CharacterSkillConfig>();
			string dataText;
			while((dataText = reader.ReadLine()) != null)
			{
				// Blank lines are skipped, and a later line whose id was already seen replaces the
				// earlier config.
				if(!string.IsNullOrEmpty(dataText))
				{
					SimpleJSON.JSONNode data = SimpleJSON.JSON.Parse(dataText);
					CharacterSkillConfig config = new CharacterSkillConfig();
					config.id = data["id"].AsInt;
			        config.skillTemplate = EnumHelper.Parse<CharacterSkillTemplate>((string)data["skillTemplate"]);
			        config.parameters = DataManager.ParseConfigParameters(data);
			        configs[config.id] = config;
				}
			}
		}
	}

	public CharacterSkillConfig FindById(int id)
	{
		// The dictionary indexer throws KeyNotFoundException for an unknown id.
		return configs[id];
	}

	/// <summary>
	/// Returns a new list, so callers may change it without touching the repository; its order
	/// follows dictionary enumeration.
	/// </summary>
	public List<CharacterSkillConfig> FindAll()
	{
        List<CharacterSkillConfig> elements = new List<CharacterSkillConfig>();
        foreach (var item in configs.Values)
        {
            elements.Add(item);
        }
        return elements;
	}

	public void Close()
	{
		// After Close, configs is null, so FindById or FindAll would throw.
		configs.Clear();
		configs = null;
	}
}
