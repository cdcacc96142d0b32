using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// A Java-style .properties table: "key=value" or "key: value" lines, '#' and '!' comments, a
/// trailing backslash continues the value on the next line, and \n, \t, \uXXXX escapes.
/// </summary>
public class Properties {
	private readonly Dictionary<string, string> entries = new Dictionary<string, string>();

	/// <summary>
	/// Reads a patch file, which is stored encrypted like every other patch file.
	/// </summary>
	public Properties(string path) {
		Load(Player.DecryptFile(path));
	}

	public Properties(TextAsset textAsset) {
		Load(textAsset.text);
	}

	private void Load(string text) {
		string[] lines = text.Replace("\r\n", "\n").Split('\n');
		for (int i = 0; i < lines.Length; i++) {
			string line = lines[i].TrimStart();
			if (line.Length == 0 || line[0] == '#' || line[0] == '!') {
				continue;
			}
			while (EndsWithContinuation(line) && i + 1 < lines.Length) {
				line = line.Substring(0, line.Length - 1) + lines[++i].TrimStart();
			}
			int separator = line.IndexOfAny(new[] { '=', ':' });
			string key = separator < 0 ? line : line.Substring(0, separator);
			string value = separator < 0 ? string.Empty : line.Substring(separator + 1).TrimStart();
			entries[Unescape(key.TrimEnd())] = Unescape(value);
		}
	}

	public string get(string key) {
		string value;
		return entries.TryGetValue(key, out value) ? value : null;
	}

	public bool exists(string key) {
		return entries.ContainsKey(key);
	}

	private static bool EndsWithContinuation(string line) {
		int backslashes = 0;
		for (int i = line.Length - 1; i >= 0 && line[i] == '\\'; i--) {
			backslashes++;
		}
		return backslashes % 2 == 1;
	}

	private static string Unescape(string s) {
		var sb = new StringBuilder(s.Length);
		for (int i = 0; i < s.Length; i++) {
			char c = s[i];
			if (c != '\\' || i + 1 == s.Length) {
				sb.Append(c);
				continue;
			}
			c = s[++i];
			if (c == 'u' && i + 4 < s.Length) {
				sb.Append((char) System.Convert.ToInt32(s.Substring(i + 1, 4), 16));
				i += 4;
			}
			else {
				sb.Append(c == 'n' ? '\n' : c == 't' ? '\t' : c == 'r' ? '\r' : c);
			}
		}
		return sb.ToString();
	}
}
