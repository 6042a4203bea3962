/*
 * Runs the start window. Activation binds level items to levels, restores the score counter from
 * the last shown value and subscribes to coin target changes, which deactivation unsubscribes
 * again. Each frame with no open or close in progress, Escape opens settings; otherwise at most
 * one pending screen is shown, checked in this order: outdated client, league change, then
 * purchase results. Text refresh is throttled to once a second and shows either a welcome prompt
 * or today's best total with the weekly rank. It also highlights the shop button when gained coins
 * bring new items into range.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GameAnalyticsSDK;
using System.Collections.Generic;
using ElriNex;


#pragma warning disable 0618
public class StartMenuController : MenuController {

  public TextMeshProUGUI welcomeText;
  public CounterField totalCounter;
  public TextMeshProUGUI totalText;
  public TextMeshProUGUI targetText;

  public MenuLevelItemController[] levelItems;

  public TextMeshProUGUI shopButtonText;
  public Animator shopButtonAnimator;

  public AudioClip[] cashierClinks;
  public TextMeshProUGUI earningsText;
  public Button competitionsButton;

  /// <summary>
  /// These are static so they outlive a window instance: the counter resumes from the last score
  /// shown, and coin growth is measured since the last shop check.
  /// </summary>
  static float lastShownTotalScore;
  static int lastShopUpdateCoins;
 
  /// <summary>
  /// 0 means the texts were never updated, so the first UpdateTexts call always runs.
  /// </summary>
  float _lastUpdateTime;

  
  public override void ActivateWindow() {
    // Assumes Dir.gm.levels has at least as many entries as levelItems.
    for (int i = 0; i < levelItems.Length; i++) {
      levelItems[i].Level = Dir.gm.levels[i];
    }
    // The start and target values are equal, so no counting plays until UpdateTexts sets a new
    // target.
    totalCounter.Init(lastShownTotalScore, lastShownTotalScore);
    earningsText.gameObject.SetActive(false);

    shopButtonText.text = OurTools.Translate("Shop_Heading");
    shopButtonAnimator.enabled = false;
    

    UpdateTexts();

    // DeactivateWindow removes this handler, so the static event stops calling a closed window.
    PlayerCoinsCounterField.CountTargetChangedCallbacks += OnPlayerCoinsCountTargetChanged;
    base.ActivateWindow();
  }

  public override void DeactivateWindow() {
    PlayerCoinsCounterField.CountTargetChangedCallbacks -= OnPlayerCoinsCountTargetChanged;
    base.DeactivateWindow();
  }

  

  void OnPlayerCoinsCountTargetChanged(int prevValue, int newValue) {
    // Only coin gains count, and only while the window is visible after at least one throw; going
    // from 120 to 150 shows "+30".
    if (gameObject.activeInHierarchy && newValue > prevValue && Dir.gm.Throws > 0) {
      earningsText.gameObject.SetActive(true);
      earningsText.text = "+" + (newValue - prevValue);
      // Playing from normalized time 0 restarts the animation even if it is already running.
      earningsText.GetComponent<Animator>().Play("EarningsTextAnimation", 0, 0);
      gameObject.GetComponent<AudioSource>().PlayOneShot(cashierClinks.RandomSelect());
    }
  }

  void Update() {
    // Input and automatic screen changes are skipped while the window is activating or
    // deactivating.
    if (currentOperation != ElriNex.WindowController.WindowOperation.none) {
      return;
    }
    if (Input.GetKeyDown(KeyCode.Escape)) {
      Settings();
    } else if (Dir.gm.ObsoleteClient && ! Dir.gm.ObsoleteClientNotified) {
      Dir.mm.ShowUpdateGameMenu();
    } else if (Dir.acco.RankingLeague != Dir.acco.InformedRankingLeague &&
               Dir.acco.SuperSkill >= 2000 && 
               Dir.hsm.LeagueWeeklyTop != null &&
               Dir.hsm.LeagueWeeklyTop.GetBestScore(Dir.hsm.EntryId) > 210) {
      // The league notice needs a changed league, a super skill of at least 2000 and a weekly best
      // above 210.
      Dir.mm.ShowLeagueChangedMenu();
    } else if (Dir.iap.succeededPurchases.Count > 0 || Dir.iap.failedPurchases.Count > 0) {
      Dir.mm.ShowPurchasedMenu();
    }
    UpdateTexts();
  }

  void UpdateTexts() {
    // With a run at 10.0 s, calls at 10.2 s and 10.9 s return early, and the next update happens
    // at 11.0 s or later.
    if (_lastUpdateTime != 0 && Time.realtimeSinceStartup - _lastUpdateTime < 1) {
      return;
    }
    _lastUpdateTime = Time.realtimeSinceStartup;

    // Without a daily best for this entry, the welcome text and throwing hint replace the score
    // counter.
    if (Dir.hsm.LeagueDailyTop == null || Dir.hsm.LeagueDailyTop.GetBestScore(Dir.hsm.EntryId) == null) {
      welcomeText.gameObject.SetActive(true);
      totalCounter.gameObject.SetActive(false);
      totalText.gameObject.SetActive(false);
      targetText.text = OurTools.Translate("Start_Click location and start throwing");
    } else {
      welcomeText.gameObject.SetActive(false);
      totalCounter.gameObject.SetActive(true);
      totalText.gameObject.SetActive(true);
      float? totalScore = Dir.hsm.LeagueDailyTop.GetBestScore(Dir.hsm.EntryId);
      float totalScoreNotNull = totalScore.Value;
      int weeklyRank = Dir.hsm.GetWeeklyRank(Dir.gm.Now.GetDayOfWeek());
      // The counter counts from its shown value toward the new score. The stored score lets the
      // next activation start from there.
      if (totalCounter.ShownValue != totalScoreNotNull) {
        totalCounter.Init(totalCounter.ShownValue, totalScoreNotNull);
        lastShownTotalScore = totalScoreNotNull;
      }
      // The rank is zero-based: 0 gets the green "best" text, and rank 2 is shown as 3.
      if (weeklyRank == 0) {
        targetText.text = OurTools.Translate("Start_Best total this week");
        targetText.colorGradient = Dir.mm.greenGradient;
      } else {
        targetText.text = OurTools.Translate("Start_N. best total this week", (weeklyRank + 1).ToString());
        targetText.colorGradient = Dir.mm.whiteGradient;
      }
    }
    UpdateShopButtonText();
  }

  void UpdateShopButtonText() {
    int acForCoins = Dir.acco.Coins;
    // Only when coins rose since the last check does it look for listed items costing more than
    // the old balance that the player does not already outclass. With an old balance of 100, a
    // 250-coin item qualifies and an 80-coin one does not.
    if (acForCoins > lastShopUpdateCoins) {
      
      List<JavelinEquipment> purchaseableEquipment = Dir.gm.GetPurchaseableEquipment(Dir.acco);
      for (int e = 0; e < purchaseableEquipment.Count; e++) {
        if (purchaseableEquipment[e].costCoins > lastShopUpdateCoins && ! Dir.acco.HasBetterEquipment(purchaseableEquipment[e])) {
          // Yes, new shop items available
          
          shopButtonText.text = OurTools.Translate("Shop_Heading New Items Available");
          shopButtonText.colorGradient = Dir.mm.greenGradient;
          shopButtonAnimator.enabled = true;
          break;
        }
      }
    } else if (acForCoins < lastShopUpdateCoins) {
      // Spending coins resets the button text to the plain gold heading.
      shopButtonText.text = OurTools.Translate("Shop_Heading");
      shopButtonText.colorGradient = Dir.mm.goldGradient;
    }
    // The balance is stored on every call, so the next comparison uses the latest value.
    lastShopUpdateCoins = acForCoins;
  }

  public void Settings() {
    Dir.mm.ShowSettingsMenu();
  }

  public void Shop() {
    Dir.mm.ShowShopRootMenu();
  }

  public void Achievements() {
    Dir.mm.ShowAchievementsMenu();
  } 

  public void LeagueStandings() {
    Dir.mm.ShowLeagueStandingsMenu(LeagueStandingsMenuController.Mode.Daily);
  }

  public void GoOnline() {
    Dir.gm.GoOnline();
  }
}
