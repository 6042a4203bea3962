/*
 * Shows the waiting room for a friend game and keeps its player list in step with the current
 * online room. ActivateWindow builds the menu once and then starts a coroutine that checks the
 * room every 0.1 seconds. SetMenu is called again whenever the room appears or disappears, its
 * player count changes, or any row's player id no longer matches the room's list. Each call
 * destroys every row and rebuilds the heading, prizes and rows from scratch. Escape aborts the
 * game and Return asks to start it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;

public class FriendGameWaitingMenuController : MenuController {
	public TextMeshProUGUI headingText;
	public ElriNex.CounterField winnerPrize;
	public ElriNex.CounterField secondPrize;
	public GameObject loadingRow;
	public Button startGameButton;
    public MenuTopsRowController playerRowPrefab;
    public VerticalLayoutGroup rowsContainer;
    
    /// <summary>
    /// Kept in the same order as CurrentRoom.players, so MaintainListRoutine can compare rows to
    /// players by index.
    /// </summary>
    List<MenuTopsRowController> rows = new List<MenuTopsRowController>();
    

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
            Cancel();
        if (Input.GetKeyDown(KeyCode.Return))
            StartGame();
    }
 
    public void StartGame()
    {
        Dir.ogc.StartFriendGame();
    }
    
    public void Cancel()
    {
        Dir.ogc.AbortGame();
    }

    public override void ActivateWindow()
    {
        base.ActivateWindow();
        SetMenu();
        StartCoroutine(MaintainListRoutine());
    }
    
    IEnumerator MaintainListRoutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.1f);
            // The loading row is shown exactly when there is no room, so a mismatch means the room
            // was created or lost since the last rebuild.
            if (loadingRow.activeInHierarchy != (Dir.ogc.CurrentRoom == null)) {
                SetMenu();
                continue;
            }
            
            if (Dir.ogc.CurrentRoom == null)
                continue;
            
            if (Dir.ogc.CurrentRoom.players.Count != rows.Count) {
                SetMenu();
                continue;
            }

            // A player who cannot be found locally matches only the "Unknown" placeholder row, so
            // a change between known and unknown players also triggers a rebuild.
            for(int a =0 ; a < Dir.ogc.CurrentRoom.players.Count; a++) {
                JavelinNetworkPlayer player = JavelinNetworkPlayer.FindPlayer(Dir.ogc.CurrentRoom.players[a]);
                MenuTopsRowController row = rows[a];
                if (player == null)
                {    
                    if(row.Entry.playerId != "Unknown") {
                        SetMenu();
                        // After a rebuild the old rows are gone, so the comparison stops and
                        // resumes on the next tick.
                        break;
                    }
                }
                else
                {                        
                    if(player.info.publicId != row.Entry.playerId) {
                        SetMenu();
                        break;                        
                    }
                }
            }
       }
    }
                            
	void SetMenu()
	{
		if (Dir.ogc.CurrentState == OnlineGameState.CreatingFriendGame)
		{
			headingText.text = OurTools.Translate("Online_Ask your friends to join");
		}
		else
		{
			headingText.text = OurTools.Translate("Online_Waiting for game to start");
		}
		
		winnerPrize.Init(0, Dir.ogc.Prize(GameResult.FIRST));
		secondPrize.Init(0, Dir.ogc.Prize(GameResult.SECOND));
				
		for (int a = 0; a < rows.Count; a++)
			Destroy(rows[a].gameObject);
		rows.Clear();
        // Deactivating the prefab makes every clone start inactive, so only rows activated below
        // become visible.
        playerRowPrefab.gameObject.SetActive(false);
       
        loadingRow.gameObject.SetActive(Dir.ogc.CurrentRoom == null);
		
        for (int a = 0; Dir.ogc.CurrentRoom != null && a < Dir.ogc.CurrentRoom.players.Count; a++)
        {          
            MenuTopsRowController row = Instantiate(playerRowPrefab);
            // Passing false keeps the prefab's local layout values so the layout group can
            // position the row.
            row.transform.SetParent(rowsContainer.transform, false);
            string publicId = Dir.ogc.CurrentRoom.players[a];
            JavelinNetworkPlayer player = JavelinNetworkPlayer.FindPlayer(publicId);
            
            // A row for an unfound player is still added to keep indices aligned with players, but
            // it keeps the inactive state copied from the prefab and gets no rank.
            if (player == null)
            {                                               
                row.Entry = new OurWebScore { playerId = "Unknown", playerName = "Unknown", score = 0, CountryCode = null };
                rows.Add(row);
            }
            else
            {                    
                row.Rank = a;            	
                row.Entry = new OurWebScore { playerId = player.info.publicId, playerName = player.info.publicName, score = player.info.lateBestResult, CountryCode = player.info.countryCode };
                row.gameObject.SetActive(true);
                rows.Add(row);
            }
		}
		
		
		
		// Starting is allowed only while creating the game and with at least two players, for
		// example two players in the room enables it and one does not.
		if (Dir.ogc.CurrentState == OnlineGameState.CreatingFriendGame && Dir.ogc.CurrentRoom != null && Dir.ogc.CurrentRoom.players.Count > 1)
		{
			startGameButton.interactable = true;
		}
		else
		{
			startGameButton.interactable = false;
		}		
    }	
}
