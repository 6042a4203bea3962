/*
 * Results screen for a finished online competition. ActivateWindow subscribes to console-message
 * changes, draws the console, hides the chat input and fills the screen through SetMenu. SetMenu
 * sets the podium, music, counters and messages from the player's rank. DeactivateWindow fades the
 * music and unsubscribes, so the callback stops once the window closes. Continue credits any prize
 * and super-skill bonus before handing control on. The chat input opens from a button or the Y key
 * and closes after input is done.
 */
using UnityEngine;
using ElriNex;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class OnlineGameFinishedMenuController : MenuController {
	public AudioClip[] winClips;
	public AudioClip[] loseClips;
	public TextMeshProUGUI headingText;
	
	public Image earningsVisu;
	public ElriNex.CounterField earningsCounter;
	public ElriNex.CounterField superSkillCounter;
	public TextMeshProUGUI earningsMessageText;
	public TextMeshProUGUI noEarningsMessageText;
	
	public Image[] podiumVisus;
	public TextMeshProUGUI[] podiumTexts;
	public GameObject chatButton;
	public InputField chatInputField;
	
	public ConsoleMessageRowController consoleRowPrefab;
	public VerticalLayoutGroup consoleRowsContainer;
	
	/// <summary>
	/// Holds the clones built by RefreshConsole, so each refresh can destroy the previous rows
	/// first.
	/// </summary>
	private List<ConsoleMessageRowController> consoleRows = new List<ConsoleMessageRowController>();

	/// <summary>
	/// Set by SetMenu and faded out over 2 seconds in DeactivateWindow; it stays null if SetMenu
	/// never ran.
	/// </summary>
	private AudioSource musicAudio;

	public override void ActivateWindow () {
		// When Dir.ncs is null, both the console setup and the later unsubscription are skipped.
		if( Dir.ncs != null ) {
			Dir.ncs.ConsoleMessagesChangedCallbacks += OnConsoleMessagesChanged;
			RefreshConsole(Dir.ncs);
		}
		
		chatInputField.gameObject.SetActive (false);
		
		// Content is filled before the base activation runs.
		SetMenu ();
		base.ActivateWindow ();
	}

	public override void DeactivateWindow () {
		if( musicAudio != null ) {
			Dir.music.StopSpecialMusic( musicAudio, 2.0f );
		}
		if( Dir.ncs != null ) {
			Dir.ncs.ConsoleMessagesChangedCallbacks -= OnConsoleMessagesChanged;
		}
		
		base.DeactivateWindow ();
	}
	
	private void Update() {
		// Escape only leaves the screen while the chat input is hidden, so it does not close the
		// screen during typing.
		if( !chatInputField.gameObject.activeInHierarchy && Input.GetKeyDown(KeyCode.Escape) ) {
			Continue();
		}
		if( Input.GetKeyDown(KeyCode.Y) && chatButton.gameObject.activeInHierarchy && !chatInputField.gameObject.activeInHierarchy) {
			OnChatButtonPressed();
		}
	}

	public void Continue() {
		var addCoins = false;
		// The rank is zero-based and null when the player has no entry in the current top list.
		var rank = Dir.hsm.CurrentOnlineTop.GetRank(Dir.acco.PublicId);
		if( rank != null ) {
			var prize = Dir.ogc.Prize(rank.Value);
			if( prize > 0 ) {
				// For example, with SafeCoins 1000 and a prize of 500, Coins becomes 1500.
				Dir.acco.Coins = Dir.acco.SafeCoins + prize;
				Dir.hsm.AddWorldWeeklyEarnings(prize);
				addCoins = true;
			}
		}
		
		if( Dir.ogc.SessionSuperSkillBonus > 0 ) {
			Dir.acco.AddSuperSkillBonus(Dir.gm.Now, Dir.ogc.SessionSuperSkillBonus);
			addCoins = true;
		}
		
		// OnAccountUpdated runs once if either the prize or the bonus changed the account.
		if( addCoins ) {
			Dir.am.OnAccountUpdated( Dir.acco );
		}
		Dir.gc.ContinueGameFlow(this);
	}

	public void Share() {
		var shareHeading = OurTools.Translate("Share_Share Results");
		var tweetString = "Javelin Masters 3 Competition Results";
		var facebookString = "Javelin Masters 3 Competition Results";
		Dir.share.ShareVisible(shareHeading, tweetString, facebookString, 0.11f, null);
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Share:CompetitionResult");
	}

	private void OnConsoleMessagesChanged( NetworkCompetitionState ncs ) {
		RefreshConsole(ncs);
	}
	
	private void RefreshConsole( NetworkCompetitionState ncs ) {
		// The prefab is only a template and stays hidden; each clone is activated on its own.
		consoleRowPrefab.gameObject.SetActive(false);
		for( var i = 0; i < consoleRows.Count; i++ ) {
			Destroy(consoleRows[i].gameObject);
		}
		consoleRows.Clear();
		if( ncs == null || ncs.consoleMessages.Count == 0 ) {
			return;
		}
		// Show at most the 5 latest rows
		for( var i = Mathf.Max(ncs.consoleMessages.Count-5,0); i < ncs.consoleMessages.Count; i++ ) {
			var newRow = Instantiate(consoleRowPrefab);
			newRow.gameObject.SetActive(true);
			newRow.SetRow(ncs.consoleMessages[i]);
			// Passing false keeps the row's local transform, so the layout group places it.
			newRow.transform.SetParent(consoleRowsContainer.transform, false);
			consoleRows.Add(newRow);
		}
	}
	
	private void SetMenu() {
		var rank = Dir.hsm.CurrentOnlineTop.GetRank(Dir.acco.PublicId);
		// If Rank is -1 player did not participate
		var rankForAnalytics = 0;
		if( rank != null ) {
			// Rank 0 sends the event "OnlineGame:Finished:1", and an absent rank sends
			// "OnlineGame:Finished:-1". The player count is the event value.
			rankForAnalytics = rank.Value+1;
		} else {
			rankForAnalytics = -1;
		}
		var designName = "OnlineGame:Finished:" + rankForAnalytics;
		var playerCount = Dir.ogc.PlayerCount;
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent(designName, playerCount);

		earningsVisu.gameObject.SetActive(false);
		earningsMessageText.gameObject.SetActive(false);
		earningsCounter.gameObject.SetActive(false);
		noEarningsMessageText.gameObject.SetActive(false);

		// The chat button is shown only when ABPoints is at most 1.
		if( Dir.acco.ABPoints <= 1 ) {
			chatButton.gameObject.SetActive(true);
		} else {
			chatButton.gameObject.SetActive(false);
		}
		
		// Podium slots 0 to 2 take the best entry for each rank, shown like "Name, 85.40 m". A
		// missing entry or a missing throwerId hides that slot.
		for( var i = 0; i < 3; i++ ) {
			var entry = Dir.hsm.CurrentOnlineTop.GetBestEntryByRank(i);
			if( entry != null ) {
				var throwerId = entry.PubDataGetString("throwerId");
				if( throwerId != null ) {
					podiumTexts[i].text = entry.playerName + ", " + entry.score.ToString("F2") + " m";
					podiumVisus[i].sprite = Dir.gm.GetThrower(throwerId).wonPose;
					
					podiumVisus[i].gameObject.SetActive(true);
					podiumTexts[i].gameObject.SetActive(true);
				} else {
					SLog.e("OnlineGameFinishedMenuController::SetMenu - throwerId missing from " + i + ". entry " + entry + ".");
					podiumVisus[i].gameObject.SetActive(false);
					podiumTexts[i].gameObject.SetActive(false);
				}
			} else {
				podiumVisus[i].gameObject.SetActive(false);
				podiumTexts[i].gameObject.SetActive(false);
			}
		}
		
		var prize = 0;
		var betterThanBefore = false;
		// Rank null means the player did not participate
		if( rank != null ) {
			prize = Dir.ogc.Prize( rank.Value );
			// Ranks 0 to 2 pick the win music and the congratulation text.
			if( rank.Value <= 2 ) {
				betterThanBefore = true;
			}
		}  
		
		if( betterThanBefore ) {					
			musicAudio = Dir.music.PlaySpecialMusic( winClips.RandomSelect(), true, 1.0f, 1.0f );
		} else {
			musicAudio = Dir.music.PlaySpecialMusic( loseClips.RandomSelect(), true, 1.0f, 1.0f );						
		}

		superSkillCounter.Init( 0, Dir.ogc.SessionSuperSkillBonus );
						
		// Exactly one of the earnings group or the no-earnings text is visible.
		earningsVisu.gameObject.SetActive(prize > 0);
		earningsCounter.gameObject.SetActive(prize > 0);
		earningsMessageText.gameObject.SetActive(prize > 0);
		noEarningsMessageText.gameObject.SetActive(!(prize > 0));
		
		earningsCounter.Init( 0, prize );
		if( betterThanBefore ) {
			// rank is never null here, because betterThanBefore is only set when it is not. The
			// message shows the position counted from 1.
			earningsMessageText.text = OurTools.Translate("Competition_Conrats on N. position", rank.Value+1);
			noEarningsMessageText.text = OurTools.Translate("Competition_Conrats on N. position", rank.Value+1);
		} else {
			earningsMessageText.text = OurTools.Translate("Competition_Better luck next time");
			noEarningsMessageText.text = OurTools.Translate("Competition_Better luck next time");
		}
	}

	public void OnChatButtonPressed() {
		chatInputField.gameObject.SetActive (true);
		// Selecting the field and sending a pointer click gives it focus for typing.
		Dir.es.SetSelectedGameObject (chatInputField.gameObject, null);
		chatInputField.OnPointerClick (new UnityEngine.EventSystems.PointerEventData (Dir.es));
	}
	
	public void OnChatInputDone() {
		if(!string.IsNullOrEmpty(chatInputField.text))
		{
			Dir.lnp.SendChatMessage(chatInputField.text);
		}
		
		// The field is cleared and hidden whether or not text was sent, so the Escape and Y keys
		// work again.
		chatInputField.text = string.Empty;
		chatInputField.gameObject.SetActive (false);
	}
}
