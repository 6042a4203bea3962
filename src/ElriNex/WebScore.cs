using System.Collections.Generic;

namespace ElriNex {
  /// <summary>
  /// A player's score of one score type, with public data beside it.
  /// </summary>
  public class WebScore {
    public string playerId;
    public string playerName;
    public string scoreType;
    public float score;

    public Dictionary<string, object> pubData = new Dictionary<string, object> ();

    public string PubDataGetString(string key) {
      return pubData.ContainsKey (key) ? pubData [key] as string : null;
    }

    /// <summary>
    /// The number under key, or null when there is none.
    /// </summary>
    public float? PubDataGetFloat(string key) {
      object value = pubData.ContainsKey (key) ? pubData [key] : null;
      return value is long || value is double || value is float || value is int ? (float?)System.Convert.ToSingle (value) : null;
    }

    public void PubDataSet(string key, object value) {
      pubData [key] = value;
    }

    /// <summary>
    /// The score in d, or null when d lacks its player, type or value.
    /// </summary>
    public static WebScore Unpack(Dictionary<string, object> d) {
      if (d == null || !(d.ContainsKey ("pid") && d.ContainsKey ("type") && (d.ContainsKey ("score")))) {
        return null;
      }
      WebScore s = new WebScore ();
      s.playerId = d ["pid"] as string;
      s.playerName = d.ContainsKey ("name") ? d ["name"] as string : null;
      s.scoreType = d ["type"] as string;
      s.score = System.Convert.ToSingle (d ["score"]);
      if (d.ContainsKey ("data") && d ["data"] is Dictionary<string, object>) {
        s.pubData = (Dictionary<string, object>)d ["data"];
      }
      return s;
    }

    public override string ToString () {
      return "[WebScore playerId=" + playerId + " scoreType=" + scoreType + " score=" + score + "]";
    }
  }
}
