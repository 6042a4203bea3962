public class LeagueStandingsMenuController : MenuController {
	public enum Mode { Daily }

	public static Mode CurrentMode;
}
