public class UpdateGameMenuController : MenuController {
}
