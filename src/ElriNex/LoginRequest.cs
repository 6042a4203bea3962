/*
 * Logs in with a credential and, when the server returns an account, reconciles it with an
 * optional local account. The constructor stores its inputs and starts MakeRequest on the
 * WebAccounts singleton; MakeRequest validates, builds the form and starts HandleRequest after the
 * shared base handling. No SyncState copy or new account version is made, because login does not
 * write a new version. A session in the reply signals successful authentication; the callback
 * always fires and Result tells the caller what happened.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace ElriNex
{
    /// <summary>
    /// Request that authenticates a credential and may return the server's account and a session;
    /// LocalAccount may be null.
    /// </summary>
    public class LoginRequest : WebAccountRequest
    {
    
        public LoginRequest(WebAccountCore localAccount, 
                                    Credential cred,
                                    WebAccounts.AccountRequestCallback callback, 
                                    object localObjref)
        {
            LocalAccount = localAccount;
            Cred = cred;
            Callback = callback;
            LocalObjref = localObjref;
            
            Api.StartCoroutine(MakeRequest());
        }
        
        public Credential Cred { get; private set; }
    
        protected override IEnumerator MakeRequest() 
        {
            
            // False leaves NewAccountVersion unset, so the base receive-failure path records no
            // potentially sent version for a login.
            ResetRequest(false);
            
            if(!Api.CheckConfiguration())
            {
                Result = RequestResult.ClientError;

                InvokeCallback();
                
                yield break;
            }
            
            if(Cred == null)
            {
                SLog.e("LoginRequest::MakeRequest - Client Error: provided credential is null!");
                
                Result = RequestResult.ClientError;
                
                InvokeCallback();
                
                yield break;
            }

            string url = Api.ServerEndPoint + "?gid=" + Api.appId + "&ver=" + Api.appVersion + "&action=login";
            
            WWWForm form = new WWWForm();
            
            form.AddField("authm", "" + (int)Cred.Method);
            form.AddField("id", Cred.Id);
            if(!string.IsNullOrEmpty(Cred.Key)) 
            {
                form.AddField("key", Cred.Key);
            }

            // Known versions are sent only when a local account with known versions was given;
            // otherwise "kv" is omitted.
            if(LocalAccount != null && LocalAccount.KnownVersions != null)
            {
                form.AddField("kv", Strings.Join(",", LocalAccount.KnownVersions));
            }

            if (!string.IsNullOrEmpty(Api.osInfo))
            {
                form.AddField("os", Api.osInfo);
            }
            
            // Cred check
            string sha1 = Crypt.sha1(Api.appKey + ":" + (int)Cred.Method + "," + Cred.Id);
            form.AddField("cs", sha1);
            
            WWWRequest = new WWW(url, form);
            Api.StartCoroutine(HandleRequest());
            
            yield break;
        }
        
        private IEnumerator HandleRequest()
        {
            yield return base.HandleRequest();
            
            if(Result != RequestResult.Ok)
            {
                InvokeCallback();
                yield break;
            }
            
            // It is not required that the server reports
            // an account. We can never assume that the server is aware of an account.
            if(ResponseObject.ContainsKey("account")) 
            {
                ServerAccount = WebAccountCore.Unpack((Dictionary<string, object>)ResponseObject["account"]);
                
                if(ServerAccount == null) 
                {
                    SLog.e("LoginRequest::HandleRequest - could not unpack account from server response " + WWWRequest.text + ".");
                    
                    Result = RequestResult.InvalidResponse;
                    
                    InvokeCallback();
                    
                    yield break;
                }
                
                // The fresh server account starts with a copy of itself as last sync state; a
                // successful merge below replaces it through SetLastSync.
                ServerAccount.lastSyncState = new WebAccountCore(ServerAccount);
                
                if(LocalAccount != null)
                {
                    // A local account that already has a different PublicId yields
                    // AccountConflict, but the merge and session parsing still run.
                    if(!string.IsNullOrEmpty(LocalAccount.PublicId) && LocalAccount.PublicId != ServerAccount.PublicId)
                    {
                        Result = RequestResult.AccountConflict;
                    }
                    
                    try
                    {
                        // A failed merge overwrites any AccountConflict with ServerError and
                        // ConcurrentChange; an exception overwrites it with ClientError.
                        if (!HandleServerChanges(LocalAccount, ServerAccount))
                        {
                            SLog.e("LoginRequest::HandleRequest - account " + LocalAccount + " could not handle changes in  server account " + ServerAccount + ". Reporting result ServerError with value ConcurrentChange.");
                        
                            Result = RequestResult.ServerError;
                            ServerError = ServerErrorCode.ConcurrentChange;
                        }
                    }
                    catch (System.Exception e)
                    {
                        SLog.e("LoginRequest::HandleRequest - exception " + e.Message + " when trying to handle server changes. Setting result to ClientError.");

                        Result = RequestResult.ClientError;
                    }

                }
                
                // LocalAccount == null?
                // This means the login query was done with the intent to overwrite the local user when login succeeds.
                
            }

            // It is also not necessarily required that the server gives a session. In this case, a session will not have been
            // created, indicating to us that the provided authentication credential did not successfully authenticate.
            Session = ResponseObject.ContainsKey("session") ? Session.Unpack((Dictionary<string, object>)ResponseObject["session"]) : null;
            // Session is replaced even when an earlier step set an error Result, so a session may
            // be present alongside a failure.
            if(Session == null)
            {
                SLog.e("LoginRequest::HandleRequest - could not unpack session from server response " + WWWRequest.text + ".");
                
                // An earlier non-Ok Result is kept; only an otherwise successful login is
                // downgraded to InvalidResponse for a missing session.
                if(Result == RequestResult.Ok)
                {
                    Result = RequestResult.InvalidResponse;
                }
                
                InvokeCallback();
                
                yield break;
            }

            // It's possible that the operation succedded. One should check Result though.
            
            InvokeCallback();
            
            yield break;
        }
    }
}
