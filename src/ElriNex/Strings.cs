using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace ElriNex {
  public static class Strings {
    private static readonly Random random = new Random ();
    private const string AlphaNum = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    /// <summary>
    /// A unique id as PHP's uniqid() gives it: the seconds and microseconds of now in 13 hex digits.
    /// </summary>
    public static string PhpUniqid() {
      long micros = (DateTime.UtcNow - new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).Ticks / 10;
      return (micros / 1000000).ToString ("x8") + (micros % 1000000).ToString ("x5");
    }

    public static string RandomAlphaNum(int length) {
      StringBuilder sb = new StringBuilder ();
      lock (random) {
        for (int i = 0; i < length; i++) {
          sb.Append (AlphaNum [random.Next (AlphaNum.Length)]);
        }
      }
      return sb.ToString ();
    }

    /// <summary>
    /// Joins the items with the separator; a null item is written as nullText, or left out when
    /// skipNulls is set.
    /// </summary>
    public static string Join<T>(string separator, IEnumerable<T> items, string nullText = null, bool skipNulls = false) {
      StringBuilder sb = new StringBuilder ();
      bool first = true;
      foreach (T item in items) {
        if (item == null && skipNulls) {
          continue;
        }
        if (!first) {
          sb.Append (separator);
        }
        sb.Append (item == null ? nullText : item.ToString ());
        first = false;
      }
      return sb.ToString ();
    }

    /// <summary>
    /// Splits s at any of the separators, leaving out empty parts; a null s gives no parts.
    /// </summary>
    public static string[] Split(string s, string[] separators) {
      if (s == null) {
        return new string[0];
      }
      return s.Split (separators, StringSplitOptions.RemoveEmptyEntries);
    }

    public static bool IsValidEmail(string email) {
      return email != null && Regex.IsMatch (email, "^[^@\\s]+@[^@\\s]+\\.[^@\\s]+$");
    }

    /// <summary>
    /// A readable form of a value, listing the items of a collection.
    /// </summary>
    public static string Dump(object o) {
      if (o == null) {
        return "null";
      }
      if (o is string || !(o is IEnumerable)) {
        return o.ToString ();
      }
      List<string> parts = new List<string> ();
      foreach (object item in (IEnumerable)o) {
        parts.Add (Dump (item));
      }
      return "[" + string.Join (", ", parts) + "]";
    }
  }
}
