public class LoginRejectedMenuController : MenuController {
}
