/*
 * Lists the players of the starting online game under the prize text, rebuilding the rows from a
 * hidden template on each activation. While the window is idle, Escape or Return closes the menus,
 * and the window closes itself once the throw timer drops below 8 seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using SLog = ElriNex.SLog;

public class OnlineGameStartsMenuController : MenuController
{
    public TextMeshProUGUI headingText;
    public TextMeshProUGUI messageText;
    public MenuTopsRowController topsRowPrefab;
    public VerticalLayoutGroup rowsContainer;

    /// <summary>
    /// Rows made by the last SetMenu call, kept so the next activation can destroy them before
    /// building new ones.
    /// </summary>
    private List<GameObject> rows = new List<GameObject>();

    public override void ActivateWindow() {
        base.ActivateWindow();
        SetMenu();
    }

    public void Continue() {
        Dir.mm.DisableMenus();
    }

    private void SetMenu() {
        messageText.text = OurTools.Translate("Online_N for the winner", Dir.ogc.Prize(0)) + ", "
                         + OurTools.Translate("Online_N for the second", Dir.ogc.Prize(1)) + ".";

        // The template stays hidden so it never shows as a row; each clone is switched on
        // explicitly below.
        this.topsRowPrefab.gameObject.SetActive(false);
        for (int i = 0; i < this.rows.Count; i++) {
            Destroy(this.rows[i]);
        }
        this.rows.Clear();
        for (int i = 0; i < Dir.ogc.Players.Count; i++) {
            MenuTopsRowController row = Instantiate(this.topsRowPrefab);
            row.transform.SetParent(rowsContainer.transform, false);
            OurPlayerAccount account = Dir.ogc.Players[i];
            // Rank is zero-based in the order of Dir.ogc.Players, and the score shown is the
            // account's LateBestOnlineResult.
            row.Rank = i;
            row.Entry = new OurWebScore() {
                playerId = account.PublicId,
                playerName = account.PublicName,
                score = account.LateBestOnlineResult,
                CountryCode = account.CountryCode
            };
            row.gameObject.SetActive(true);
            rows.Add(row.gameObject);
        }
    }

    private void Update() {
        // Input and the timer check wait until no window operation is in progress.
        if (this.currentOperation != WindowOperation.none) return;

        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Return)) this.Continue();

        if (Dir.ncs != null && Dir.ncs.ThrowTimeLeft < 8f) this.DeactivateWindow();
    }
}
