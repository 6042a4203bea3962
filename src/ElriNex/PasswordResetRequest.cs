/*
 * Asks the server to send a password reset e-mail for an address, and needs no account or session.
 * The constructor stores the address and starts MakeRequest. MakeRequest rejects an invalid
 * address or a bad configuration as ClientError, posts the spassreset form signed with SHA-1 of
 * the app key and the address, and starts HandleRequest. HandleRequest reports the base handler's
 * outcome through the callback.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace ElriNex {

  public class PasswordResetRequest : WebAccountRequest {

    public PasswordResetRequest(string email, WebAccounts.AccountRequestCallback callback, object localObjref) {
      this.Email = email;
      this.Callback = callback;
      this.LocalObjref = localObjref;

      Api.StartCoroutine (MakeRequest ());
    }
      
    public string Email {get; private set;}
  
    protected override IEnumerator MakeRequest() {
      ResetRequest (false);

      if (!Strings.IsValidEmail (Email)) {
        SLog.e ("PasswordResetRequest::MakeRequest - provided email "+Email+" is not valid e-mail address.");
        Result = RequestResult.ClientError;
        InvokeCallback ();
        yield break;
      }
        
      if (!Api.CheckConfiguration ()) {
        Result = RequestResult.ClientError;
        InvokeCallback ();
        yield break;
      }

      // Build request URL
      string url = this.Api.ServerEndPoint + "?gid=" + Api.appId + "&ver=" + Api.appVersion + "&action=spassreset";
      WWWForm form = new WWWForm ();
      form.AddField ("id", Email);
      if (!string.IsNullOrEmpty (Api.osInfo)) {
        form.AddField ("os", Api.osInfo);
      }
      // The checksum covers only the address: sha1(appKey + ":" + email).
      string sha1 = Crypt.sha1 (Api.appKey+":"+Email); 
      form.AddField ("cs", sha1);
      this.WWWRequest = new WWW (url, form);
      Api.StartCoroutine (HandleRequest ());
    }

    private IEnumerator HandleRequest() {
      yield return base.HandleRequest ();

      // Any non-Ok result reaches the callback unchanged.
      if (Result != RequestResult.Ok) {
        InvokeCallback ();
        yield break;
      }

      // done
      this.Result = RequestResult.Ok;
      this.InvokeCallback();
    }
  }
}
