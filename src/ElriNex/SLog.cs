using UnityEngine;

namespace ElriNex {
  /// <summary>
  /// Short-hand logging through the engine's log.
  /// </summary>
  public static class SLog {
    public static void e(string message) {
      Debug.LogError (message);
    }

    /// <summary>
    /// Logs an error under a tag, such as "Class::Method".
    /// </summary>
    public static void e(string tag, string message) {
      Debug.LogError (tag + " - " + message);
    }

    public static void Log(string message) {
      Debug.Log (message);
    }
  }
}
