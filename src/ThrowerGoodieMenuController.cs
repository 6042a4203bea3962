/// <summary>
/// Static Rage, Zen or Bunny mode and thrower id, shared by every instance.
/// </summary>
public class ThrowerGoodieMenuController : MenuController {
	public enum Mode { Rage, Zen, Bunny }

	public static Mode CurrentMode;
	public static string ThrowerId;
}
