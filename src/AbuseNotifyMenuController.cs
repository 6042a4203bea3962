public class AbuseNotifyMenuController : MenuController {
}
