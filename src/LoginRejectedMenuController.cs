using UnityEngine;

/// <summary>
/// The server refused the player (the same account already playing, or an incompatible version);
/// continuing leaves the online game as the abort menus do, returning the bet.
/// </summary>
public class LoginRejectedMenuController : MenuController {
	public void Continue() {
		Dir.gm.EndOnline();
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Continue();
		}
	}
}
