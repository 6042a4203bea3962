using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

using ElriNex;

public class OnlineGameController : GameController
{
    public delegate bool             TurnFinishedHandler(float resultDistance);
    public OnlineGameController.TurnFinishedHandler turnFinishedHandlers;

    public delegate bool GameFinishedHandler(float resultDistance);
    public OnlineGameController.GameFinishedHandler gameFinishedHandlers;

    public ElriNex.WebObjects objectsApiPrefab;

    private bool                        resultsShown;
    private bool                        topsShown;
    private List<ServerWebObject>       servers;
    private float                       serversRefreshTime;

    private int                         _pendingAbuseNotifys;

    private OnlineGameState             _currentState;
    private bool                        _reconnecting;
    private int                         _turnNumber;
    private bool                        serverListMaintenanceStarted;

    public float                        maxThrowWaitTime = 10f;

    public int  PendingAbuseNotifys
    {
        get
        {
            return _pendingAbuseNotifys;
        }
        private set
        {
            _pendingAbuseNotifys = value;
        }
    }

    public NetworkRoom          CurrentRoom { get; private set; }
    public OnlineGameState      CurrentState
    {
        get
        {
            return _currentState;
        }
        private set
        {
            if( _currentState != value )
            {
                #if DEBUG
                Debug.Log( "OnlineGameController::CurrentState - state change " + _currentState + "->" + value + ". [FRAME " + Time.frameCount +"]" );
                #endif
                _currentState = value;
            }
            else
            {
                #if DEBUG
                Debug.LogWarning( "OnlineGameController::CurrentState - state change " + _currentState + "->" + value + " == NO CHANGE. [FRAME " + Time.frameCount +"]" );
                #endif
            }
        }
    }
    public bool                 ForceServerListRefresh { get; private set; }

    public int                  WaitingPlayerCount { get; private set; }

    public int StarterGameBuyIn
    {
        get { return 100; }
    }

    public int ProGameBuyIn
    {
        get { return 1000; }
    }

    public int MasterGameBuyIn
    {
        get { return 10000; }
    }

    public OnlineGameWebObject      TargetFriendGame { get; private set; }

    public AntiXiitInt              BuyIn { get; private set; }
    public AntiXiitInt              RefundableBet { get; private set; }
    /// <summary>
    /// For online games, returns the count of team competitors in game. Otherwise 0.
    /// </summary>
    public int PlayerCount
    {
        get
        {
            if( CurrentState.In(
                    OnlineGameState.CreatingFriendGame,
                    OnlineGameState.JoiningFriendGame
                ) &&
                CurrentRoom != null)
            {
                return CurrentRoom.players.Count;
            }
            else if( CurrentState.In(
                        OnlineGameState.Playing,
                        OnlineGameState.Finished
                    ) &&
                    Dir.ncs != null)
            {
                return Players.Count;
            }

            return 0;
        }
    }
    /// <summary>
    /// For online games, returns the total amount of coins to be shared between competitors. Otherwise 0.
    /// </summary>
    public int TotalBuyIns
    {
        get
        {
            return PlayerCount * BuyIn;
        }
    }
    public int BonusPrize
    {
        get
        {
            if(Players == null)
            {
                return 0;
            }

            return 20 * Players.Count;
        }
    }
    public int Prize(int rank)
    {
        if(rank == 0)
        {
            return (int)(TotalBuyIns * 0.8f) + BonusPrize;
        }
        else if(rank == 1)
        {
            return (int)(TotalBuyIns * 0.2f) + BonusPrize;
        }
        else
        {
            return BonusPrize;
        }
    }

    /// <summary>
    /// Returns false if we don't know anything about any game servers. Server list is being kept updated in the background.
    /// </summary>
    public bool ServersAvailable
    {
        get
        {
            return SelectBestServer() != null;
        }
    }

    public bool Connecting { get; private set; }
    public bool Reconnecting
    {
        get
        {
            return _reconnecting;
        }
        private set
        {
            if(_reconnecting != value)
            {
                #if DEBUG
                Debug.LogWarning("OnlineGameController::Reconnecting - = " + value);
                #endif

                _reconnecting = value;
            }
        }
    }

    public bool GameFinished { get; private set; }

    public void OnServerAbuseNotify()
    {
        ++PendingAbuseNotifys;
    }

    void OnThrowPhaseChanged()
    {
        ThrowPhaseChangeTime = Time.time;
    }

    public float    ThrowPhaseChangeTime { get; private set; }

    public int      GameStartCount { get; private set; } // How many times we have run InitGame

    /// <summary>
    /// Our own account + our remote friends.
    /// Array positions in this list match NetworkCompetitionState.players array.
    /// </summary>
    public List<OurPlayerAccount>    Players { get; private set; }

    /// <summary>
    /// Players who left a published game. Setup phase players are NOT in this.
    /// </summary>
    public List<OurPlayerAccount>    LeftPlayers { get; private set; }

    public override OurPlayerAccount ActivePlayer
    {
        get
        {
            if(CurrentState == OnlineGameState.WaitingMatchedGame)
            {
                return Dir.acco; // In single player online games, player is always active, because he's the only player.
            }

            if(Players == null || Players.Count == 0)
            {
                return null;
            }

            return GetPlayer(TurnNumber % Players.Count);
        }
    }

    public int ActivePlayerNum
    {
        get
        {
            if(CurrentState == OnlineGameState.WaitingMatchedGame)
            {
                return 0; // In single player online games, player is always active, because he's the only player.
            }

            if(Players == null || Players.Count == 0)
            {
                return -1;
            }

            return TurnNumber % Players.Count;
        }
    }

    public override int ThrowsLeft
    {
        get
        {
            if(CurrentState == OnlineGameState.WaitingMatchedGame)
            {
                return UnityEngine.Random.Range(10, 100);
            }
            if(Players == null || Players.Count == 0)
            {
                return 0;
            }
            return (Players.Count * 3) - CompletedTurns;
        }
    }
    public OurPlayerAccount NextPlayer
    {
        get
        {
            if(ThrowsLeft == 0)
            {
                return null; // Game over
            }

            return GetPlayer((TurnNumber + 1) % (Players.Count));
        }
    }
    public OurPlayerAccount PrevPlayer
    {
        get
        {
            if(TurnNumber == 0)
            {
                return null;
            }

            return GetPlayer((TurnNumber - 1) % (Players.Count));
        }
    }
    public override float SessionSuperSkillBonus
    {
        get { return SessionTotalScore * 0.5f; }
    }

