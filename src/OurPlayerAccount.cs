using System;
using System.Collections.Generic;
using ElriNex;

/// <summary>
/// The player's account: coins, owned and enabled equipment, throwers, league and the super skill
/// earned day by day, all kept in the web account's data so that they synchronize with the server.
/// Super skill of a day is (sum of the day's best distances per level + the day's bonus) x the
/// day's factor; the account's super skill sums the last seven days.
/// </summary>
public class OurPlayerAccount : WebAccountCore {
	public const int SuperSkillDays = 7;

	public Session session;
	public List<Credential> effectiveCredentials = new List<Credential>();
	public float LastIncentiveFlipSSB;
	public float LastIncentiveOfferTime;

	AntiXiitInt coinsGuard;

	public OurPlayerAccount() {
	}

	public OurPlayerAccount(WebAccountCore other) : base(other) {
		lastSyncState = other.lastSyncState;
	}

	public Session ActiveSession {
		get { return session != null && session.ValidTo > DateTime.Now ? session : null; }
	}

	#region data helpers
	object Get(string key) {
		return Data.ContainsKey(key) ? Data[key] : null;
	}

	float GetFloat(string key) {
		object v = Get(key);
		return v == null ? 0f : Convert.ToSingle(v);
	}

	int GetInt(string key) {
		object v = Get(key);
		return v == null ? 0 : Convert.ToInt32(v);
	}

	Dictionary<string, object> GetDict(string key) {
		var d = Get(key) as Dictionary<string, object>;
		if (d == null) {
			d = new Dictionary<string, object>();
			Data[key] = d;
		}
		return d;
	}

	List<object> GetList(string key) {
		var l = Get(key) as List<object>;
		if (l == null) {
			l = new List<object>();
			Data[key] = l;
		}
		return l;
	}
	#endregion

	public string CountryCode {
		get { return Get("cc") as string; }
		set { Data["cc"] = value; }
	}

	public int Coins {
		get { return GetInt("coins"); }
		set {
			Data["coins"] = (long)value;
			coinsGuard = value;
		}
	}

	/// <summary>
	/// Taking the server's state is a legitimate change of the coins too.
	/// </summary>
	public override void ApplyServerState(WebAccountCore serverAccount) {
		base.ApplyServerState(serverAccount);
		coinsGuard = null;
	}

	public override bool CombineServerState(WebAccountCore serverAccount) {
		bool combined = base.CombineServerState(serverAccount);
		coinsGuard = null;
		return combined;
	}

	/// <summary>
	/// The coins, checked against the masked copy kept in memory since the last legitimate change;
	/// a tampered value counts as a xiit and reads as the masked copy.
	/// </summary>
	public int SafeCoins {
		get {
			if (coinsGuard == null) {
				coinsGuard = Coins;
			}
			if (coinsGuard.Hacked() || coinsGuard.ReadUnsafe() != Coins) {
				AddXiit("Coins modified.");
				Coins = coinsGuard.ReadUnsafe();
			}
			return Coins;
		}
	}

	public int RankingLeague {
		get { return GetInt("league"); }
		set { Data["league"] = (long)value; }
	}

	public int InformedRankingLeague {
		get { return GetInt("informedLeague"); }
		set { Data["informedLeague"] = (long)value; }
	}

	public int ABPoints {
		get { return GetInt("abPoints"); }
		set { Data["abPoints"] = (long)value; }
	}

	public int NotifiedABPoints {
		get { return GetInt("notifiedAbPoints"); }
		set { Data["notifiedAbPoints"] = (long)value; }
	}

	public float LateBestOnlineResult {
		get { return GetFloat("lateBestOnline"); }
		set { Data["lateBestOnline"] = (double)value; }
	}

	public string ActiveThrowerId {
		get { return Get("activeThrower") as string; }
		set { Data["activeThrower"] = value; }
	}

	public List<string> Xiits {
		get { return GetList("xiits").ConvertAll(x => (string)x); }
	}

	public void AddXiit(string description) {
		GetList("xiits").Add(description);
		SLog.e("OurPlayerAccount::AddXiit - " + description);
	}

	/// <summary>
	/// The public ids of the player's friends that the social sign-ins found.
	/// </summary>
	public List<object> FBFriends {
		get { return GetList("fbFriends"); }
		set { Data["fbFriends"] = value; }
	}

	public List<object> GCFriends {
		get { return GetList("gcFriends"); }
		set { Data["gcFriends"] = value; }
	}

	public bool IsFriend(string publicId) {
		return FBFriends.Contains(publicId) || GCFriends.Contains(publicId);
	}

	public void AddAbuseReport(ConsoleMessage reported, List<ConsoleMessage> context, string comment) {
		var ctx = new List<object>();
		foreach (ConsoleMessage m in context) {
			ctx.Add(m.sender + ": " + m.message);
		}
		GetList("abuseReports").Add(new Dictionary<string, object> {
			{ "sender", reported.sender }, { "message", reported.message }, { "context", ctx }, { "comment", comment }
		});
	}

