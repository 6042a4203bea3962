/*
 * Creates a web object on the server through a coroutine that the constructor starts on the
 * WebObjects instance. MakeRequest checks the object, session and configuration, then waits for
 * the packed object to be serialized. It posts the object with the session's ids to "objcreate"
 * and, on Ok, stores the returned id and a sync snapshot. Every exit of MakeRequest ends by
 * calling the callback.
 */
using System.Collections;
using UnityEngine;

namespace ElriNex {
  public class WebObjectCreateRequest : WebObjectRequest {
    public WebObjectCreateRequest(WebObject obj, Session session, WebObjects.ObjectRequestCallback callback, object localObjref) {
      this.Object = obj;
      this.Session = session;
      this.Callback = callback;
      this.LocalObjref = localObjref;
      // The request is already running when the constructor returns, so the fields above must be
      // set first, because MakeRequest reads them.
      Api.StartCoroutine (MakeRequest ());
    }

    protected override IEnumerator MakeRequest() {
      ResetRequest ();
      if (Object == null) {
        SLog.e ("WebObjectCreateRequest::MakeRequest - Client Error: provided object is null!");
        Result = RequestResult.ClientError;
        InvokeCallback ();
        yield break;
      }
      if (!CheckRequest ()) {
        yield break;
      }
      // Waiting here is what makes SentObject hold this object's serialized form before the form
      // is built.
      yield return Api.StartCoroutine (SerializeSentObject (WebObject.Pack (Object)));
      WWWForm form = new WWWForm ();
      form.AddField ("sid", Session.SessionId);
      form.AddField ("aid", Session.AccountId);
      form.AddField ("object", SentObject);
      yield return SendForm (Api, "objcreate", form, Session.AccountId + "," + Session.SessionId);
      if (Result == RequestResult.Ok) {
        string oid = ResponseObject.ContainsKey ("oid") ? ResponseObject ["oid"] as string : null;
        if (oid == null) {
          SLog.e ("WebObjectCreateRequest::HandleRequest - no object id in server response " + WWWRequest.text + ".");
          Result = RequestResult.InvalidResponse;
        } else {
          Object.PublicId = oid;
          // The copy records the state the server now holds, and an update refreshes it in the
          // same way.
          Object.lastSyncState = new WebObject (Object);
        }
      }
      InvokeCallback ();
    }
  }
}
