/*
 * Fetches web objects that match a list of filters, running as a coroutine that the constructor
 * starts on the WebObjects instance. MakeRequest resets the result, checks the session and
 * configuration, and serializes the packed filters. It posts them to "objfetch" and, on Ok,
 * unpacks the returned list into Objects. Every exit of MakeRequest ends by calling the callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ElriNex {
  public class WebObjectFetchRequest : WebObjectRequest {
    public WebObjectFetchRequest(List<WebObjectFilter> filters, Session session, WebObjects.ObjectRequestCallback callback, object localObjref) {
      this.Filters = filters;
      this.Session = session;
      this.Callback = callback;
      this.LocalObjref = localObjref;
      Api.StartCoroutine (MakeRequest ());
    }

    public List<WebObjectFilter> Filters { get; private set; }
    /// <summary>
    /// The fetched objects, after an Ok result.
    /// </summary>
    public List<WebObject> Objects { get; private set; }

    protected override IEnumerator MakeRequest() {
      ResetRequest ();
      // Cleared so that a run which fails after a retry shows no objects from an earlier run.
      Objects = null;
      if (!CheckRequest ()) {
        yield break;
      }
      yield return Api.StartCoroutine (SerializeSentObject (WebObjectFilter.Pack (Filters)));
      string filters = SentObject;
      WWWForm form = new WWWForm ();
      form.AddField ("sid", Session.SessionId);
      form.AddField ("aid", Session.AccountId);
      form.AddField ("filters", filters);
      yield return SendForm (Api, "objfetch", form, filters);
      if (Result == RequestResult.Ok) {
        List<object> packed = ResponseObject.ContainsKey ("objects") ? ResponseObject ["objects"] as List<object> : null;
        List<WebObject> objects = new List<WebObject> ();
        // A missing or non-list "objects" entry leaves packed null, and the loop then adds
        // nothing.
        for (int i = 0; packed != null && i < packed.Count; i++) {
          objects.Add (WebObject.Unpack (packed [i] as Dictionary<string, object>));
        }
        // One entry that Unpack turns into null fails the whole answer: with three entries and one
        // bad, none is kept and Objects stays null. An empty list is still Ok, with no objects.
        if (packed == null || objects.Contains (null)) {
          SLog.e ("WebObjectFetchRequest::HandleRequest - could not unpack objects from server response " + WWWRequest.text + ".");
          Result = RequestResult.InvalidResponse;
        } else {
          Objects = objects;
        }
      }
      InvokeCallback ();
    }
  }
}
