using UnityEngine;
using TMPro;

/// <summary>
/// Offers the purchase manager's coin packs when the player is short of coins for what is wanted;
/// buying goes on to the purchased menu, cancelling back where the player came from.
/// </summary>
public class BuyMenuController : MenuController {
	public TextMeshProUGUI packsText;

	public JavelinEquipment WantedEquipment { get; set; }
	public bool GoingOnline { get; set; }
	public Thrower WantedThrower { get; set; }
	public OurWebScore WantedCompetition { get; set; }
	public OnlineGameWebObject OnlineFriendGame { get; set; }
	public int OnlineBuyInCoins { get; set; }
	public int CreateFriendGameCoins { get; set; }

	int MissingCoins {
		get {
			int wanted = Mathf.Max(OnlineBuyInCoins, CreateFriendGameCoins);
			wanted = Mathf.Max(wanted, OnlineFriendGame != null ? OnlineFriendGame.BuyIn : 0);
			wanted = Mathf.Max(wanted, WantedEquipment != null ? WantedEquipment.costCoins : 0);
			wanted = Mathf.Max(wanted, WantedThrower != null ? WantedThrower.costCoins : 0);
			return Mathf.Max(0, wanted - Dir.acco.SafeCoins);
		}
	}

	void Update() {
		packsText.text = OurTools.Translate("Buy_N coins missing", MissingCoins);
		foreach (PurchaseManager.CoinPack pack in Dir.iap.coinPacks) {
			packsText.text += "\n" + OurTools.Translate("Buy_N coins", pack.coins);
		}
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Cancel();
		}
	}

	/// <summary>
	/// Buys the smallest pack that covers the missing coins, or the largest one.
	/// </summary>
	public void Buy() {
		PurchaseManager.CoinPack pack = Dir.iap.coinPacks.Find(p => p.coins >= MissingCoins);
		if (pack == null && Dir.iap.coinPacks.Count > 0) {
			pack = Dir.iap.coinPacks[Dir.iap.coinPacks.Count - 1];
		}
		if (pack == null) {
			return;
		}
		Dir.iap.Buy(pack.productId);
		if (WantedEquipment != null) {
			Dir.mm.ShowPurchasedMenu(WantedEquipment, GoingOnline);
		} else if (WantedThrower != null) {
			Dir.mm.ShowPurchasedMenu(WantedThrower);
		} else if (OnlineFriendGame != null) {
			Dir.mm.ShowPurchasedMenu(OnlineFriendGame);
		} else if (OnlineBuyInCoins > 0) {
			Dir.mm.ShowPurchasedMenuOG(OnlineBuyInCoins);
		} else if (CreateFriendGameCoins > 0) {
			Dir.mm.ShowPurchasedMenuFG(CreateFriendGameCoins);
		} else {
			Dir.mm.ShowPurchasedMenu();
		}
	}

	public void Cancel() {
		ShowWantingMenu(WantedEquipment, WantedThrower, OnlineFriendGame, OnlineBuyInCoins, CreateFriendGameCoins);
	}

	/// <summary>
	/// Back to the menu where the player wanted the coins; the start menus when nothing was wanted.
	/// </summary>
	public static void ShowWantingMenu(JavelinEquipment equipment, Thrower thrower, OnlineGameWebObject friendGame, int onlineBuyInCoins, int friendGameCoins) {
		if (equipment != null) {
			Dir.mm.ShowEquipmentInfoMenu(equipment);
		} else if (thrower != null) {
			Dir.mm.ShowThrowerMenu(thrower.throwerId);
		} else if (friendGame != null) {
			Dir.mm.ShowJoinFriendGameMenu();
		} else if (onlineBuyInCoins > 0) {
			Dir.mm.ShowEnterOnlineCompetitionMenu(onlineBuyInCoins);
		} else if (friendGameCoins > 0) {
			Dir.mm.ShowStartFriendGameMenu();
		} else if (Dir.gm.CurrentMode == GameMode.Online) {
			Dir.mm.ShowOnlineStartMenu();
		} else {
			Dir.mm.ShowStartMenu();
		}
	}
}
