using System.Linq;
using UnityEngine;
using TMPro;

/// <summary>
/// The last throw's result, the player's best and the text of the throw target of the highest
/// priority among those with an entry to compare with.
/// </summary>
public class ThrowResultMenuController : MenuController {
	public TextMeshProUGUI resultText;
	public TextMeshProUGUI bestText;
	public TextMeshProUGUI targetText;

	void OnEnable() {
		resultText.text = OurTools.Translate("Result_N m", Dir.rules.FinalScore.ToString("F2"));
		bestText.text = OurTools.Translate("Result_Best N m", Dir.hsm.AlltimeBestResult.ToString("F2"));
		ThrowTarget top = Dir.hsm.throwTargets.Where(t => t.Entry != null).OrderByDescending(t => t.Priority).FirstOrDefault();
		targetText.text = top != null ? top.TranslatedText : string.Empty;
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
