using UnityEngine;

/// <summary>
/// The controls: the HUD's step and throw buttons, as the menu's art shows them; back to settings.
/// </summary>
public class AdjustControlsMenuController : MenuController {
	public void Continue() {
		Dir.mm.ShowSettingsMenu();
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Continue();
		}
	}
}
