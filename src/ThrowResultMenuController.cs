public class ThrowResultMenuController : MenuController {
}
