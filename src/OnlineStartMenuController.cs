/*
 * Drives the online start menu: it shows player counts for three buy-in tiers from the best server
 * and opens the entry menu for the chosen tier. It also offers friend games and cancelling. While
 * the window is active, a rise in the coin counter target shows an animated "+N" with a cashier
 * sound; that callback is subscribed on activation and removed on deactivation. While idle, Update
 * refreshes the counts every 100 frames and handles at most one of Escape or a pending update,
 * league-change or purchase menu per frame.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ElriNex;

public class OnlineStartMenuController : MenuController
{
    public TextMeshProUGUI  earningsText;
    public TextMeshProUGUI  beginnerCount;
    public TextMeshProUGUI  proCount;
    public TextMeshProUGUI  masterCount;
    public AudioClip[]      cashierClinks;

    /// <summary>
    /// The earnings text starts hidden on each activation and is shown only after a coin gain.
    /// Counts are filled before base activation.
    /// </summary>
    public override void ActivateWindow() {
        this.earningsText.gameObject.SetActive(false);
        PlayerCoinsCounterField.CountTargetChangedCallbacks += OnPlayerCoinsCountTargetChanged;
        this.UpdatePlayerCounts();
        base.ActivateWindow();
    }

    /// <summary>
    /// Pairs with the += in ActivateWindow, so the static event stops calling this menu once it
    /// closes.
    /// </summary>
    public override void DeactivateWindow() {
        PlayerCoinsCounterField.CountTargetChangedCallbacks -= OnPlayerCoinsCountTargetChanged;
        base.DeactivateWindow();
    }

    private void OnPlayerCoinsCountTargetChanged(int oldTarget, int newTarget) {
        // Only increases trigger the effect. For example, a target change from 1200 to 1450 shows
        // "+250" and restarts the animation at time 0 on layer 0.
        if (this.gameObject.activeInHierarchy && oldTarget < newTarget) {
            this.earningsText.gameObject.SetActive(true);
            this.earningsText.text = "+" + (newTarget - oldTarget);
            this.earningsText.GetComponent<Animator>().Play("OnlineEarningsTextAnimation", 0, 0);
            Dir.gm.PlayAudioEffect(cashierClinks.RandomSelect());
        }
    }

    private void UpdatePlayerCounts() {
        // Gather player counts from the best server
        var servers = Dir.ogc.SelectBestServer();

        // With no server or no counts, all three labels are blanked rather than showing zero.
        if (servers == null || servers.PlayerCounts == null) {
            this.beginnerCount.text = string.Empty;
            this.proCount.text = string.Empty;
            this.masterCount.text = string.Empty;
            return;
        }

        var peopleCount = servers.PlayerCounts;
        // PlayerCounts is keyed by the buy-in as a string, so a buy-in of 100 is looked up as
        // "100". A tier missing from the map counts as 0 players.
        var beginnerCount = (peopleCount.ContainsKey(Dir.ogc.StarterGameBuyIn.ToString())) ? peopleCount[Dir.ogc.StarterGameBuyIn.ToString()] : 0;
        var proCount = (peopleCount.ContainsKey(Dir.ogc.ProGameBuyIn.ToString())) ? peopleCount[Dir.ogc.ProGameBuyIn.ToString()] : 0;
        var mastersCount = (peopleCount.ContainsKey(Dir.ogc.MasterGameBuyIn.ToString()))
                         ? peopleCount[Dir.ogc.MasterGameBuyIn.ToString()]
                         : 0;

        this.beginnerCount.text = OurTools.Translate("Online_N players", beginnerCount);
        this.proCount.text = OurTools.Translate("Online_N players", proCount);
        this.masterCount.text = OurTools.Translate("Online_N players", mastersCount);
    }

    private void Update() {
        if (this.currentOperation != WindowController.WindowOperation.none) return;

        // Refreshes on frames whose count is a multiple of 100, and only while the window is idle.
        if (Time.frameCount % 100 == 0) {
            this.UpdatePlayerCounts();
        }

        // The else-if chain gives this priority: Escape, then an obsolete client not yet notified,
        // then a league change, then purchase results. The league menu needs a ranking league that
        // differs from the informed one, a SuperSkill of at least 2000 and a best league weekly
        // score above 210.
        if (Input.GetKeyDown(KeyCode.Escape)) {
            Cancel();
        } else if (Dir.gm.ObsoleteClient && !Dir.gm.ObsoleteClientNotified) {
            Dir.mm.ShowUpdateGameMenu();
        } else if (Dir.acco.RankingLeague != Dir.acco.InformedRankingLeague && Dir.acco.SuperSkill >= 2000f && Dir.hsm.LeagueWeeklyTop != null && Dir.hsm.LeagueWeeklyTop.GetBestScore(Dir.hsm.EntryId) > 210f) {
            Dir.mm.ShowLeagueChangedMenu();
        } else if (Dir.iap.succeededPurchases.Count > 0 || Dir.iap.failedPurchases.Count > 0) {
            Dir.mm.ShowPurchasedMenu();
        }
    }

    public void StarterGame() {
        Dir.mm.ShowEnterOnlineCompetitionMenu(Dir.ogc.StarterGameBuyIn);
    }
    
    public void ProGame() {
        Dir.mm.ShowEnterOnlineCompetitionMenu(Dir.ogc.ProGameBuyIn);
    }
    
    public void MastersGame() {
        Dir.mm.ShowEnterOnlineCompetitionMenu(Dir.ogc.MasterGameBuyIn);
    }

    public void Cancel() {
        Dir.gm.EndOnline();
    }

    public void FriendGame() {
        Dir.mm.ShowJoinFriendGameMenu();
    }
}
