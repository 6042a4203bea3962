/*
 * Fills the name field from the account on enable; Save rejects an invalid name with a translated
 * message, otherwise stores it and continues the way Escape does: online mode starts the game, any
 * other mode opens the settings menu.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The player's public name: a valid one typed in is saved to the account.
/// </summary>
public class PlayerProfileMenuController : MenuController {
	public InputField nameInputField;
	public TextMeshProUGUI messageText;

	public OurWebScore WantedCompetition { get; set; }

	void OnEnable() {
		nameInputField.text = Dir.acco.PublicName;
		messageText.text = string.Empty;
	}

	public void Save() {
		if (!Dir.gm.IsValidPublicName(nameInputField.text)) {
			messageText.text = OurTools.Translate("Profile_Invalid name");
			return;
		}
		// Validity is checked on the untrimmed text, but the stored name is trimmed.
		Dir.acco.PublicName = nameInputField.text.Trim();
		Dir.am.OnAccountUpdated(Dir.acco);
		Continue();
	}

	public void Continue() {
		if (Dir.gm.CurrentMode == GameMode.Online) {
			Dir.gc.StartGame();
		} else {
			Dir.mm.ShowSettingsMenu();
		}
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Continue();
		}
	}
}
