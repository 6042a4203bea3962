using UnityEngine;
using TMPro;

/// <summary>
/// The achievements of the achievements manager and how far each is; the reached ones count as
/// shown once the menu is left.
/// </summary>
public class AchievementsMenuController : MenuController {
	public TextMeshProUGUI achievementsText;

	void OnEnable() {
		achievementsText.text = string.Empty;
		foreach (Achievement a in Dir.achm.GetComponentsInChildren<Achievement>(true)) {
			achievementsText.text += a.GetDescription() + ": " + Mathf.RoundToInt(100f * Mathf.Clamp01(a.Completion())) + " %\n";
		}
	}

	public void Continue() {
		foreach (Achievement a in Dir.achm.GetComponentsInChildren<Achievement>(true)) {
			if (a.Completion() >= 1f) {
				PlayerPrefs.SetInt("AchievementShown_" + a.GetDescription(), 1);
			}
		}
		if (Dir.gm.CurrentMode == GameMode.Online) {
			Dir.gc.ContinueGameFlow(this);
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
