using System.Collections.Generic;
using System.Threading.Tasks;

namespace ElriNex {
  /// <summary>
  /// MiniJSON serialization run on a worker thread, so the frame goes on meanwhile. Each call gives
  /// a work id; poll it, then finalize it once to take the result (null on failure).
  /// </summary>
  public static class Serializations {
    private static readonly Dictionary<int, Task<object>> works = new Dictionary<int, Task<object>> ();
    private static int lastWorkId;

    private static int Start(System.Func<object> work) {
      lock (works) {
        works [++lastWorkId] = Task.Run (work);
        return lastWorkId;
      }
    }

    private static bool IsRunning(int workId) {
      lock (works) {
        return works.ContainsKey (workId) && !works [workId].IsCompleted;
      }
    }

    private static object TakeResult(int workId) {
      Task<object> work;
      lock (works) {
        if (!works.TryGetValue (workId, out work)) {
          return null;
        }
        works.Remove (workId);
      }
      return work.IsFaulted ? null : work.Result;
    }

    public static int AsyncSerMJ(object o) {
      return Start (() => MiniJSON.Json.Serialize (o));
    }

    public static bool IsSerializing(int workId) {
      return IsRunning (workId);
    }

    public static string FinalizeSer(int workId) {
      return TakeResult (workId) as string;
    }

    public static int AsyncDesMJ(string json) {
      return Start (() => MiniJSON.Json.Deserialize (json));
    }

    public static bool IsDeserializing(int workId) {
      return IsRunning (workId);
    }

    public static object FinalizeDes(int workId) {
      return TakeResult (workId);
    }
  }
}
