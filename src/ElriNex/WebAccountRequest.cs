/*
 * Base class for account requests against the WebAccounts service, holding the state every
 * subclass shares: the singleton used for coroutines and configuration, the session, local and
 * server accounts, a sync-state snapshot, and the callback. Subclasses start MakeRequest from
 * their constructors; Retry runs it again after an optional delay. The shared HandleRequest waits
 * for the WWW transfer, classifies transport failures, parses the response and unpacks the server
 * account on a concurrent-change error, leaving reporting to the caller. Helpers update credential
 * id fields and the last-sync bookkeeping that later merges depend on.
 */
using System.Collections;
using System.Collections.Generic;

namespace ElriNex
{

    public abstract class WebAccountRequest : WebApiRequest
    {

        protected WebAccountRequest()
        {
            
        }

        private WebAccounts _api;
        /// <summary>
        /// Resolved from WebAccounts.Instance on first use and then cached for the life of the
        /// request.
        /// </summary>
        protected WebAccounts Api
        {
            get 
            {
                if (_api == null)
                {
                    _api = WebAccounts.Instance;
                }
                
                return _api;
            }
        }
        
        
        public Session Session { get; protected set; }
        public WebAccountCore LocalAccount { get; protected set; }
        public WebAccountCore ServerAccount { get; protected set; }
        public object LocalObjref { get; protected set; }
        /// <summary>
        /// Working snapshot of the local account that is sent and, on success, becomes the local
        /// account's last sync state.
        /// </summary>
        protected WebAccountCore SyncState { get; set; }
        
        public WebAccounts.AccountRequestCallback Callback { get; protected set; }

        /// <summary>
        /// Each retry reruns the subclass's MakeRequest, whose ResetRequest decides whether a new
        /// account version is allocated.
        /// </summary>
        public override void Retry(float retryDelay = 0.0f)
        {
            Api.StartCoroutine(RetryRoutine(retryDelay));
        }

        private IEnumerator RetryRoutine(float retryDelay)
        {
            if (retryDelay > 0.0f)
            {
                yield return new UnityEngine.WaitForSeconds(retryDelay);
            }
            // The counter increases only when the retry actually starts, after any delay has
            // passed.
            ++RetryCount;
            Api.StartCoroutine(MakeRequest());
        }

        /// <summary>
        /// Empty until a subclass resets with allocation, and keeps its last value across attempts
        /// that reset without allocation.
        /// </summary>
        protected string NewAccountVersion { get; private set; }
        
        protected void ResetRequest(bool allocateNewAccountVersion)
        {
            base.ResetRequest();

            ServerAccount = null;
            if (allocateNewAccountVersion)
            {
                // The new version is a uniqid-style value followed by two random alphanumeric
                // characters.
                NewAccountVersion = Strings.PhpUniqid() + Strings.RandomAlphaNum(2);
            }
        }

        /// <summary>
        /// A null callback is allowed; the request then completes without notifying anyone.
        /// </summary>
        protected void InvokeCallback()
        {
            if (Callback != null)
            {
                Callback(this);
            }
        }

        /**
         * 
         * \brief Handles the web account request.
         * 
         * All account-based requests share a common procedure for handling the server response: Parsing the response's session
         * and account objects and checking potential failures. This convenient method enables inheriting classes to share this
         * common procedure, and classes that require more specialized handling than the common procedure may build on this method. 
         *
         */
        protected IEnumerator HandleRequest()
        {
            if(WWWRequest == null) 
            {
                SLog.e("WebAccountRequest::HandleRequest - www request is null! This is unexpected, reporting internal failure."); 
                Result = RequestResult.ClientError; 
                yield break; 
            }

            // Yielding the WWW object suspends this coroutine until the transfer finishes,
            // successfully or not.
            yield return WWWRequest;
            
            bool simulateReceiveError = false;
            if(!string.IsNullOrEmpty(WWWRequest.error) || simulateReceiveError) {

                // Full upload with an incomplete download means the server may have applied the
                // request, so the sent version is remembered as potentially existing.
                if(WWWRequest.uploadProgress == 1.0f) 
                {
                    if (WWWRequest.progress < 1.0f || simulateReceiveError) 
                    {
                        // Receive failure: Because the request was completely uploaded yet we did not receive a response, the server
                        // may or may not have processed the request.
                        if (!string.IsNullOrEmpty(NewAccountVersion) && LocalAccount != null)
                        {
                            // We should add the newly created account version to the list of "Potentially Sent Versions"
                            // for local LocalAccount, as the server may or may not have created that version. 
                            LocalAccount.AddPotentiallySentVersion(NewAccountVersion);
                        }
                    }
                }
                
                // Any transport error becomes RequestError, whether or not the version was
                // recorded above.
                Result = RequestResult.RequestError;
                
                yield break;
            }

            // Parsing is expected to fill ResponseObject, Result and ServerError, which the check
            // below and the subclasses read.
            yield return Api.StartCoroutine(ParseResponseObject(Api));
            // On a concurrent change the response carries the server's current account, exposed as
            // ServerAccount while Result stays ServerError.
            if(Result== RequestResult.ServerError && ServerError == ServerErrorCode.ConcurrentChange) {
                ServerAccount = WebAccountCore.Unpack((Dictionary<string, object>)ResponseObject["account"]);
                if(ServerAccount == null) 
                {
                    SLog.e("WebAccountRequet::HandleRequest - could not unpack account from server response " + WWWRequest.text + ".");
                    Result = RequestResult.InvalidResponse;
                    yield break;
                }
                // The unpacked account starts with a copy of itself as last sync state, so it has
                // no pending changes of its own.
                ServerAccount.lastSyncState = new WebAccountCore(ServerAccount);
            }
        }

