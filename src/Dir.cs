using UnityEngine.EventSystems;

/// <summary>
/// The directory: where every part of the game finds the others. GameManager fills it when the
/// scene starts; the parts created later (player, competition, thrower, javelin, level) set
/// their own entries.
/// </summary>
public static class Dir {
	public static GameManager gm;
	public static OurPlayerAccount acco;
	public static MenuManager mm;
	public static JavelinRules rules;
	public static OnlineGameController ogc;
	public static GameController gc;
	public static HighScoreManager hsm;
	public static NetworkCompetitionState ncs;
	public static JavelinController javelin;
	public static JavelinNetworkManager nm;
	public static Thrower thrower;
	public static AdsManager adm;
	public static JavelinNetworkPlayer lnp;
	public static OurAccountManager am;
	public static MusicManager music;
	public static JavelinLevel lev;
	public static HUDController hud;
	public static PurchaseManager iap;
	public static ServerConfSave save;
	public static Share share;
	public static ServerController sc;
	public static EventSystem es;
	public static LanguageManager lm;
	public static AchievementsManager achm;
}
