public class PurchasedMenuController : MenuController {
	public JavelinEquipment WantedEquipment { get; set; }
	public bool GoingOnline { get; set; }
	public Thrower WantedThrower { get; set; }
	public OurWebScore WantedCompetition { get; set; }
	public OnlineGameWebObject OnlineFriendGame { get; set; }
	public int OnlineBuyInCoins { get; set; }
	public int CreateFriendGameCoins { get; set; }
}