	#region credentials
	public bool HasEffectiveCredentials() {
		return effectiveCredentials.Count > 0;
	}

	public void AddEffectiveCredential(Credential cred) {
		effectiveCredentials.Add(cred);
	}

	public void RemoveEffectiveCredential(Credential cred) {
		effectiveCredentials.RemoveAll(c => c.Method == cred.Method && c.Id == cred.Id);
	}
	#endregion

	#region equipment and throwers
	/// <summary>
	/// Equipment id to the valid-to times (UTC text, empty for lasting items) of each owned item.
	/// </summary>
	public Dictionary<string, List<object>> OwnedEquipment {
		get {
			var result = new Dictionary<string, List<object>>();
			foreach (var kv in GetDict("ownedEq")) {
				result[kv.Key] = kv.Value as List<object> ?? new List<object>();
			}
			return result;
		}
	}

	public List<string> EnabledEquipment {
		get { return GetList("enabledEq").ConvertAll(x => (string)x); }
	}

	public void AddOwnedEquipment(JavelinEquipment eq) {
		var owned = GetDict("ownedEq");
		var items = owned.ContainsKey(eq.equipmentId) ? owned[eq.equipmentId] as List<object> : null;
		if (items == null) {
			items = new List<object>();
			owned[eq.equipmentId] = items;
		}
		DateTime now = Dir.gm != null ? Dir.gm.Now : DateTime.Now;
		bool lasts = eq.lastsDays > 0 || eq.lastsSeconds > 0;
		items.Add(lasts ? now.AddDays(eq.lastsDays).AddSeconds(eq.lastsSeconds).ToUniversalTime().ToString(Times.UTCFormat) : "");
		if (eq.immediateSuperSkillAdd != 0f) {
			AddSuperSkillBonus(now, eq.immediateSuperSkillAdd);
		}
		if (eq.superSkillGrowthIncrease != 0f) {
			var day = SuperSkillDay(now);
			day["factor"] = (double)(GetSuperSkillFactor(now, now, true) + eq.superSkillGrowthIncrease);
		}
	}

	/// <summary>
	/// The latest valid-to time of the owned items of eq; null when none is time-limited.
	/// </summary>
	public DateTime? EquipmentValidTo(JavelinEquipment eq) {
		List<object> items;
		if (!OwnedEquipment.TryGetValue(eq.equipmentId, out items)) {
			return null;
		}
		DateTime? latest = null;
		foreach (object o in items) {
			DateTime? t = Times.ParseUTCDateTime(o as string);
			if (t.HasValue && (!latest.HasValue || t.Value.ToLocalTime() > latest.Value)) {
				latest = t.Value.ToLocalTime();
			}
		}
		return latest;
	}

	/// <summary>
	/// Enables eq in place of any enabled equipment of the same type (consumables add up).
	/// </summary>
	public void EnableNonConsumable(JavelinEquipment eq) {
		var enabled = GetList("enabledEq");
		if (Dir.gm != null && eq.equipmentType != EquipmentType.Consumable) {
			enabled.RemoveAll(id => {
				JavelinEquipment other = Dir.gm.GetEquipment((string)id);
				return other != null && other.equipmentType == eq.equipmentType;
			});
		}
		if (!enabled.Contains(eq.equipmentId)) {
			enabled.Add(eq.equipmentId);
		}
	}

	/// <summary>
	/// Whether an owned item of the same type costs at least as much as eq.
	/// </summary>
	public bool HasBetterEquipment(JavelinEquipment eq) {
		foreach (string id in OwnedEquipment.Keys) {
			JavelinEquipment owned = Dir.gm.GetEquipment(id);
			if (owned != null && owned.equipmentType == eq.equipmentType && owned.costCoins >= eq.costCoins) {
				return true;
			}
		}
		return false;
	}

	public Dictionary<string, Dictionary<string, object>> OwnedThrowers {
		get {
			var result = new Dictionary<string, Dictionary<string, object>>();
			foreach (var kv in GetDict("throwers")) {
				result[kv.Key] = kv.Value as Dictionary<string, object>;
			}
			return result;
		}
	}

	public void AddOwnedThrower(Thrower thrower) {
		if (thrower == null) {
			return;
		}
		var throwers = GetDict("throwers");
		if (!throwers.ContainsKey(thrower.throwerId)) {
			throwers[thrower.throwerId] = new Dictionary<string, object> { { "speed", 1L }, { "strength", 1L }, { "rage", false }, { "zen", false } };
		}
		if (ActiveThrowerId == null) {
			ActiveThrowerId = thrower.throwerId;
		}
	}

