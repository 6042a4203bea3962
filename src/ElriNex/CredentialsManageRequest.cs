using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace ElriNex {

  /// <summary>
  /// Request to modify credentials of an account.
  /// </summary>
  public class CredentialsManageRequest : WebAccountRequest {

    /// <summary>
    /// Constructing the request starts it immediately; its outcome is delivered only through the
    /// callback.
    /// </summary>
    public CredentialsManageRequest(WebAccountCore localAccount, Session session,
                                    List<Credential> removedCredentials,
                                    List<Credential> addCredentials,
                                    Dictionary<Session, List<AuthMethod>> moveMethods,
                                    WebAccounts.AccountRequestCallback callback,
                                    object localObjref) {
      this.LocalAccount = localAccount;
      // Snapshot of the local account taken at construction, not when the form is sent; on success
      // it is passed to SetLastSync.
      this.SyncState = new WebAccountCore(localAccount);
      this.Session = session;
      this.RemoveCredentials = removedCredentials;
      this.AddCredentials = addCredentials;
      this.MoveMethods = moveMethods;
      this.Callback = callback;
      this.LocalObjref = localObjref;

      Api.StartCoroutine (MakeRequest ());
    }

    /// <summary>
    /// The id and method of the credetnails to remove on this account.
    /// </summary>
    public List<Credential> RemoveCredentials { get; private set; }
    /// <summary>
    /// Extra credentials to associate with this account.
    /// </summary>
    public List<Credential> AddCredentials { get; private set; }
    /// <summary>
    /// When request result indicates that server denied request due
    /// to reserved credentials, this property holds the credential
    /// that caused the failure.
    /// </summary>
    public Credential ReservedCredential { get; private set; }
    /// <summary>
    /// The auth methos to move to this sesions account. They will be removed from
    /// the accounts of each Candidate session and the local session.
    /// Notice that Moving auth methods out of an account where there
    /// is already an authentication method using the same id will
    /// cause a conflict!
    /// </summary>
    public Dictionary<Session,List<AuthMethod>> MoveMethods { get; private set; } 

    /// <summary>
    /// Checks run in this order: configuration, local account, session, known versions, then at
    /// least one change. Any failure reports ClientError before anything is sent.
    /// </summary>
    protected override IEnumerator MakeRequest() {
      // base reset
      ResetRequest (true);

      // check api configuration
      if (!this.Api.CheckConfiguration()) {
        this.Result = RequestResult.ClientError;
        this.InvokeCallback ();
        yield break;
      }

      // we have to have non null local account
      if (this.LocalAccount == null) {
        SLog.e ("CredentialManageRequest::MakeRequest - Client Error: provided LocalAccount is null!");
        this.Result = RequestResult.ClientError;
        this.InvokeCallback ();
        yield break;
      }

      // a session is required
      if (this.Session == null) {
        SLog.e ("CredentialManageRequest::MakeRequest - Client Error: provided session is null!");
        this.Result = RequestResult.ClientError;
        this.InvokeCallback ();
        yield break;
      }

      // build request url
      string url = this.Api.ServerEndPoint + "?gid=" + Api.appId + "&ver=" + Api.appVersion + "&action=credmg";
      WWWForm form = new WWWForm ();
      form.AddField ("aid", Session.AccountId);
      form.AddField ("nv", NewAccountVersion);
      form.AddField ("sid", Session.SessionId);
      if (LocalAccount.KnownVersions != null) {
        // Known versions are sent comma-joined. Without them the request is refused as a client
        // error.
        form.AddField ("kv", Strings.Join (",", LocalAccount.KnownVersions, null, false));
      } else {
        SLog.e ("CredentialsManageRequest::MakeRequest - no known versions for local account '"+LocalAccount+"'. Reporting ClientError.");
        Result = RequestResult.ClientError;
        InvokeCallback ();
        yield break;
      }
      int changeCount = 0;
      // remove credentials
      if (this.RemoveCredentials != null && this.RemoveCredentials.Count > 0) {
        // Field names carry the list index, so rm0/rid0 describe the first removed credential and
        // rm1/rid1 the second.
        for (int c = 0; this.RemoveCredentials != null && c < this.RemoveCredentials.Count; c++) {
          form.AddField ("rm" + c, "" + (int)this.RemoveCredentials [c].Method);
          form.AddField ("rid" + c, this.RemoveCredentials [c].Id);
        }
        changeCount += RemoveCredentials.Count;
        // Gives control back to Unity for a frame between sections of form building.
        yield return true;
      }
      // add credentials
      if (this.AddCredentials != null && this.AddCredentials.Count > 0) {
        for (int c = 0; c < this.AddCredentials.Count; c++) {
          form.AddField ("am" + c, "" + (int)this.AddCredentials [c].Method);
          // The index c is what the server returns as AddIdx on a reserved-credential failure, so
          // AddCredentials must keep its order until the response is handled.
          form.AddField ("aid" + c, this.AddCredentials [c].Id);
          if (this.AddCredentials [c].Key != null) {
            form.AddField ("ak" + c, this.AddCredentials [c].Key);
          }
          // Credentials with this method are cast to EmailCredential; any other type carrying this
          // method throws InvalidCastException.
          if (this.AddCredentials [c].Method == AuthMethod.EmailAndPassword && ((EmailCredential)this.AddCredentials [c]).RequireVerification) {
            form.AddField ("req_verification" + c, "1");
          }
        }
        changeCount += AddCredentials.Count;
        yield return true;
      }
      // move auth methods
      if (MoveMethods != null && MoveMethods.Count > 0) {
        // One counter spans all sessions so field names stay contiguous. Two methods from one
        // session and one from another give mvm0, mvm1, mvm2.
        int i = 0;
        foreach (KeyValuePair<Session, List<AuthMethod>> entry in MoveMethods) {
          Session ses = entry.Key;
          List<AuthMethod> moveMethods = entry.Value;
          foreach (AuthMethod method in moveMethods) {
            form.AddField ("mvm" + i, (int)method);
            form.AddField ("mvaid" + i, ses.AccountId);
            form.AddField ("mvsid" + i, ses.SessionId);
            i++;
            changeCount++;
          }
          yield return true;
        }
      }
      // nothing to do?
      if (changeCount == 0) {
        SLog.e ("CredentialsManageRequest::MakeRequest - no changes to make, reporting client error.");
        Result = RequestResult.ClientError;
        InvokeCallback ();
        yield break;
      }
      if (!string.IsNullOrEmpty (Api.osInfo)) {
        form.AddField ("os", Api.osInfo);
      }
      // Checksum over "appKey:accountId,sessionId", sent as cs.
      string sha1 = Crypt.sha1 (Api.appKey+":"+Session.AccountId+","+Session.SessionId); 
      form.AddField ("cs", sha1);
      this.WWWRequest = new WWW (url, form);

      Api.StartCoroutine (HandleRequest ());
    }

    private IEnumerator HandleRequest() {
      // let base handle request
      yield return base.HandleRequest ();
      //  upon error just inform caller
      if (Result != RequestResult.Ok) {
        // Only a reserved-credential error carries AddIdx. It must index into AddCredentials,
        // otherwise the response is reported as InvalidResponse.
        if (Result == RequestResult.ServerError && ServerError == ServerErrorCode.ReservedCredential) {
          int? addIdx = Collections.GetInt (ResponseObject, "AddIdx");
          if (!addIdx.HasValue) {
            SLog.e ("CredentialsManageRequest::HandleRequest - server reports "+ServerError+" but response "+WWWRequest.text+" does not contain AddIdx. Reporting Invalid Response.");
            Result = RequestResult.InvalidResponse;
            InvokeCallback ();
            yield break;
          } else if (AddCredentials == null || !addIdx.HasValue || addIdx.Value >= AddCredentials.Count) {
            SLog.e ("CredentialsManageRequest::HandleRequest - server reports "+ServerError+" with AddIdx "+addIdx+" while our AddCredentials is "+Strings.Dump(AddCredentials)+". Reporting Invalid Response.");
            Result = RequestResult.InvalidResponse;
            InvokeCallback ();
            yield break;
          } else {
            ReservedCredential = AddCredentials [addIdx.Value];
          }
        }
        InvokeCallback ();
        yield break;
      }

      // update sync state
      if (this.RemoveCredentials != null) {
        // Removals and additions are applied to both SyncState and LocalAccount. Moved methods are
        // not mirrored here.
        for (int c = 0; c < this.RemoveCredentials.Count; c++) {
          RemovePrivateId (SyncState, RemoveCredentials[c]);
          RemovePrivateId (LocalAccount, RemoveCredentials[c]);
        }
      }
      if (this.AddCredentials != null) {
        for (int c = 0; c < this.AddCredentials.Count; c++) {
          AddPrivateId (SyncState, AddCredentials[c]);
          AddPrivateId (LocalAccount, AddCredentials[c]);
        }
      }

      SetLastSync (LocalAccount, SyncState, NewAccountVersion);

      // done.
      this.Result = RequestResult.Ok;
      this.InvokeCallback();
      yield break;
    }
  }
}
