using UnityEngine;
using System;

namespace ElriNex {
  /// <summary>
  /// Holds server configuration and tracks clock drift from server times heard in responses.
  /// </summary>
  public class WebApi : MonoBehaviour {

    /// <summary>
    /// The defalt API server endpoint. Should be assigned via property inspector.
    /// </summary>
    public string serverEndPoint;
    public string devServerEndPoint;
    /// <summary>
    /// The app key. Should be assigned via property inspector.
    /// </summary>
    public string appKey = string.Empty;
    /// <summary>
    /// The app identifier. Should be assigned via property inspector.
    /// </summary>
    public string appId;
    /// <summary>
    /// The app version in the form of "1.x.y". Should be assigned via property inspector.
    /// </summary>
    public string appVersion;
    /// <summary>
    /// Any extra OS information to append to request. Should be assigned via property inspector.
    /// </summary>
    public string osInfo;
    /// <summary>
    /// Number of seconds for clock drift timeout with server.
    /// </summary>
    public float serverTimeValidSeconds = 3600;

    private DateTime? _lastHeardServerTime;
    private DateTime? _lastHeardServerTimeUpdate;

    public string ServerEndPoint {
      get { 
        return serverEndPoint;
      }
    }

    /// <summary>
    /// The current drift of local clock in seconds relative to the server.
    /// Positive value means local clock is in the future while 
    /// negative means it is in the past. 
    /// </summary>
    public double? ClockDrift {
      // Example: server time converted to local is 12:00:00, heard at local 12:00:05, which gives
      // +5.
      get {
        if (!_lastHeardServerTime.HasValue || !_lastHeardServerTimeUpdate.HasValue) {
          return null;
        }
        DateTime t1 = _lastHeardServerTime.Value;
        DateTime t2 = _lastHeardServerTimeUpdate.Value;
        return (t2 - t1).TotalSeconds;
      }
    }
    /// <summary>
    /// The current time of server taking clock drift into account.
    /// Notice <code>null</code> value is returned if clock drift is not known (that is,
    /// server was not connected in last request).
    /// </summary>
    public DateTime? CurrentTime {
      get {
        if (!_lastHeardServerTime.HasValue || !_lastHeardServerTimeUpdate.HasValue) {
          return null;
        }
        DateTime localNow = DateTime.Now;
        // Example: with a drift of +5, a local time of 12:10:05 gives a server time of 12:10:00.
        return localNow.AddSeconds (-ClockDrift.Value);
      }
    }
    /// <summary>
    /// Sets the lastest time in UTC heard from the server. Not setting this property or setting this property
    /// with null value will result make IsServerTimeValid = false until this property is set with a valid date.
    /// Server time is set automatically when any API response is received.
    /// </summary>
    /// <value>The last heard server time.</value>
    public DateTime? LastHeardServerTime {
      set { 
        // Clearing both fields makes ClockDrift and CurrentTime null and IsServerTimeValid false.
        if (!value.HasValue) {
          _lastHeardServerTime = null;
          _lastHeardServerTimeUpdate = null;
        } else {
          // ToLocalTime treats a DateTime of Unspecified kind as UTC. Both fields are always set
          // together.
          _lastHeardServerTime = ((DateTime)value).ToLocalTime ();
          _lastHeardServerTimeUpdate = DateTime.Now;
        }
      }
    }

    public DateTime? LastHeardServerTimeUpdate {
      get { 
        return _lastHeardServerTimeUpdate;
      }
    }

    /// <summary>
    /// Check if server time can be assumed as valid (i.e is within
    /// server time valid seconds of last hear server time).
    /// </summary>
    /// <value><c>true</c> if this instance is server time valid; otherwise, <c>false</c>.</value>
    public bool IsServerTimeValid {
      get { 
        if (!LastHeardServerTimeUpdate.HasValue) {
          return false;
        }
        // Measured from when the last server time was received. With the default of 3600, it stays
        // valid for an hour. A local clock set back gives a negative difference, which is accepted
        // within the same window.
        double timeDiff = (DateTime.Now - LastHeardServerTimeUpdate.Value).TotalSeconds;
        return timeDiff > -serverTimeValidSeconds && timeDiff < serverTimeValidSeconds;
      }
    }
    /// <summary>
    /// Gets or sets a value indicating whether this instance is an obsolete client (determined by server)
    /// and thus unauthorized to perform any request to server.
    /// </summary>
    /// <value><c>true</c> if this instance is obsolete client; otherwise, <c>false</c>.</value>
    public bool IsObsoleteClient {get; private set;}

    /// <summary>
    /// Only ever sets the flag to true.
    /// </summary>
    public void OnObsoleteClient() { this.IsObsoleteClient = true; }

    /// <summary>
    /// Every missing setting is logged, not just the first, before returning false.
    /// </summary>
    public virtual bool CheckConfiguration() {
      bool isOk = true;

      // see API configuration
      if (string.IsNullOrEmpty (appKey)) {
        SLog.e ("WebApi::CheckConfiguration - App Key not set for " + transform.GetPath() + "! API won't work.");
        isOk = false;
      }
      if (string.IsNullOrEmpty (appId)) {
        SLog.e ("WebApi::CheckConfiguration - App Id not set for " + transform.GetPath() + "! API won't work.");
        isOk = false;
      }
      if (string.IsNullOrEmpty (appVersion)) {
        SLog.e ("WebApi::CheckConfiguration - App Version not set for " + transform.GetPath() + "! API won't work.");
        isOk = false;
      }

      if (string.IsNullOrEmpty (ServerEndPoint)) {
        SLog.e ("WebApi::CheckConfiguration - ServerEndpoint not set for " + transform.GetPath() + "! API won't work.");
        isOk = false;
      }
      return isOk;
    }

  }
}
