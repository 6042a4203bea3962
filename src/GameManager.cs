using System;
using System.Collections.Generic;
using ElriNex;
using UnityEngine;

/// <summary>
/// The start class of both scenes. It fills the directory, reads the start-up parameters, holds
/// the game data the scene gives it (levels, equipment, throwers), the game mode, the throws and
/// their records, and starts the client's menus. In the server scene the ServerController takes
/// over from here.
/// </summary>
public class GameManager : Singleton<GameManager> {
	public string gameVersion = "3.0.0";
	public List<JavelinLevel> levels = new List<JavelinLevel>();
	public List<JavelinEquipment> shopEquipment = new List<JavelinEquipment>();
	/// <summary>
	/// Equipment that can be offered as an incentive.
	/// </summary>
	public List<JavelinEquipment> incentiveEquipment = new List<JavelinEquipment>();
	/// <summary>
	/// The javelin every new player owns and has enabled.
	/// </summary>
	public JavelinEquipment defaultJavelin;
	public List<Thrower> throwers = new List<Thrower>();
	public OurAccountManager accountManagerPrefab;
	public bool forceOnlineProduction;
	public AudioClip equipSound;
	public int askRatingAfterThrows = 50;
	public int interstitialEveryThrows = 10;

	public string moreGamesUrl = "https://example.com/games";
	public string facebookPageUrl = "https://example.com/facebook";
	public string privacyPolicyUrl = "https://example.com/privacy";

	public Action NewThrowCallbacks;
	public Action RageAchievedCallbacks;
	public Action ZenAchievedCallbacks;
	public Action BunnyAchievedCallbacks;

	public GameMode CurrentMode { get; private set; }
	public bool ObsoleteClientNotified { get; set; }
	public int Throws { get; private set; }
	public int CompletedThrows { get; private set; }
	public int LastRageThrowNum { get; private set; }
	public int LastZenThrowNum { get; private set; }
	public int LastBunnyThrowNum { get; private set; }
	public List<ThrowRecord> ThrowRecords { get; private set; }
	public ThrowRecord CurrentThrowRecord { get; private set; }
	public bool ScreenRotationLocked { get; private set; }

	string[] startupArgs;

	public string GameVersion {
		get { return gameVersion; }
	}

	public bool IsDebug {
		get {
#if DEBUG
			return true;
#else
			return false;
#endif
		}
	}

	/// <summary>
	/// The web service's time when it is known, else the local time.
	/// </summary>
	public DateTime Now {
		get { return ServerTime ?? DateTime.Now; }
	}

	/// <summary>
	/// The web service's time, known after an answer within the server time valid period.
	/// </summary>
	public DateTime? ServerTime {
		get {
			WebAccounts api = FindObjectOfType<WebAccounts>();
			return api != null && api.IsServerTimeValid ? api.CurrentTime : null;
		}
	}

	public bool ObsoleteClient {
		get {
			WebAccounts api = FindObjectOfType<WebAccounts>();
			return api != null && api.IsObsoleteClient;
		}
	}

	void Awake() {
		ThrowRecords = new List<ThrowRecord>();
		startupArgs = Environment.GetCommandLineArgs();
		Dir.gm = this;
		Dir.mm = FindObjectOfType<MenuManager>();
		Dir.rules = FindObjectOfType<JavelinRules>();
		Dir.ogc = FindObjectOfType<OnlineGameController>();
		Dir.gc = Dir.ogc;
		Dir.hsm = FindObjectOfType<HighScoreManager>();
		Dir.nm = FindObjectOfType<JavelinNetworkManager>();
		Dir.adm = FindObjectOfType<AdsManager>();
		Dir.am = FindObjectOfType<OurAccountManager>();
		Dir.music = FindObjectOfType<MusicManager>();
		Dir.hud = FindObjectOfType<HUDController>();
		Dir.iap = FindObjectOfType<PurchaseManager>();
		Dir.save = FindObjectOfType<ServerConfSave>();
		Dir.share = FindObjectOfType<Share>();
		Dir.sc = FindObjectOfType<ServerController>();
		Dir.es = FindObjectOfType<UnityEngine.EventSystems.EventSystem>();
		Dir.lm = FindObjectOfType<LanguageManager>();
		Dir.achm = FindObjectOfType<AchievementsManager>();
	}

	void Start() {
		if (ServerController.Exists) {
			return;
		}
		Dir.acco = Dir.am.LoadOrCreatePlayer();
		if (levels.Count > 0) {
			SetLevel(levels[0].levelId);
		}
		Dir.ogc.RegisterCallbacks();
		ShowStartMenu();
	}

	#region start-up parameters
	/// <summary>
	/// Whether the command line holds -name.
	/// </summary>
	public bool HasStartupParam(string name) {
		return Array.IndexOf(startupArgs, "-" + name) >= 0;
	}

