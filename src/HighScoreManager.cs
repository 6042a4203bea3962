using ElriNex;
using UnityEngine;

/// <summary>
/// The top lists and score names: the current online competition's standings, the league's
/// daily and weekly totals, and the player's own best results.
/// </summary>
public class HighScoreManager : MonoBehaviour {
	public string[] leagueNames = { "No league", "Bronze", "Silver", "Gold", "Masters" };

	public OurHighScoreList CurrentOnlineTop { get; private set; }
	public OurHighScoreList LeagueDailyTop { get; private set; }
	public OurHighScoreList LeagueWeeklyTop { get; private set; }
	public float TodaysBestResult { get; private set; }
	public float AlltimeBestResult { get; private set; }
	public int WorldWeeklyEarnings { get; private set; }
	public OurHighScoreList WorldWeeklyEarnersTop { get; private set; }
	/// <summary>
	/// Whether the last own throw improved on, or progressed past, one of the throw targets.
	/// </summary>
	public bool TargetsImproved { get; private set; }
	public bool TargetsProgressed { get; private set; }

	void Awake() {
		CurrentOnlineTop = new OurHighScoreList("online");
		WorldWeeklyEarnersTop = new OurHighScoreList("world_weekly_earners");
		AlltimeBestResult = PlayerPrefs.GetFloat("AlltimeBest", 0f);
	}

	public ThrowTarget[] throwTargets = new ThrowTarget[0];

	/// <summary>
	/// Points the throw targets at the competition's standings before the player's own throw: the
	/// entry just above the player's (Next), the best (Best), and the player's own (the others).
	/// </summary>
	public void SetUpThrowTargets() {
		int? own = CurrentOnlineTop.GetBestIndex(EntryId);
		foreach (ThrowTarget target in throwTargets) {
			target.TargetHighScoreList = CurrentOnlineTop;
			if (target.targetType == ThrowTarget.TargetType.Next) {
				target.Entry = CurrentOnlineTop.GetEntry((own ?? CurrentOnlineTop.Count) - 1) as OurWebScore;
			} else if (target.targetType == ThrowTarget.TargetType.Best) {
				target.Entry = CurrentOnlineTop.GetEntry(0) as OurWebScore;
			} else {
				target.Entry = CurrentOnlineTop.GetBestEntry(EntryId) as OurWebScore;
			}
		}
	}

	public string EntryId {
		get { return Dir.acco != null ? Dir.acco.PublicId : null; }
	}

	public string GetFriendAlltimeTopName(string levelId) {
		return levelId + "_alltime2";
	}

	public string GetLevelIdFromAlltimeScoreType(string scoreType) {
		return scoreType.Substring(0, scoreType.Length - "_alltime2".Length);
	}

	public string GetLeagueWeeklyTopName(int league) {
		return "league" + league + "_weekly";
	}

	public string GetLeagueName(int league) {
		return league >= 0 && league < leagueNames.Length ? OurTools.Translate("League_" + leagueNames[league]) : string.Empty;
	}

	/// <summary>
	/// The player's rank (0 the best) in the league's weekly totals.
	/// </summary>
	public int GetWeeklyRank(int dayOfWeek) {
		int? rank = LeagueWeeklyTop != null ? LeagueWeeklyTop.GetRank(EntryId) : null;
		return rank ?? 0;
	}

	public void AddWorldWeeklyEarnings(int coins) {
		WorldWeeklyEarnings += coins;
		WorldWeeklyEarnersTop.Clear();
		WorldWeeklyEarnersTop.Add(EntryId, Dir.acco.PublicName, WorldWeeklyEarnersTop.listName, WorldWeeklyEarnings, Dir.gm.Now, null);
	}

	/// <summary>
	/// Takes a final score of the player's own throw into the day's and the week's totals.
	/// </summary>
	public void OnOwnFinalScore(float score) {
		// The targets compare with the standings as this throw leaves them: a copy, as the server
		// sends the throw's own entry later.
		var standings = new OurHighScoreList(CurrentOnlineTop.listName);
		standings.Entries.AddRange(CurrentOnlineTop.Entries);
		standings.Add(EntryId, Dir.acco.PublicName, standings.listName, score, null, null);
		foreach (ThrowTarget target in throwTargets) {
			target.TargetHighScoreList = standings;
		}
		TargetsImproved = System.Array.Exists(throwTargets, t => t.Improved);
		TargetsProgressed = System.Array.Exists(throwTargets, t => t.Progressed);
		TodaysBestResult = Mathf.Max(TodaysBestResult, score);
		if (score > AlltimeBestResult) {
			AlltimeBestResult = score;
			PlayerPrefs.SetFloat("AlltimeBest", score);
		}
		float total = Dir.acco.GetTotalSuperSkill(Dir.gm.Now, Dir.gm.Now);
		if (LeagueDailyTop == null) {
			LeagueDailyTop = new OurHighScoreList("league_daily");
			LeagueWeeklyTop = new OurHighScoreList(GetLeagueWeeklyTopName(Dir.acco.RankingLeague));
		}
		LeagueDailyTop.Clear();
		LeagueDailyTop.Add(EntryId, Dir.acco.PublicName, LeagueDailyTop.listName, total, Dir.gm.Now, null);
		LeagueWeeklyTop.Clear();
		LeagueWeeklyTop.Add(EntryId, Dir.acco.PublicName, LeagueWeeklyTop.listName, Dir.acco.SuperSkill, Dir.gm.Now, null);
	}
}
