// Stand-in for the GameAnalytics SDK: events are logged.
namespace GameAnalyticsSDK
{
    public static class GameAnalytics
    {
        public static void NewDesignEvent(string eventName) => UnityEngine.Debug.Log("GameAnalytics design event " + eventName);
        public static void NewDesignEvent(string eventName, double value) => UnityEngine.Debug.Log("GameAnalytics design event " + eventName + " " + value);
    }
}
