/// <summary>
/// A menu whose thrower id is static, so every instance shares it.
/// </summary>
public class ThrowerMenuController : MenuController {
	public static string ThrowerId;
}
