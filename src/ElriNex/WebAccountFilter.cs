using System.Collections.Generic;

namespace ElriNex {
  /// <summary>
  /// Selects accounts for a fetch: those with the given public ids.
  /// </summary>
  public class WebAccountFilter {
    public List<string> aids;

    public static List<Dictionary<string, object>> PackPlayerFilters (List<WebAccountFilter> filters) {
      List<Dictionary<string, object>> packed = new List<Dictionary<string, object>> ();
      foreach (WebAccountFilter f in filters) {
        Dictionary<string, object> s = new Dictionary<string, object> ();
        if (f.aids != null) {
          s.Add ("aids", f.aids);
        }
        packed.Add (s);
      }
      return packed;
    }
  }
}