    public int CompletedTurns
    {
        get
        {
            return finalResults.Count;
        }
    }

    public override int TurnNumber
    {
        get
        {
            return _turnNumber;
        }
    }

    public override bool IsGameOn { 
        get { 
            if(Dir.gm.CurrentMode == GameMode.Online) {
                if(CurrentState == OnlineGameState.Playing) {
                    return true;
                }
                if(CurrentState == OnlineGameState.WaitingMatchedGame) {
                    return true;
                }
            }

            return false;	
        }
    }

    public override bool IsCompetitorsTurn
    {
        get
        {
            if(Players == null || Players.Count == 0 || ActivePlayer == null)
            {
                return false;
            }

            return ActivePlayer != Dir.acco;
        }
    }

    public override void StartGame()
    {
        if(Dir.gm.IsValidPublicName(Dir.acco.PublicName)) {
            ShowOnlineStartMenu();
        }
        else {
            Dir.mm.ShowProfileMenu();
        }
    }

    void ShowOnlineStartMenu()
    {
        CurrentState = OnlineGameState.Menu;

        if(Dir.lnp != null) {
            Dir.lnp.LeaveServer();
        }

        if(Dir.nm.client != null) {
            Dir.nm.DelayedDisconnect(1.0f); // Send notifications of server leave before disconnecting
        }

        if(Dir.acco.ABPoints > Dir.acco.NotifiedABPoints) {
            Dir.mm.ShowAbuseNotifyMenu();
        }
        else {
            Dir.acco.NotifiedABPoints = Mathf.Min(Dir.acco.NotifiedABPoints, Dir.acco.ABPoints);
            Dir.mm.ShowOnlineStartMenu();
        }
    }

    /// <summary>
    /// Returns true if handling of game flow should be deferred
    /// </summary>
    public override bool HandleFinalScore()
    {
        // Handling score to server and ContinueGameFlow are done in NetResultPending/NetResultSet states of MenuState.OnlineThrowResult menu.

        if( CurrentState == OnlineGameState.WaitingMatchedGame ) {
            StartCoroutine( HandleWaitingScoreRoutine( Dir.rules.FinalScore ) );
        }

        return false;
    }

    public IEnumerator ManageThrowRoutine( int turnNumber )
    {
        bool resultSent = false;

        while(turnNumber == TurnNumber && CurrentState == OnlineGameState.Playing)
        {
            string simulatingPlayer = Dir.ncs == null ? null : Dir.ncs.GetSimulatingPlayer(turnNumber);

            if(Dir.ncs == null) {
                // Game finished
            }
            else if(simulatingPlayer != Dir.acco.PublicId) {
                // This player is around to display every throw/aim
                Dir.ncs.ApplyPlaythingStates( );
            }
            else if(simulatingPlayer == Dir.acco.PublicId && Dir.ncs.turnState.turnNum == TurnNumber) {
                Dir.ncs.SendPlaythingStates( );

                if(Dir.rules.Phase == ThrowPhase.Landed && resultSent == false && Time.realtimeSinceStartup - Dir.rules.PhaseSetRealTime > 1.0f) {
                    resultSent = true;
                    Dir.lnp.SendFinishTurn( turnNumber, Dir.rules.FinalScore );
                }
                else if(Dir.rules.Phase == ThrowPhase.Overstepped && resultSent == false && Time.realtimeSinceStartup - Dir.rules.PhaseSetRealTime > 1.0f) {
                    resultSent = true;
                    Dir.lnp.SendFinishTurn( turnNumber, Dir.rules.FinalScore );
                }
            }

            yield return true;
        }
    }

    public void OnServerSentScore( int turnNum, float score )
    {
        StartCoroutine( HandleServerSentScoreRoutine( turnNum, score ) );
    }

    IEnumerator HandleServerSentScoreRoutine( int turnNum, float score )
    {
        while(TurnNumber < turnNum && CurrentState == OnlineGameState.Playing) {
            yield return true; // Wait something else to finish
        }

        if(TurnNumber != turnNum) {
            SLog.e("OnlineGameController::HandleServerSentScoreRoutine - local turn " + TurnNumber + "!=" + turnNum + " whose score " + score + " we are handling. ABORTING. Galaxies will explode.");
            yield break;
        }

        float waitStart = Time.realtimeSinceStartup;
        while(CurrentState == OnlineGameState.Playing && Dir.rules.Phase != ThrowPhase.Undefined) {
            float waited = Time.realtimeSinceStartup - waitStart;
            if( Dir.rules.Phase == ThrowPhase.Overstepped && Dir.rules.TimeSinceOverstepped > 0.5f) {
                break;
            }
            else if(Dir.rules.Phase == ThrowPhase.Landed && Dir.rules.TimeSinceJavelinLanded > 0.5f) {
                break;
            }
            else if(waited > 2.75f) { // Also wait matching ThrowManager.SwitchControlToNextThrower delay + SimulationFinished.MAX_SIMULATION_TIME + margin for javelin to hopefully always be removed.
                break;
            }
            yield return true; // Wait something else to finish
        }

        if(CurrentState != OnlineGameState.Playing) {
            // Game has been exited
            yield break;
        }

        if(IsCompetitorsTurn == false) {
            SessionTotalScore += score; // Only this player's own throws count. Competitor throws do not count.
        }
        
        finalResults.Add( score );

        Dictionary<string,object> entryData = new Dictionary<string,object>()
        {
            { "cc", ActivePlayer.CountryCode },
            { "throwerId", ActivePlayer.ActiveThrowerId }
        };
        
        OurHighScoreList    list = Dir.hsm.CurrentOnlineTop;
        int                 playerThrowNum = AddThrowScoreToEntryData(score, entryData);

        list.Add( ActivePlayer.PublicId, ActivePlayer.PublicName, list.listName, score, Dir.gm.Now, entryData);

        bool standingsShown = false;

        // Check if we're going to show the game results screen. If so, no need to interrupt content if we're 
        // at the beginning of round at _very_ beginning of the game.
        if( ThrowsLeft > 0 && list.Count >= 2 ) {
            float? bestScore = list.GetScore(0);
            if(bestScore == score) {
                if(Dir.hud.chatInputField.gameObject.activeInHierarchy == false) {
                    if(NextPlayer != Dir.acco) {
                        if(Dir.mm.IsMenuEnabled(Dir.mm.reportAbuseMenu) == false) {
                            Dir.mm.ShowOnlineStandingsMenu(); // Show result menu before the rest of the flow
                            standingsShown = true;
                        }
                    }
                }
            }
        }

        if(!standingsShown) {
            ContinueGameFlow(null);
        }

        if(ThrowsLeft > 0)
        {
            _turnNumber++;
            InitThrow();
        }
    }

