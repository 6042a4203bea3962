/*
 * Wraps a web object of type GameServer whose public data holds a game server's address, port,
 * version, connection counts, flags and player counts. Each property reads or writes one
 * public-data key. Missing or mistyped numbers read as 0, and flags read as false. Wrapping a
 * fetched object copies its whole state and then forces the type.
 */
using System.Collections.Generic;

namespace ElriNex {
  /// <summary>
  /// The info a dedicated game server publishes about itself; clients fetch these to pick a server.
  /// </summary>
  public class ServerWebObject : WebObject {
    /// <summary>
    /// This static field hides the inherited ObjectType property inside this class, so the
    /// constructors reach the property through base.
    /// </summary>
    public static readonly string ObjectType = "GameServer";

    public ServerWebObject() { base.ObjectType = ObjectType; }

    /// <summary>
    /// SetState also copies obj's type, so the type is set after it; any wrapped object becomes
    /// GameServer.
    /// </summary>
    public ServerWebObject(WebObject obj) { SetState (obj); base.ObjectType = ObjectType; }

    public string NetAddress {
      get { return PubDataGetString ("NetAddress"); }
      set { PubDataSet ("NetAddress", value); }
    }

    public int Port {
      get { return PubDataGetInt ("Port") ?? 0; }
      set { PubDataSet ("Port", value); }
    }

    public string GameVersion {
      get { return PubDataGetString ("GameVersion"); }
      set { PubDataSet ("GameVersion", value); }
    }

    public int MaxConnections {
      get { return PubDataGetInt ("MaxConnections") ?? 0; }
      set { PubDataSet ("MaxConnections", value); }
    }

    public int ActiveConnections {
      get { return PubDataGetInt ("ActiveConnections") ?? 0; }
      set { PubDataSet ("ActiveConnections", value); }
    }

    public bool AcceptingConnections {
      get { return PubDataGetBool ("AcceptingConnections") ?? false; }
      set { PubDataSet ("AcceptingConnections", value); }
    }

    public bool DevServer {
      get { return PubDataGetBool ("DevServer") ?? false; }
      set { PubDataSet ("DevServer", value); }
    }

    /// <summary>
    /// Players waiting or playing, by buy-in (as text).
    /// </summary>
    public Dictionary<string, int> PlayerCounts {
      get {
        // Fetched data arrives as a dictionary of objects, whose values are converted; a
        // dictionary of ints set locally is returned as it is, and anything else reads as null.
        Dictionary<string, object> counts = PubDataGet ("PlayerCounts") as Dictionary<string, object>;
        if (counts == null) {
          return PubDataGet ("PlayerCounts") as Dictionary<string, int>;
        }
        Dictionary<string, int> result = new Dictionary<string, int> ();
        foreach (KeyValuePair<string, object> kv in counts) {
          // A value Convert.ToInt32 can't take throws, so one bad entry fails the whole read.
          result [kv.Key] = System.Convert.ToInt32 (kv.Value);
        }
        return result;
      }
      set { PubDataSet ("PlayerCounts", value); }
    }

    public override string ToString () {
      return "[ServerWebObject NetAddress=" + NetAddress + " Port=" + Port + " ActiveConnections=" + ActiveConnections + "]";
    }
  }
}
