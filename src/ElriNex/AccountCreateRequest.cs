/*
 * Sends an account that exists only locally to the server's create action, then folds the server's
 * reply back into the local account. The constructor copies the local account into SyncState and
 * starts MakeRequest as a coroutine on the WebAccounts singleton, so creating the object is what
 * sends the request. MakeRequest validates the input, serializes the snapshot, builds the POST
 * form and starts HandleRequest, which waits for the shared base handling. HandleRequest then
 * either merges a full server account or adopts a bare account id, and optionally reads a session.
 * Each exit path leaves a Result and calls InvokeCallback.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace ElriNex
{
    /// <summary>
    /// Request that registers a local account without a PublicId on the server and fills in its
    /// ids, sync state and, if returned, a session.
    /// </summary>
    public class AccountCreateRequest : WebAccountRequest
    {
    
        /// <summary>
        /// The request sends itself, so callers only construct it and wait for the callback; the
        /// callback and localObjref are kept for that report.
        /// </summary>
        public AccountCreateRequest(WebAccountCore localAccount, 
                                    Credential cred,
                                    WebAccounts.AccountRequestCallback callback, 
                                    object localObjref)
        {
            LocalAccount = localAccount;
            // The server-bound copy is taken once here, so a later Retry sends the state as it was
            // at construction and not any edits made since.
            SyncState = new WebAccountCore(localAccount);
            Cred = cred;
            Callback = callback;
            LocalObjref = localObjref;
            
            
            Api.StartCoroutine(MakeRequest());
        }
        
        public Credential Cred { get; private set; }
    
        protected override IEnumerator MakeRequest() 
        {
            
            // Passing true allocates a fresh NewAccountVersion on every attempt, including each
            // Retry, so each send carries its own "nv" value.
            ResetRequest(true);
            
            // Checks
            {
                if(LocalAccount == null)
                {
                    SLog.e("AccountCreateRequest::MakeRequest - Client Error: provided local account is null!");
                    
                    Result = RequestResult.ClientError;
                    
                    InvokeCallback();
                    
                    yield break;
                }

                // A non-empty PublicId means the server already knows this account, so creating it
                // again is rejected before any network traffic.
                if(!string.IsNullOrEmpty(LocalAccount.PublicId))
                {
                    SLog.e("AccountCreateRequest::MakeRequest - Client Error: public id of local account " + LocalAccount + " is not empty!");
                    
                    Result = RequestResult.ClientError;
                    
                    InvokeCallback();
                    
                    yield break;
                }
                
                
                // Configuration failures are reported as ClientError without a log line of their
                // own here.
                if(!Api.CheckConfiguration())
                {
                    Result = RequestResult.ClientError;
                    
                    InvokeCallback();

                    yield break;
                }
            }

            string url = Api.ServerEndPoint + "?gid=" + Api.appId + "&ver=" + Api.appVersion + "&action=create";
            
            WWWForm form = new WWWForm();

            Dictionary<string, object> accoDict = WebAccountCore.Pack(SyncState);
            // Yielding a plain value makes Unity resume this coroutine on the next frame,
            // splitting packing and serialization across frames.
            yield return true;
            
            // SerializeSentObject leaves its output in SentObject; a null value there is treated
            // as a serialization failure.
            yield return Api.StartCoroutine(SerializeSentObject(accoDict));
            
            string accountJSON = SentObject;
            if(accountJSON == null) 
            {
                SLog.e("AccountCreateRequest::MakeRequest - could not serialize account " + SyncState + "!");
                
                Result = RequestResult.ClientError;
                
                InvokeCallback();
                
                yield break;
            }
            
            form.AddField("account", accountJSON);
            form.AddField("nv", NewAccountVersion);
            // The auth method travels as its integer enum value, the same number used in the "cs"
            // digest below.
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
            
            // Cred check
            string sha1 = Crypt.sha1(Api.appKey + ":" + SyncState.PublicName + "," + (int)Cred.Method + "," + Cred.Id);
            // "cs" is the SHA-1 of appKey, a colon, then public name, method number and credential
            // id joined by commas; with name "Zed", method 1 and id "a@b" the hashed text is
            // appKey followed by ":Zed,1,a@b".
            form.AddField("cs", sha1);
            
            // WWW begins the upload as soon as it is constructed; response handling continues in a
            // separate coroutine while this one ends.
            WWWRequest = new WWW(url, form);
            Api.StartCoroutine(HandleRequest());
            
            yield break;
        }
        
        /// <summary>
        /// Hides the base HandleRequest and runs it first, so transport and parse errors are
        /// already in Result when this code checks it.
        /// </summary>
        private IEnumerator HandleRequest()
        {
            yield return base.HandleRequest();
            
            if(Result != RequestResult.Ok)
            {
                InvokeCallback();
                yield break;
            }
            
            // The server may return a fully-fledged account
            // if, for example, similar account settings have been overwritten
            // by another client.
            if(ResponseObject.ContainsKey("account")) 
            {
                ServerAccount = WebAccountCore.Unpack((Dictionary<string, object>)ResponseObject["account"]);
                
                if(ServerAccount == null) 
                {
                    SLog.e("AccountCreateRequest::HandleRequest - could not unpack account from server response '" + WWWRequest.text + "'.");
                    
                    Result = RequestResult.InvalidResponse;
                    
                    InvokeCallback();
                    
                    yield break;
                }
                
                // SyncState takes the server's ids before the diff, so ChangesTo compares against
                // a snapshot carrying the same identifiers as the server account.
                SyncState.CopyIds(ServerAccount);
                WebAccountCoreChanges changes = SyncState.ChangesTo(ServerAccount);

                if(changes != null)
                {
                    // Differences between what was sent and what the server holds must merge into
                    // the local account; if they cannot, the create is reported as ClientError.
                    if (!LocalAccount.CombineServerState(ServerAccount))
                    {
                        SLog.e("AccountCreateRequest::HandleRequest - LocalAccount did not combine changes from server. Reporting ClientError.");
                        
                        Result = RequestResult.ClientError;
                        InvokeCallback();
                        yield break;
                    }
                    
                }
                
                LocalAccount.CopyIds(ServerAccount);
                
                // On the full-account path the local sync point becomes the server account at the
                // server's own version, not the "nv" value sent.
                SetLastSync(LocalAccount, ServerAccount, ServerAccount.CurrentVersion);
            }
            else if(ResponseObject.ContainsKey("aid")) 
            {
                // The server stated no account. This means that the account submitted is considered
                // entirely new and up-to-date.
                
                SyncState.PublicId = (string)ResponseObject["aid"];
                
                LocalAccount.CopyIds(SyncState);
                
                // With only an id returned, the server holds exactly what was sent, so the sent
                // snapshot becomes the sync point at the version from "nv".
                SetLastSync(LocalAccount, SyncState, NewAccountVersion);
            }
            else
            {
                SLog.e("AccountCreateRequest::HandleRequest - no account or account id in server response " + WWWRequest.text + ".");
                                
                Result = RequestResult.InvalidResponse;
                
                InvokeCallback();
                
                yield break;
            }

            // A missing session is not an error for account creation, but a session that is
            // present and cannot be unpacked is.
            if(ResponseObject.ContainsKey("session")) 
            {
                Session = Session.Unpack((Dictionary<string, object>)ResponseObject["session"]);
                if(Session == null)
                {
                    SLog.e("AccountCreateRequest::HandleRequest - could not unpack session from server response " + WWWRequest.text + ".");
                
                    Result = RequestResult.InvalidResponse;
                
                    InvokeCallback();
                    
                    yield break;
                }
            }
            
            
            Result = RequestResult.Ok;
            
            InvokeCallback();
            
            yield break;
        }
    }
}
