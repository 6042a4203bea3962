public class AchievementsMenuController : MenuController {
}
