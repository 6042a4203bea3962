using UnityEngine;
using TMPro;

/// <summary>
/// Tells the player the abuse points that reports against them have brought, once; then the
/// online start menu.
/// </summary>
public class AbuseNotifyMenuController : MenuController {
	public TextMeshProUGUI messageText;

	void OnEnable() {
		messageText.text = OurTools.Translate("Abuse_N abuse points", Dir.acco.ABPoints);
	}

	public void Continue() {
		Dir.acco.NotifiedABPoints = Dir.acco.ABPoints;
		Dir.am.OnAccountUpdated(Dir.acco);
		Dir.mm.ShowOnlineStartMenu();
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Continue();
		}
	}
}
