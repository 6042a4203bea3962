/*
 * Lists online games organized by friends and lets the player join one, either directly or after a
 * reward video. ActivateWindow subscribes to the ad manager's video callbacks and DeactivateWindow
 * removes them, so the handlers run only while the menu is active. A coroutine fetches OnlineGame
 * objects from the web service, keeps only those whose organizer is a friend, and rebuilds the
 * rows through SetMenu. ShowAd remembers the chosen game in SelectedGame so that OnVideoFinished
 * can join it once the video completes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using ElriNex;

public class JoinFriendGameMenuController : MenuController {
	public TextMeshProUGUI headingText;
	public TextMeshProUGUI messageText;
	public Animator refreshingAnimator;
	
    public MenuOnlineGameRowController gameRowPrefab;
    public VerticalLayoutGroup rowsContainer;
    
	/// <summary>
	/// Stays null until the first successful fetch, which SetMenu treats the same as an empty list.
	/// </summary>
	List<OnlineGameWebObject> games;
	
	public OnlineGameWebObject SelectedGame { get; private set; }
    public bool AdStarted { get; private set; }
        
    List<GameObject> rows = new List<GameObject>();

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            Cancel();
    }
    
    public void Cancel()
    {
        Dir.mm.ShowOnlineStartMenu();
    }

    
   	public override void ActivateWindow()
	{
		Dir.adm.VideoShownHandlers += OnVideoFinished;
		Dir.adm.VideoShowFailedHandlers += OnVideoFailed;

		base.ActivateWindow();
		StartCoroutine(MaintainGameListRoutine());
		// Before the first fetch completes, games is null, so this shows the no-friend-games
		// explanation.
		SetMenu();
	}
	
	public override void DeactivateWindow()
	{
		Dir.adm.VideoShownHandlers -= OnVideoFinished;
		Dir.adm.VideoShowFailedHandlers -= OnVideoFailed;		
		base.DeactivateWindow();
	}	

	IEnumerator MaintainGameListRoutine()
	{
		// Zero means no successful fetch yet, so the first fetch starts as soon as a session
		// exists.
		float lastRefreshTime = 0;
		while (true)
		{
			// Wait until a session is available and the refresh interval has passed.
			while (Dir.acco.ActiveSession == null || (lastRefreshTime != 0 && Time.realtimeSinceStartup - lastRefreshTime < 30 && !Dir.mm.IsMenuEnabled(Dir.mm.joinFriendGameMenu)) ||
				(lastRefreshTime != 0 && Time.realtimeSinceStartup - lastRefreshTime < 10 && Dir.mm.IsMenuEnabled(Dir.mm.joinFriendGameMenu)))
			{
				refreshingAnimator.speed = 0;
				yield return new WaitForSeconds(1f);
			}
            
            refreshingAnimator.speed = 1;
			WebObjectFilter onlineGameFilter = new WebObjectFilter { objectTypes = new List<string> { "OnlineGame" } };
			WebObjectFetchRequest req = WebObjects.Instance.FetchObjects(new List<WebObjectFilter> { onlineGameFilter }, Dir.acco.ActiveSession, null, null);
            while (req.Result == ElriNex.WebApiRequest.RequestResult.Undetermined)
                yield return new WaitForSeconds(0.1f);
               
			// Only a successful fetch replaces the list and resets the timer, so after an error
			// the old list stays on screen.
			if (req.Result == ElriNex.WebApiRequest.RequestResult.Ok)
			{
				games = new List<OnlineGameWebObject>();
                if (req.Objects != null) { 
                    foreach (WebObject obj in req.Objects)
                    {
                        OnlineGameWebObject ogwo = new OnlineGameWebObject(obj);
                        // Filter out non-friends games.
                        if (Dir.acco.IsFriend(ogwo.OrganizerId))
                        {
                            games.Add(ogwo);
                        }
                    }
                }
				lastRefreshTime = Time.realtimeSinceStartup;
				SetMenu();
				refreshingAnimator.speed = 0;
			}
			else if (req.Result == ElriNex.WebApiRequest.RequestResult.RequestError)
			{
				refreshingAnimator.speed = 0;				
				yield return new WaitForSeconds(10f);
			}
			else
			{
				refreshingAnimator.speed = 0;				
				yield return new WaitForSeconds(60f);
			}
		}
	}
	
	void SetMenu()
	{
		// Destroy all current rows.
		for (int a = 0; a < rows.Count; a++)
			Destroy(rows[a]);
		rows.Clear();
		
		if (games == null || games.Count == 0) { 
            messageText.text = OurTools.Translate("Online_No friend games explanation");
        } else { 
            messageText.text = OurTools.Translate("Online_Join or create game");            
        }

        // Clones of an inactive prefab start inactive and are shown one by one as their entry is
        // set.
        gameRowPrefab.gameObject.SetActive(false);
        for (int a = 0; games != null && a < games.Count; a++) { 
            MenuOnlineGameRowController row = Instantiate(gameRowPrefab);
            row.transform.SetParent(rowsContainer.transform, false);            
            row.Entry = games[a];
            row.gameObject.SetActive(true);
            rows.Add(row.gameObject);
		}
	}
	
	public void JoinGame(OnlineGameWebObject game)
	{
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("JoinFriendGame:Join:" + game.BuyIn);
		// Joins directly and passes true, whereas the ad path passes false.
		Dir.ogc.JoinFriendGame(game, true);
	}
	
	public void ShowAd(OnlineGameWebObject targetGame)
	{
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("JoinFriendGame:ShowAd");
		SelectedGame = targetGame;
		Dir.adm.ShowRewardVideo();
	}

	private void OnVideoFinished()
	{
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("JoinFriendGame:AdWatched");
		// SelectedGame was set by ShowAd before the video was requested.
		Dir.ogc.JoinFriendGame(SelectedGame, false);
	}
	
	private void OnVideoFailed()
	{
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("JoinFriendGame:AdFailed");
		// The selected game is left unchanged and nothing is joined.
		SLog.e("StartingFriendGameMenuController::OnVideoFailed - showing video failed, no free delivery.");
	}
	
	public void CreateGame()
	{
		GameAnalyticsSDK.GameAnalytics.NewDesignEvent("JoinFriendGame:CreateGame");
		Dir.mm.ShowStartFriendGameMenu();
	}
}
