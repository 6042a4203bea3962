using UnityEngine;
using System.Collections.Generic;

namespace ElriNex {
  /// <summary>
  /// Entry point for account requests. Each method only constructs the matching request object and
  /// returns it.
  /// </summary>
  public class WebAccounts : WebApi {
    private static WebAccounts _instance;

    public delegate void AccountRequestCallback (WebAccountRequest request);

    public float receiveErrorSimulateProbability = 0.5f;

    public static WebAccounts Instance { 
      get {
        // Looked up lazily with FindObjectOfType, which scans the scene. While no instance exists,
        // every access repeats the scan and logs an error.
        if (_instance == null) {
          _instance = GameObject.FindObjectOfType (typeof(WebAccounts)) as WebAccounts;
          if (_instance == null) {
            SLog.e ("WebAccounts::Instance_get - An instance of WebAccounts is needed in the scene, but there is none.");
          }
        }
        return _instance;
      }
      set {
        // Lets a caller set the instance directly, skipping the scene lookup.
        WebAccounts._instance = value;
      }
    }

    /// <summary>
    /// Runs the check at scene start so configuration errors are logged before the first request.
    /// </summary>
    void Start() {
      CheckConfiguration ();
    }

    /// <summary>
    /// Adds two conditions to the base checks: an instance must exist and its GameObject must be
    /// active, because Unity cannot start coroutines on an inactive object. The base checks run on
    /// this component, which may not be the one returned by Instance. All problems are logged in
    /// one call.
    /// </summary>
    public override bool CheckConfiguration () {
      bool isOk = base.CheckConfiguration ();
      if (WebAccounts.Instance == null) {
        SLog.e ("WebAccounts::CheckConfiguration - WebAccounts instance does not exist! API won't work.");
        isOk = false;
      } else if (!WebAccounts.Instance.gameObject.activeInHierarchy) {
        SLog.e ("WebAccounts::CheckConfiguration - WebAccounts instance at '"+WebAccounts.Instance.transform.GetPath()+"' is not active! API won't work.");
        isOk = false;
      }
      return isOk;
    }
    /// <summary>
    /// Creates given credential and associates it with given local account.
    /// If this request returns Ok, the localAccount WILL be associated with 
    /// the new account  on server and can be modified with UpdateAccount.
    /// The session returned by request can be used to Login and obtain account data.
    /// <b>Remember to listen to API_Obsolete event!</b>
    /// </summary>
    /// <param name="localAccount">Local account.</param>
    /// <param name="cred">Cred.</param>
    /// <param name="callback">Callback.</param>
    /// <param name="localObjref">Local objref.</param>
    public AccountCreateRequest CreateAccount ( WebAccountCore localAccount, Credential cred,
                                               AccountRequestCallback callback=null, object localObjref=null) {
        return new AccountCreateRequest (localAccount, cred, callback, localObjref);
    }

    /// <summary>
    /// Performs a login to with supplied credential. Upon Ok response, local
    /// console will have its state updated with the one from server. 
    /// If the supplied localAccount has data that is not known by server,
    /// (i.e. supplied version is greater than localAccount know version by itself)
    /// an ClientError response will be given. <i>localAccount</i> can be <i>null</i>.
    /// Session on login response will be non <i>null</i> if a server session is open.
    /// <b>Remember to listen to API_Obsolete event!</b>
    /// </summary>
    /// <param name="localAccount">Local account.</param>
    /// <param name="cred">Cred.</param>
    /// <param name="callback">Callback.</param>
    /// <param name="localObjref">Local objref.</param>
    public LoginRequest Login( WebAccountCore localAccount, Credential cred, AccountRequestCallback callback = null, 
      object localObjref = null) {
        return new LoginRequest (localAccount, cred, callback, localObjref);
    }

    /// <summary>
    /// Updates the player account'. The changes to be applied will be determined from
    /// are find with localAccount changes since localAccount.lastSyncState.
    /// Callers should update localAccount.lastSyncState to localAccount at time of
    /// creation or login, and after each account update.
    /// <b>Remember to listen to API_Obsolete event!</b>
    /// </summary>
    /// <param name="localAccount">Local player console.</param>
    /// <param name="callback">Callback.</param>
    /// <param name="localObjref">Local objref.</param>
    public AccountUpdateRequest UpdateAccount ( WebAccountCore localAccount, Session session, AccountRequestCallback callback = null, 
                                      object localObjref = null) {
        // Changes are derived from localAccount.lastSyncState inside the request; a null
        // lastSyncState ends it with ClientError.
        return new AccountUpdateRequest (localAccount, session, callback, localObjref);
    }

