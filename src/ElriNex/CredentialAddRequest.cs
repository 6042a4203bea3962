/*
 * Links an extra login credential to an existing account, using the session for authorization. The
 * constructor copies the local account into SyncState and starts MakeRequest on the WebAccounts
 * singleton, which validates input, allocates a new account version, sends the known versions and
 * credential, and starts HandleRequest. On success the credential id is written into the matching
 * private id field of both SyncState and LocalAccount, and SyncState becomes the sync point at the
 * new version.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace ElriNex
{
    /// <summary>
    /// Request that adds one credential to the session's account and mirrors that addition locally
    /// only after the server accepts it.
    /// </summary>
    public class CredentialAddRequest : WebAccountRequest
    {
    
        public CredentialAddRequest(
                                    WebAccountCore localAccount, 
                                    Session session, 
                                    Credential cred, 
                                    WebAccounts.AccountRequestCallback callback, 
                                    object localObjref)
        {
            LocalAccount = localAccount;
            
            // Working copy of local state.
            SyncState = new WebAccountCore(localAccount);

            Session = session;
            Cred = cred;
            
            Callback = callback;
            LocalObjref = localObjref;
            
            
            Api.StartCoroutine(MakeRequest());
        }
        
        public Credential Cred { get; private set; }

        protected override IEnumerator MakeRequest() 
        {
            // True allocates a new NewAccountVersion, sent as "nv" and later used as the local
            // version after success.
            ResetRequest(true);
            
            // Checks
            {
                if(LocalAccount == null)
                {
                    SLog.e("CredentialAddRequest::MakeRequest - Client Error: provided local account is null!");
                    
                    Result = RequestResult.ClientError;
                    
                    InvokeCallback();
                    
                    yield break;
                }
                
                if(Cred == null)
                {
                    SLog.e("CredentialAddRequest::MakeRequest - Client Error: provided credential is null!");
                    
                    Result = RequestResult.ClientError;
                    
                    InvokeCallback();
                    
                    yield break;
                }
                
                if(Session == null)
                {
                    SLog.e("CredentialAddRequest::MakeRequest - Client Error: provided session is null!");
                    
                    Result = RequestResult.ClientError;
                    
                    InvokeCallback();
                    
                    yield break;
                }
            }

            
            ServerAccount = null;
            
            // Configuration is checked only after the argument checks, so argument errors are
            // logged and reported first.
            if(!Api.CheckConfiguration())
            {
                Result = RequestResult.ClientError;
                
                InvokeCallback();

                yield break;
            }

            string url = Api.ServerEndPoint + "?gid=" + Api.appId + "&ver=" + Api.appVersion + "&action=credadd";
           
           WWWForm form = new WWWForm();

            
            form.AddField("aid", Session.AccountId);
            form.AddField("nv", NewAccountVersion);
            form.AddField("sid", Session.SessionId);
            
            
            // The server receives every version this client knows of through "kv"; without them
            // the request is not sent and a ClientError is reported.
            if(LocalAccount.KnownVersions != null)
            {
                form.AddField("kv", Strings.Join(",", LocalAccount.KnownVersions));
            }
            else
            {
                SLog.e("CredentialAddRequest::MakeRequest - known versions of account '" + LocalAccount + "' is null! Reporting ClientError.");
                
                Result = RequestResult.ClientError;
                InvokeCallback();
                
                yield break;
            }

            form.AddField("authm", "" + (int)Cred.Method);
            form.AddField("id", Cred.Id);

            // An email credential is allowed to have an empty key.
            if(!string.IsNullOrEmpty(Cred.Key)) 
            {
                form.AddField("key", Cred.Key);
            }

            // Let the server know we want verification email.  
            if(Cred.Method == AuthMethod.EmailAndPassword && ((EmailCredential)Cred).RequireVerification)
            {
                form.AddField("req_verification", "1");
            }

            if (!string.IsNullOrEmpty(Api.osInfo))
            {
                form.AddField("os", Api.osInfo);
            }
            
            // The digest covers appKey, then account id, method number and session id; the
            // credential id and key are not part of it.
            string sha1 = Crypt.sha1(Api.appKey + ":" + Session.AccountId + "," + (int)Cred.Method + "," + Session.SessionId);
            form.AddField("cs", sha1);
            
            WWWRequest = new WWW(url, form);
            Api.StartCoroutine(HandleRequest());
            
            yield break;
        }
        
        /// <summary>
        /// Local fields change only after the base handling reports Ok, so a failed add leaves
        /// LocalAccount untouched.
        /// </summary>
        private IEnumerator HandleRequest()
        {
            yield return base.HandleRequest();
            
            if(Result != RequestResult.Ok)
            {
                InvokeCallback();
                yield break;
            }
            
            // Reflect changes in account
            AddPrivateId(SyncState, Cred);
            // The id is written to both objects so that SyncState, which becomes the sync point,
            // matches the updated local account.
            AddPrivateId(LocalAccount, Cred);
            
            // LocalAccount's last sync state is set to the SyncState object itself, and both
            // record NewAccountVersion as current.
            SetLastSync(LocalAccount, SyncState, NewAccountVersion);
            
            Result = RequestResult.Ok;
            
            InvokeCallback();
            
            yield break;
        }
    }
}