    IEnumerator HandleWaitingScoreRoutine( float score )
    {
        if(TurnNumber % 5 == 4 || Dir.hsm.TargetsProgressed) {
            Dir.mm.ShowThrowResultMenu();
        }

        _turnNumber++;
        InitThrow();
        yield break;
    }

    public void OnServerSentWaitingCount( int waitingCount )
    {
        WaitingPlayerCount = waitingCount;
    }

    public void OnServerSentFriendRoomClosed( string organizerId, ServerController.FriendRoomCloseReason reason )
    {
        if(organizerId == Dir.acco.PublicId) {
            // Organizer left, yes, but we already know it
        }
        else if(TargetFriendGame == null || TargetFriendGame.OrganizerId != organizerId) {
            SLog.e("OnlineGameController::OnServerSentFriendRoomClosed - received room close for " + organizerId + " with reason " + reason + " while our target game is " + TargetFriendGame + ". NO-OP.");
            return;
        }

        if(reason == ServerController.FriendRoomCloseReason.GameStarts) {
                // But this is our friend!
        }
        else if(reason == ServerController.FriendRoomCloseReason.OrganizerDropped) {
            Dir.mm.ShowFriendRoomDroppedMenu();
            CurrentState = OnlineGameState.Menu;
            Dir.nm.Disconnect();
        }
        else if(reason == ServerController.FriendRoomCloseReason.OrganizerLeft) {
            Dir.mm.ShowFriendRoomOrganizerLeftMenu();
            CurrentState = OnlineGameState.Menu;
            Dir.nm.Disconnect();
        }
        else {
            SLog.e("OnlineGameController::OnServerSentFriendRoomClosed - no proper handling for reason " + reason + "!!!");
        }
    }

    public override void ContinueGameFlow(MenuController menu)
    {
        if(ThrowsLeft <= 0) {

            GameFinished = true;
            CurrentState = OnlineGameState.Finished;

            if(ServersAvailable == false) {
                ForceServerListRefresh = true;
            }

            if(Dir.achm.HasNewAchievements && !IsCompetitorsTurn) {
                Dir.mm.ShowAchievementsMenu();
            }
            else if(Dir.gm.ShouldAskRating()) {
                Dir.mm.ShowAskRatingMenu();
            }
            else if(resultsShown && (bool)menu == Dir.mm.IsMenuEnabled(Dir.mm.reportAbuseMenu)) {
                Dir.mm.ShowOnlineGameFinishedMenu();
            }
            else if(!resultsShown) {
                Dir.mm.ShowOnlineGameFinishedMenu();
                resultsShown = true;
            }
            else if(!topsShown) {
                Dir.mm.ShowTopsMenu(TopsMenuController.Mode.WeeklyWorldEarners);
                topsShown = true;

                if(Dir.lnp != null) {
                    // Finally relax. Ongame routine won't leave server after this, so we leave now. User will not be able to view top lists.
                    Dir.lnp.LeaveServer();
                }
            }
            else {
                if(Dir.gm.ShouldShowInterstitial() && Dir.adm.InterstitialAvailable) {
                    Dir.adm.ShowInterstitial();
                }

                ShowOnlineStartMenu();
            }
        }
        else if (!Dir.mm.IsMenuEnabled(Dir.mm.reportAbuseMenu)) {
            Dir.mm.DisableMenus();
        }
    }

    public bool RequiresConnection( OnlineGameState state )
    {
        if(	state == OnlineGameState.CreatingFriendGame || 
            state == OnlineGameState.JoiningFriendGame ||
            state == OnlineGameState.WaitingMatchedGame ||
            state == OnlineGameState.Playing) {
            return true;
        }
        else if(state == OnlineGameState.Finished && !topsShown) {
            return true;
        }
        return false;
    }

    // Use this for initialization
    void Start()
    {
        StartCoroutine(MaintainServerListRoutine());
    }

    public void RegisterCallbacks() {
        NetworkCompetitionState.NetworkCompetitionCreatedCallbacks    += OnNetworkCompetitionCreated;
        NetworkRoom.RoomCreatedCallbacks                               += OnRoomCreated;
        JavelinNetworkPlayer.PlayerCreatedCallbacks                    += OnNetworkPlayerCreated;
        Dir.nm.ClientConnectHandlers                                   += OnConnect;
        Dir.nm.ClientDisconnectHandlers                                += OnDisconnect;
        Dir.rules.RunStartCallbacks                                    += OnRunStarted;
        Dir.rules.AimStartCallbacks                                    += OnAimStarted;
        Dir.rules.ThrownCallbacks                                      += OnThrown;
        Dir.rules.OversteppedCallbacks                                 += OnOverstepped;
        Dir.gm.RageAchievedCallbacks                                   += OnLocalRage;
        Dir.gm.BunnyAchievedCallbacks                                  += OnLocalBunny;
        Dir.gm.ZenAchievedCallbacks                                    += OnLocalZen;
    }

    void OnRoomCreated( NetworkRoom room )
    {
        #if DEBUG
        Debug.Log( "OnRoomCreated - called! CurrentState: " + CurrentState );
        #endif

        CurrentRoom = room;

        if(CurrentState == OnlineGameState.CreatingFriendGame) {
            StartCoroutine(MaintainGameInfoRoutine());
        }
    }

    void OnNetworkPlayerCreated( JavelinNetworkPlayer np )
    {
        #if DEBUG
        Debug.Log( "OnNetworkPlayerCreated - called! NetworkPlayer array size: " + NetworkPlayer.array.Count );
        #endif

        if(np.info.publicId == Dir.acco.PublicId) {
            // Local player created
            return;
        }

        if(Players != null) {
            OurPlayerAccount peer = Players.Find( x => x.PublicId == np.info.publicId );
            
            if(peer != null) {
                if(peer == Dir.acco) {
                    // Server can send this for us as well - we already know more information about us than the server knows
                }
                else {
                    SetPlayerInfo( peer, np );
                }
            }
        }
        
        np.InfoChangedCallbacks += OnPlayerInfoChanged;

    }

