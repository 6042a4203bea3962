/// <summary>
/// Adds no members of its own to MenuController.
/// </summary>
public class AccountIssueMenuController : MenuController {
}
