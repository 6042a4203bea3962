public class LeagueChangedMenuController : MenuController {
}