    void OnPlayerInfoChanged( JavelinNetworkPlayer np )
    {
        if(np.info.publicId == Dir.acco.PublicId) {
            // Local player info changed
            return;
        }

        if(Players != null) {
            OurPlayerAccount peer = Players.Find( x => x.PublicId == np.info.publicId );
            
            if(peer != null) {
                if(peer == Dir.acco) {
                    // Server can send this for us as well - we already know more information about us than the server knows
                }
                else {
                    SetPlayerInfo( peer, np );
                }
            }

            for(int i=0; i<Dir.hsm.CurrentOnlineTop.Count; ++i)	{
                OurWebScore score = (OurWebScore)Dir.hsm.CurrentOnlineTop.GetEntry(i);

                if(score.playerId != np.info.publicId) {
                    continue;
                }

                score.playerName = np.info.publicName;
                score.PubDataSet( "throwerId", np.info.activeThrowerId );
                score.PubDataSet( "cc",        np.info.countryCode );
            }
        }
    }

    public void EnterWaitState( int buyIn, bool debitBuyIn ) 
    {
        BuyIn = buyIn;

        if( debitBuyIn ) {
            Dir.acco.Coins = Dir.acco.SafeCoins - buyIn;
            RefundableBet = buyIn;
        }
        else {
            RefundableBet = 0;
        }

        CurrentState = OnlineGameState.WaitingMatchedGame;
        WaitingPlayerCount = 0;
        Dir.gm.SetThrow(false);
        Dir.mm.ShowConnectingMenu();

        StartCoroutine(ConnectRoutine());
    }

    public void CreateFriendGame( int buyIn, bool debitBuyIn )
    {
        BuyIn = buyIn;
        CurrentState = OnlineGameState.CreatingFriendGame;

        if( debitBuyIn ) {
            Dir.acco.Coins = Dir.acco.SafeCoins - buyIn;
            RefundableBet = buyIn;
        }
        else {
            RefundableBet = 0;
        }

        Dir.mm.ShowConnectingMenu();
        
        StartCoroutine(ConnectRoutine());
    }

    public void JoinFriendGame( OnlineGameWebObject game, bool debitBuyIn ) {
        
        TargetFriendGame = game;
        BuyIn = game.BuyIn;

        if( debitBuyIn ) {
            Dir.acco.Coins = Dir.acco.SafeCoins - game.BuyIn;
            RefundableBet = game.BuyIn;
        }
        else {
            RefundableBet = 0;
        }

        CurrentState = OnlineGameState.JoiningFriendGame;

        Dir.mm.ShowConnectingMenu();

        StartCoroutine(ConnectRoutine());
    }

    public void StartFriendGame() {
        if(CurrentState != OnlineGameState.CreatingFriendGame) {
            SLog.e("OnlineGameController::StartFriendGame - called in state " + CurrentState + ". No-op.");
        }

        int buyIn = 0;

        if(BuyIn == null) {
            SLog.e("OnlineGameController::StartFriendGame - starting friend game while BuyIn is null!");
        }
        else {
            buyIn = BuyIn.ReadUnsafe();
        }

        Dir.lnp.StartFriendGame(buyIn);
    }

    public void SetPlayerLeft( int playerIndex )
    {
        if(Players == null) {
            SLog.e("OnlineGameController::SetPlayerLeft - trying to set player " + playerIndex + " left while Players is null");
            return;
        }
        else if(playerIndex < 0 || playerIndex >= Players.Count) {
            SLog.e("OnlineGameController::SetPlayerLeft - trying to set player " + playerIndex + " left while we have " + Players.Count + " players");
            return;
        }

        if(LeftPlayers == null) {
            LeftPlayers = new List<OurPlayerAccount>();
        }

        LeftPlayers.Add(Players[playerIndex]);
    }

    public void OnLoginRejected( PlayerInitResult result )
    {
        #if DEBUG
        Debug.Log( "OnLoginRejected - reason: " + result );
        #endif

        Dir.mm.ShowLoginRejectedMenu();
    }

    void OnNetworkCompetitionCreated( NetworkCompetitionState ncs )
    {
        int playerCount = 0;

        if(ncs != null && ncs.players != null) {
            playerCount = ncs.players.Count;
        }

        GameAnalyticsSDK.GameAnalytics.NewDesignEvent("OnlineGame:Start:" + CurrentState, playerCount);

        StartCoroutine(NetworkCompetitionHandlerRoutine(ncs));
    }

    IEnumerator NetworkCompetitionHandlerRoutine( NetworkCompetitionState ncs )
    {
        #if DEBUG
        Debug.Log("OnlineGameController::OnNetworkCompetitionCreated -  players array size " + ncs.players.Count + " currentState: " + CurrentState);
        #endif

        Dir.ncs = ncs;
        Dir.hsm.CurrentOnlineTop.Clear();
        SessionTotalScore = 0.0f;

        if(CurrentState == OnlineGameState.WaitingMatchedGame) {
            float waitStartTime = Time.realtimeSinceStartup;

            while(Dir.rules.Phase.In(ThrowPhase.Running, ThrowPhase.Aiming) && Time.realtimeSinceStartup - waitStartTime < 4.0f) {
                yield return true;
            }
            if(Dir.rules.Phase.In(ThrowPhase.Thrown, ThrowPhase.Overstepped)) {
                yield return new WaitForSeconds(0.5f);
            }
            #if DEBUG
            if(Dir.rules.Phase != ThrowPhase.Undefined) {
                Debug.LogError("Still not in None phase, in fact can't even wait this long: " + Dir.rules.Phase);
            }
            #endif
        }

        if(Dir.lev.levelId != ncs.levelId) {
            Dir.gm.SetLevel(ncs.levelId);
        }

        List<OurPlayerAccount>  oldPlayers = Players;
        Players = new List<OurPlayerAccount>();

        foreach(string playerId in Dir.ncs.players) {
            if(playerId == Dir.acco.PublicId) {
                // Local player
                Players.Add(Dir.acco);
            }
            else {
                OurPlayerAccount peer = Dir.am.GetNewPlayer();
                peer.PublicName     = "Unknown " + (Dir.ncs.players.IndexOf(playerId) + 1);
                peer.PublicId       = playerId;

                JavelinNetworkPlayer np = JavelinNetworkPlayer.FindPlayer(playerId);
                
                if(np == null) {
                    if(oldPlayers != null && oldPlayers.Find( x => x.PublicId == playerId ) != null) {
                        #if DEBUG
                        Debug.LogError("OnlineGameController::OnNetworkCompetitionCreated - " + playerId + " / " + peer.PublicName + " just jumped INTO a competition faster than the network player object... STILL USING PREVIOUS COMPETITION'S LAST RESULT OF SAME PLAYER!");
                        #endif
                        peer = oldPlayers.Find( x => x.PublicId == playerId );
                    }
                    else {
                        #if DEBUG
                        Debug.LogError("OnlineGameController::OnNetworkCompetitionCreated - " + playerId + " / " + peer.PublicName + " just jumped INTO a competition faster than the network player object was created and was NO PREVIOUS COMPETITION data of same player!");
                        #endif
                    }
                }
                else {
                    SetPlayerInfo( peer, np );
                }

                Players.Add(peer);
            }
        }

        SetThrowResults(Dir.ncs.throwResults);

        if(TurnNumber != Dir.ncs.turnState.turnNum)
        {
            SLog.e("OnlineGameController::NetworkCompetitionHandlerRoutine - our TurnNumber " + TurnNumber + " does not match turn number of NetworkCompetitionState " + Dir.ncs + " after setting throw results!");
        }

        if(ThrowsLeft <= 0)
        {
            ContinueGameFlow(null);	
            yield break;
        }
        else
        {
            CurrentState = OnlineGameState.Playing;
            InitGame();
        }
    }

