/*
 * Menu whose Continue action, from a button or the Escape or Return key, calls
 * Dir.mm.ShowOnlineStartMenu.
 */
using UnityEngine;
using TMPro;

public class OnlineGameAbortMenuController : MenuController {
	public TextMeshProUGUI heading;
	public TextMeshProUGUI explanation;
	
	public override void ActivateWindow () {
		base.ActivateWindow ();
	}

	public void Continue() {
		Dir.mm.ShowOnlineStartMenu();
	}

	private void Update() {
		if( Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Return) ) {
			Continue();
		}
	}
}
