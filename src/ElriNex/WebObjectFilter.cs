using System.Collections.Generic;

namespace ElriNex {
  /// <summary>
  /// Selects web objects for a fetch: those of the given types.
  /// </summary>
  public class WebObjectFilter {
    public List<string> objectTypes;

    public static List<Dictionary<string, object>> Pack (List<WebObjectFilter> filters) {
      List<Dictionary<string, object>> packed = new List<Dictionary<string, object>> ();
      foreach (WebObjectFilter f in filters) {
        Dictionary<string, object> s = new Dictionary<string, object> ();
        if (f.objectTypes != null) {
          s.Add ("types", f.objectTypes);
        }
        packed.Add (s);
      }
      return packed;
    }
  }
}