    public void InitGame()
    {
        if(CurrentState == OnlineGameState.WaitingMatchedGame) {
            // Make sure playerlist is up-to-date. We might have had multiple games going on in same scene and in that case the
            // old games' players remain 
            List<OurPlayerAccount>  players = new List<OurPlayerAccount>();
            players.Add(Dir.acco); // Just us
            Players = players;
            _turnNumber = 0;
        }

        InitThrow();

        if(CurrentState != OnlineGameState.WaitingMatchedGame && Dir.ncs.turnState.simulatingPlayer == Dir.acco.PublicId && Dir.ncs.turnState.throwPhase != ThrowPhase.Undefined) {
            Dir.ncs.ApplyLatestPlaythingStates(); // We are running this game as race AND the last known phase for our throw isn't NONE. We must be stuck waiting for a re-roll - show current state
        }

        if(CurrentState == OnlineGameState.WaitingMatchedGame) {
            Dir.mm.DisableMenus();
        }
        else if(Reconnecting) {
            Dir.mm.DisableMenus();
        }
        else {
            resultsShown = false;
            topsShown = false;
            GameFinished = false;
            Dir.mm.ShowOnlineGameStartsMenu();
            Dir.am.OnAccountUpdated(Dir.acco);
        }

        Reconnecting = false;
    }

    void SetPlayerInfo( OurPlayerAccount peer, JavelinNetworkPlayer np )
    {
        if(peer == Dir.acco) {
            SLog.e("OnlineGameController::SetPlayerInfo - called on local acco " + Dir.acco + ". NOT DOING ANYTHING!");
            return;
        }

        #if DEBUG
        Debug.Log("OnlineGameController::SetPlayerInfo - " + np + " Site of throwerId: " + np.info.activeThrowerId.Length + ", equipment: " + np.info.enabledEquipment.Length);
        #endif

        peer.PublicName         = np.info.publicName;
        peer.CountryCode        = np.info.countryCode;

        peer.SetSuperSkillBonus( Dir.gm.Now, np.info.superSkill, true);
        peer.LateBestOnlineResult = np.info.lateBestResult;			

        // Specify at least one thrower for default case
        if(peer.OwnedThrowers == null || !peer.OwnedThrowers.ContainsKey(np.info.activeThrowerId)) {
            peer.AddOwnedThrower(Dir.gm.GetThrower(np.info.activeThrowerId));
        }

        peer.ActiveThrowerId = np.info.activeThrowerId;

        string[] enabledEquipment = Strings.Split( np.info.enabledEquipment, new string[] { "," });
        
        foreach(string eqId in enabledEquipment) {
            JavelinEquipment eq = Dir.gm.GetEquipment(eqId);
            if(eq == null) {
                SLog.e("OnlineGameController::OnNetworkCompetitionCreated - peer '" + np + "' has unknown equipmentId '" + eqId + "' in list: " + np.info.enabledEquipment + ".");
                continue;
            }

            peer.AddOwnedEquipment(eq);

            if(eq.equipmentType != EquipmentType.Consumable) {
                peer.EnableNonConsumable(eq);
            }
        }
    }

    public OurPlayerAccount GetPlayer( int index )
    {
        if(Players == null || Players.Count == 0) {
            return null;
        }

        if( index < 0 || index > Players.Count-1) {
            return null;
        }

        return Players[index];
    }

    public bool IsLeftPlayer( OurPlayerAccount player ) {
        if(LeftPlayers == null) {
            return false;
        }

        return LeftPlayers.Contains(player);
    }

    void OnRunStarted( )
    {
        if(Dir.gm.CurrentMode != GameMode.Online) {
            return;
        }
        if(CurrentState == OnlineGameState.WaitingMatchedGame) {
            return;
        }
        if(Dir.ncs == null) {
            // GC has destroyed it, menu system doesn't know being online is over - delegate is fired on the last frame of javelin simulation.
            return;
        }
        if(Dir.ncs.turnState.simulatingPlayer == Dir.acco.PublicId) {
            Dir.lnp.SendStartRun( TurnNumber, Dir.rules.ElapsedThrowSimulationTime, Dir.javelin.Angle );	
        }
    }

    void OnAimStarted( )
    {
        if(Dir.gm.CurrentMode != GameMode.Online) {
            return;
        }
        if(CurrentState == OnlineGameState.WaitingMatchedGame) {
            return;
        }
        if(Dir.ncs == null) {
            // GC has destroyed it, menu system doesn't know being online is over - delegate is fired on the last frame of javelin simulation.
            return;
        }
        if(Dir.ncs.turnState.simulatingPlayer == Dir.acco.PublicId) {
            Dir.lnp.SendStartAim( TurnNumber, Dir.rules.ElapsedThrowSimulationTime );	
        }
    }	

