/*
 * Message source backed by a properties file or a text asset; messages are returned raw when no
 * parameters are given, or with named placeholders filled when a parameter dictionary is passed.
 */
using System.Collections.Generic;
using UnityEngine;

public class PropertiesMessageSource : MessageSource {
	Properties properties;

	public PropertiesMessageSource(string propertiesFilePath) {
		properties = new Properties(propertiesFilePath);
	}

	public PropertiesMessageSource(TextAsset textAsset) {
		properties = new Properties(textAsset);
	}

	public string GetMessage(string id, Dictionary<string, object> parameters=null) {
		if (parameters != null) {
			return properties.get(id).FormatNamed(parameters);
		}
		else {
			return properties.get(id);
		}
	}

	public bool Exists(string id) {
		return properties.exists(id);
	}
}
