using System;
using System.Collections.Generic;
using ElriNex;

/// <summary>
/// A top list of scores, best first, an entry a player: a better score replaces the player's entry.
/// The previous best score and rank of the last added player are remembered, to tell progress.
/// </summary>
public class OurHighScoreList {
	public string listName;
	readonly List<OurWebScore> entries = new List<OurWebScore>();

	public OurHighScoreList(string listName) {
		this.listName = listName;
	}

	public List<OurWebScore> Entries {
		get { return entries; }
	}

	public int Count {
		get { return entries.Count; }
	}

	public float? PrevScore { get; private set; }
	public int? PrevRank { get; private set; }

	public void Clear() {
		entries.Clear();
		PrevScore = null;
		PrevRank = null;
	}

	/// <summary>
	/// Adds a score, keeping the list sorted best first; the player's entry stays when it is better.
	/// </summary>
	public OurWebScore Add(string playerId, string playerName, string scoreType, float score, DateTime? time, Dictionary<string, object> data) {
		PrevScore = GetBestScore(playerId);
		PrevRank = GetBestIndex(playerId);
		if (PrevRank.HasValue) {
			if (PrevScore >= score) {
				return entries[PrevRank.Value];
			}
			entries.RemoveAt(PrevRank.Value);
		}
		var entry = new OurWebScore { playerId = playerId, playerName = playerName, scoreType = scoreType, score = score };
		if (data != null) {
			entry.pubData = data;
		}
		if (time.HasValue) {
			entry.PubDataSet("time", time.Value.ToUniversalTime().ToString(Times.UTCFormat));
		}
		int i = entries.FindIndex(e => e.score < score);
		entries.Insert(i < 0 ? entries.Count : i, entry);
		return entry;
	}

	public WebScore GetEntry(int index) {
		return index >= 0 && index < entries.Count ? entries[index] : null;
	}

	public float? GetScore(int index) {
		return index >= 0 && index < entries.Count ? (float?)entries[index].score : null;
	}

	public int GetIndex(WebScore entry) {
		return entries.IndexOf(entry as OurWebScore);
	}

	/// <summary>
	/// The index of the player's best entry; null when the player has none.
	/// </summary>
	public int? GetBestIndex(string playerId) {
		int i = entries.FindIndex(e => e.playerId == playerId);
		return i < 0 ? null : (int?)i;
	}

	public WebScore GetBestEntry(string playerId) {
		int? i = GetBestIndex(playerId);
		return i.HasValue ? entries[i.Value] : null;
	}

	public float? GetBestScore(string playerId) {
		int? i = GetBestIndex(playerId);
		return i.HasValue ? (float?)entries[i.Value].score : null;
	}

	/// <summary>
	/// The player's rank (0 the best) counting each player once.
	/// </summary>
	public int? GetRank(string playerId) {
		var seen = new List<string>();
		foreach (OurWebScore e in entries) {
			if (e.playerId == playerId) {
				return seen.Count;
			}
			if (!seen.Contains(e.playerId)) {
				seen.Add(e.playerId);
			}
		}
		return null;
	}

	/// <summary>
	/// The best entry of the player at rank (each player once); null past the last.
	/// </summary>
	public OurWebScore GetBestEntryByRank(int rank) {
		var seen = new List<string>();
		foreach (OurWebScore e in entries) {
			if (seen.Contains(e.playerId)) {
				continue;
			}
			if (seen.Count == rank) {
				return e;
			}
			seen.Add(e.playerId);
		}
		return null;
	}
}
