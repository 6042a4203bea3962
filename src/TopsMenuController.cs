public class TopsMenuController : MenuController {
	public enum Mode { LeagueLevel, WeeklyWorldEarners }

	public static Mode CurrentMode;
}