    void OnThrown( )
    {
        if(Dir.gm.CurrentMode != GameMode.Online) {
            return;
        }
        if(CurrentState == OnlineGameState.WaitingMatchedGame) {
            return;
        }
        if(Dir.ncs == null) {
            // GC has destroyed it, menu system doesn't know being online is over - delegate is fired on the last frame of javelin simulation.
            return;
        }
        if(Dir.ncs.turnState.simulatingPlayer == Dir.acco.PublicId) {
            Dir.lnp.SendThrown( TurnNumber, Dir.rules.ElapsedThrowSimulationTime, Dir.thrower.Position, Dir.javelin.Position, Dir.javelin.ThrowVelocity, Dir.javelin.ThrowAimError );	
        }
    }	

    void OnOverstepped( )
    {
        if(Dir.gm.CurrentMode != GameMode.Online) {
            return;
        }
        if(CurrentState == OnlineGameState.WaitingMatchedGame) {
            return;
        }
        if(Dir.ncs == null) {
            // GC has destroyed it, menu system doesn't know being online is over - delegate is fired on the last frame of javelin simulation.
            return;
        }
        if(Dir.ncs.turnState.simulatingPlayer == Dir.acco.PublicId) {
            Dir.lnp.SendOverstepped( TurnNumber, Dir.rules.ElapsedThrowSimulationTime );
        }
    }

    public void OnLocalSpecialThrow(ThrowType throwType) {

        if(Dir.gm.CurrentMode != GameMode.Online) {
            return;
        }
        if(CurrentState == OnlineGameState.WaitingMatchedGame) {
            return;
        }
        if(Dir.ncs == null) {
            // GC has destroyed it, menu system doesn't know being online is over - delegate is fired on the last frame of javelin simulation.
            return;
        }
        if(Dir.ncs.turnState.simulatingPlayer == Dir.acco.PublicId) {
            Dir.lnp.SendSpecialThrow( TurnNumber, throwType );
        }
    }

    public void OnLocalRage()
    {
        OnLocalSpecialThrow(ThrowType.Rage);
    }

    public void OnLocalBunny()
    {
        OnLocalSpecialThrow(ThrowType.Bunny);
    }

    public void OnLocalZen()
    {
        OnLocalSpecialThrow(ThrowType.Zen);
    }

    public void OnNetworkPlayerInitialized( )
    {
        #if DEBUG
        Debug.Log("OnlineGameController::OnNetworkPlayerInitialized - currentState: " + CurrentState);
        #endif

        if(CurrentState == OnlineGameState.WaitingMatchedGame) {
            Dir.lnp.StartWaiting( BuyIn );

            Dir.mm.DisableMenus();

            if(Reconnecting == false) {
                InitGame();
            }
            else {
                Reconnecting = false;
                #if DEBUG
                Debug.LogWarning("OnlineGameController::OnNetworkPlayerInitialized - Reconnecting = false");
                #endif
            }
        }
        else if(CurrentState == OnlineGameState.CreatingFriendGame) {
            Dir.lnp.CreateFriendGame( BuyIn );
            Dir.mm.ShowFriendGameWaitingMenu();
        }
        else if(CurrentState == OnlineGameState.JoiningFriendGame) {
            Dir.lnp.JoinFriendGame(TargetFriendGame.OrganizerId);
            Dir.mm.ShowFriendGameWaitingMenu();
        }
    }

    int AddThrowScoreToEntryData( float score, Dictionary<string, object> entryData )
    {
        OurHighScoreList    list = Dir.hsm.CurrentOnlineTop;
        WebScore    prevBestScore = list.GetBestEntry( ActivePlayer.PublicId );
        int         throwNum = 1;
        
        // If player has previous entry in this game, copy score for other throws as well
        if(prevBestScore != null && prevBestScore.pubData != null) {
            if(prevBestScore.pubData.ContainsKey("s_t1")) {
                entryData["s_t1"] = prevBestScore.pubData["s_t1"];
                throwNum++;
            }
            if(prevBestScore.pubData.ContainsKey("s_t2")) {
                entryData["s_t2"] = prevBestScore.pubData["s_t2"];
                throwNum++;
            }
            if(prevBestScore.pubData.ContainsKey("s_t3")) {
                SLog.e("OnlineGameController::AddThrowScoreToEntryData - ERROR: throw3 score already exists.");		
            }
        }

        string thisThrowId = "s_t" + throwNum;

        // Add score for this throw
        entryData[thisThrowId] = score;

        // If we have previous entry for current player copy score for this throw also to previous data
        if(prevBestScore != null) {
            prevBestScore.pubData = entryData;
        }

        return throwNum;
    }

    List<float> finalResults = new List<float>();

    public void SetThrowResults(SyncListThrowResults throwResults)
    {
        #if DEBUG
        Debug.Log("OnlineGameController::SetThrowResults - throwResults count: " + throwResults.Count + ", Players count: " + Players.Count);
        #endif

        finalResults.Clear();
        Dir.hsm.CurrentOnlineTop.Clear();
        _turnNumber = 0;

        foreach(ThrowResultState result in throwResults) {
            if(result.playerNum >= Players.Count)
            {
                SLog.e("OnlineGameController::SetThrowResults - FATAL: result for player " + result.playerNum + " whereas we have only " + Players.Count + " players! Skipping, galaxies WILL explode!");
                continue;
            }
            
            finalResults.Add(result.result);

            Dictionary<string,object>   entryData = new Dictionary<string,object>()
            {
                { "cc", ActivePlayer.CountryCode },
                { "throwerId", ActivePlayer.ActiveThrowerId }
            };
            
            OurHighScoreList            list = Dir.hsm.CurrentOnlineTop;
            int throwNum =              AddThrowScoreToEntryData(result.result, entryData);

            list.Add( ActivePlayer.PublicId, ActivePlayer.PublicName, list.listName, result.result, null, entryData);

            if(ThrowsLeft > 0)
            {
                _turnNumber++;
            }
        }
    }

    public void InitThrow()
    {
        if(ActivePlayer == null) {
            return;
        }

        if(CurrentState == OnlineGameState.WaitingMatchedGame) {
            Dir.gm.SetThrow(false);
        }
        else {
            Dir.gm.SetThrow(false);

            StartCoroutine( ManageThrowRoutine(TurnNumber) );
        }
    }