        /// <summary>
        /// Writes the credential id into the field for its method, replacing any earlier value;
        /// methods outside these four leave the account unchanged.
        /// </summary>
        protected void AddPrivateId(WebAccountCore account, Credential addedCred) 
        {
            switch(addedCred.Method) 
            {
                case AuthMethod.EmailAndPassword:
                    account.email = addedCred.Id;
                    break;
                case AuthMethod.Facebook:
                    account.fbId = addedCred.Id;
                    break;
                case AuthMethod.GameCenter:
                    account.gcId = addedCred.Id;
                    break;
                case AuthMethod.GooglePlayGames:
                    account.gpgId = addedCred.Id;
                    break;
            }
        }

        /// <summary>
        /// Clears the field for the credential's method only when it still holds this id; otherwise
        /// it logs and changes nothing.
        /// </summary>
        protected void RemovePrivateId(WebAccountCore account, Credential removedCred) 
        {
            switch(removedCred.Method) 
            {
                case AuthMethod.EmailAndPassword:
                    if(account.email == removedCred.Id)
                    {
                        account.email = null;
                    }
                    else
                    {
                        SLog.e("WebAccountRequest::RemovePrivateId - account.email '" + account.email + "'!='" + removedCred.Id + "' (removedCred.Id)");
                    }
                    break;
                case AuthMethod.Facebook:
                    if(account.fbId == removedCred.Id)
                    {
                        account.fbId = null;
                    }
                    else
                    {
                        SLog.e("WebAccountRequest::RemovePrivateId - account.fbId '" + account.fbId + "'!='" + removedCred.Id + "' (removedCred.Id)");
                    }
                    break;
                case AuthMethod.GameCenter:
                    if(account.gcId == removedCred.Id)
                    {
                        account.gcId = null;
                    }
                    else
                    {
                        SLog.e("WebAccountRequest::RemovePrivateId - account.gcId '" + account.gcId + "'!='" + removedCred.Id + "' (removedCred.Id)");
                    }
                    break;
                case AuthMethod.GooglePlayGames:
                    if(account.gpgId == removedCred.Id)
                    {
                        account.gpgId = null;
                    }
                    else
                    {
                        SLog.e("WebAccountRequest::RemovePrivateId - account.gpgId '" + account.gpgId + "'!='" + removedCred.Id + "' (removedCred.Id)");
                    }
                    break;
            }
        }

        /// <summary>
        /// Makes syncState the account's sync point, with both sharing newAccountVersion; the
        /// account keeps a reference to syncState, not a copy.
        /// </summary>
        protected void SetLastSync(WebAccountCore account, WebAccountCore syncState, string newAccountVersion)
        {
            // Clearing the snapshot's own last sync state keeps sync points from chaining into
            // older states.
            syncState.lastSyncState = null;
            syncState.CurrentVersion = newAccountVersion;
            
            account.lastSyncState = syncState;
            account.CurrentVersion = newAccountVersion;
        }

        /// <summary>
        /// Returns true after adopting or merging the server state and false when the merge fails;
        /// any exception from the merge methods propagates to the caller.
        /// </summary>
        protected bool HandleServerChanges(WebAccountCore localAccount, WebAccountCore serverAccount) 
        {
            // If nothing changed locally since the last sync, the server account is applied
            // wholesale; with no recorded sync state, a merge is attempted instead.
            if (localAccount.lastSyncState != null && localAccount.lastSyncState.ChangesTo(localAccount) == null)
            {
                // If there are no changes, then we can take the server state wholesale.
                
                localAccount.ApplyServerState(serverAccount);
                SetLastSync(localAccount, serverAccount, serverAccount.CurrentVersion);
            }
            else if (localAccount.CombineServerState(serverAccount))
            {
                // After a successful merge the server account becomes the sync point at the
                // server's current version.
                SetLastSync(localAccount, serverAccount, serverAccount.CurrentVersion);
            }
                
            else
            {
                return false;
            }

            return true;
        }
    }

}
