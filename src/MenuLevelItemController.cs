using UnityEngine;
using TMPro;

/// <summary>
/// A level on the start menu: its name and the player's best distance on it today.
/// </summary>
public class MenuLevelItemController : MonoBehaviour {
	public TextMeshProUGUI nameText;
	public TextMeshProUGUI bestText;

	JavelinLevel _level;

	public JavelinLevel Level {
		get { return _level; }
		set {
			_level = value;
			nameText.text = OurTools.Translate("Level_" + value.levelId);
			float best = Dir.acco.GetSuperSkillDistance(value, Dir.gm.Now, Dir.gm.Now, false);
			bestText.text = best > 0f ? best.ToString("F2") : string.Empty;
		}
	}
}
