/// <summary>
/// Static Strength or Speed mode and thrower id, shared by every instance.
/// </summary>
public class ThrowerUpgradeMenuController : MenuController {
	public enum Mode { Strength, Speed }

	public static Mode CurrentMode;
	public static string ThrowerId;
}
