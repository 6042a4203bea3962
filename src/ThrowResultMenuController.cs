using UnityEngine;
using TMPro;

/// <summary>
/// The last throw's result and the player's best.
/// </summary>
public class ThrowResultMenuController : MenuController {
	public TextMeshProUGUI resultText;
	public TextMeshProUGUI bestText;

	void OnEnable() {
		resultText.text = OurTools.Translate("Result_N m", Dir.rules.FinalScore.ToString("F2"));
		bestText.text = OurTools.Translate("Result_Best N m", Dir.hsm.AlltimeBestResult.ToString("F2"));
	}

	public void Continue() {
		Dir.gc.ContinueGameFlow(this);
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Continue();
		}
	}
}
