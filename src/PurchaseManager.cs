using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Buys coin packs from the store. Each purchase ends in succeededPurchases (its coins added) or
/// failedPurchases, which the start menus show until the purchased menu takes them.
/// </summary>
public class PurchaseManager : MonoBehaviour {
	[System.Serializable]
	public class CoinPack {
		public string productId;
		public int coins;
	}

	public List<CoinPack> coinPacks = new List<CoinPack>();

	public List<string> succeededPurchases = new List<string>();
	public List<string> failedPurchases = new List<string>();

	public void Buy(string productId) {
		Store.Purchase(productId, OnPurchaseResult);
	}

	void OnPurchaseResult(string productId, PurchaseFailureReason? failure) {
		if (failure.HasValue) {
			failedPurchases.Add(productId);
			return;
		}
		CoinPack pack = coinPacks.Find(p => p.productId == productId);
		if (pack != null) {
			Dir.acco.Coins = Dir.acco.SafeCoins + pack.coins;
			Dir.am.OnAccountUpdated(Dir.acco);
		}
		succeededPurchases.Add(productId);
	}
}