	public int ThrowerSpeed(Dictionary<string, object> item) {
		return item != null && item.ContainsKey("speed") ? Convert.ToInt32(item["speed"]) : 1;
	}

	public int ThrowerStrength(Dictionary<string, object> item) {
		return item != null && item.ContainsKey("strength") ? Convert.ToInt32(item["strength"]) : 1;
	}

	public bool ThrowerRageActive(Dictionary<string, object> item) {
		return item != null && item.ContainsKey("rage") && item["rage"] is bool && (bool)item["rage"];
	}

	public bool ThrowerZenActive(Dictionary<string, object> item) {
		return item != null && item.ContainsKey("zen") && item["zen"] is bool && (bool)item["zen"];
	}
	#endregion

	#region super skill
	Dictionary<string, object> SuperSkillDay(DateTime date) {
		var days = GetDict("ssDays");
		string key = date.ToString("yyyy-MM-dd");
		var day = days.ContainsKey(key) ? days[key] as Dictionary<string, object> : null;
		if (day == null) {
			day = new Dictionary<string, object>();
			days[key] = day;
		}
		return day;
	}

	Dictionary<string, object> FindDay(DateTime date) {
		var days = Get("ssDays") as Dictionary<string, object>;
		string key = date.ToString("yyyy-MM-dd");
		return days != null && days.ContainsKey(key) ? days[key] as Dictionary<string, object> : null;
	}

	static bool Counts(DateTime date, DateTime now, bool includeOld) {
		return includeOld || (now.Date - date.Date).TotalDays < SuperSkillDays;
	}

	/// <summary>
	/// The bonus earned on date's day (0 for a day that no longer counts, unless includeOld).
	/// </summary>
	public float GetSuperSkillBonus(DateTime date, DateTime now, bool includeOld) {
		var day = FindDay(date);
		return day != null && day.ContainsKey("bonus") && Counts(date, now, includeOld) ? Convert.ToSingle(day["bonus"]) : 0f;
	}

	/// <summary>
	/// The growth factor of date's day, 1 unless equipment raised it.
	/// </summary>
	public float GetSuperSkillFactor(DateTime date, DateTime now, bool includeOld) {
		var day = FindDay(date);
		return day != null && day.ContainsKey("factor") && Counts(date, now, includeOld) ? Convert.ToSingle(day["factor"]) : 1f;
	}

	/// <summary>
	/// The best distance thrown on level on date's day.
	/// </summary>
	public float GetSuperSkillDistance(JavelinLevel level, DateTime date, DateTime now, bool includeOld) {
		var day = FindDay(date);
		var dist = day != null && day.ContainsKey("dist") ? day["dist"] as Dictionary<string, object> : null;
		return dist != null && dist.ContainsKey(level.levelId) && Counts(date, now, includeOld) ? Convert.ToSingle(dist[level.levelId]) : 0f;
	}

	public void SetSuperSkillDistance(JavelinLevel level, DateTime date, float distance) {
		var day = SuperSkillDay(date);
		var dist = day.ContainsKey("dist") ? day["dist"] as Dictionary<string, object> : null;
		if (dist == null) {
			dist = new Dictionary<string, object>();
			day["dist"] = dist;
		}
		if (!dist.ContainsKey(level.levelId) || Convert.ToSingle(dist[level.levelId]) < distance) {
			dist[level.levelId] = (double)distance;
		}
	}

	public void AddSuperSkillBonus(DateTime date, float bonus) {
		SetSuperSkillBonus(date, GetSuperSkillBonus(date, date, true) + bonus, true);
	}

	public void SetSuperSkillBonus(DateTime date, float bonus, bool replace) {
		var day = SuperSkillDay(date);
		day["bonus"] = (double)(replace ? bonus : GetSuperSkillBonus(date, date, true) + bonus);
	}

	/// <summary>
	/// Super skill of date's day: (distance sum + bonus) x factor, if the day still counts on now.
	/// </summary>
	public float GetTotalSuperSkill(DateTime date, DateTime now) {
		if (!Counts(date, now, false)) {
			return 0f;
		}
		float distanceSum = 0f;
		var day = FindDay(date);
		var dist = day != null && day.ContainsKey("dist") ? day["dist"] as Dictionary<string, object> : null;
		if (dist != null) {
			foreach (object d in dist.Values) {
				distanceSum += Convert.ToSingle(d);
			}
		}
		return (distanceSum + GetSuperSkillBonus(date, now, false)) * GetSuperSkillFactor(date, now, false);
	}

	/// <summary>
	/// The super skill of today and every earlier day that still counts.
	/// </summary>
	public float SuperSkill {
		get {
			DateTime now = Dir.gm != null ? Dir.gm.Now : DateTime.Now;
			float total = 0f;
			for (int days = 0; days < SuperSkillDays; days++) {
				total += GetTotalSuperSkill(now.AddDays(-days), now);
			}
			return total;
		}
	}
	#endregion
}
