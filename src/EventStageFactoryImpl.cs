/*
 * Loads stage details keyed by id from one encrypted file and builds EventStage objects from them,
 * taking the id and sequence either directly or from a JSON node.
 */
using System.Collections.Generic;
using UnityEngine;

public class EventStageFactoryImpl : EventStageFactory {
	public const string EVENT_STAGE_DETAILS_FILENAME = "ihOnv87Y2B";

	private Dictionary<int, Details> details;
	
	public EventStageFactoryImpl() {
		var path = Keys.GetPathFilePath(EVENT_STAGE_DETAILS_FILENAME);
		// Each record has six '|' fields: id, fallback name, stamina, exclude type text, phantom
		// key count and fixed cost.
		var data = Player.ParseEncryptedFile(path, 6, '|');
		details = new Dictionary<int, Details>(data.Length);
		var localizeTable = Player.ParseLocalizeFile(EVENT_STAGE_DETAILS_FILENAME, '|');
		for (int i = 0; i < data.Length; i++) {
			var id = data[i].GetInt(0);
			string localizeName;
			if(!localizeTable.TryGetValue(id, out localizeName)) {
				localizeName = data[i].GetString(1);
			}
			// Add throws on a repeated id.
			details.Add(id, new Details {
				name = localizeName,
				stamina = data[i].GetInt(2),
				phantomKeysCount = data[i].GetInt(4),
				fixedCost = data[i].GetInt(5)
			});
			var excludeString = data[i].GetString(3);
			// An empty exclude field leaves excludeType at its enum default instead of being
			// parsed.
			if(!string.IsNullOrEmpty(excludeString))
				details[id].excludeType = EnumHelper.Parse<ExcludeType>(excludeString);
		}
	}
	
	/// <summary>
	/// Reads the node's id and sequence and passes them to the id-based overload.
	/// </summary>
	public EventStage Get(SimpleJSON.JSONNode node, StageType stageType, EventDetails eventDetails) {
		var id = node["id"].AsInt;
		var sequence = node["sequence"].AsInt;
		return Get (id, sequence, stageType, eventDetails);
		
	}

	public EventStage Get(int id, int sequence, StageType stageType, EventDetails eventDetails) {
		// Unknown ids are logged and give null rather than throwing.
		if (details.ContainsKey(id)) {
			var d = details[id];
			return new EventStage(id, d.name, 
			                      sequence, d.phantomKeysCount, d.stamina, eventDetails,
			                      stageType, d.excludeType, d.fixedCost);
		}
		else {
			Debug.LogError("Event Stage Details not found, id:" + id);
			return null;
		}
	}
	
	public void Close() {
		details.Clear();
		details = null;
	}
	
	class Details {
		internal string name;
		internal int stamina;
		internal ExcludeType excludeType;
		internal int phantomKeysCount;
		internal int fixedCost;
	}
}
