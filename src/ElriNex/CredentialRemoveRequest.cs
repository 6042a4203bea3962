/*
 * Unlinks a credential from an existing account, using the session for authorization. The
 * constructor copies the local account into SyncState and starts MakeRequest on the WebAccounts
 * singleton, which validates input, allocates a new account version, sends the known versions and
 * credential identity, and starts HandleRequest. On success the matching private id is cleared in
 * SyncState and LocalAccount, and SyncState becomes the sync point at the new version.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace ElriNex
{
    /// <summary>
    /// Request that removes one credential from the session's account and mirrors that removal
    /// locally only after the server accepts it.
    /// </summary>
    public class CredentialRemoveRequest : WebAccountRequest
    {
    
        public CredentialRemoveRequest(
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
            // A fresh version is allocated on each attempt because removal creates a new account
            // version on the server.
            ResetRequest(true);
            
            {
                // Configuration is checked before the argument checks here, so a configuration
                // failure is reported even for null arguments.
                if(!Api.CheckConfiguration())
                {
                    Result = RequestResult.ClientError;
                    
                    InvokeCallback();
    
                    yield break;
                }
                
                if(LocalAccount == null)
                {
                    SLog.e("CredentialRemoveRequest::MakeRequest - Client Error: provided LocalAccount is null!");
                    
                    Result = RequestResult.ClientError;
                    
                    InvokeCallback();
                    
                    yield break;
                }
                
                if(Session == null)
                {
                    SLog.e("CredentialRemoveRequest::MakeRequest - Client Error: provided session is null!");
                    
                    Result = RequestResult.ClientError;
                    
                    InvokeCallback();
                    
                    yield break;
                }
            }

            string url = Api.ServerEndPoint + "?gid=" + Api.appId + "&ver=" + Api.appVersion + "&action=credrm";
            
            WWWForm form = new WWWForm();

            
            form.AddField("aid", Session.AccountId);
            form.AddField("nv", NewAccountVersion);
            form.AddField("sid", Session.SessionId);

            // Known versions are required; if they are missing nothing is sent and a ClientError
            // is reported.
            if(LocalAccount.KnownVersions != null)
            {
                form.AddField("kv", Strings.Join(",", LocalAccount.KnownVersions));
            }
            else
            {
                SLog.e("CredentialRemoveRequest::MakeRequest - no known versions for local account " + LocalAccount + ". Reporting Client Error.");
                
                Result = RequestResult.ClientError;
                InvokeCallback();
                
                yield break;
            }
            
            form.AddField("authm", "" + (int)Cred.Method);
            // Only the method and id identify the credential to remove; no key is sent.
            form.AddField("id", Cred.Id);

            if (!string.IsNullOrEmpty(Api.osInfo))
            {
                form.AddField("os", Api.osInfo);
            }
            
            // The digest covers appKey, then account id, method number and session id, and not the
            // credential id.
            string sha1 = Crypt.sha1(Api.appKey + ":" + Session.AccountId + "," + (int)Cred.Method + "," + Session.SessionId);
            form.AddField("cs", sha1);
            
            WWWRequest = new WWW(url, form);
            Api.StartCoroutine(HandleRequest());
            
            yield break;
        }
        
        /// <summary>
        /// Local fields change only after the base handling reports Ok, so a failed removal leaves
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
            RemovePrivateId(SyncState, Cred);
            // RemovePrivateId clears a field only when it still holds this credential's id; a
            // mismatch is logged and that account keeps its value.
            RemovePrivateId(LocalAccount, Cred);
            
            // SyncState becomes LocalAccount's last sync state, and both take NewAccountVersion as
            // their current version.
            SetLastSync(LocalAccount, SyncState, NewAccountVersion);
            
            Result = RequestResult.Ok;
            
            InvokeCallback();
            
            yield break;
        }
    }
}
