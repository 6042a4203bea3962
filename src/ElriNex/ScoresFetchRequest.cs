/*
 * Fetches the scores that match a list of filters from the web service and hands the request
 * itself to a callback. The constructor starts MakeRequest at once on the WebScores instance's
 * coroutines. Retry runs MakeRequest again after an optional delay and counts the attempt.
 * MakeRequest clears the previous scores, serializes the packed filters, and posts them as the
 * filters field to scorefetch. On Ok it unpacks the scores list. Every path ends in the callback,
 * and Scores is set only when the result is Ok and every entry unpacked.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ElriNex {
  public class ScoresFetchRequest : WebApiRequest {
    private WebScores _api;
    protected WebScores Api {
      get {
        if (_api == null) {
          _api = WebScores.Instance;
        }
        return _api;
      }
    }

    /// <summary>
    /// Building the request sends it; the caller learns the outcome only through Callback, by
    /// reading Result and Scores.
    /// </summary>
    public ScoresFetchRequest(List<WebScoresFilter> filters, WebScores.ScoresRequestCallback callback, object localObjref) {
      this.Filters = filters;
      this.Callback = callback;
      this.LocalObjref = localObjref;
      Api.StartCoroutine (MakeRequest ());
    }

    public List<WebScoresFilter> Filters { get; private set; }
    public WebScores.ScoresRequestCallback Callback { get; private set; }
    public object LocalObjref { get; private set; }
    /// <summary>
    /// The fetched scores, after an Ok result.
    /// </summary>
    public List<WebScore> Scores { get; private set; }

    public override void Retry(float retryDelay = 0.0f) {
      Api.StartCoroutine (RetryRoutine (retryDelay));
    }

    private IEnumerator RetryRoutine(float retryDelay) {
      if (retryDelay > 0.0f) {
        yield return new WaitForSeconds (retryDelay);
      }
      // The count goes up only after the delay, just before the new attempt starts.
      ++RetryCount;
      Api.StartCoroutine (MakeRequest ());
    }

    protected override IEnumerator MakeRequest() {
      ResetRequest ();
      Scores = null;
      // If Filters is null or CheckConfiguration fails, the request ends as ClientError without
      // any send, and the callback still runs.
      if (Filters == null || !Api.CheckConfiguration ()) {
        Result = RequestResult.ClientError;
        InvokeCallback ();
        yield break;
      }
      // The serialization is waited on as a coroutine; its text is then read back from SentObject.
      yield return Api.StartCoroutine (SerializeSentObject (WebScoresFilter.Pack (Filters)));
      string filters = SentObject;
      WWWForm form = new WWWForm ();
      form.AddField ("filters", filters);
      yield return SendForm (Api, "scorefetch", form, filters);
      if (Result == RequestResult.Ok) {
        // A missing scores entry, or one that is not a list, counts as no list.
        List<object> packed = ResponseObject.ContainsKey ("scores") ? ResponseObject ["scores"] as List<object> : null;
        List<WebScore> scores = new List<WebScore> ();
        for (int i = 0; packed != null && i < packed.Count; i++) {
          scores.Add (WebScore.Unpack (packed [i] as Dictionary<string, object>));
        }
        // A single entry for which WebScore.Unpack gives null turns the whole response into
        // InvalidResponse, and Scores stays null. An empty list is accepted.
        if (packed == null || scores.Contains (null)) {
          SLog.e ("ScoresFetchRequest::HandleRequest - could not unpack scores from server response " + WWWRequest.text + ".");
          Result = RequestResult.InvalidResponse;
        } else {
          Scores = scores;
        }
      }
      InvokeCallback ();
    }

    private void InvokeCallback() {
      if (Callback != null) {
        Callback (this);
      }
    }
  }
}
