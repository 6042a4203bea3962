/*
 * Lets the player create a friend game at one of three buy-in levels, or get a starter game by
 * watching a reward video. Ad result handlers are subscribed while the window is active and
 * removed on deactivation. A finished video creates a starter-level game, passing false where the
 * paid buttons pass true. Update handles the Escape shortcut and keeps the ad button's enabled
 * state current.
 */
using UnityEngine;
using ElriNex;
using UnityEngine.UI;


using GameAnalyticsSDK;

/***********************************************
*FILE NAME: StartFriendGameMenuController.cs
*
*FILE PATH: Assets/_Scripts/UI/StartFriendGameMenuController.cs
*
*DESCRIPTION: Handles the behaviors for the Start Friend Game Window.
************************************************/
public class StartFriendGameMenuController : MenuController 
{
	//************************ INSPECTOR VARIABLES *************************\\
	[SerializeField]
	public Button adButton;

	//****************************** VARIABLES ******************************\\
	private bool adStarted;

	//******************************* DELEGATES *****************************\\

  	public override void ActivateWindow()
	{
		// Added on every activation and removed in DeactivateWindow, so the handlers fire only
		// while this window is open and are not added twice.
		Dir.adm.VideoShownHandlers += OnVideoFinished;
		Dir.adm.VideoShowFailedHandlers += OnVideoFailed;

		base.ActivateWindow();
	}

	public override void DeactivateWindow()
	{
		Dir.adm.VideoShownHandlers -= OnVideoFinished;
		Dir.adm.VideoShowFailedHandlers -= OnVideoFailed;
		base.DeactivateWindow();
	}

	private void OnVideoFinished()
	{
		GameAnalytics.NewDesignEvent("StartFriendGame:AdWatched");
		Dir.ogc.CreateFriendGame(Dir.ogc.StarterGameBuyIn, false);
	}

	private void OnVideoFailed()
	{
		SLog.e("StartingFriendGameMenuController::OnVideoFailed - showing video failed, no free delivery.");
	}
	
	//***************************** MONOBEHAVIORS *****************************\\
  	void Update()
	{
		// Skips input and button updates while the window is opening or closing.
		if (currentOperation != WindowController.WindowOperation.none)
		{
			return;
		}
  		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Cancel();
		}
		// The button should be enabled only when a video is available and none has been started.
		// For example, adStarted true with interactable true meets the condition and the button is
		// disabled. It is rewritten only when its state is stale or no video is available.
		if (adButton.interactable == adStarted || !Dir.adm.RewardVideoAvailable) {
			adButton.interactable = !(adStarted || !Dir.adm.RewardVideoAvailable);
		}
	}

	//************************ BUTTON EVENT PASS THROUGHS *************************\\
  	public void StarterGame()
	{
		// A balance equal to the buy-in is enough; otherwise the buy menu opens with the required
		// amount. ProGame and MastersGame follow the same pattern.
		if (Dir.acco.SafeCoins >= Dir.ogc.StarterGameBuyIn)
		{
			GameAnalytics.NewDesignEvent("StartFriendGame:Create:Starter");
			Dir.ogc.CreateFriendGame(Dir.ogc.StarterGameBuyIn, true);
		}
		else
		{
			Dir.mm.ShowBuyMenuFG(Dir.ogc.StarterGameBuyIn);
		}
	}

	public void ProGame()
	{
		if (Dir.acco.SafeCoins >= Dir.ogc.ProGameBuyIn)
		{
			GameAnalytics.NewDesignEvent("StartFriendGame:Create:Pro");
			Dir.ogc.CreateFriendGame(Dir.ogc.ProGameBuyIn, true);
		}
		else
		{
			Dir.mm.ShowBuyMenuFG(Dir.ogc.ProGameBuyIn);
		}
	}

	public void MastersGame()
	{
		if (Dir.acco.SafeCoins >= Dir.ogc.MasterGameBuyIn)
		{
			GameAnalytics.NewDesignEvent("StartFriendGame:Create:Masters");
			Dir.ogc.CreateFriendGame(Dir.ogc.MasterGameBuyIn, true);
		}
		else
		{
			Dir.mm.ShowBuyMenuFG(Dir.ogc.MasterGameBuyIn);
		}
	}

	public void Cancel()
	{
		Dir.mm.ShowJoinFriendGameMenu();
	}

	public void WatchAd() 
	{
		GameAnalytics.NewDesignEvent("StartFriendGameMenu:WatchAd");
		Dir.adm.ShowRewardVideo();
		// Marks the ad as started so Update greys out the button and it cannot be pressed again.
		adStarted = true;
	}
}
