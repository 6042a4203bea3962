/*
 * Rebuilds its rows each time the menu is enabled: earlier clones are destroyed, then one clone of
 * the hidden row prefab is made for each entry of the chosen list. Continue goes on with the game
 * flow when online and to the start menu otherwise.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The top list that the high-score manager holds for the mode: the league's weekly totals or the
/// week's earners.
/// </summary>
public class TopsMenuController : MenuController {
	public enum Mode { LeagueLevel, WeeklyWorldEarners }

	public static Mode CurrentMode;

	public MenuTopsRowController topsRowPrefab;
	public VerticalLayoutGroup rowsContainer;

	private List<GameObject> rows = new List<GameObject>();

	void OnEnable() {
		// The template stays hidden, and each clone is shown only after its fields are set.
		topsRowPrefab.gameObject.SetActive(false);
		foreach (GameObject row in rows) {
			Destroy(row);
		}
		rows.Clear();
		OurHighScoreList list = CurrentMode == Mode.LeagueLevel ? Dir.hsm.LeagueWeeklyTop : Dir.hsm.WorldWeeklyEarnersTop;
		// A list that is still null gives an empty menu.
		for (int i = 0; list != null && i < list.Count; i++) {
			MenuTopsRowController row = Instantiate(topsRowPrefab);
			row.transform.SetParent(rowsContainer.transform, false);
			row.scoreFormat = CurrentMode == Mode.WeeklyWorldEarners ? "F0" : row.scoreFormat;
			row.Rank = i;
			row.Entry = list.Entries[i];
			row.gameObject.SetActive(true);
			rows.Add(row.gameObject);
		}
	}

	public void Continue() {
		if (Dir.gm.CurrentMode == GameMode.Online) {
			Dir.gc.ContinueGameFlow(this);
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
