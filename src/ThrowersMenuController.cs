using UnityEngine;
using TMPro;

/// <summary>
/// The game's throwers, a line each: its id and its price, or owned; back to the shop.
/// </summary>
public class ThrowersMenuController : MenuController {
	public TextMeshProUGUI throwersText;

	void OnEnable() {
		throwersText.text = string.Empty;
		foreach (Thrower thrower in Dir.gm.throwers) {
			throwersText.text += thrower.throwerId + ": " + (Dir.acco.OwnedThrowers.ContainsKey(thrower.throwerId) ? OurTools.Translate("Owned") : thrower.costCoins.ToString()) + "\n";
		}
	}

	public void Continue() {
		Dir.mm.ShowShopRootMenu();
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Continue();
		}
	}
}
