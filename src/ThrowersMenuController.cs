public class ThrowersMenuController : MenuController {
}
