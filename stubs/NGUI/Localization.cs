// Stand-in for NGUI's Localization (plain stand-in, nothing is drawn): reads the CSV TextAsset
// "Localization" (first row KEY,English,Thai,...; quoted fields allowed; "\n" in a text is a line break)
// and looks keys up in the current language.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public static class Localization
{
    private static TextAsset mAsset;
    private static Dictionary<string, string[]> mDictionary;
    private static string[] mLanguages;
    private static string mLanguage;

    /// <summary>
    /// The current language; setting it also stores it in PlayerPrefs "Language", from which the
    /// first read takes it (English when unset).
    /// </summary>
    public static string language
    {
        get
        {
            if (string.IsNullOrEmpty(mLanguage)) mLanguage = PlayerPrefs.GetString("Language", "English");
            return mLanguage;
        }
        set
        {
            mLanguage = value;
            PlayerPrefs.SetString("Language", value);
        }
    }

    /// <summary>
    /// The key's text in the current language, or in the first language when the current one has no
    /// column; the key itself when the key is missing.
    /// </summary>
    public static string Get(string key)
    {
        if (key == null || !Load()) return key;
        string[] values;
        if (!mDictionary.TryGetValue(key, out values)) return key;
        int index = System.Array.IndexOf(mLanguages, language);
        if (index < 0) index = 0;
        return index < values.Length ? values[index] : key;
    }

    /// <summary>Reads the table again whenever Resources hands out another asset (after an engine reset).</summary>
    private static bool Load()
    {
        TextAsset asset = Resources.Load<TextAsset>("Localization");
        if (asset == null) return false;
        if (ReferenceEquals(asset, mAsset)) return mDictionary != null;
        mAsset = asset;
        mDictionary = null;
        List<List<string>> rows = ReadCsv(asset.text);
        if (rows.Count == 0) return false;
        mLanguages = rows[0].GetRange(1, rows[0].Count - 1).ToArray();
        mDictionary = new Dictionary<string, string[]>();
        for (int i = 1; i < rows.Count; ++i)
        {
            List<string> row = rows[i];
            if (row.Count < 2 || string.IsNullOrEmpty(row[0])) continue;
            string[] values = row.GetRange(1, row.Count - 1).ToArray();
            for (int v = 0; v < values.Length; ++v) values[v] = values[v].Replace("\\n", "\n");
            mDictionary[row[0]] = values;
        }
        return true;
    }

    /// <summary>Splits CSV text into rows of fields; a quoted field may hold commas, "" and line breaks.</summary>
    private static List<List<string>> ReadCsv(string text)
    {
        List<List<string>> rows = new List<List<string>>();
        List<string> row = new List<string>();
        StringBuilder field = new StringBuilder();
        bool quoted = false;
        for (int i = text.Length > 0 && text[0] == '\uFEFF' ? 1 : 0; i <= text.Length; ++i)
        {
            char c = i < text.Length ? text[i] : '\n';
            if (quoted && i < text.Length)
            {
                if (c != '"') field.Append(c);
                else if (i + 1 < text.Length && text[i + 1] == '"') field.Append(text[++i]);
                else quoted = false;
            }
            else if (c == '"') quoted = true;
            else if (c == ',')
            {
                row.Add(field.ToString());
                field.Length = 0;
            }
            else if (c == '\n')
            {
                row.Add(field.ToString());
                field.Length = 0;
                if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
                row = new List<string>();
            }
            else if (c != '\r') field.Append(c);
        }
        return rows;
    }
}
