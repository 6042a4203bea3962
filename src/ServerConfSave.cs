using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The dedicated server's configuration save: its web account, credentials and session, in a file
/// of the persistent data folder.
/// </summary>
public class ServerConfSave : MonoBehaviour {
	public string fileName = "serverconf.json";

	string FilePath {
		get { return Path.Combine(Application.persistentDataPath, fileName); }
	}

	/// <summary>
	/// Loads the saved server account into Dir.acco; false when there is none.
	/// </summary>
	public bool LoadServerConf() {
		if (!File.Exists(FilePath)) {
			return false;
		}
		OurPlayerAccount acco = OurAccountManager.UnpackPlayer(MiniJSON.Json.Deserialize(File.ReadAllText(FilePath)) as Dictionary<string, object>);
		if (acco == null) {
			return false;
		}
		Dir.acco = acco;
		return true;
	}

	public void SaveServerConf() {
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllText(FilePath, MiniJSON.Json.Serialize(OurAccountManager.PackPlayer(Dir.acco)));
	}
}
