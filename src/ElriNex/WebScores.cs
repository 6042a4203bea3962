using UnityEngine;
using System.Collections.Generic;

namespace ElriNex {
  /// <summary>
  /// Entry point for score requests.
  /// </summary>
  public class WebScores : WebApi {
    private static WebScores _instance;

    public delegate void ScoresRequestCallback (ScoresFetchRequest request);

    public static WebScores Instance {
      get {
        if (_instance == null) {
          _instance = GameObject.FindObjectOfType (typeof(WebScores)) as WebScores;
          if (_instance == null) {
            SLog.e ("WebScores::Instance_get - An instance of WebScores is needed in the scene, but there is none.");
          }
        }
        return _instance;
      }
    }

    /// <summary>
    /// Fetches the scores that match any of the filters; no session is needed.
    /// </summary>
    public ScoresFetchRequest GetScores(List<WebScoresFilter> filters, ScoresRequestCallback callback = null, object localObjref = null) {
      return new ScoresFetchRequest (filters, callback, localObjref);
    }
  }
}
