using System;
using System.Collections.Generic;

namespace ElriNex {
  /// <summary>
  /// Session. A time-based server-side data that can be used to cache a logged-in user 
  /// session to avoid repeated logins.
  /// </summary>
  public class Session {
    /// <summary>
    /// CreatedAt is the local time of construction, so for an unpacked session it is the time of
    /// unpacking.
    /// </summary>
    public Session(string accountId, string sessionId, DateTime validTo) {
      this.AccountId = accountId;
      this.SessionId = sessionId;
      this.CreatedAt = DateTime.Now;
      this.ValidTo = validTo;
    }
    /// <summary>
    /// The account id.
    /// </summary>
    /// <value>The account identifier.</value>
    public string AccountId { get; private set;}
    /// <summary>
    /// The session id.
    /// </summary>
    /// <value>The session identifier.</value>
    public string SessionId { get; private set;}
    /// <summary>
    /// The creation time in local time.
    /// </summary>
    /// <value>The created at.</value>
    public DateTime CreatedAt { get; private set;}
    /// <summary>
    /// The expiration time in local time.
    /// </summary>
    /// <value>The valid to.</value>
    public DateTime ValidTo { get; private set;}

    /// <summary>
    /// Pack the specified session.
    /// </summary>
    /// <param name="s">The Session object to pack.</param>
    public static Dictionary<string, object> Pack(Session s) {
      if (s == null) {
        return null;
      }
      Dictionary<string, object> so = new Dictionary<string, object> ();
      if (s.SessionId != null) {
        so ["id"] = s.SessionId;
      }
      if (s.AccountId != null) {
        so ["aid"] = s.AccountId;
      }
      // Stored as seconds remaining from now, truncated toward zero: 89.7 s left packs as 89. An
      // expired session gives a negative value.
      long svalid = (long)(s.ValidTo - DateTime.Now).TotalSeconds;
      so ["valid"] = svalid;
      return so;
    }
    /// <summary>
    /// Unpack the specified session from the serialized data contained in sd.
    /// A null session is returned when its not possible to unpack a session from provided data.
    /// </summary>
    /// <param name="sd">The serialized session data.</param>
    /// <returns>a Session or null </returns>
    public static Session Unpack(Dictionary<string, object> sd) {
      // Values under "id" and "aid" must be strings.
      string sessionId = (sd.ContainsKey ("id")) ? (string)sd ["id"] : null;
      string accountId = (sd.ContainsKey ("aid")) ? (string)sd ["aid"] : null;
      DateTime? validTo = null;
      if (sessionId == null) {
        SLog.e ("Session::Unpack - session id missing! Can't unpack a valid session.");
        return null;
      }
      if (accountId == null) {
        SLog.e ("Session::Unpack - account id missing! Can't unpack a valid session.");
        return null;
      }
      try {
        // "valid" must be a boxed long. An int or any other type fails the unbox and, like a
        // missing key, yields null. Because validity is relative, ValidTo is rebuilt from the
        // local clock at unpack time.
        int valid = (int)(long)sd ["valid"];
        validTo = DateTime.Now.AddSeconds (valid);
      } catch (Exception ex) {
        if (sd.ContainsKey ("valid")) {
          SLog.e ("Session::Unpack - Exception "+ex.Message+" while unpacking session.  Server returned invalid value '"+sd["valid"]+"' ("+sd["valid"].GetType().Name+") for validity time (long expected).");
        } else {
          SLog.e ("Session::Unpack - server did not return session validity 'valid' (long expected).");
        }
        return null;
      }
      return new Session (accountId, sessionId, validTo.Value);
    }
    /// <summary>
    /// Returns a <see cref="String"/> that represents the current <see cref="Session"/>.
    /// </summary>
    /// <returns>A <see cref="String"/> that represents the current <see cref="Session"/>.</returns>
    public override string ToString () {
      return "[Session AccountId="+AccountId+" SessionId="+SessionId+" CreatedAt="+CreatedAt+" ValidTo="+ValidTo+"]";
    }
  }
}
