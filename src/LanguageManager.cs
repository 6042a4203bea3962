using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's language and its texts. The texts come from the resource "Translations": a
/// tab-separated table whose first row names the language of each column after the key.
/// </summary>
public class LanguageManager : MonoBehaviour {
	public string language = "en";

	readonly Dictionary<string, Dictionary<string, string>> texts = new Dictionary<string, Dictionary<string, string>>();

	void Awake() {
		language = PlayerPrefs.GetString("Language", language);
		Load();
	}

	void Load() {
		TextAsset table = Resources.Load<TextAsset>("Translations");
		if (table == null) {
			ElriNex.SLog.e("LanguageManager::Load - resource Translations is missing.");
			return;
		}
		string[] lines = table.text.Replace("\r", "").Split('\n');
		string[] languages = lines[0].Split('\t');
		for (int l = 1; l < lines.Length; l++) {
			string[] cells = lines[l].Split('\t');
			for (int c = 1; c < cells.Length && c < languages.Length; c++) {
				if (!texts.ContainsKey(languages[c])) {
					texts[languages[c]] = new Dictionary<string, string>();
				}
				if (cells[c].Length > 0) {
					texts[languages[c]][cells[0]] = cells[c];
				}
			}
		}
	}

	/// <summary>
	/// The text of key in the language, else in English; null when there is none.
	/// </summary>
	public string GetText(string key) {
		foreach (string lang in new[] { language, "en" }) {
			Dictionary<string, string> table;
			string text;
			if (texts.TryGetValue(lang, out table) && table.TryGetValue(key, out text)) {
				return text;
			}
		}
		return null;
	}
}