	/// <summary>
	/// The argument after -name; null when there is none.
	/// </summary>
	public string ReadStartupParamValue(string name) {
		int i = Array.IndexOf(startupArgs, "-" + name);
		return i >= 0 && i + 1 < startupArgs.Length ? startupArgs[i + 1] : null;
	}
	#endregion

	/// <summary>
	/// Versions are compatible when their major and minor numbers match.
	/// </summary>
	public bool IsVersionCompatible(string version) {
		if (string.IsNullOrEmpty(version)) {
			return false;
		}
		string[] ours = gameVersion.Split('.');
		string[] theirs = version.Split('.');
		return ours.Length >= 2 && theirs.Length >= 2 && ours[0] == theirs[0] && ours[1] == theirs[1];
	}

	public bool IsValidPublicName(string name) {
		return !string.IsNullOrEmpty(name) && name.Trim().Length >= 3 && name.Length <= 20;
	}

	#region game data
	public JavelinLevel GetLevel(string levelId) {
		return levels.Find(l => l.levelId == levelId);
	}

	public JavelinEquipment GetEquipment(string equipmentId) {
		JavelinEquipment eq = shopEquipment.Find(e => e.equipmentId == equipmentId);
		if (eq == null && defaultJavelin != null && defaultJavelin.equipmentId == equipmentId) {
			eq = defaultJavelin;
		}
		return eq ?? incentiveEquipment.Find(e => e.equipmentId == equipmentId);
	}

	public Thrower GetThrower(string throwerId) {
		return throwers.Find(t => t.throwerId == throwerId);
	}

	/// <summary>
	/// The shop's equipment the player can buy: consumables, and lasting items not owned yet.
	/// </summary>
	public List<JavelinEquipment> GetPurchaseableEquipment(OurPlayerAccount acco) {
		var owned = acco.OwnedEquipment;
		return shopEquipment.FindAll(e => e.equipmentType == EquipmentType.Consumable || !owned.ContainsKey(e.equipmentId));
	}

	public List<JavelinEquipment> AvailableIncentiveEquipment {
		get { return incentiveEquipment.FindAll(e => !Dir.acco.EnabledEquipment.Contains(e.equipmentId)); }
	}

	public Sprite GetCountryFlagSprite(string countryCode) {
		return PhocaFlags.GetCountryFlagSprite(countryCode);
	}
	#endregion

	#region modes and menus
	public void ShowStartMenu() {
		CurrentMode = GameMode.PlayWorldRecordTraining;
		Dir.mm.ShowStartMenu();
	}

	public void GoOnline() {
		CurrentMode = GameMode.Online;
		Dir.gc = Dir.ogc;
		Dir.ogc.StartGame();
	}

	public void EndOnline() {
		Dir.ogc.AbortGame();
		Dir.ogc.EndOnlinePlaying();
	}

	public bool ShouldAskRating() {
		return CompletedThrows >= askRatingAfterThrows && PlayerPrefs.GetInt("AskedRating", 0) == 0;
	}

	public bool ShouldShowInterstitial() {
		return interstitialEveryThrows > 0 && CompletedThrows > 0 && CompletedThrows % interstitialEveryThrows == 0;
	}

	public void ChangeLanguage(string languageCode) {
		Dir.lm.language = languageCode;
		PlayerPrefs.SetString("Language", languageCode);
	}

	public void LockScreenRotation() {
		ScreenRotationLocked = true;
	}

	public void UnlockScreenRotation() {
		ScreenRotationLocked = false;
	}

	public void OpenSelsarenGames() {
		Application.OpenURL(moreGamesUrl);
	}

	public void OpenGameFacebookPage() {
		Application.OpenURL(facebookPageUrl);
	}

	public void OpenPrivacyPolicy() {
		Application.OpenURL(privacyPolicyUrl);
	}

	public void QuitApplication() {
		Application.Quit();
	}
	#endregion

	#region sounds
	public void PlayAudioEffect(AudioClip clip) {
		AudioSource source = GetComponent<AudioSource>();
		if (source != null && clip != null) {
			source.PlayOneShot(clip);
		}
	}

	public void PlayEquipSound(JavelinEquipment equipment) {
		PlayAudioEffect(equipSound);
	}

	/// <summary>
	/// Plays an offer sound of the equipment, unless its offer audio is music (the menu plays that).
	/// </summary>
	public void PlayOfferSound(JavelinEquipment equipment) {
		if (!equipment.offerAudioIsMusic) {
			PlayAudioEffect(equipment.offerAudio.RandomSelect());
		}
	}
	#endregion

	#region throws
	/// <summary>
	/// Shows the level and sets it as the current one.
	/// </summary>
	public void SetLevel(string levelId) {
		JavelinLevel level = GetLevel(levelId);
		if (level == null) {
			SLog.e("GameManager::SetLevel - unknown level " + levelId + ".");
			return;
		}
		foreach (JavelinLevel l in levels) {
			l.gameObject.SetActive(l == level);
		}
		Dir.lev = level;
	}

