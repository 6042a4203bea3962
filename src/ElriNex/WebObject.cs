using System;
using System.Collections.Generic;

namespace ElriNex {
  /// <summary>
  /// A typed object kept by the web service for a limited time, with public data that other
  /// players can fetch.
  /// </summary>
  public class WebObject {
    /// <summary>
    /// The object as last created or updated on the server; null before that.
    /// </summary>
    public WebObject lastSyncState;

    private Dictionary<string, object> pubData = new Dictionary<string, object> ();

    public WebObject() {
    }

    public WebObject(WebObject other) {
      SetState (other);
    }

    public string ObjectType { get; set; }
    public string PublicId { get; set; }
    /// <summary>
    /// Local time after which the server drops the object.
    /// </summary>
    public DateTime ValidTo { get; set; }
    /// <summary>
    /// Local time of the object's last creation or update on the server, for fetched objects.
    /// </summary>
    public DateTime? ServerUpdateTime { get; private set; }

    public bool IsValid() {
      return ValidTo > DateTime.Now;
    }

    /// <summary>
    /// Takes the whole state of obj, its public data copied.
    /// </summary>
    public void SetState(WebObject obj) {
      ObjectType = obj.ObjectType;
      PublicId = obj.PublicId;
      ValidTo = obj.ValidTo;
      ServerUpdateTime = obj.ServerUpdateTime;
      pubData = new Dictionary<string, object> (obj.pubData);
    }

    public object PubDataGet(string key) {
      return pubData.ContainsKey (key) ? pubData [key] : null;
    }

    public string PubDataGetString(string key) {
      return PubDataGet (key) as string;
    }

    /// <summary>
    /// The whole number under key, or null when there is none.
    /// </summary>
    public int? PubDataGetInt(string key) {
      object value = PubDataGet (key);
      return value is long || value is int ? (int?)Convert.ToInt32 (value) : null;
    }

    public bool? PubDataGetBool(string key) {
      return PubDataGet (key) as bool?;
    }

    public void PubDataSet(string key, object value) {
      pubData [key] = value;
    }

    public static Dictionary<string, object> Pack(WebObject obj) {
      Dictionary<string, object> d = new Dictionary<string, object> ();
      d ["id"] = obj.PublicId;
      d ["type"] = obj.ObjectType;
      d ["vt"] = obj.ValidTo.ToUniversalTime ().ToString (Times.UTCFormat);
      d ["data"] = obj.pubData;
      return d;
    }

    /// <summary>
    /// The object in d, or null when d lacks its id, type or a valid time.
    /// </summary>
    public static WebObject Unpack(Dictionary<string, object> d) {
      if (d == null) {
        return null;
      }
      WebObject obj = new WebObject ();
      obj.PublicId = d.ContainsKey ("id") ? d ["id"] as string : null;
      obj.ObjectType = d.ContainsKey ("type") ? d ["type"] as string : null;
      DateTime? validTo = d.ContainsKey ("vt") ? Times.ParseUTCDateTime (d ["vt"] as string) : null;
      if (obj.PublicId == null || obj.ObjectType == null || !validTo.HasValue) {
        return null;
      }
      obj.ValidTo = validTo.Value.ToLocalTime ();
      DateTime? updated = d.ContainsKey ("ut") ? Times.ParseUTCDateTime (d ["ut"] as string) : null;
      obj.ServerUpdateTime = updated.HasValue ? (DateTime?)updated.Value.ToLocalTime () : null;
      if (d.ContainsKey ("data") && d ["data"] is Dictionary<string, object>) {
        obj.pubData = (Dictionary<string, object>)d ["data"];
      }
      return obj;
    }

    public override string ToString () {
      return "[WebObject ObjectType=" + ObjectType + " PublicId=" + PublicId + " ValidTo=" + ValidTo + "]";
    }
  }
}
