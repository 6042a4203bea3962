using UnityEngine;
using System.Collections.Generic;

namespace ElriNex {
  /// <summary>
  /// Entry point for web object requests. Each method constructs the matching request, which is
  /// already running when returned.
  /// </summary>
  public class WebObjects : WebApi {
    private static WebObjects _instance;

    public delegate void ObjectRequestCallback (WebObjectRequest request);

    public static WebObjects Instance {
      get {
        if (_instance == null) {
          _instance = GameObject.FindObjectOfType (typeof(WebObjects)) as WebObjects;
          if (_instance == null) {
            SLog.e ("WebObjects::Instance_get - An instance of WebObjects is needed in the scene, but there is none.");
          }
        }
        return _instance;
      }
    }

    /// <summary>
    /// Creates obj on the server, owned by the session's account; on Ok obj has its PublicId.
    /// </summary>
    public WebObjectCreateRequest CreateObject(WebObject obj, Session session, ObjectRequestCallback callback = null, object localObjref = null) {
      return new WebObjectCreateRequest (obj, session, callback, localObjref);
    }

    /// <summary>
    /// Replaces the server's state of obj (by its PublicId) with obj's. An object the server no
    /// longer has ends with ServerError TargetNotFound.
    /// </summary>
    public WebObjectUpdateRequest UpdateObject(WebObject obj, Session session, ObjectRequestCallback callback = null, object localObjref = null) {
      return new WebObjectUpdateRequest (obj, session, callback, localObjref);
    }

    public WebObjectFetchRequest FetchObjects(WebObjectFilter filter, Session session, ObjectRequestCallback callback = null, object localObjref = null) {
      return FetchObjects (new List<WebObjectFilter> { filter }, session, callback, localObjref);
    }

    /// <summary>
    /// Fetches the valid objects that match any of the filters.
    /// </summary>
    public WebObjectFetchRequest FetchObjects(List<WebObjectFilter> filters, Session session, ObjectRequestCallback callback = null, object localObjref = null) {
      return new WebObjectFetchRequest (filters, session, callback, localObjref);
    }
  }
}
