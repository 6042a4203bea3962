using System.Collections.Generic;

namespace ElriNex {
  /// <summary>
  /// The state of a web account: its public id and name, the private ids of its credentials, its
  /// data, and the versions that tell which state the server holds.
  /// </summary>
  public class WebAccountCore {
    public string email;
    public string fbId;
    public string gcId;
    public string gpgId;
    /// <summary>
    /// The account's state as last synchronized with the server; local changes are the
    /// difference from it.
    /// </summary>
    public WebAccountCore lastSyncState;

    private string currentVersion;
    private readonly List<string> potentiallySentVersions = new List<string> ();

    public WebAccountCore() {
      Data = new Dictionary<string, object> ();
    }

    /// <summary>
    /// A deep copy of other's state (not its lastSyncState).
    /// </summary>
    public WebAccountCore(WebAccountCore other) : this () {
      if (other == null) {
        return;
      }
      ApplyServerState (other);
      potentiallySentVersions.AddRange (other.potentiallySentVersions);
    }

    public string PublicId { get; set; }
    public string PublicName { get; set; }
    /// <summary>
    /// The account's data, values as JSON gives them.
    /// </summary>
    public Dictionary<string, object> Data { get; private set; }

    /// <summary>
    /// The version of the server state this account stems from. Setting it forgets the versions
    /// that were potentially sent.
    /// </summary>
    public string CurrentVersion {
      get { return currentVersion; }
      set {
        currentVersion = value;
        potentiallySentVersions.Clear ();
      }
    }

    /// <summary>
    /// The current version and every version a request may have created on the server without an
    /// answer reaching us.
    /// </summary>
    public List<string> KnownVersions {
      get {
        List<string> known = new List<string> ();
        if (currentVersion != null) {
          known.Add (currentVersion);
        }
        known.AddRange (potentiallySentVersions);
        return known;
      }
    }

    public void AddPotentiallySentVersion(string version) {
      if (!potentiallySentVersions.Contains (version)) {
        potentiallySentVersions.Add (version);
      }
    }

    public static Dictionary<string, object> Pack(WebAccountCore account) {
      Dictionary<string, object> d = new Dictionary<string, object> ();
      d ["id"] = account.PublicId;
      d ["name"] = account.PublicName;
      d ["ver"] = account.CurrentVersion;
      d ["email"] = account.email;
      d ["fb"] = account.fbId;
      d ["gc"] = account.gcId;
      d ["gpg"] = account.gpgId;
      d ["data"] = account.Data;
      return d;
    }

    /// <summary>
    /// The account in d, or null when d holds no account id.
    /// </summary>
    public static WebAccountCore Unpack(Dictionary<string, object> d) {
      if (d == null || !(d.ContainsKey ("id") && d ["id"] is string)) {
        return null;
      }
      WebAccountCore a = new WebAccountCore ();
      a.PublicId = (string)d ["id"];
      a.PublicName = Get (d, "name") as string;
      a.CurrentVersion = Get (d, "ver") as string;
      a.email = Get (d, "email") as string;
      a.fbId = Get (d, "fb") as string;
      a.gcId = Get (d, "gc") as string;
      a.gpgId = Get (d, "gpg") as string;
      Dictionary<string, object> data = Get (d, "data") as Dictionary<string, object>;
      if (data != null) {
        a.Data = data;
      }
      return a;
    }

    private static object Get(Dictionary<string, object> d, string key) {
      return d.ContainsKey (key) ? d [key] : null;
    }

    /// <summary>
    /// What changed from this state to target (its name and data), or null when nothing did.
    /// </summary>
    public WebAccountCoreChanges ChangesTo(WebAccountCore target) {
      WebAccountCoreChanges changes = new WebAccountCoreChanges (target.PublicId);
      if (PublicName != target.PublicName) {
        changes.PublicName = target.PublicName;
      }
      foreach (KeyValuePair<string, object> kv in target.Data) {
        if (!Data.ContainsKey (kv.Key) || !SameValue (Data [kv.Key], kv.Value)) {
          changes.SetData [kv.Key] = kv.Value;
        }
      }
      foreach (string key in Data.Keys) {
        if (!target.Data.ContainsKey (key)) {
          changes.RemovedData.Add (key);
        }
      }
      return changes.IsEmpty () ? null : changes;
    }

    private static bool SameValue(object a, object b) {
      return MiniJSON.Json.Serialize (a) == MiniJSON.Json.Serialize (b);
    }

    /// <summary>
    /// Takes the whole state of the server's account.
    /// </summary>
    public virtual void ApplyServerState(WebAccountCore serverAccount) {
      CopyIds (serverAccount);
      PublicName = serverAccount.PublicName;
      CurrentVersion = serverAccount.CurrentVersion;
      Data = (Dictionary<string, object>)MiniJSON.Json.Deserialize (MiniJSON.Json.Serialize (serverAccount.Data));
    }

    /// <summary>
    /// Takes the server's state, then makes again the changes made here since lastSyncState, so
    /// that a local change wins over the server's. Returns whether the two could be combined.
    /// </summary>
    public virtual bool CombineServerState(WebAccountCore serverAccount) {
      WebAccountCoreChanges localChanges = lastSyncState != null ? lastSyncState.ChangesTo (this) : null;
      ApplyServerState (serverAccount);
      if (localChanges != null) {
        localChanges.ApplyTo (this);
      }
      return true;
    }

    /// <summary>
    /// Copies the public id and the private ids of other.
    /// </summary>
    public void CopyIds(WebAccountCore other) {
      PublicId = other.PublicId;
      email = other.email;
      fbId = other.fbId;
      gcId = other.gcId;
      gpgId = other.gpgId;
    }

    public override string ToString () {
      return "[WebAccountCore PublicId=" + PublicId + " PublicName=" + PublicName + " CurrentVersion=" + CurrentVersion + "]";
    }
  }
}
