using System.Collections.Generic;
using UnityEngine;

// Text lines by key. Each line of the source is "key<TAB>French<TAB>English"; lines starting
// with # are comments and "\n" in a text stands for a line break.
public class Localization {

	private Dictionary<string, string[]> lines = new Dictionary<string, string[]>();

	public void LoadFromString(string text) {
		foreach (string raw in text.Split('\n')) {
			string line = raw.TrimEnd('\r');
			if (line.Length == 0 || line.StartsWith("#")) {
				continue;
			}
			string[] columns = line.Split('\t');
			if (columns.Length < 2) {
				continue;
			}
			string[] texts = new string[columns.Length - 1];
			for (int i = 1; i < columns.Length; i++) {
				texts[i - 1] = columns[i].Replace("\\n", "\n");
			}
			lines[columns[0]] = texts;
		}
	}

	// The "Language" pref picks the column: 0 French, 1 English. A missing key comes back as
	// itself, a missing column as the first one.
	public string GetLine(string key) {
		string[] texts;
		if (key == null || !lines.TryGetValue(key, out texts)) {
			return key;
		}
		int language = PlayerPrefs.GetInt("Language");
		return (language >= 0 && language < texts.Length) ? texts[language] : texts[0];
	}
}
