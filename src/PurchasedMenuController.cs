/*
 * On activation each succeeded purchase id, then each failed one, becomes a translated message
 * line, and both purchase manager lists are emptied so each result is shown once; Continue or
 * Escape hands the wanted equipment, thrower, friend game and coin amounts to
 * BuyMenuController.ShowWantingMenu.
 */
using UnityEngine;
using TMPro;

/// <summary>
/// The purchases that succeeded or failed, taken out of the purchase manager's lists; then back
/// where the player came from.
/// </summary>
public class PurchasedMenuController : MenuController {
	public TextMeshProUGUI messageText;

	public JavelinEquipment WantedEquipment { get; set; }
	public bool GoingOnline { get; set; }
	public Thrower WantedThrower { get; set; }
	public OurWebScore WantedCompetition { get; set; }
	public OnlineGameWebObject OnlineFriendGame { get; set; }
	public int OnlineBuyInCoins { get; set; }
	public int CreateFriendGameCoins { get; set; }

	public override void ActivateWindow() {
		messageText.text = string.Empty;
		foreach (string productId in Dir.iap.succeededPurchases) {
			// The product id fills {0} of the translated text, and each result gets a line of its
			// own.
			messageText.text += OurTools.Translate("Purchased_Succeeded", productId) + "\n";
		}
		foreach (string productId in Dir.iap.failedPurchases) {
			messageText.text += OurTools.Translate("Purchased_Failed", productId) + "\n";
		}
		Dir.iap.succeededPurchases.Clear();
		Dir.iap.failedPurchases.Clear();
		base.ActivateWindow();
	}

	public void Continue() {
		BuyMenuController.ShowWantingMenu(WantedEquipment, WantedThrower, OnlineFriendGame, OnlineBuyInCoins, CreateFriendGameCoins);
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Continue();
		}
	}
}
