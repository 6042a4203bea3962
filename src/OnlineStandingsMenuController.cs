/*
 * Shows the current online top list for a competition, with the prize text and a share button.
 * Activation destroys the old rows and starts a coroutine that creates one row per list entry,
 * spreading the work over frames when it runs long. The coroutine stops early if the window leaves
 * the hierarchy or starts deactivating. Escape or Return hands control back to the game flow.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Debug = UnityEngine.Debug;
using SLog = ElriNex.SLog;
using WindowController = ElriNex.WindowController;

public class OnlineStandingsMenuController : MenuController
{
    public enum Mode
    {
        Competition
    }

    /// <summary>
    /// Read here only to tag the share analytics event, giving a name such as
    /// Share:CompetitionStandings:Competition.
    /// </summary>
    public static Mode CurrentMode { get; set; }

    public TextMeshProUGUI headingText;
    public TextMeshProUGUI messageText;
    public Button shareButton;
    public MenuTopsRowController topsRowPrefab;
    public VerticalLayoutGroup rowsContainer;

    private List<GameObject> rows = new List<GameObject>();

    private void Update() {
        if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Return)) this.Continue();
    }

    public void Continue() {
        Dir.gc.ContinueGameFlow(this);
    }

    public void Share() {
        string sharePrompt = OurTools.Translate("Share_Share Results");
        string shareTitle = "Javelin Masters 3 Competition";
        string shareNote = "Javelin Masters 3 Competition";
        Dir.share.ShareVisible(sharePrompt, shareTitle, shareNote, 0.11f);
        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("Share:CompetitionStandings:" + CurrentMode);
    }

    public override void ActivateWindow() {
        base.ActivateWindow();
        SetMenu();
    }

    private void SetMenu() {
        messageText.text = OurTools.Translate("Online_N for the winner", Dir.ogc.Prize(0)) + ", " 
                         + OurTools.Translate("Online_N for the second", Dir.ogc.Prize(1)) + ".";

        this.shareButton.gameObject.SetActive(true);

        this.topsRowPrefab.gameObject.SetActive(false);

        // The coroutine works on this list reference as taken at activation.
        OurHighScoreList list = Dir.hsm.CurrentOnlineTop;

        // StartCoroutine runs the body synchronously up to its first yield, so at least the first
        // ten rows (or the whole list, if it is shorter) already exist when the container is shown
        // again, unless the window is inactive or deactivating.
        this.rowsContainer.gameObject.SetActive(false);
        for (int i = 0; i < this.rows.Count; i++) {
            Destroy(this.rows[i]);
        }
        this.rows.Clear();

        StartCoroutine(AddListEntries(list));
        this.rowsContainer.gameObject.SetActive(true);
    }

    private IEnumerator AddListEntries(OurHighScoreList list) {
        float startTime = Time.realtimeSinceStartup;
        int interrupts = 0;
        // The first ten rows, and any rows made within 0.25 s of the start, are added without
        // yielding. After that, the loop waits one frame before each tenth row, and then waits in
        // 0.1 s steps while the window is still activating. For example, if the 0.25 s have passed
        // by row 14, it pauses before rows 20, 30 and so on.
        for (int i = 0; i < list.Entries.Count; i++) {
            // Yield after adding rows for at least some milliseconds.
            // Otherwise Unity often stutters when populating a long list.
            if (i >= 10 && Time.realtimeSinceStartup - startTime > 0.25f) {
                if (i % 10 == 0) {
                    yield return new WaitForEndOfFrame();
                    interrupts++;
                }
                while (this.gameObject.activeInHierarchy && this.currentOperation == WindowController.WindowOperation.activating) {
                    yield return new WaitForSeconds(0.1f);
                }
            }
            // Rows already created stay in rows and are destroyed by the next SetMenu.
            if (!this.gameObject.activeInHierarchy || this.currentOperation == WindowController.WindowOperation.deactivating) {
                yield break;
            }
            // The template must be an OnlineStandingsTopsRowController, since the as cast gives
            // null for any other type.
            var row = Instantiate(this.topsRowPrefab) as OnlineStandingsTopsRowController;
            row.transform.SetParent(rowsContainer.transform, false);
            row.Rank = i;
            row.Entry = list.Entries[i];
            row.gameObject.SetActive(true);
            rows.Add(row.gameObject);
        }
    }
}
