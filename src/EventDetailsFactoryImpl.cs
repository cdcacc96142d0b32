/*
 * Loads event names, config resource names and daily event descriptions once, then builds
 * EventDetails by id. Both tables prefer localized text and fall back to the encrypted file's own
 * field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventDetailsFactoryImpl : EventDetailsFactory {
	public const string EVENT_DETAILS_FILENAME = "M3cboaPybA";
	public const string DAILY_EVENT_DESCRIPTION_DETAILS_FILENAME = "vas0ut6hzO";

	private Dictionary<int, Details> details;
	private Dictionary<int, string> descriptions;

	public EventDetailsFactoryImpl() {
		var path = Keys.GetPathFilePath(EVENT_DETAILS_FILENAME);
		var data = Player.ParseEncryptedFile(path, 3, '|');
		details = new Dictionary<int, Details>(data.Length);
		var localize = Player.ParseLocalizeFile(EVENT_DETAILS_FILENAME, '|');
        // Add throws on a repeated id in the details file, unlike the description table below,
        // where a later row replaces an earlier one.
        for (int i = 0; i < data.Length; i++)
        {
			var id = data[i].GetInt(0);
			string localizeName;
			if(!localize.TryGetValue(id, out localizeName)) 
				localizeName = data[i].GetString(1);
			details.Add(id, new Details {
				name = localizeName,
				configResource = data[i].GetString(2)
			});
		}

		path = Keys.GetPathFilePath(DAILY_EVENT_DESCRIPTION_DETAILS_FILENAME);
		data = Player.ParseEncryptedFile(path, 2, '|');
		descriptions = new Dictionary<int, string>(data.Length);
		localize = Player.ParseLocalizeFile(DAILY_EVENT_DESCRIPTION_DETAILS_FILENAME, '|');
		for (int i = 0; i < data.Length; i++) {
			var id = data[i].GetInt(0);
			string localizeDescription;
			if(!localize.TryGetValue(id, out localizeDescription))
				localizeDescription = data[i].GetString(1);
			descriptions[id] = localizeDescription;
		}
	}
	
	public virtual EventDetails Get(int id, long endTime) {
		string name = null;
		string configResource = null;
		string description = null;
		if (details.ContainsKey(id)) {
			name = details[id].name;
			configResource = details[id].configResource;

			// A missing description is allowed and leaves it null; only a missing details entry
			// makes Get return null.
			if(descriptions.ContainsKey(id)) {
				description = descriptions[id];
			}
		}
		else {
			Debug.LogWarning("Event Details not found, id:" + id);
			return null;
		}

		// The end time is moved one day later in milliseconds, so an input of 1,000 becomes
		// 86,401,000.
		endTime += (long)TimeSpan.FromDays(1).TotalMilliseconds;		
		EventDetails eventDetails = new EventDetails(id, name, configResource, endTime, description);
		return eventDetails;
	}

	/// <summary>
	/// Nulls the details table, so Get must not run after Close.
	/// </summary>
	public void Close() {
		details.Clear();
		details = null;
	}

	class Details {
		internal string name;
		internal string configResource;
	}
}