    void EndGame()
    {
        _turnNumber = -1;
    }

    void OnDestroy()
    {
        // No real need to do anything here, but let's leave em here to be sure if something new comes up.
    }

    public override void AbortGame()
    {
        if(CurrentState.In(OnlineGameState.JoiningFriendGame, OnlineGameState.WaitingMatchedGame, OnlineGameState.CreatingFriendGame)) {
            if(RefundableBet.ReadUnsafe() != 0) {
                if(RefundableBet.Hacked()) {
                    Dir.acco.AddXiit("Hacked refundable bet in online gaming state " + CurrentState + ".");
                }
                else {
                    Dir.acco.Coins = Dir.acco.SafeCoins + RefundableBet.ReadUnsafe();
                }
            }
        }

        if(ServersAvailable == false) {
            ForceServerListRefresh = true;
        }

        ShowOnlineStartMenu();
        Reconnecting = false;
    }

    /// <summary>
    /// Bail out of current vs. human or friends game. This is not going to post
    /// results or award the winner.
    /// </summary>
    public void EndOnlinePlaying()
    {
        if(Dir.nm.client != null) {
            CurrentState = OnlineGameState.None;
            Dir.nm.Disconnect();
        }

        Dir.gm.ShowStartMenu();
    }

    IEnumerator MaintainServerListRoutine()
    {
        string  routineId = Strings.RandomAlphaNum(3);

        #if DEBUG
        Debug.LogWarning("OnlineGameController::MaintainServerListRoutine - Routine " + routineId +" started. [FRAME " + Time.frameCount + "]");
        #endif

        if(serverListMaintenanceStarted == true) {
            #if DEBUG
            Debug.LogError("OnlineGameController::MaintainServerListRoutine - Routine " + routineId +" was started again. [FRAME " + Time.frameCount + "]");
            #endif
            yield break;
        }
        serverListMaintenanceStarted = true;

        while(!Dir.gm.ObsoleteClient) {
            while( Dir.acco.ActiveSession == null ||
                    (serversRefreshTime != 0 && Time.realtimeSinceStartup - serversRefreshTime < 30.0f) ||
                    Dir.gm.CurrentMode != GameMode.Online ||
                    CurrentState.In(OnlineGameState.Playing, OnlineGameState.WaitingMatchedGame, OnlineGameState.JoiningFriendGame)
            )
            {
                if(ForceServerListRefresh && Dir.acco.ActiveSession != null)
                {
                    ForceServerListRefresh = false;
                    break;
                }

                yield return new WaitForSeconds(0.5f);
            }

            WebObjectFilter filter = new WebObjectFilter();
            filter.objectTypes = new List<string>();
            filter.objectTypes.Add(ServerWebObject.ObjectType);
            WebObjectFetchRequest serverFetch = WebObjects.Instance.FetchObjects(filter, Dir.acco.ActiveSession);

            while (serverFetch.Result == WebApiRequest.RequestResult.Undetermined) {
                yield return new WaitForSeconds(0.1f);
            }

            if (serverFetch.Result != WebApiRequest.RequestResult.Ok) {
                SLog.e("OnlineGameController::MaintainServerListRoutine - result: " + serverFetch.Result + ", server error: " + serverFetch.ServerError + ", request error: " + serverFetch.RequestErrorMessage + ". Sleeping 60 sec.");
                yield return new WaitForSeconds(60);
                continue;
            }

            servers = new List<ServerWebObject>();

            if (serverFetch.Objects != null) {
                foreach (WebObject obj in serverFetch.Objects) {
                    servers.Add(new ServerWebObject(obj));
                }
            }

            serversRefreshTime = Time.realtimeSinceStartup;
        }
    }

    public ServerWebObject SelectBestServer()
    {
        if(servers == null) {
            return null;
        }

        ServerWebObject   best = null;

        foreach(ServerWebObject s in servers) {
            if(!s.AcceptingConnections || (s.ActiveConnections >= s.MaxConnections)) {
                continue; // Skip servers which can't accept this client
            }

            if(!Dir.gm.IsVersionCompatible(s.GameVersion)) {
                continue; // App version of client does not match server's minimum version 
            }

            if(Dir.gm.IsDebug && !Dir.gm.forceOnlineProduction) {
                if(!s.DevServer) {
                    continue;
                }
            }
            else if(s.DevServer) {
                continue;
            }

            if( best == null ) {
                best = s;
            }
            else if(s.ActiveConnections < best.ActiveConnections) {
                best = s;
            }
            else if( s.ActiveConnections == best.ActiveConnections && 
                     s.ServerUpdateTime != null && best.ServerUpdateTime != null &&
                     s.ServerUpdateTime.Value > best.ServerUpdateTime.Value ) {
                best = s;   // If two servers have same active connections, prefer the one which has reported in latest
            }
        }

        return best;
    }

    IEnumerator ConnectRoutine()
    {
        Connecting = true;

        #if DEBUG
        Debug.Log("OnlineGameController::ConnectRoutine - Looking for a gameserver CurrentState: " + CurrentState);
        #endif

        if(CurrentState == OnlineGameState.JoiningFriendGame)
        {
            Dir.nm.networkAddress   = TargetFriendGame.NetAddress;
            Dir.nm.networkPort      = TargetFriendGame.Port;
        }
        else
        {
            ServerWebObject selectedServer = SelectBestServer();

            while (selectedServer == null && Dir.gm.CurrentMode == GameMode.Online) {
                yield return new WaitForSeconds(1.0f);
                selectedServer = SelectBestServer();

                #if DEBUG
                Debug.Log("OnlineGameController::ConnectRoutine - Still looking for a gameserver. Current mode: " + Dir.gm.CurrentMode);
                #endif
            }

            if (Dir.gm.CurrentMode != GameMode.Online) {
                #if DEBUG
                Debug.Log("OnlineGameController::ConnectRoutine - Online mode exited while looking for a gameserver.");
                #endif

                CurrentState = OnlineGameState.None;
                yield break;
            }

            // Have to request same server only once, so that they don't get overloaded if there is restart
            servers.Remove(selectedServer);

            #if DEBUG
            Debug.Log("OnlineGameController::ConnectRoutine - Connecting to " + selectedServer);
            #endif

            Dir.nm.networkAddress   = selectedServer.NetAddress;
            Dir.nm.networkPort      = selectedServer.Port;
        }

        Dir.nm.StartClient();
    }

