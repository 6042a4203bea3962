/*
 * Fetches the accounts matching a list of filters, authorized by an existing session's ids. The
 * constructor stores its inputs and starts MakeRequest on the WebAccounts singleton; MakeRequest
 * validates, serializes the filters and posts the form, then HandleRequest runs the shared base
 * handling and reads the reply. The reply gives a count in "pc" and one packed account per index
 * under "p0", "p1" and so on, which are unpacked into Accounts. No account version is allocated
 * and no local account is touched.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

namespace ElriNex
{
    /// <summary>
    /// Read-only request: it changes no local account and only exposes the fetched accounts through
    /// Accounts.
    /// </summary>
    public class AccountsFetchRequest : WebAccountRequest
    {
    
        public AccountsFetchRequest(
                                    List<WebAccountFilter> filters, 
                                    Session session,
                                    bool fetchData,
                                    WebAccounts.AccountRequestCallback callback, 
                                    object localObjref)
        {
            Filters = filters;
            Session = session;
            // When true the form asks the server, through "fd", to include account data as well.
            FetchData = fetchData;
            Callback = callback;
            LocalObjref = localObjref;
            
            
            Api.StartCoroutine(MakeRequest());
        }
        
        public List<WebAccountFilter> Filters { get; private set; }
        /// <summary>
        /// Null until a fetch succeeds with a positive count; also null after any failure, so
        /// callers must check Result before indexing it.
        /// </summary>
        public WebAccountCore[] Accounts { get; private set; }
        public bool FetchData { get; private set; }
    
        protected override IEnumerator MakeRequest() 
        {
            // Cleared at the start of every attempt so a Retry cannot leave an earlier attempt's
            // results visible alongside a new failure.
            Accounts = null;
            
            // False because a fetch creates no new account version, which also keeps the base
            // receive-failure path from recording one.
            ResetRequest(false);
            
            // Checks
            {
                if(Session == null)
                {
                    SLog.e("AccountsFetchRequest::MakeRequest - Client Error: provided session is null!");
                    
                    Result = RequestResult.ClientError;
                    
                    InvokeCallback();
                    
                    yield break;
                }

                if(Filters == null)
                {
                    SLog.e("AccountsFetchRequest::MakeRequest - Client Error: provided filters is null!");
                    
                    Result = RequestResult.ClientError;
                    
                    InvokeCallback();
                    
                    yield break;
                }
                
                if(!Api.CheckConfiguration())
                {
                    Result = RequestResult.ClientError;
                    
                    InvokeCallback();

                    yield break;
                }
            }
            
            string url = Api.ServerEndPoint + "?gid=" + Api.appId + "&ver=" + Api.appVersion + "&action=fetch";
            
            WWWForm form = new WWWForm();
            
            form.AddField("sid", Session.SessionId);
            form.AddField("aid", Session.AccountId);
            if(FetchData)
            {
                form.AddField("fd", "1");
            }

            List<Dictionary<string, object>> filters = WebAccountFilter.PackPlayerFilters(Filters);
            
            // Yields a plain value so Unity resumes here on the next frame, before serialization
            // starts.
            yield return true;
            
            yield return Api.StartCoroutine(SerializeSentObject(filters));
            
            string serializedFilters = SentObject;

            if(serializedFilters == null) 
            {
                SLog.e("AccountsFetchRequest::MakeRequest - could not serialize filters!");
                
                Result = RequestResult.ClientError;
                
                InvokeCallback();
                
                yield break;
            }
            
            form.AddField("filters", serializedFilters);

            if (!string.IsNullOrEmpty(Api.osInfo))
            {
                form.AddField("os", Api.osInfo);
            }
            
            // Cred check
            string sha1 = Crypt.sha1(Api.appKey + ":" + serializedFilters);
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
            
            int accountCount = -1;
            if(ResponseObject.ContainsKey("pc")) 
            {
                // Parsed JSON integers arrive boxed as long, so the value is unboxed to long
                // before narrowing to int.
                accountCount = (int)(long)ResponseObject["pc"];
            }
            else
            {
                SLog.e("AccountsFetchRequest::HandleRequest - no account count in server response " + WWWRequest.text + ".");
                
                Result = RequestResult.InvalidResponse;
                
                InvokeCallback();
                
                yield break;
            }

            // With "pc" equal to 3 the array has three slots filled from "p0", "p1", "p2"; with 0
            // or a negative count the array stays null and the loop does nothing, which still ends
            // in success.
            if(accountCount > 0) 
            {
                Accounts = new WebAccountCore[accountCount];
            }
            
            
            for(int i = 0; i < accountCount; i++) 
            {
                // A missing or unpackable entry for any index fails the whole fetch; partial
                // results are discarded rather than returned.
                WebAccountCore serverAccount = ResponseObject.ContainsKey("p" + i) ? WebAccountCore.Unpack((Dictionary<string, object>)ResponseObject["p" + i]) : null;
                
                if(serverAccount == null)
                {
                    SLog.e("AccountsFetchRequest::HandleRequest - could not unpack account " + i + " from server response " + WWWRequest.text + ".");
                    
                    Accounts = null;
                    
                    Result = RequestResult.InvalidResponse;
                    
                    InvokeCallback();
                    
                    yield break;
                }
                
                // Each fetched account gets a copy of itself as last sync state, so it starts with
                // no pending local changes.
                serverAccount.lastSyncState = new WebAccountCore(serverAccount);
                
                Accounts[i] = serverAccount;
            }

            // Result is still Ok from the base handling here, so it is reported unchanged.
            InvokeCallback();
            
            yield break;
        }
    }

}
