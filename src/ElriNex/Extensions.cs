using System;
using UnityEngine;

namespace ElriNex {
  public static class Extensions {
    public static Vector3 AddX(this Vector3 v, float x) {
      return new Vector3 (v.x + x, v.y, v.z);
    }

    /// <summary>
    /// The day of the week with Monday as 0 and Sunday as 6.
    /// </summary>
    public static int GetDayOfWeek(this DateTime t) {
      return ((int)t.DayOfWeek + 6) % 7;
    }

    /// <summary>
    /// Whether the value is one of the given ones.
    /// </summary>
    public static bool In<T>(this T value, params T[] values) where T : struct {
      return Array.IndexOf (values, value) >= 0;
    }
  }
}
