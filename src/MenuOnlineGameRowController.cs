/*
 * One row in a list of joinable online games, showing the organizer's flag, name and buy-in.
 * Setting Entry fills the row and decides whether the watch-ad button appears. Update hides that
 * button once the join menu reports an ad has started. The buy-in and watch-ad actions pass the
 * row's Entry to that join menu.
 */
using UnityEngine;
using ElriNex;
using UnityEngine.UI;

public class MenuOnlineGameRowController : MonoBehaviour {
	public Image countryFlag;
	public TMPro.TextMeshProUGUI nameText;
	public TMPro.TextMeshProUGUI buyInText;
	public Button watchAdButton;
	public Button buyInButton;
	
	private int _rank;
	private OnlineGameWebObject _entry;
	
	public int Rank {
		get { return _rank; }
		set {
			_rank = value;
			TMPro.VertexGradient rankGradient = Dir.mm.greenGradient;
			nameText.colorGradient = rankGradient;
			buyInText.colorGradient = rankGradient;
		}
	}
	
	public OnlineGameWebObject Entry {
		get { return _entry; }
		set {
			// A null value is logged and ignored, so the row keeps showing its previous entry.
			if( value == null ) {
				SLog.e("MenuOnlineGameRowController::Entry_set - trying to set Entry to null. This is unsupported.");
				return;
			}
			_entry = value;
			countryFlag.sprite = PhocaFlags.GetCountryFlagSprite(value.OrganizerCountry);
			nameText.text = value.OrganizerName;
			buyInText.text = value.BuyIn.ToString();
			// The ad option appears only for a buy-in of exactly 200 and only while a reward video
			// is available.
			if(value.BuyIn == 200 && Dir.adm.RewardVideoAvailable) {
				watchAdButton.gameObject.SetActive(true);
			} else {
				watchAdButton.gameObject.SetActive(false);
			}
		}
	}
	
	private void Update() {
		var joinMenu = ( JoinFriendGameMenuController ) Dir.mm.joinFriendGameMenu;
		if (joinMenu.AdStarted && watchAdButton.gameObject.activeInHierarchy) {
			watchAdButton.gameObject.SetActive(false);
		}
	}
		
	public void BuyIn() {
		// Entry must already be set. With 150 coins and a buy-in of 200, the buy menu opens
		// instead of joining.
		if( Dir.acco.Coins >= Entry.BuyIn ) {
			JoinFriendGameMenuController friendGameMenu = ( JoinFriendGameMenuController ) Dir.mm.joinFriendGameMenu;
			friendGameMenu.JoinGame(Entry);
		} else {
			Dir.mm.ShowBuyMenu(Entry);					
		}
	}
	
	public void WatchAd() {
		JoinFriendGameMenuController friendGameMenu = ( JoinFriendGameMenuController ) Dir.mm.joinFriendGameMenu;
		friendGameMenu.ShowAd(Entry);
	}
}
