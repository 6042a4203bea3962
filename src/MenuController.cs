/// <summary>
/// A menu window of the game; MenuManager shows and hides it.
/// </summary>
public class MenuController : ElriNex.WindowController {
	public delegate void MovedCallback(MenuController menu);
	public event MovedCallback OnMoved;

	protected override void OnMoveComplete() {
		if (OnMoved != null) {
			OnMoved(this);
		}
	}
}
