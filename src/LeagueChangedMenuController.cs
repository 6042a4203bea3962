using UnityEngine;
using TMPro;

/// <summary>
/// Tells the player the ranking league they are in now, once; then back to the start menu it came
/// from.
/// </summary>
public class LeagueChangedMenuController : MenuController {
	public TextMeshProUGUI leagueNameText;

	void OnEnable() {
		leagueNameText.text = Dir.hsm.GetLeagueName(Dir.acco.RankingLeague);
	}

	public void Continue() {
		Dir.acco.InformedRankingLeague = Dir.acco.RankingLeague;
		Dir.am.OnAccountUpdated(Dir.acco);
		if (Dir.gm.CurrentMode == GameMode.Online) {
			Dir.mm.ShowOnlineStartMenu();
		} else {
			Dir.mm.ShowStartMenu();
		}
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Continue();
		}
	}
}
