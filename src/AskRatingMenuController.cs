public class AskRatingMenuController : MenuController {
}
