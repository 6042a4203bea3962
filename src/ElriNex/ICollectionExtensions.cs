using System.Collections.Generic;

namespace ElriNex {
  public static class ICollectionExtensions {
    private static readonly System.Random random = new System.Random ();

    /// <summary>
    /// A random item of the list; the default value when it is empty.
    /// </summary>
    public static T RandomSelect<T>(this IList<T> list) {
      if (list == null || list.Count == 0) {
        return default(T);
      }
      lock (random) {
        return list [random.Next (list.Count)];
      }
    }

    public static bool IsNullOrEmpty<T>(this ICollection<T> collection) {
      return collection == null || collection.Count == 0;
    }

    /// <summary>
    /// How many items equal item.
    /// </summary>
    public static int CountOf<T>(this IEnumerable<T> collection, T item) {
      int count = 0;
      foreach (T t in collection) {
        if (EqualityComparer<T>.Default.Equals (t, item)) {
          count++;
        }
      }
      return count;
    }
  }
}
