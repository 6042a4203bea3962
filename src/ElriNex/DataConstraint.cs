using System.Collections.Generic;

namespace ElriNex {
  /// <summary>
  /// Data constraint. Filter a query over account data to accounts respecting a data filter.
  /// Includes a key identifier and the filter to apply using a logical comparison <='key'> <filter>
  /// (e.g. constraint.topScore >= 100).
  /// </summary>
	public class DataConstraint {
    public string dataKey;
    public DataFilter filter;
		public DataConstraint(string dataKey, DataFilter filter) {
      this.dataKey = dataKey;
      this.filter = filter;
    }

    /// <summary>
    /// Pack the specified constraints.
    /// </summary>
    /// <returns>The list of serialized constraints.</returns>
    /// <param name="constraints">List of Constraints to pack.</param>
    public static List<Dictionary<string, object>> Pack (List<DataConstraint> constraints) {
      // Order is preserved. A null list throws on enumeration, and a null element throws in the
      // single-item Pack.
      List<Dictionary<string, object>> packed = new List<Dictionary<string, object>>();
      foreach (DataConstraint dc in constraints) {
        Dictionary<string, object> s = Pack (dc);
        packed.Add (s);
      }
      return packed;
    }
    /// <summary>
    /// Pack the specified constraint.
    /// </summary>
    /// <param name="constraint">Constraint.</param>
    public static Dictionary<string, object> Pack (DataConstraint constraint) {
      // Example: topScore >= 100 packs as "k" = "topScore" and "f" = whatever DataFilter.Pack
      // returns for the filter.
      Dictionary<string, object> s = new Dictionary<string, object> ();
      s.Add ("k", constraint.dataKey);
      s.Add ("f", DataFilter.Pack (constraint.filter));
      return s;
    }
  }
}
