/*
 * Holds at most one manager each for Facebook, Google Play Games and Game Center. Each Enable call
 * creates its manager on first use, registers its callbacks, forwards account updates to
 * Dir.am.OnAccountUpdated, keeps it across scene loads and then logs the player in. Each Disable
 * call logs out a manager that exists. When the player holds that service's id, it also queues the
 * credential for removal and syncs the account to the server. SendSocialAchievements forwards only
 * to managers logged in as the same user as the account.
 */
using UnityEngine;
using System;
using ElriNex;


public class SocialManager : Singleton<SocialManager>
{
    public FacebookManager facebookManagerPrefab;
    public GPGManager gpgManagerPrefab;
    public GCManager gcManagerPrefab;


    /// <summary>
    /// Null until the matching Enable call, then reused, so callbacks are registered only once.
    /// </summary>
    FacebookManager fbm;
    GPGManager gpgm;
    GCManager gcm;


    public void EnableFB(OurPlayerAccount player)
    {
        if (fbm == null)
        {
            fbm = Instantiate(facebookManagerPrefab);
            fbm.RegisterCallbacks();
            // The subscription sits inside the creation block so a repeated Enable does not add
            // the handler twice.
            fbm.AccountUpdatedCallbacks += Dir.am.OnAccountUpdated;
            DontDestroyOnLoad(fbm);
        }

        // Login runs on every Enable call, even when the manager already existed.
        fbm.Login(player, false);
    }


    public void DisableFB(OurPlayerAccount player)
    {
        if (fbm != null) fbm.Logout();

        if (!String.IsNullOrEmpty(player.fbId))
        {
            // The credential is built from the current fbId with a null second argument. The
            // Facebook friend list is then cleared and the changes are synced.
            player.AddRemoveqCredential(new FBCredential(player.fbId,null));
            player.FBFriends = null;
            Dir.am.SyncUpdatesToServer(player);
        }
    }


    public void EnableGC(OurPlayerAccount player)
    {
        if (gcm == null)
        {
            gcm = Instantiate(gcManagerPrefab);
            gcm.RegisterCallbacks();
            gcm.AccountUpdatedCallbacks += Dir.am.OnAccountUpdated;
            DontDestroyOnLoad(gcm);
        }

        gcm.Login(player, false);
    }


    public void DisableGC(OurPlayerAccount player)
    {
        if (gcm != null) gcm.Logout();

        // Unlike DisableFB, an empty gcId is logged as an error.
        if (!String.IsNullOrEmpty(player.gcId))
        {
            player.AddRemoveqCredential(new GCCredential(player.gcId, null));
            player.GCFriends = null;
            Dir.am.SyncUpdatesToServer(player);
        }
		else SLog.e("ClientController::DisableGC - called while player's " + player + " gcId is null.");
    }




    public void EnableGPG(OurPlayerAccount player)
    {
        if (gpgm == null)
        {
            gpgm = Instantiate(gpgManagerPrefab);
            gpgm.RegisterCallbacks();
            gpgm.AccountUpdatedCallbacks += Dir.am.OnAccountUpdated;
            DontDestroyOnLoad(gpgm);
        }

        gpgm.Login(player, false);
    }


    public void DisableGPG(OurPlayerAccount player)
    {
        if (gpgm != null) gpgm.Logout();

        if (!String.IsNullOrEmpty(player.gpgId))
        {
            // Unlike the other two services, no friend list is cleared here.
            player.AddRemoveqCredential(new GPGCredential(player.gpgId, null));
            Dir.am.SyncUpdatesToServer(player);
        }
		else SLog.e("ClientController::DisableGPG - called while local player's " + player + " gpgId is null!");
    }



    public void SendSocialAchievements(OurPlayerAccount acco)
    {
        // An account with Xiits set sends to neither service.
        if (acco.Xiits) return;

		// The manager must exist and be logged in, and its UserId must match the account's id.
		// This keeps achievements from going to a different signed-in user.
		if (gpgm != null && gpgm.LoginStatus == LoginStatus.LoggedIn && acco.gpgId == gpgm.UserId)
            gpgm.SendSocialAchievements(acco);

        if (gcm != null && gcm.LoginStatus == LoginStatus.LoggedIn && acco.gcId == gcm.UserId)
            gcm.SendSocialAchievements(acco);
    }

}
