/*
 * Loads and shows the public profile of the player whose id is in the static AccountId.
 * ActivateWindow shows a loading state and starts a coroutine that fetches the account.
 * ShowPlayerInfo then fills in the name, flag, league and a per-day super skill breakdown. A
 * second coroutine fetches league and per-level record scores for ShowExtendedInfo. Both
 * coroutines poll their request and retry request errors with a growing delay.
 */
using GameAnalyticsSDK;
using ElriNex;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PlayerInfoMenuController : MenuController
{
    public TextMeshProUGUI headingText;
    public Image flagVisu;
    public GameObject scrollableContentContainer;
    public GameObject loadingTextContainer;
    public GameObject playerInfoContainer;
    public GameObject superSkillCalculationContainer;
    public GameObject recordsContainer;
    public SuperSkillCalculationRowController calculationRowPrefab;

    public GameObject leagueInfoContainer;
    public TextMeshProUGUI leagueNameText;
    public TextMeshProUGUI leagueNumberText;
    public TextMeshProUGUI leagueAchievementText;
    /// <summary>
    /// One text per entry in Dir.gm.levels, in the same order; it must hold at least as many
    /// entries as there are levels.
    /// </summary>
    public TextMeshProUGUI[] levelTopScores;

    public GameObject olderTotalRow;
    public TextMeshProUGUI olderTotalText;
    public GameObject superSkillRow;
    public TextMeshProUGUI superSkillText;

    /// <summary>
    /// Day rows made by the last ShowPlayerInfo call, kept so the next call can destroy them before
    /// building new ones.
    /// </summary>
    List<SuperSkillCalculationRowController> calculationRows = new List<SuperSkillCalculationRowController>();

    private float oldSuperskill;

    /// <summary>
    /// Static, so every instance shares it; the fetch reads whatever value it holds when the
    /// coroutine runs.
    /// </summary>
    private static string _accountId;
    public static string AccountId
    {
        get { return _accountId; }
        set { _accountId = value; }
    }


    private IEnumerator FetchAccountInfoRoutine()
    {
        // get the account info

        WebAccountFilter af = new WebAccountFilter();
        af.aids = new List<string> { AccountId };
        AccountsFetchRequest areq = null;
        int failures = 0;
        // Loops until the request reports Ok; a server error or any other result ends the
        // coroutine, and nothing is displayed.
        while (areq == null || areq.Result != WebApiRequest.RequestResult.Ok)
        {
            // Worked before the failure count goes up, so the first request error waits 10
            // seconds, the second 20, the third 30.
            int retryDelay = (failures + 1) * 10;
            if (areq == null)
            {
                // Without an active session no request is made, and the session is checked again
                // each second.
                if (Dir.acco.ActiveSession != null)
                    areq = WebAccounts.Instance.FetchAccounts(Dir.acco.ActiveSession, new List<WebAccountFilter> { af }, true);
                else
                    yield return new WaitForSeconds(1f);
            }
            else if (areq.Result == WebApiRequest.RequestResult.Undetermined)
                yield return new WaitForSeconds(0.1f);
            else if (areq.Result == WebApiRequest.RequestResult.RequestError)
            {
                failures++;
                yield return new WaitForSeconds(retryDelay); 
                areq = WebAccounts.Instance.FetchAccounts(Dir.acco.ActiveSession, new List<WebAccountFilter> { af }, true);
            }
            else if (areq.Result == WebApiRequest.RequestResult.ServerError)
                yield break;
            else
                yield break;
        }

        // Only the first returned account is used.
        OurPlayerAccount acco = new OurPlayerAccount(areq.Accounts[0]);
        ShowPlayerInfo(acco);
        StartCoroutine(FetchExtendedInfoRoutine(acco));
    }

    private IEnumerator FetchExtendedInfoRoutine(OurPlayerAccount acco)
    {
        // get record info
        WebScoresFilter sf = new WebScoresFilter();
        sf.playerIds = new List<string> { acco.PublicId };
        sf.scoreTypes = new List<string>();
        // A league of 0 means no league, so no weekly league score is requested.
        if (acco.RankingLeague != 0)
        {
             sf.scoreTypes.Add(Dir.hsm.GetLeagueWeeklyTopName(acco.RankingLeague));
        }
        for (int i = 0; i < Dir.gm.levels.Count; i++)
        {
            sf.scoreTypes.Add(Dir.hsm.GetFriendAlltimeTopName(Dir.gm.levels[i].levelId));
        }

        ScoresFetchRequest areq = null;
        int failures = 0;
        while (areq == null || areq.Result != WebApiRequest.RequestResult.Ok)
        {
            int retryDelay = (failures + 1) * 10;
            if (areq == null)
            {
                // Gives the new request a tenth of a second before its result is polled.
                areq = WebScores.Instance.GetScores(new List<WebScoresFilter> { sf });
                yield return new WaitForSeconds(0.1f);
            }
            else if (areq.Result == WebApiRequest.RequestResult.Undetermined)
                yield return new WaitForSeconds(0.1f);
            else if (areq.Result == WebApiRequest.RequestResult.RequestError)
            {
                failures++;
                yield return new WaitForSeconds(retryDelay);
                areq = WebScores.Instance.GetScores(new List<WebScoresFilter> { sf });
            }
            else if (areq.Result == WebApiRequest.RequestResult.ServerError)
                yield break;
            else
                yield break;
        }

        ShowExtendedInfo(acco, areq.Scores);
    }

    public void Continue()
    {
        Dir.mm.PopMenu();
    }

    public override void ActivateWindow()
    {
        loadingTextContainer.SetActive(true);
        playerInfoContainer.SetActive(false);
        recordsContainer.SetActive(false);
        flagVisu.gameObject.SetActive(false);
        superSkillCalculationContainer.SetActive(false);
        // The template row stays hidden; each clone is switched on explicitly below.
        calculationRowPrefab.gameObject.SetActive(false);
        olderTotalRow.SetActive(false);
        superSkillRow.SetActive(false);
        base.ActivateWindow();

        StartCoroutine(FetchAccountInfoRoutine());
    }

    private void ShowPlayerInfo(OurPlayerAccount acco)
    {
        headingText.text = acco.PublicName;

        flagVisu.sprite = PhocaFlags.GetCountryFlagSprite(acco.CountryCode);

        // The league block is hidden for league 0, and the number only shows for positive leagues.
        leagueInfoContainer.SetActive(acco.RankingLeague != 0);
        leagueNameText.text = Dir.hsm.GetLeagueName(acco.RankingLeague);
        leagueAchievementText.text = string.Empty;

        flagVisu.gameObject.SetActive(true);
        // Moved out of the scroll content and hidden while the rows are rebuilt, then put back at
        // the end below.
        loadingTextContainer.transform.SetParent(transform);
        loadingTextContainer.SetActive(false);
        playerInfoContainer.SetActive(true);
        superSkillCalculationContainer.SetActive(true);

        if (acco.RankingLeague > 0)
            leagueNumberText.text = acco.RankingLeague.ToString();
        else
            leagueNumberText.text = string.Empty;

        // A player with zero super skill gets no breakdown, though the rows are still rebuilt.
        if (acco.SuperSkill == 0f)
            superSkillCalculationContainer.SetActive(false);

        for (int i = 0; i < calculationRows.Count; i++)
            Destroy(calculationRows[i].gameObject);
        calculationRows.Clear();
        DateTime t = Dir.gm.Now;
        DateTime now = Dir.gm.Now;
        // Starts at today and steps back one day per row, so t covers today and the six days
        // before it.
        for (int i = 0; i < 7; t = t.AddDays(-1), i++)                           // show rows for the last 7 days
        {
            // Today always gets a row; an older day gets one only when GetTotalSuperSkill(t, now)
            // is above zero.
            if ((acco.GetTotalSuperSkill(t, now) > 0f) || (t.Date == Dir.gm.Now.Date))
            {
                SuperSkillCalculationRowController row = Instantiate(calculationRowPrefab);
                row.Acco = acco;
                row.Date = t;
                // Passing false keeps the prefab's local layout instead of its world position.
                row.transform.SetParent(superSkillCalculationContainer.transform, false);
                row.gameObject.SetActive(true);
                calculationRows.Add(row);
            }
        }

        // After the loop t already lies seven days back, the day before the last row's.
        oldSuperskill = acco.GetTotalSuperSkill(t, now);
        if (oldSuperskill > 0f)
        {
            // Reparenting to the menu and back moves the row to the last child of the container,
            // below the freshly added day rows.
            olderTotalRow.transform.SetParent(transform);
            olderTotalRow.transform.SetParent(superSkillCalculationContainer.transform);
            olderTotalRow.SetActive(true);
            olderTotalText.text = oldSuperskill.ToString("F2");
        }

        // Same trick as above, so the total row ends up after the older-total row.
        superSkillRow.transform.SetParent(transform);
        superSkillRow.transform.SetParent(superSkillCalculationContainer.transform);
        superSkillText.text = acco.SuperSkill.ToString("F2");
        superSkillRow.SetActive(true);

        // Put back as the last child of the scroll content and shown again while record scores are
        // still loading.
        loadingTextContainer.transform.SetParent(scrollableContentContainer.transform);
        loadingTextContainer.SetActive(true);
    }

    private void ShowExtendedInfo(OurPlayerAccount acco, List<WebScore> scores)
    {
        loadingTextContainer.SetActive(false);

        // Clears every level text first so levels without a returned score show nothing.
        for (int i = 0; i < Dir.gm.levels.Count; i++)
        {
            levelTopScores[i].text = string.Empty;
        }

        float totalRecords = 0f;
        // A null score list leaves all record texts empty and hides the records block.
        for (int i = 0; scores != null && i < scores.Count; i++)
        {
            WebScore score = scores[i];
            // All-time entries are mapped back to a level; ids that match no level are skipped.
            if (score.scoreType.EndsWith("_alltime2"))
            {
                string levelId = Dir.hsm.GetLevelIdFromAlltimeScoreType(score.scoreType);
                JavelinLevel lvl = Dir.gm.GetLevel(levelId);
                if (lvl == null)
                    continue;
                // The level's position in Dir.gm.levels picks the matching text in levelTopScores.
                int lvlNr = Dir.gm.levels.IndexOf(lvl);
                levelTopScores[lvlNr].text = score.score.ToString("F2");
                totalRecords += score.score;
            }
            else if ((acco.RankingLeague != 0) && (score.scoreType == Dir.hsm.GetLeagueWeeklyTopName(acco.RankingLeague)))
                leagueAchievementText.text = OurTools.Translate("League_N points this week", score.score.ToString("F0"));
        }

        // The records block only shows when the fetched level records add up to something other
        // than zero.
        recordsContainer.SetActive(totalRecords != 0);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            Continue();
    }
}
