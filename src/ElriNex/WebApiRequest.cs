/*
 * Base for server requests: it holds the result, the server error code and the transport object,
 * and provides coroutines that serialize an outgoing object, post a signed form and parse the
 * reply. Subclasses implement MakeRequest and Retry. SendForm posts a form and then runs
 * ParseResponseObject, which turns the reply text into ResponseObject and sets Result.
 * Serialization and parsing run as jobs polled once per frame, so these methods must run as
 * coroutines on a MonoBehaviour such as the WebApi. Parsing also updates the api's server clock
 * and its obsolete-client flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;

namespace ElriNex {

  public abstract class WebApiRequest {
    public enum RequestResult {
      Undetermined,
      Ok,
      AccountConflict,
      ServerError,
      ClientError,
      InvalidResponse,
      RequestError
    }

    /// <summary>
    /// Values are the numeric codes the server sends under "Error". ParseResponseObject casts the
    /// number directly, so an unlisted code still casts and matches no named member.
    /// </summary>
    public enum ServerErrorCode {
      None = 0,
      ObsoleteClient = 100,
      AccountBanned = 200,
      ClientAddressBanned = 201,
      ReservedCredential = 300,
      InvalidCredentials = 400,
      UnverifiedAuthentication = 401,
      ConcurrentChange = 500,
      TargetNotFound = 600,
      AccessDenied = 700
    }

    private RequestResult result;
    private ServerErrorCode serverError;

    protected UnityEngine.WWW WWWRequest { get; set;}

    public RequestResult Result { 
      get {
        return result;
      } 
      protected set {
        result = value;
      }
    }

    public ServerErrorCode ServerError {
      get { 
        return serverError; 
      }
      protected set {
        serverError = value;
      }
    }

    /// <summary>
    /// Takes the first run of digits in the transport error text, so "404 Not Found" gives 404. It
    /// is null when there is no error or the text has no digits.
    /// </summary>
    public int? HttpError {
      get { 
        if (WWWRequest == null || string.IsNullOrEmpty(WWWRequest.error)) {
          return null;
        }
        Match m = Regex.Match(WWWRequest.error, "\\d+");
        if (m.Success) {
          return int.Parse(m.Value);
        } else {
          return null;
        }
      }
    }

    public string RequestErrorMessage {
      get { 
        if (WWWRequest == null) {
          return null;
        }
        return WWWRequest.error;
      }
    }

    public int RetryCount { get; protected set;}
    public abstract void Retry (float retryDelaySecs = 0F);
    /// <summary>
    /// Returns every per-run field to its starting state, with Result back to Undetermined.
    /// </summary>
    protected virtual void ResetRequest() {
      Result = RequestResult.Undetermined;
      ServerError = ServerErrorCode.None;
      WWWRequest = null;
      ResponseObject = null;
      SentObject = null;
    }

    protected abstract IEnumerator MakeRequest();

    private Dictionary<string,object> _ResponseObject;
    protected Dictionary<string, object> ResponseObject { 
      get {
        return _ResponseObject;
      } 
      private set {
        _ResponseObject = value;
      }
    }

    private string _SentObject;
    protected string SentObject {
      get { 
        return _SentObject;
      }
      private set {
        _SentObject = value;
      }
    }
      
    /// <summary>
    /// Polls the background serialization once per frame. SentObject stays null until FinalizeSer
    /// returns, so a caller must yield on this coroutine before reading it. AccountUpdateRequest
    /// treats a null SentObject as a failed serialization.
    /// </summary>
    protected IEnumerator SerializeSentObject(object sentObject) {
      SentObject = null;
      int workId = Serializations.AsyncSerMJ (sentObject);
      while (Serializations.IsSerializing (workId)) {
        yield return true;
      }
      SentObject = Serializations.FinalizeSer (workId);
    }
     
    /// <summary>
    /// The steps run in order and stop at the first failure. A transport error gives RequestError;
    /// empty text or a reply that does not decode to a dictionary gives InvalidResponse. The server
    /// time and error fields are read next, and only a reply that passes all of these is Ok.
    /// </summary>
    protected IEnumerator ParseResponseObject(WebApi api) {
      ResponseObject = null;
      if (!string.IsNullOrEmpty (this.WWWRequest.error)) {
        this.Result = RequestResult.RequestError;
        yield break;
      }
      string response = this.WWWRequest.text;
      if (string.IsNullOrEmpty (response)) {
        SLog.e ("WebApiRequest::ParseResponseObject - server response is empty! Reporting invalid response.");
        this.Result = RequestResult.InvalidResponse;
        yield break;
      }
      int workId = Serializations.AsyncDesMJ(response);
      while (Serializations.IsDeserializing(workId)) {
        yield return true;
      }
      ResponseObject = Serializations.FinalizeDes (workId) as Dictionary<string, object>;
      if (ResponseObject == null) {
        SLog.e ("WebApiRequest::ParseResponseObject - could not parse response '"+response+"'");
        this.Result = RequestResult.InvalidResponse;
        yield break;
      }
      if (ResponseObject != null && ResponseObject.ContainsKey ("st")) {
        DateTime dt;
        // An "st" field that is present but cannot be parsed fails the whole response, even if
        // there is no error. A valid one updates the api's clock drift.
        if (ParseServerTime ((string)ResponseObject ["st"], out dt)) {
          api.LastHeardServerTime = dt;
        } else {
          this.Result = RequestResult.InvalidResponse;
          yield break;
        }
      }
      if (ResponseObject.ContainsKey ("Error")) {
        // The value must be boxed as a long, or the cast throws InvalidCastException; it is then
        // narrowed to int for the enum. ObsoleteClient also sets IsObsoleteClient on the api.
        ServerError = (ServerErrorCode)(int)(long)ResponseObject ["Error"];
        Result = RequestResult.ServerError;
        if (ServerError == ServerErrorCode.ObsoleteClient) {
          api.OnObsoleteClient ();
        }
        yield break;
      }
      Result = RequestResult.Ok;
    }

    /// <summary>
    /// Posts the form for the action with its os and checksum fields, waits for the answer and
    /// parses it into ResponseObject and Result.
    /// </summary>
    protected IEnumerator SendForm(WebApi api, string action, WWWForm form, string checksum) {
      if (!string.IsNullOrEmpty (api.osInfo)) {
        form.AddField ("os", api.osInfo);
      }
      // The checksum is SHA-1 of the app key, a colon and the caller's string, the same form the
      // request subclasses compute inline.
      form.AddField ("cs", Crypt.sha1 (api.appKey + ":" + checksum));
      WWWRequest = new WWW (api.ServerEndPoint + "?gid=" + api.appId + "&ver=" + api.appVersion + "&action=" + action, form);
      // Yielding the WWW suspends until the download finishes. ParseResponseObject repeats the
      // error check on its own.
      yield return WWWRequest;
      if (!string.IsNullOrEmpty (WWWRequest.error)) {
        Result = RequestResult.RequestError;
        yield break;
      }
      yield return api.StartCoroutine (ParseResponseObject (api));
    }

    protected bool ParseServerTime(string timeStr, out DateTime dt) {
      DateTime? datetime = Times.ParseUTCDateTime(timeStr);
      if (!datetime.HasValue) {
        SLog.e ("WebApiRequest::ParseServerTime - could not parse DateTime from time string '"+timeStr+"'.");
        // An out parameter must be assigned on every path, so local time fills it while false
        // reports the failure.
        dt = DateTime.Now;
        return false;
      } else {
        dt = datetime.Value;
        return true;
      }
    }
  } 
}
