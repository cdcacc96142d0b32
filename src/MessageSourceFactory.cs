/*
 * Prefers a patched English properties file on disk and falls back to the bundled resource; logs
 * an error and returns null when neither is found.
 */
using UnityEngine;

public static class MessageSourceFactory {
	public static MessageSource Get(string filename) {
        string targetFilePath = Keys.GetPatchI18nFilePath(filename, "en");
	    if (System.IO.File.Exists(targetFilePath))
        {
            return new PropertiesMessageSource(targetFilePath);
        }
        else
        {
            TextAsset targetAsset = Keys.GetI18nResource(filename);
            if (targetAsset == null)
            {
                Debug.LogError(filename + " not found!");
                return null;
            }
		    return new PropertiesMessageSource(targetAsset);
        }
	}
}
