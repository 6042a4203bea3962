/*
 * Collects edits to one account (a new public name, data entries to set and data keys to remove).
 * It either applies them to a WebAccountCore in place or packs them into a dictionary keyed "id",
 * "name", "set" and "rm".
 */
using System.Collections.Generic;

namespace ElriNex {
  /// <summary>
  /// The changes to make on an account: a new name, data set and data removed.
  /// </summary>
  public class WebAccountCoreChanges {
    public WebAccountCoreChanges(string publicId) {
      this.PublicId = publicId;
      this.SetData = new Dictionary<string, object> ();
      this.RemovedData = new List<string> ();
    }

    public string PublicId { get; private set; }
    /// <summary>
    /// The new name, or null when it stays.
    /// </summary>
    public string PublicName { get; set; }
    public Dictionary<string, object> SetData { get; private set; }
    public List<string> RemovedData { get; private set; }

    public bool IsEmpty() {
      return PublicName == null && SetData.Count == 0 && RemovedData.Count == 0;
    }

    public void ApplyTo(WebAccountCore account) {
      if (PublicName != null) {
        account.PublicName = PublicName;
      }
      foreach (KeyValuePair<string, object> kv in SetData) {
        account.Data [kv.Key] = kv.Value;
      }
      // Removals run after the sets, so a key that is both set and removed ends up absent from the
      // account.
      foreach (string key in RemovedData) {
        account.Data.Remove (key);
      }
    }

    public static Dictionary<string, object> Pack(WebAccountCoreChanges changes) {
      Dictionary<string, object> d = new Dictionary<string, object> ();
      d ["id"] = changes.PublicId;
      if (changes.PublicName != null) {
        d ["name"] = changes.PublicName;
      }
      // The packed dictionary holds these same collections, so later edits to SetData or
      // RemovedData show through it.
      d ["set"] = changes.SetData;
      d ["rm"] = changes.RemovedData;
      return d;
    }
  }
}
