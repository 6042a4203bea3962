/// <summary>
/// Declares no members of its own; its behaviour comes from MenuController.
/// </summary>
public class NationalityMenuController : MenuController {
}
