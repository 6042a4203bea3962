using System.Collections.Generic;

namespace ElriNex {
  public static class Collections {
    /// <summary>
    /// The whole number stored under key (JSON numbers come as long), or null.
    /// </summary>
    public static int? GetInt(Dictionary<string, object> dict, string key) {
      object value;
      if (dict == null || !dict.TryGetValue (key, out value) || !(value is long || value is int)) {
        return null;
      }
      return System.Convert.ToInt32 (value);
    }
  }
}
