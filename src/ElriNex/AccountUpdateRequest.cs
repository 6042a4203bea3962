/*
 * Sends the difference between a local account and its last synced state to the server as an
 * update, and reconciles a concurrent server change before retrying. The constructor computes
 * AccountChanges from lastSyncState, builds SyncState from the local account and starts
 * MakeRequest as a coroutine on the Api object. MakeRequest validates its inputs and the
 * configuration, serializes the packed changes over several frames, posts a form signed with a
 * SHA-1 checksum and hands off to HandleRequest. HandleRequest records the new sync point,
 * finishes with the server's error, or merges a ConcurrentChange and retries with recomputed
 * changes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace ElriNex {

  /// <summary>
  /// Request to update a user account with local account changes.
  /// </summary>
  public class AccountUpdateRequest : WebAccountRequest {

    public AccountUpdateRequest (WebAccountCore localAccount, Session session, WebAccounts.AccountRequestCallback callback, object localObjref) {
      this.LocalAccount = localAccount;
      // SyncState is built from localAccount when the request is created. On success it, rather
      // than LocalAccount, is passed to SetLastSync together with NewAccountVersion.
      this.SyncState = new WebAccountCore (localAccount); // will receive result
      this.Session = session;
      this.Callback = callback;
      this.LocalObjref = localObjref;

      // Changes are computed once, here, not in MakeRequest. A null lastSyncState leaves
      // AccountChanges null, which MakeRequest then reports as ClientError through the callback
      // instead of throwing.
      if (localAccount != null && localAccount.lastSyncState != null) {
        this.AccountChanges = localAccount.lastSyncState.ChangesTo (localAccount);
      } else {
        this.AccountChanges = null;
        SLog.e ("AccountUpdateRequest - Client Error: can't determine required changes for account '"+localAccount+"' as account's lastSyncState is null.");
      }

      // The request starts as soon as it is constructed, and every outcome reaches the caller only
      // through Callback.
      Api.StartCoroutine (MakeRequest ());
    }
      
    /// <summary>
    /// An EXPLICIT list of changes to be made on this account with the server.
    /// Notice the possible ClientError if account's lastSyncState is null
    /// before this request was initiated.
    /// </summary>
    /// <value>The account changes.</value>
    public WebAccountCoreChanges AccountChanges {get; private set;}

    protected override IEnumerator MakeRequest() {
      ResetRequest (true);

      // On each precondition failure below, the code sets ClientError, invokes the callback and
      // stops, so the caller hears back once on these paths without any network traffic.
      if (this.LocalAccount == null) {
        SLog.e ("AccountUpdateRequest::MakeRequest - Client Error: supplied local account is null.");
        this.Result = RequestResult.ClientError;
        this.InvokeCallback ();
        yield break;
      }

      if (this.AccountChanges == null) {
        SLog.e ("AccountUpdateRequest::MakeRequest - Client Error: changes to be made is null for "+LocalAccount+".");
        this.Result = RequestResult.ClientError;
        this.InvokeCallback ();
        yield break;
      }
      if (this.Session == null) {
        SLog.e ("AccountUpdateRequest::MakeRequest - Client Error: session is null for "+LocalAccount+".");
        this.Result = RequestResult.ClientError;
        this.InvokeCallback ();
        yield break;
      }
      // ServerAccount is cleared so that no value from an earlier run of this request remains.
      this.ServerAccount = null;
      if (!this.Api.CheckConfiguration ()) {
        this.Result = RequestResult.ClientError;
        this.InvokeCallback ();
        yield break;
      }

      // Build request URL
      string url = this.Api.ServerEndPoint + "?gid=" + Api.appId + "&ver=" + Api.appVersion + "&action=update";
      WWWForm form = new WWWForm ();
      form.AddField ("sid", Session.SessionId);
      form.AddField ("nv", NewAccountVersion);
      // Known versions are required; without them the update is rejected as ClientError before
      // anything is sent.
      if (LocalAccount.KnownVersions != null) {
        string kv = Strings.Join (",", this.LocalAccount.KnownVersions, null, false);
        form.AddField ("kv", kv);
      } else {
        SLog.e ("AccountUpdateRequest::MakeRequest - known versions of account '"+LocalAccount+"' is null! Reporting ClientError.");
        Result = RequestResult.ClientError;
        InvokeCallback ();
        yield break;
      }

      // The changes are packed into a dictionary. Yielding true then gives up one frame before
      // serialization starts, and SerializeSentObject leaves its text in SentObject.
      Dictionary<string, object> changes = WebAccountCoreChanges.Pack (AccountChanges);
      yield return true;
      yield return Api.StartCoroutine (SerializeSentObject (changes));
      string serializedChanges = SentObject;
      if (serializedChanges == null) {
        SLog.e ("AccountUpdateRequest::MakeRequest - could not serialize changes! Reporting ClientError.");
        Result = RequestResult.ClientError;
        InvokeCallback ();
        yield break;
      }
      form.AddField ("plrchanges", serializedChanges);
      if (!string.IsNullOrEmpty (Api.osInfo)) {
        form.AddField ("os", Api.osInfo);
      }
      // The checksum binds the app key, the changes' public id and the session id, as sha1 of
      // "appKey:publicId,sessionId".
      string sha1 = Crypt.sha1 (Api.appKey+":"+AccountChanges.PublicId+","+Session.SessionId); 
      form.AddField ("cs", sha1);
      this.WWWRequest = new WWW (url, form);

      // MakeRequest ends after starting HandleRequest as a separate coroutine, so it does not wait
      // for the response.
      Api.StartCoroutine (HandleRequest ());
    }

    private IEnumerator HandleRequest() {
      yield return base.HandleRequest ();
      if (Result != RequestResult.Ok) {
        // Only ConcurrentChange gets recovery; every other failure goes straight to the callback
        // with the Result and ServerError left by the base handler.
        if (ServerError == ServerErrorCode.ConcurrentChange) {
          // try to update conflicting change to local account
          try {
            // HandleServerChanges merges the server's state into LocalAccount. If it returns
            // false, the callback sees the base handler's error unchanged; if it throws, the
            // result becomes ClientError.
            if (!HandleServerChanges(LocalAccount, ServerAccount)) {
              SLog.e ("AccountUpdateRequest::HandleRequest - local account "+LocalAccount+" could not handle account state from server: "+ServerAccount);
              InvokeCallback ();
              yield break;
            }
          } catch (System.Exception e) {
            SLog.e ("AccountUpdateRequest::HandleRequest - exception "+e.Message+" when trying to handle server changes. Setting result to ClientError.");
            Result = RequestResult.ClientError;
            InvokeCallback ();
            yield break;
          }
          // handling server changes may, in some cases, negate actual changes
          // that this request is supposed to make on account. 
          AccountChanges = ServerAccount.ChangesTo (LocalAccount);
          // After the merge, the changes are recomputed from ServerAccount. A null result means
          // nothing is left to send, so it is reported as Ok with ServerError cleared.
          if (AccountChanges == null) {
            Result = RequestResult.Ok;
            ServerError = ServerErrorCode.None;
            InvokeCallback ();
            yield break;
          }
          // request is retried now against same sync version.
          SyncState = new WebAccountCore(LocalAccount);
          // SyncState is rebuilt from the merged local account before Retry, so a successful retry
          // records the merged state.
          Retry ();
          yield break;
        }
        InvokeCallback ();
        yield break;
      }

      // done. 
      SetLastSync (LocalAccount, SyncState, NewAccountVersion);
      this.Result = RequestResult.Ok;
      this.InvokeCallback(); 
    }
  }
}
