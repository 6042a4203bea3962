public class EnterOnlineCompetitionMenuController : MenuController {
	public int BuyIn { get; set; }
}
