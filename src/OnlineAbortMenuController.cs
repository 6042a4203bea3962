/*
 * Connecting screen whose abort, from a button or the Escape key, logs an analytics design event
 * and calls Dir.gm.EndOnline.
 */
using UnityEngine;

public class OnlineAbortMenuController : MenuController {
	public override void ActivateWindow () {
		base.ActivateWindow ();
	}

	public void AbortConnecting() {
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent ("ConnectingMenu:AbortConnecting");
		Dir.gm.EndOnline();
	}

	private void Update() {
		if( Input.GetKeyDown(KeyCode.Escape) ) {
			AbortConnecting();
		}
	}
}
