/// <summary>
/// A menu controller that adds only a settable competitor score entry.
/// </summary>
public class OfferCompetitionMenuController : MenuController {
	public OurWebScore CompetitorsEntry { get; set; }
}
