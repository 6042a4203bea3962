using UnityEngine;

/// <summary>
/// Tells the player that this version of the game is no longer supported, once; then back to the
/// start menu it came from.
/// </summary>
public class UpdateGameMenuController : MenuController {
	public void Continue() {
		Dir.gm.ObsoleteClientNotified = true;
		if (Dir.gm.CurrentMode == GameMode.Online) {
			Dir.mm.ShowOnlineStartMenu();
		} else {
			Dir.mm.ShowStartMenu();
		}
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Continue();
		}
	}
}
