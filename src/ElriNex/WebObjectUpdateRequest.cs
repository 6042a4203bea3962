/*
 * Sends a web object's current state to the server under its PublicId, as a coroutine that the
 * constructor starts on the WebObjects instance. The object must already have been created, so its
 * PublicId is set. On Ok the object's sync snapshot is refreshed, and every exit of MakeRequest
 * calls the callback.
 */
using System.Collections;
using UnityEngine;

namespace ElriNex {
  public class WebObjectUpdateRequest : WebObjectRequest {
    public WebObjectUpdateRequest(WebObject obj, Session session, WebObjects.ObjectRequestCallback callback, object localObjref) {
      this.Object = obj;
      this.Session = session;
      this.Callback = callback;
      this.LocalObjref = localObjref;
      Api.StartCoroutine (MakeRequest ());
    }

    protected override IEnumerator MakeRequest() {
      ResetRequest ();
      // A null or empty PublicId means create never succeeded, so the request fails as ClientError
      // before the session is checked.
      if (Object == null || string.IsNullOrEmpty (Object.PublicId)) {
        SLog.e ("WebObjectUpdateRequest::MakeRequest - Client Error: object " + Object + " is null or was never created!");
        Result = RequestResult.ClientError;
        InvokeCallback ();
        yield break;
      }
      if (!CheckRequest ()) {
        yield break;
      }
      yield return Api.StartCoroutine (SerializeSentObject (WebObject.Pack (Object)));
      WWWForm form = new WWWForm ();
      form.AddField ("sid", Session.SessionId);
      form.AddField ("aid", Session.AccountId);
      form.AddField ("oid", Object.PublicId);
      form.AddField ("object", SentObject);
      yield return SendForm (Api, "objupdate", form, Object.PublicId + "," + Session.SessionId);
      if (Result == RequestResult.Ok) {
        Object.lastSyncState = new WebObject (Object);
      }
      InvokeCallback ();
    }
  }
}
