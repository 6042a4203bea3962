/*
 * Shows the high-score manager's league daily top as rows, rebuilt each time the menu is enabled,
 * and returns to the start menu on Continue or Escape.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The league list that the high-score manager holds for the mode: the day's totals.
/// </summary>
public class LeagueStandingsMenuController : MenuController {
	public enum Mode { Daily }

	public static Mode CurrentMode;

	public MenuTopsRowController topsRowPrefab;
	public VerticalLayoutGroup rowsContainer;

	/// <summary>
	/// Kept so the next OnEnable can destroy the previous rows; with no daily list the menu stays
	/// empty.
	/// </summary>
	private List<GameObject> rows = new List<GameObject>();

	void OnEnable() {
		foreach (GameObject row in rows) {
			Destroy(row);
		}
		rows.Clear();
		OurHighScoreList list = Dir.hsm.LeagueDailyTop;
		for (int i = 0; list != null && i < list.Count; i++) {
			MenuTopsRowController row = Instantiate(topsRowPrefab);
			row.transform.SetParent(rowsContainer.transform, false);
			// Rank is the 0-based index; the row shows it plus one.
			row.Rank = i;
			row.Entry = list.Entries[i];
			rows.Add(row.gameObject);
		}
	}

	public void Continue() {
		Dir.mm.ShowStartMenu();
	}

	void Update() {
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Continue();
		}
	}
}
