using System.Collections.Generic;

namespace ElriNex {
  /// <summary>
  /// A comparison of a data value with a given value, such as ">=" 100.
  /// </summary>
  public class DataFilter {
    public string comparison;
    public object value;

    public static Dictionary<string, object> Pack (DataFilter filter) {
      Dictionary<string, object> s = new Dictionary<string, object> ();
      s.Add ("c", filter.comparison);
      s.Add ("v", filter.value);
      return s;
    }
  }
}
