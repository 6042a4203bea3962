public class PlayerProfileMenuController : MenuController {
	public OurWebScore WantedCompetition { get; set; }
}