	/// <summary>
	/// Sets up a new throw: a fresh thrower of the player's active thrower at the run start line
	/// with the enabled equipment. With simulated the thrower replays the throw record given to it
	/// beforehand; otherwise it is thrown live, and a special throw may be achieved.
	/// </summary>
	public void SetThrow(bool simulated) {
		OurPlayerAccount player = Dir.gc != null && Dir.gc.ActivePlayer != null ? Dir.gc.ActivePlayer : Dir.acco;
		Thrower prefab = GetThrower(player.ActiveThrowerId) ?? (throwers.Count > 0 ? throwers[0] : null);
		CompetitionThrowRecord simulation = simulated && ThrowRecords.Count > 0 ? Replay(ThrowRecords[ThrowRecords.Count - 1]) : null;
		if (Dir.thrower != null) {
			Destroy(Dir.thrower.gameObject);
		}
		Dir.thrower = Instantiate(prefab);
		Dir.thrower.Position = Dir.lev.RunStartLine.transform.position;
		Dir.thrower.RegisterCallbacks();
		Dictionary<string, object> item;
		player.OwnedThrowers.TryGetValue(prefab.throwerId, out item);
		Dir.thrower.SuperSkill = player.SuperSkill;
		Dir.thrower.StrengthLevel = player.ThrowerStrength(item);
		Dir.thrower.SpeedLevel = player.ThrowerSpeed(item);
		Dir.thrower.SetEquipment(player.EnabledEquipment);
		Dir.thrower.SetSimulatedThrow(simulation);

		CurrentThrowRecord = new ThrowRecord {
			playerId = player.PublicId,
			levelId = Dir.lev.levelId,
			throwerId = prefab.throwerId,
			throwerSuperSkill = player.SuperSkill,
			equipment = player.EnabledEquipment
		};
		Throws++;
		foreach (GrandStandController stand in Dir.lev.GetComponentsInChildren<GrandStandController>()) {
			stand.RegisterCallbacks();
		}
		if (!simulated && player == Dir.acco) {
			Dir.hud.ShowConsumableItems();
			Dir.hsm.SetUpThrowTargets();
			if (player.ThrowerRageActive(item) && Dir.thrower.TryAchieveRage()) {
				SetRageThrow();
				Invoke(RageAchievedCallbacks);
			} else if (player.ThrowerZenActive(item) && Dir.thrower.TryAchieveZen()) {
				SetZenThrow();
				Invoke(ZenAchievedCallbacks);
			} else if (Dir.thrower.TryAchieveBunny()) {
				SetBunnyThrow();
				Invoke(BunnyAchievedCallbacks);
			}
		}
		Dir.rules.StartThrow(Dir.thrower);
		Invoke(NewThrowCallbacks);
	}

	/// <summary>
	/// A recorded throw as the thrower replays it.
	/// </summary>
	static CompetitionThrowRecord Replay(ThrowRecord record) {
		Vector2 v = record.throwJavelinVelocity;
		return new CompetitionThrowRecord {
			tapTimes = record.runSuccessTaps.ToArray(),
			jAngle = Mathf.Atan2(v.y, v.x) * Mathf.Rad2Deg,
			jSpeed = v.magnitude,
			aimError = record.aimError,
			throwPosition = record.throwPosition.x
		};
	}

	static void Invoke(Action callbacks) {
		if (callbacks != null) {
			callbacks();
		}
	}

	public bool IsRageThrow() {
		return CurrentThrowRecord != null && CurrentThrowRecord.wasRageOn;
	}

	public bool IsZenThrow() {
		return CurrentThrowRecord != null && CurrentThrowRecord.wasZenOn;
	}

	public bool IsBunnyThrow() {
		return CurrentThrowRecord != null && CurrentThrowRecord.wasBunnyOn;
	}

	public void SetRageThrow() {
		Dir.thrower.DoRage();
		CurrentThrowRecord.wasRageOn = true;
		LastRageThrowNum = CompletedThrows;
	}

	public void SetZenThrow() {
		Dir.thrower.DoZen();
		CurrentThrowRecord.wasZenOn = true;
		LastZenThrowNum = CompletedThrows;
	}

	public void SetBunnyThrow() {
		Dir.thrower.DoBunny();
		CurrentThrowRecord.wasBunnyOn = true;
		LastBunnyThrowNum = CompletedThrows;
	}

	/// <summary>
	/// Called by the rules when a throw has its final score: the record is kept, and the local
	/// player's own throw counts for the day's super skill.
	/// </summary>
	public void OnFinalScore(float score) {
		CompletedThrows++;
		if (CurrentThrowRecord == null) {
			return;
		}
		CurrentThrowRecord.resultDistance = score;
		ThrowRecords.Add(CurrentThrowRecord);
		if (CurrentThrowRecord.playerId == Dir.acco.PublicId && Dir.lev != null) {
			Dir.acco.SetSuperSkillDistance(Dir.lev, Now, score);
			Dir.hsm.OnOwnFinalScore(score);
		}
	}
	#endregion
}