    public void OnConnect( NetworkConnection conn ) 
    {
        #if DEBUG
        Debug.Log("OnlineGameController::OnConnect - Client connected");
        #endif

        Connecting = false;
    }

    public void OnDisconnect( NetworkConnection conn )
    {
        #if DEBUG
        Debug.Log("OnlineGameController::OnDisconnect - Local client disconnected. CurrentState: " + CurrentState + "["+Time.frameCount+"]");
        #endif

        // A failed reconnection attempt is a disconnect too: one reconnection loop runs at a time.
        if(RequiresConnection(CurrentState) && !Reconnecting) {
            Reconnecting = true;
            Dir.mm.ShowReconnectingMenu();
            StartCoroutine( ReconnectRoutine() );
        }
    }

    IEnumerator ReconnectRoutine()
    {
        #if DEBUG
        SLog.Log("OnlineGameController::ReconnectRoutine - Started reconnection loop.");
        #endif

        while(Dir.gm.CurrentMode == GameMode.Online && RequiresConnection(CurrentState) && Reconnecting) {
            while(Dir.nm.client != null && Dir.nm.client.isConnected && Reconnecting) {
                yield return new WaitForSeconds(0.1f);
            }

            if(!Reconnecting || Dir.gm.CurrentMode != GameMode.Online) {
                continue;
            }

            Dir.nm.Disconnect();

            yield return new WaitForSeconds(0.5f);

            if(!Reconnecting || Dir.gm.CurrentMode != GameMode.Online) {
                continue;
            }

            Dir.nm.StartClient();

            // Give 20 seconds for client to reconnect
            yield return new WaitForSeconds(20.0f);
        }

        #if DEBUG
        SLog.Log("OnlineGameController::ReconnectRoutine - Finished reconnection loop.");
        #endif
    }

    IEnumerator MaintainGameInfoRoutine()
    {
        OnlineGameWebObject gameInfo            = new OnlineGameWebObject();
        bool                recordCreated       = false;
        float               lastRecordUpdateTime= 0.0f;

        while(CurrentState == OnlineGameState.CreatingFriendGame) {
            while( Dir.acco.ActiveSession == null ||
                    (lastRecordUpdateTime != 0 && Time.realtimeSinceStartup - lastRecordUpdateTime < 60.0f &&
                    CurrentState == OnlineGameState.CreatingFriendGame) ) {
                yield return new WaitForSeconds(1.0f);
            }

            if(CurrentState != OnlineGameState.CreatingFriendGame) {
                break;
            }

            gameInfo.OrganizerId        = Dir.acco.PublicId;
            gameInfo.OrganizerName      = Dir.acco.PublicName;
            gameInfo.OrganizerCountry   = Dir.acco.CountryCode;
            gameInfo.NetAddress         = Dir.nm.networkAddress;
            gameInfo.Port               = Dir.nm.networkPort;
            gameInfo.BuyIn              = BuyIn;
            gameInfo.ValidTo            = DateTime.Now.AddMinutes(2);

            WebObjectRequest requestInfo = null;

            if(!recordCreated) {
                requestInfo = WebObjects.Instance.CreateObject(gameInfo, Dir.acco.ActiveSession);
            }
            else {
                requestInfo = WebObjects.Instance.UpdateObject(gameInfo, Dir.acco.ActiveSession);
            }

            while (requestInfo.Result == WebApiRequest.RequestResult.Undetermined) {
                yield return new WaitForSeconds(0.1f);
            }

            if (requestInfo.Result == WebApiRequest.RequestResult.Ok) {
                if(!recordCreated) {
                    recordCreated = true;
                }
                lastRecordUpdateTime = Time.realtimeSinceStartup;
                yield return new WaitForSeconds(1.0f);
            }
            else if (requestInfo.Result == WebApiRequest.RequestResult.RequestError) {
                // Hold off pinging on errors caused by client
                yield return new WaitForSeconds(30);
            }
            else if(requestInfo.Result == WebApiRequest.RequestResult.ServerError && requestInfo.ServerError == WebApiRequest.ServerErrorCode.TargetNotFound) {
                // Server probably restarted, record was lost
                recordCreated = false;
                gameInfo.PublicId = null;
                yield return new WaitForSeconds(1.0f);
            }
            else {
                SLog.e("OnlineGameController::MaintainGameInfoRoutine - request result " + requestInfo.Result + ", server error " + requestInfo.ServerError + ". Sleeping a bit and retrying.");
                yield return new WaitForSeconds(60);
            }
        }

        if(!recordCreated) {
            #if DEBUG
            SLog.Log("OnlineGameController::MaintainGameInfoRoutine - CurrentState has changed to " + CurrentState + " and no record was created. Nothing to clean here.");
            #endif
            yield break;
        }

        while(recordCreated) {
            while( Dir.acco.ActiveSession == null ) {
                yield return new WaitForSeconds(1.0f);
            }

            gameInfo.ValidTo = DateTime.Now.AddSeconds(3);
            WebObjectRequest requestInfo = WebObjects.Instance.UpdateObject(gameInfo, Dir.acco.ActiveSession);

            while (requestInfo.Result == WebApiRequest.RequestResult.Undetermined) {
                yield return new WaitForSeconds(0.1f);
            }

            if (requestInfo.Result == WebApiRequest.RequestResult.Ok) {
                #if DEBUG
                SLog.Log("OnlineGameController::MaintainGameInfoRoutine - first friend left the room, the room has been closed.");
                #endif
                yield break;
            }
            else if (requestInfo.Result == WebApiRequest.RequestResult.RequestError) {
                // Hold off pinging on errors caused by client
                yield return new WaitForSeconds(10f);
            }
            else if(requestInfo.Result == WebApiRequest.RequestResult.ServerError && requestInfo.ServerError == WebApiRequest.ServerErrorCode.TargetNotFound) {
                // This is good, first friend joined us and game object has been destroyed.
                yield break;
            }
            else {
                SLog.e("OnlineGameController::MaintainGameInfoRoutine - request result " + requestInfo.Result + ", server error " + requestInfo.ServerError + ". Sleeping a bit and retrying.");
                yield return new WaitForSeconds(60);
            }
        }
    }

    public override string ToString()
    {
        return "[OnlineGameController" + (Players == null ? "" : " Players=" + Players.Count) + " TurnNumber=" + TurnNumber + "]";
    }
}
