using System;
using System.Globalization;

namespace ElriNex {
  public static class Times {
    /// <summary>
    /// The web service's time format, always UTC.
    /// </summary>
    public const string UTCFormat = "yyyy-MM-dd HH:mm:ss";

    /// <summary>
    /// Parses a UTC time in UTCFormat; null when the text is not such a time.
    /// </summary>
    public static DateTime? ParseUTCDateTime(string timeStr) {
      DateTime dt;
      if (DateTime.TryParseExact (timeStr, UTCFormat, CultureInfo.InvariantCulture,
                                  DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out dt)) {
        return dt;
      }
      return null;
    }
  }
}
