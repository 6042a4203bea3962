using System.Collections;
using UnityEngine;

namespace ElriNex {
  /// <summary>
  /// A request on web objects; the common part of sending and answering.
  /// </summary>
  public abstract class WebObjectRequest : WebApiRequest {
    private WebObjects _api;
    protected WebObjects Api {
      get {
        if (_api == null) {
          _api = WebObjects.Instance;
        }
        return _api;
      }
    }

    public Session Session { get; protected set; }
    public WebObject Object { get; protected set; }
    public object LocalObjref { get; protected set; }
    public WebObjects.ObjectRequestCallback Callback { get; protected set; }

    public override void Retry(float retryDelay = 0.0f) {
      Api.StartCoroutine (RetryRoutine (retryDelay));
    }

    private IEnumerator RetryRoutine(float retryDelay) {
      if (retryDelay > 0.0f) {
        yield return new WaitForSeconds (retryDelay);
      }
      ++RetryCount;
      Api.StartCoroutine (MakeRequest ());
    }

    protected void InvokeCallback() {
      if (Callback != null) {
        Callback (this);
      }
    }

    /// <summary>
    /// Ends with ClientError (and the callback) unless there is a session and the API is
    /// configured.
    /// </summary>
    protected bool CheckRequest() {
      if (Session == null) {
        SLog.e (GetType ().Name + "::MakeRequest - Client Error: provided session is null!");
      }
      if (Session == null || !Api.CheckConfiguration ()) {
        Result = RequestResult.ClientError;
        InvokeCallback ();
        return false;
      }
      return true;
    }
  }
}
