using UnityEngine;
using TMPro;
using WindowController = ElriNex.WindowController;

/// <summary>
/// Entering an online competition of a buy-in: the wait for a match starts when the player has
/// the coins; otherwise the buy menu opens.
/// </summary>
public class EnterOnlineCompetitionMenuController : MenuController {
	public TextMeshProUGUI buyInText;

	public int BuyIn { get; set; }

	void Update() {
		buyInText.text = BuyIn.ToString();
		if (this.currentOperation == WindowController.WindowOperation.none && Input.GetKeyDown(KeyCode.Escape)) {
			Cancel();
		}
	}

	public void Enter() {
		if (Dir.acco.SafeCoins >= BuyIn) {
			Dir.ogc.EnterWaitState(BuyIn, true);
		} else {
			Dir.mm.ShowBuyMenuOG(BuyIn);
		}
	}

	public void Cancel() {
		Dir.mm.ShowOnlineStartMenu();
	}
}