    /// <summary>
    /// Adds the given credential to given local account. Server will also receive the add request to associate
    /// credential with same (server-side) account.
    /// <b>Remember to listen to API_Obsolete event!</b>
    /// </summary>
    /// <param name="localAccount">Local account.</param>
    /// <param name="session">A current session (returned by createAccount/Login requests).</param>
    /// <param name="cred">Cred.</param>
    /// <param name="callback">Callback.</param>
    /// <param name="localObjref">Local objref.</param>
    public CredentialAddRequest AddCredential( WebAccountCore localAccount, Session session, Credential cred, 
                                              AccountRequestCallback callback = null, object localObjref = null) {
        return new CredentialAddRequest (localAccount, session, cred, callback, localObjref);
    }

    /// <summary>
    /// Removes the given credential from given local account. Remote account bound to credential will also be removed,
    /// unless local account is the only account with given credential.
    /// <b>Remember to listen to API_Obsolete event!</b>
    /// </summary>
    /// <param name="localAccount">Local account.</param>
    /// <param name="session">A current session (returned by createAccount/Login requests).</param>
    /// <param name="cred">Cred.</param>
    /// <param name="callback">Callback.</param>
    /// <param name="localObjref">Local objref.</param>
    public CredentialRemoveRequest RemoveCredential( WebAccountCore localAccount, Session session, Credential cred, 
                                                    AccountRequestCallback callback = null, object localObjref = null) {
        return new CredentialRemoveRequest (localAccount, session, cred, callback, localObjref);
    }

    /// <summary>
    /// Use special multi credential manage account. Notice that any multiple changes
    /// to be made to multiple credentials MUST be made with this request, because
    /// the usual account credential requests are sensible to a single change and may
    /// lead to inconsistent states when carrying multiple on server.
    /// To remove credentials that are associated with different accounts (determined by <i>session</i> 
    /// parameter), pass a dictionary with the session as key and the list of credentials to 
    /// remove as value for remove parameter.
    /// To add credentials to the local user account (determined by <i>localAccount</i> property), 
    /// pass a list of the credentials for the <i>add</i> parameter. 
    /// The value of <i>remove</i> and <i>add</i> can be null if nothing is to be removed 
    /// or added.
    /// To move credentials from the accounts of devices you've discovered via local
    /// secondary authentication methods, pass them as parameter <i>move</i>.
    /// Notice: Moving credentails out of accounts where they've an authentication
    /// method with the same id as one of the added credentials will cause a 
    /// conflict and the request will fail!
    /// </summary>
    /// <param name="remove">List of credentials to remove from user accounts.</param>
    /// <param name="add">List of credentials to add to local user account.</param>
    /// <param name="move">List of credentials to move from another accounts to local account.</param>
    public CredentialsManageRequest ManageCredentials ( WebAccountCore localAccount, Session session,
      List<Credential> remove, List<Credential> add, Dictionary<Session, List<AuthMethod>> move, 
      AccountRequestCallback callback = null, object localObjref = null) {
      // The request is already running when returned. If remove, add and move together hold no
      // entries, it ends with ClientError without contacting the server.
      return new CredentialsManageRequest (localAccount, session, remove, add, move, callback, localObjref);
    }

    /// <summary>
    /// Requests a password reset email to be sent to address <i>email</i>,
    /// if email address is associated with any registered account.
    /// </summary>
    /// <param name="email">the email target for account reset</param>
    public PasswordResetRequest RequestPasswordReset( string email, AccountRequestCallback callback=null, 
      object localObjref=null) {
        // The address is validated before sending; an invalid one ends with ClientError.
        return new PasswordResetRequest (email, callback, localObjref);
    }

    /// <summary>
    /// Fetches the list of accounts that match the provided filters. 
    /// </summary>
    /// <param name="filters"><b>OPTIONAL: Pass null to fetch all accounts.</b> A list of filters to the request. Each filter type must be different,
    /// other filters with same type are ignored by server.</param>
    /// <param name="fetchData">
    ///  <b>OPTIONAL. Default: false</b> Pass true to fetch account data for every account result or
    /// false to keep the result as is after request. Account data per user is not always available 
    /// in each single user for scalability limitations.</param>
    public AccountsFetchRequest FetchAccounts ( Session session, List<WebAccountFilter> filters, bool fetchData,
      AccountRequestCallback callback = null, object localObjref = null){
        // The constructor takes filters before session, in a different order from this method.
        return new AccountsFetchRequest (filters, session, fetchData, callback, localObjref);
    }

  }
}
