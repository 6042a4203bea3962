using System.Collections.Generic;

namespace ElriNex {
  /// <summary>
  /// Selects scores for a fetch: those of the given players, of the given score types.
  /// </summary>
  public class WebScoresFilter {
    public List<string> playerIds;
    public List<string> scoreTypes;

    public static List<Dictionary<string, object>> Pack (List<WebScoresFilter> filters) {
      List<Dictionary<string, object>> packed = new List<Dictionary<string, object>> ();
      foreach (WebScoresFilter f in filters) {
        Dictionary<string, object> s = new Dictionary<string, object> ();
        if (f.playerIds != null) {
          s.Add ("pids", f.playerIds);
        }
        if (f.scoreTypes != null) {
          s.Add ("types", f.scoreTypes);
        }
        packed.Add (s);
      }
      return packed;
    }
  }
}
