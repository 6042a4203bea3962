public class AdjustControlsMenuController : MenuController {
}
