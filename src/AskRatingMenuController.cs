using UnityEngine;

/// <summary>
/// Asks the player to rate the game, once: rating opens the store page, later just goes on.
/// </summary>
public class AskRatingMenuController : MenuController {
	public string rateUrl = "https://example.com/rate";

	public void Rate() {
		Application.OpenURL(rateUrl);
		Later();
	}

	public void Later() {
		PlayerPrefs.SetInt("AskedRating", 1);
		Dir.gc.ContinueGameFlow(this);
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Later();
		}
	}
}
