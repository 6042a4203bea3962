using System;
using UnityEngine;
using UnityEngine.Networking;
using ElriNex;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class ServerController : Singleton<ServerController> {

	public enum FriendRoomCloseReason {
		GameStarts = 0,
		OrganizerDropped,
		OrganizerLeft,
	}

	private string networkAddress;
	private bool devServer;

	//	Game model stuff
	public NetworkCompetitionState competitionPrefab;
	
	//	room model stuff
	public NetworkRoom roomPrefab;
	
	//	Server settings
	public int maxConnections = 500;
	/// <summary>
	/// This is in seconds per turn. The first turn gets 10 s more, and Thrown turns get this much
	/// again before they are forced to finish.
	/// </summary>
	public float maxThrowWaitTime = 16.5f;

	//	Match making settings
	//	minPoolSize = 7 gives us on average 2 players who are immediately waiting
	private int minPoolSize = 3;         //  Require at least minPoolSize players for starting a match
	/// <summary>
	/// The wait limits below are compared against seconds since srvWaitStartTime.
	/// </summary>
	private int goodPoolSize = 14;       //  Wait for goodPoolSize players (or longer)
	private int minMatchSize = 3;        //  Don't make matches with less players than minMatchSize, even with minPoolSize
	private int maxMatchSize = 7;        //  Make matches with up to x players
	private int okWaitTime = 20;         //  Max count of "waiting times" during which the goodPoolSize is considered
	private int longWaitTime = 40;       //  Count of "waiting times" after which minPoolSize is enough
	
	//	player management info/state
	//	maps player public ids to JNP objects
	private Dictionary<string, JavelinNetworkPlayer> pidToPlayer = new Dictionary<string, JavelinNetworkPlayer>();
	private Dictionary<int, JavelinNetworkPlayer> connToPlayer = new Dictionary<int, JavelinNetworkPlayer>();
	/// <summary>
	/// This holds the realtimeSinceStartup of each drop, keyed by public id. Entries are removed on
	/// reconnect or when the competition closes.
	/// </summary>
	private Dictionary<string, float> dropTimes = new Dictionary<string, float>();
	
	private int networkPort = 25100;
	
	private Dictionary<NetworkConnection, float> initializingConnections = new Dictionary<NetworkConnection, float>();
	
	//	Map from buy in value to list of player IDs wishing to participate in that kind of group game
	//	contains only those people who are waiting, so not the ones already in a competition
	public Dictionary<int, List<string>> groupGamePlayers = new Dictionary<int, List<string>>();
	
	private List<NetworkCompetitionState> competitions = new List<NetworkCompetitionState>();
	//	Maps organizer ID to a room object, the room is in the list of active competitions of this server
	private Dictionary<string, NetworkRoom> friendRooms = new Dictionary<string, NetworkRoom>();
	
	/// <summary>
	/// This includes connections that are still initializing and not yet registered as players.
	/// </summary>
	public int ActiveConnections {
		get { 
			return pidToPlayer.Count + initializingConnections.Count;
		} 
	}

	public int ActivePlayers {
		get {
			return pidToPlayer.Count;
		}
	}

	public JavelinNetworkPlayer GetActivePlayer(string playerId) {
		if (pidToPlayer.ContainsKey(playerId)) {
			return pidToPlayer[playerId];
		}
		return null;
	}

	private void ReadIntParam(string paramName, ref int target) {
		string inp = Dir.gm.ReadStartupParamValue(paramName);
		int val;
		// Any unparsable value ends the application.
		if (!Int32.TryParse(inp, out val)) {
			SLog.e("ServerController::ReadIntParam - could not parse int from parameter '" + paramName + "' value '" + inp + "'. Quitting application.");
			Dir.gm.QuitApplication();
		}
		target = val;
	}
	
	private void Start() {
		Application.targetFrameRate = 30;
		NetworkRoom.RoomCreatedCallbacks = OnRoomCreated;

		if (!Dir.save.LoadServerConf()) {
			Dir.acco = Dir.am.GetNewPlayer();
			Dir.acco.PublicName = "Server " + Guid.NewGuid().ToString();
		}

		// The server cannot run without a network address, so a missing one ends the application.
		if (Dir.gm.HasStartupParam("netaddress")) {
			networkAddress = Dir.gm.ReadStartupParamValue("netaddress");
			Dir.nm.networkAddress = networkAddress;
		} else {
			SLog.e("ServerController::Start - netaddress parameter not given. Quitting.");
			Dir.gm.QuitApplication();
		}
		
		if (Dir.gm.HasStartupParam("netport")) {
			ReadIntParam("netport", ref networkPort);
		}

		if (Dir.gm.HasStartupParam("minpoolsize")) {
			ReadIntParam("minpoolsize", ref minPoolSize);
		}

		if (Dir.gm.HasStartupParam("goodpoolsize")) {
			ReadIntParam("goodpoolsize", ref goodPoolSize);
		}
		
		if (Dir.gm.HasStartupParam("minmatchsize")) {
			ReadIntParam("minmatchsize", ref minMatchSize);
		}

		if (Dir.gm.HasStartupParam("maxmatchsize")) {
			ReadIntParam("maxmatchsize", ref maxMatchSize);
		}
		
		if (Dir.gm.HasStartupParam("maxconnections")) {
			ReadIntParam("maxconnections", ref maxConnections);
		}

		if (Dir.gm.HasStartupParam("okwaittime")) {
			ReadIntParam("okwaittime", ref okWaitTime);
		}

		if (Dir.gm.HasStartupParam("longwaittime")) {
			ReadIntParam("longwaittime", ref longWaitTime);
		}

		if (Dir.gm.HasStartupParam("devel")) {
			devServer = true;
		}

		// Port and connection limits must be set before StartServer.
		Dir.nm.networkPort = networkPort;
		Dir.nm.maxConnections = maxConnections;
		
		Network.maxConnections = maxConnections;
		Dir.nm.StartServer();
	}

	private void OnRoomCreated (NetworkRoom room) {
		room.RebuildObservers();
	}

	/// <summary>
	/// Adds the player to the currently known players of this server.
	/// </summary>
	/// <param name="player">The player object</param>
	/// <param name="isReconnecting">Do we expect that or better not?</param>
	public PlayerInitResult AddPlayer(JavelinNetworkPlayer player, string gameVersion, bool isReconnecting) {
		if (String.IsNullOrEmpty(player.info.publicId)) {
			SLog.e("ServerController::AddPlayer - tried to add player whose publicId is null or empty, name: '" + player.info.publicName + "'. IGNORED.");
			return PlayerInitResult.InvalidPlayerInfo;
		}
		if (!Dir.gm.IsVersionCompatible(gameVersion)) {
			return PlayerInitResult.IncompatibleVersion;
		}
		// A reconnect with the same public id replaces the old connection. The old one is removed
		// first so connToPlayer holds no stale entry for this id. Without the reconnect flag, a
		// second login with a present id is rejected.
		if (pidToPlayer.ContainsKey(player.info.publicId)) {
			if (isReconnecting) {
				JavelinNetworkPlayer otherPlayer = pidToPlayer[player.info.publicId];
				SLog.e("ServerController::AddPlayer - player '" + player.info.publicId + "' reconnects while old connection "
					+ otherPlayer.connectionToClient + " is still present. Removing player for old connection.");
				RemovePlayerForConnection(otherPlayer.connectionToClient);
			} else {
				SLog.e("ServerController::AddPlayer - player '" + player.info.publicId + "' already present!");
				return PlayerInitResult.RejectDuplicateLogin;
			}
		}
		pidToPlayer[player.info.publicId] = player;
		connToPlayer[player.connectionToClient.connectionId] = player;
		// Clearing the drop time stops the 5 second turn grace from scoring this player zero after
		// he is back.
		dropTimes.Remove(player.info.publicId);
		for (int i = 0; i < competitions.Count; i++) {
			NetworkCompetitionState comp = competitions[i];
			if (comp == null) {
				continue;
			}
			if (comp.players.Contains(player.info.publicId)) {
				if (isReconnecting) {
					int playerNum = comp.players.IndexOf(player.info.publicId);
					player.srvCompetition = comp;
					// The javelin is resolved again because the reconnecting player object is new.
					// The slot index matches his position in comp.players.
					comp.srvJavelins[playerNum] = ResolveJavelin(player);
					//	When this happens the player reconnects. If this is the currently throwing player he yet may have
					//	a chance to throw this round, so we reinitialize him as simulating player and the time to continue
					//	throwing will be calculated by the start of his throwing. If there is currently no simulating player 
					//	in the game and we have not much chance of getting one (because the player is aiming or throwing, so
					//	his machine cannot report to server in that epoch), we raze the active player, too.
					if (player.info.publicId == comp.TurnActivePlayer
					    && (comp.turnState.throwPhase == ThrowPhase.Undefined || comp.turnState.throwPhase == ThrowPhase.Running)) {
						TurnState newState = new TurnState(comp.turnState);
						//	If the throwPhase is not set yet we give this player another chance to throw (if time limit
						//	is not exceeded). If the player is already Running an Javelin will be attached when the time is exceeded.
						newState.simulatingPlayer = player.info.publicId;
						comp.NetworkturnState = newState;
					} else if (String.IsNullOrEmpty(comp.turnState.simulatingPlayer) &&
					           comp.turnState.throwPhase != ThrowPhase.Running &&
					           comp.turnState.throwPhase != ThrowPhase.Undefined &&
					           comp.turnState.throwPhase != ThrowPhase.Aiming) {
						TurnState newState = new TurnState(comp.turnState);
						newState.simulatingPlayer = player.info.publicId;
						comp.NetworkturnState = newState;
					}
					RefreshVisibility(player.srvCompetition);
					
					ConsoleMessage consoleMsgReconnected = new ConsoleMessage {
						msgType = ConsoleMessageType.Reconnected,
						serverTime = Time.realtimeSinceStartup,
						sender = "server",
						message = player.info.publicName
					};
					comp.consoleMessages.Add(consoleMsgReconnected);
					// Only the first competition containing this id is rejoined. Any later matches
					// in the list are not looked at.
					return PlayerInitResult.GameContinues;
				}
				else {
					//	When this happens the player joins a new competition (e.g. group game or -- should never happen -- duel game)
					//	later. In this competition he is dead, but created his own competition simultaneously with another player's machine
					int index = comp.players.IndexOf(player.info.publicId);
					if (index >= 0) {
						// The slot is renamed rather than removed, so turn order, throwResults
						// indices and srvJavelins stay aligned. InitNextTurn and ManageTurn then
						// score this slot zero automatically.
						comp.players[index] = "LEFT:" + player.info.publicId;
					}
				}
			}
		}
		return PlayerInitResult.Ok;
	}

	/// <summary>
	/// Tries to close the competition given, logging any error messages
	/// </summary>
	/// <param name="comp">The (hopefully) known competition</param>
	private void CloseCompetition(NetworkCompetitionState comp) {
		if (comp == null) {
			SLog.e("ServerController::CloseCompetition - ATTEMPTED TO CLOSE NULL COMPETITION!! NO-OP.");
			return;
		}
		
		// Drop times of this competition's players are cleared so stale entries do not outlive it.
		for (int i = 0; i < comp.players.Count; i++) {
			dropTimes.Remove(comp.players[i]);
		}
		competitions.Remove(comp);
		NetworkServer.Destroy(comp.gameObject);
	}

	/// <summary>
	/// Tries to close the given friend's game, logging any error messages
	/// </summary>
	/// <param name="organizerId">The ID of the organizer whose game we close</param>
	/// <param name="reason">The particular reason why we close the game</param>
	private void CloseFriendRoom(string organizerId, FriendRoomCloseReason reason) {
		if (!friendRooms.ContainsKey(organizerId)) {
			SLog.e("ServerController::CloseFriendRoom - " + organizerId + " does not have a room!");
			return;
		}
		NetworkRoom room = friendRooms[organizerId];
		// Players are notified before the room is removed and destroyed. Offline ids in the room
		// are skipped.
		for (int i = 0; i < room.players.Count; i++) {
			JavelinNetworkPlayer player = pidToPlayer.ContainsKey(room.players[i]) ? pidToPlayer[room.players[i]] : null;
			if (player != null) {
				player.ServerNotifyFriendRoomClose(organizerId, reason);
			}
		}
		friendRooms.Remove(organizerId);
		NetworkServer.Destroy(room.gameObject);
	}

	/// <summary>
	/// A routine that waits for a given time for one of the dropped players to reconnect. If
	/// the time is exceeded and no one in the competition is back, we delete the competition.
	/// (If there are still some players in the competition that have not timed out, we keep the
	/// competition for a until every player is removed or back again.)
	/// </summary>
	/// <param name="comp">The competition that has to be closed if no player reconnects in time.</param>
	private IEnumerator CloseDroppedCompetition(NetworkCompetitionState comp) {
		// The routine polls every 0.33 s for up to 60 s. Any player of the competition coming back
		// online cancels the close. "LEFT:" entries never match a known player id.
		float closingStartTime = Time.realtimeSinceStartup;
		float waitTime = 60f;
		while (Time.realtimeSinceStartup - closingStartTime < waitTime) {
			for (int i = 0; i < comp.players.Count; i++) {
				string pid = comp.players[i];
				if (pidToPlayer.ContainsKey(pid)) {
					yield break;
				}
			}
			yield return new WaitForSeconds(0.33f);
		}
		CloseCompetition(comp);
	}
	
	/// <summary>
	/// A routine that waits for a given time for the dropped organizer to reconnect. If
	/// the time is exceeded we delete the room.
	/// </summary>
	/// <param name="organizerId">The ID of the organizer.</param>
	private IEnumerator CloseDroppedFriendRoom(string organizerId) {
		// The 60 s wait is cancelled only by the organizer reconnecting. Other players in the room
		// do not keep it open.
		if (!friendRooms.ContainsKey(organizerId)) {
			SLog.e("ServerController::CloseDroppedFriendRoom - " + organizerId + " does not have a room!");
			yield break;
		}
		
		NetworkRoom room = friendRooms[organizerId];
		float closingStartTime = Time.realtimeSinceStartup;
		float waitTime = 60f;
		while (Time.realtimeSinceStartup - closingStartTime < waitTime) {
			if (pidToPlayer.ContainsKey(organizerId)) {
				yield break;
			}
			yield return new WaitForSeconds(0.33f);
		}
		CloseFriendRoom(organizerId, FriendRoomCloseReason.OrganizerDropped);
	}
	
	/// <summary>
	/// Handles the request of a player who wants to leave the current friend game he's in
	/// </summary>
	/// <param name="player">The requesting player.</param>
	public void HandleLeaveRequest(JavelinNetworkPlayer player) {
		NetworkCompetitionState comp = player.srvCompetition;
		RemovePlayerFromWaitingLists(player.info.publicId);
		if (comp != null) {
			int index = comp.players.IndexOf(player.info.publicId);
			if (index >= 0) {
				// The player is marked "LEFT:" instead of being removed, so index-based turn order
				// and srvJavelins stay aligned for the remaining players.
				comp.players[index] = "LEFT:" + player.info.publicId;
			} else {
				SLog.e("ServerController::HandleLeaveRequest - player " + player + " was in " + comp
					 + " but not in the players list!");
			}
			if (CountPlayers(comp) == 0) {
				CloseCompetition(comp);
			} else {
				ConsoleMessage consoleMsgLeave = new ConsoleMessage {
					msgType = ConsoleMessageType.LeaveCompetition,
					serverTime = Time.realtimeSinceStartup,
					sender = "server",
					message = player.info.publicName
				};
				comp.consoleMessages.Add(consoleMsgLeave);
				RefreshVisibility(comp);
			}
			player.srvCompetition = null;
		}
		//	If this player is a friend game organizer, tell all waiting players that the game closes now
		if (friendRooms.ContainsKey(player.info.publicId)) {
			CloseFriendRoom(player.info.publicId, FriendRoomCloseReason.OrganizerLeft);
		}
	}
	
	/// <summary>
	/// Handles the request of a player to setup a friendgame server, also known as "TurnierServer" :)
	/// </summary>
	/// <param name="player">The new organizer of a game.</param>
	/// <param name="buyIn">The buy in for this game.</param>
	public void CreateFriendRoom(JavelinNetworkPlayer player, int buyIn) {
		NetworkRoom room = Instantiate(roomPrefab, Vector3.zero, Quaternion.identity);
		room.srvRoomId = player.info.publicId;
		room.Config = new Dictionary<string, object>{{ "buyIn", buyIn }};
		friendRooms[player.info.publicId] = room;
		room.players.Add(player.info.publicId);
		NetworkServer.Spawn(room.gameObject);

		StartCoroutine(ManageFriendRoom(player.info.publicId));
	}

	/// <summary>
	/// Adds a player to a specified friend game and remembers that, so that we can put the players observers together
	/// </summary>
	/// <param name="player">The player who wants to join.</param>
	/// <param name="organizerId">The public id of the organizer of that friend game.</param>
	public void AddPlayerToFriendGame(JavelinNetworkPlayer player, string organizerId) {
		if (!friendRooms.ContainsKey(organizerId)) {
			SLog.e("ServerController::AddPlayerToFriendGame - player " + player + " tries to join game of "
				+ organizerId + ", but that game is not present.");
			return;
		}
		NetworkRoom room = friendRooms[organizerId];
		room.players.Add(player.info.publicId);
		room.RebuildObservers();
	}

	/// <summary>
	/// This counts slots whose player is online now.
	/// </summary>
	public int CountActivePlayers(NetworkCompetitionState comp) {
		int numActive = 0;
		for (int i = 0; i < comp.players.Count; i++) {
			if (pidToPlayer.ContainsKey(comp.players[i])) {
				numActive++;
			}
		}
		return numActive;
	}
	
	/// <summary>
	/// This counts slots not marked "LEFT:", whether or not the player is online.
	/// </summary>
	public int CountPlayers(NetworkCompetitionState comp) {
		int count = 0;
		for (int i = 0; i < comp.players.Count; i++) {
			if (!comp.players[i].StartsWith("LEFT:")) {
				count++;
			}
		}
		return count;
	}
	
	/// <summary>
	/// The player is forgotten at once, but his competition slot is kept. Only competition members
	/// get a drop time, which drives the 5 second turn grace and reconnection.
	/// </summary>
	public void RemovePlayerForConnection(NetworkConnection connection) {
		int connectionId = connection.connectionId;
		if (!connToPlayer.ContainsKey(connectionId)) {
			//	not an active player, no need to react
			return;
		}

		JavelinNetworkPlayer player = connToPlayer[connectionId];
		NetworkCompetitionState comp = player.srvCompetition;
		string friendRoomId = player.srvWaitingFriendGame;
		pidToPlayer.Remove(player.info.publicId);
		connToPlayer.Remove(connectionId);
		RemovePlayerFromWaitingLists(player.info.publicId);
		
		if (friendRoomId == null && comp == null) {
			// player not in any match
			return;
		}
		
		ConsoleMessage consoleMsgDropped = new ConsoleMessage {
			msgType = ConsoleMessageType.Dropped,
			serverTime = Time.realtimeSinceStartup,
			sender = "server",
			message = player.info.publicName
		};
		if (comp != null) {
			dropTimes[player.info.publicId] = Time.realtimeSinceStartup;
			comp.consoleMessages.Add(consoleMsgDropped);
			//	if it's his turn the turn has to be aborted/finished
			if (comp.turnState.simulatingPlayer == player.info.publicId &&
			    comp.turnState.throwPhase == ThrowPhase.Thrown) {
				//	If the player is currently thrown we search for another player to do the simulation
				//	before we allow him to reconnect
				AllocateSimulatingPlayer(comp);
			}
		}
		if (!String.IsNullOrEmpty(friendRoomId)) {
			if (!friendRooms.ContainsKey(friendRoomId)) {
				SLog.e("ServerController::RemovePlayerForConnection - player " + player + " is supposedly in waiting room of "
					+ friendRoomId + ", but no such room exists.");
			} else {
				NetworkRoom friendRoom = friendRooms[friendRoomId];
				friendRoom.consoleMessages.Add(consoleMsgDropped);
			}
		}
	}
	
	/// <summary>
	/// Removes the player from waiting lists contained in this game. If found in a competition, it is NOT removed there!!
	/// </summary>
	/// <param name="playerId">The player's public Id.</param>
	private void RemovePlayerFromWaitingLists(string playerId) {
		foreach (KeyValuePair<string, NetworkRoom> kvp in friendRooms) {
			string organizerId = kvp.Key;
			NetworkRoom room = kvp.Value;
			if (room == null) {
				SLog.e("ServerController::RemovePlayerFromWaitingLists - organizer " + organizerId + " still in friendRooms mapping but room value is null.");
				continue;
			}
			if (room.players.Remove(playerId)) {
				friendRooms[organizerId].players.Remove(playerId);
			}
		}
		foreach (KeyValuePair<int, List<string>> kvp in groupGamePlayers) {
			kvp.Value.Remove(playerId);
		}
	}
	
	/// <summary>
	/// Adds a player to the list of waiting players of this server.
	/// </summary>
	/// <param name="player">The player who requests the game.</param>
	public void AddWaitingPlayer(JavelinNetworkPlayer player, int buyIn) {
		if (!groupGamePlayers.ContainsKey(buyIn)) {
			groupGamePlayers[buyIn] = new List<string>();
		}
		groupGamePlayers[buyIn].Add(player.info.publicId);
		player.srvWaitStartTime = Time.realtimeSinceStartup;
		List<string> playerWaitList = groupGamePlayers[buyIn];
		for (int player1Index = 0; player1Index < playerWaitList.Count; player1Index++) {
			string p = playerWaitList[player1Index];
			if (!pidToPlayer.ContainsKey(p)) {
				continue;
			}
			JavelinNetworkPlayer p1 = pidToPlayer[p];
			p1.ServerNotifyWaitingCount(playerWaitList.Count);
		}
	}

	/// <summary>
	/// Starts a friend game with the given organizer and level, removes the room and the players from the available players lists
	/// </summary>
	/// <param name="organizer">The organizer of the game we want to start.</param>
	/// <param name="levelId">The id of the level the players will battle.</param>
	/// <param name="buyIn">The ticket count for the game.</param>
	public void StartFriendGame(JavelinNetworkPlayer organizer, string levelId, int buyIn) {
		if (!friendRooms.ContainsKey(organizer.info.publicId)) {
			SLog.e("ServerController::StartFriendGame - MISSING MANDATORY FRIEND ROOM OF PLAYER "
				+ organizer.info.publicName + "!");
			return;
		}
		NetworkRoom room = friendRooms[organizer.info.publicId];
		// The game is started before the room is closed. That way room.players is still readable,
		// and the players are notified with GameStarts only after their competition exists.
		StartGame(room.players, levelId, buyIn);
		CloseFriendRoom(organizer.info.publicId, FriendRoomCloseReason.GameStarts);
	}
	
	/// <summary>
	/// Starts a game or competition with a list of players
	/// </summary>
	/// <param name="players">A list of player public IDs</param>
	/// <param name="levelId">The ID of the level the competition takes place at.</param>
	public void StartGame(IList<string> players, string levelId, int buyIn) {
		// The competition id is a local timestamp plus 5 random alphanumeric characters, for
		// example "20240101120000-ab3Xy".
		NetworkCompetitionState comp = Instantiate(competitionPrefab, Vector3.zero, Quaternion.identity);
		comp.srvCompetitionId = DateTime.Now.ToString("yyyyMMddHHmmss") + "-" + Strings.RandomAlphaNum(5);
		comp.NetworklevelId = levelId;
		comp.srvBuyIn = buyIn;
		// srvJavelins gets one entry per player, null for players who are offline at start, so
		// indices always match comp.players.
		comp.srvJavelins = new List<JavelinController>();
		for (int i = 0; i < players.Count; i++) {
			string pid = players[i];
			comp.players.Add(pid);
			comp.srvJavelins.Add(null);
			if (pidToPlayer.ContainsKey(pid)) {
				JavelinNetworkPlayer srvPlayer = pidToPlayer[pid];
				srvPlayer.srvCompetition = comp;
				comp.srvJavelins[i] = ResolveJavelin(srvPlayer);
			}
		}
		competitions.Add(comp);
		// StartCoroutine runs a coroutine synchronously up to its first yield. ManageTurn is
		// therefore started only after turnState is set, because it reads turnNum immediately.
		// ManageCompetition needs only comp.players.
		StartCoroutine(ManageCompetition(comp));
		comp.NetworkturnState = new TurnState {
			turnNum = 0,
			elapsedTime = 0,
			throwPhase = ThrowPhase.Starting,
			simulatingPlayer = !pidToPlayer.ContainsKey(comp.players[0]) ? String.Empty : comp.players[0],
			throwType = ThrowType.Normal
		};
		comp.NetworkthrowState = new NetThrowState {
			elapsedTime = 0,
			position = Vector2.zero,
			javelinPosition = Vector2.zero,
			velocity = Vector2.zero,
			aimError = 0
		};
		StartCoroutine(ManageTurn(comp));
		string[] playerNames = new string[players.Count];
		for (int i = 0; i < players.Count; i++) {
			playerNames[i] = !pidToPlayer.ContainsKey(players[i]) ? "Unknown" : pidToPlayer[players[i]].info.publicName;
		}
		ConsoleMessage consoleMsgStart = new ConsoleMessage {
			msgType = ConsoleMessageType.StartGame,
			serverTime = Time.realtimeSinceStartup,
			sender = "server",
			message = Strings.Join(",", playerNames)
		};
		comp.consoleMessages.Add(consoleMsgStart);
		// The object is spawned after all initial state is set, and visibility is rebuilt after
		// spawning so the players become observers.
		NetworkServer.Spawn(comp.gameObject);
		RefreshVisibility(comp);
	}

	private JavelinController ResolveJavelin(JavelinNetworkPlayer p) {
		if (p == null || p.info.enabledEquipment == null) {
			return null;
		}
		string[] enabledEquipment = Strings.Split(p.info.enabledEquipment, new string[]{","});
		for (int i = 0; i < enabledEquipment.Length; i++) {
			JavelinEquipment equip = Dir.gm.GetEquipment(enabledEquipment[i]);
			if (equip.equipmentType == EquipmentType.Javelin) {
				return equip.javelinPrefab;	
			}
		}
		SLog.e("ServerController::StartGame - enabled equipment " + p.info.enabledEquipment + " of " + p + " doesn't contain javelin!!");
		return null;
	}
	
	/// <summary>
	/// The next thrower is picked by result count modulo player count. That only works because
	/// leavers are never removed from comp.players. "LEFT:" slots get an immediate zero, and a
	/// dropped player gets a 5 second grace from his drop time before he is scored zero.
	/// </summary>
	private void InitNextTurn(NetworkCompetitionState comp) {
		int numResults = comp.throwResults.Count;
		int numPlayers = comp.players.Count;
		string nextPlayer = comp.players[numResults % numPlayers];
		if (nextPlayer.StartsWith("LEFT:")) {
			AddThrowResult(comp, 0);
			return;
		}
		JavelinNetworkPlayer p = !pidToPlayer.ContainsKey(nextPlayer) ? null : pidToPlayer[nextPlayer];
		if (p == null) {
			//	The player dropped -> we wait for his reconnection, finite time, then drop players from game
			//	If the player's turn is past, we have no timeout here -- see method CloseDroppedCompetition
			if (dropTimes.ContainsKey(nextPlayer)) {
				float dTime = Time.realtimeSinceStartup - dropTimes[nextPlayer];
				if (dTime > 5f) {
					AddThrowResult(comp, 0);
					return;
				}
			} else {
				SLog.e("ServerController::InitNextTurn - player " + nextPlayer + " of " + comp + " dropped but drop time not recorded!!!");
			}
		}
		// A dropped player whose grace has not run out still gets a turn, with an empty simulating
		// player. ManageTurn then scores him zero after the grace or the turn time.
		comp.NetworkturnState = new TurnState {
			turnNum = numResults,
			elapsedTime = 0,
			throwPhase = ThrowPhase.Starting,
			simulatingPlayer = p==null ? String.Empty : nextPlayer,
		};
		comp.NetworkthrowState = new NetThrowState {
			elapsedTime = 0,
			position = Vector2.zero,
			javelinPosition = Vector2.zero,
			velocity = Vector2.zero,
			aimError = 0
		};
		
		StartCoroutine(ManageTurn(comp));
	}
	
	private IEnumerator ManageCompetition(NetworkCompetitionState comp) {
		bool delayedClosing = false;
		// Unity compares destroyed objects equal to null, so this loop ends once CloseCompetition
		// has destroyed the competition's game object.
		while (comp != null) {
			int countPlayers = CountPlayers(comp);
			int activePlayers = CountActivePlayers(comp);
			if (countPlayers == 0) {
				//	The game is lost for all people, immediately abort.
				CloseCompetition(comp);
				yield break;
			}
			// A delayed close is started only once per outage. When somebody is online again the
			// flag resets, so a later full outage starts a fresh 60 s timer.
			if (activePlayers == 0) {
				if (!delayedClosing) {
					StartCoroutine(CloseDroppedCompetition(comp));
					delayedClosing = true;
				}
			} else {
				delayedClosing = false;
			}
			List<ConsoleMessage> remMessages = null;
			foreach (ConsoleMessage msg in comp.consoleMessages) {
				// Console messages older than 30 s are dropped on the next once-per-second pass.
				if (Time.realtimeSinceStartup - msg.serverTime > 30) {
					if (remMessages == null) {
						remMessages = new List<ConsoleMessage>();
					}
					remMessages.Add(msg);
				}
			}
			if (remMessages != null) {
				//	strangely the collection only contains instances that were created on the server side and those
				//	the server added. the observers receive "duplicates" whose hashCode is not the same but who appear
				//	"equal" after .Equals(other). in consequence RemoveAll is not an appropriate method!
				comp.consoleMessages.RemoveAll(remMessages);
			}
			#pragma warning disable
			yield return new WaitForSeconds(1f);
			#pragma warning restore
		}
		yield break;
	}
	
	private IEnumerator ManageFriendRoom(string organizerId) {
		bool delayedClosing = false;
		if (!friendRooms.ContainsKey(organizerId)) {
			SLog.e("ServerController::ManageFriendRoom - room for " + organizerId + " not found! Breaking.");
			yield break;
		}
		NetworkRoom room = friendRooms[organizerId];
		SLog.e("ServerController::ManageFriendRoom - starting management for room " + room + " of " + organizerId + ".");
		// Unity compares a destroyed room equal to null, so this loop ends after CloseFriendRoom
		// destroys it.
		while (room != null) {
			if (!pidToPlayer.ContainsKey(organizerId)) {
				if (!delayedClosing) {
					StartCoroutine(CloseDroppedFriendRoom(organizerId));
					delayedClosing = true;
				}
			} else {
				delayedClosing = false;
			}

			List<ConsoleMessage> remMessages = null;
			foreach (ConsoleMessage msg in room.consoleMessages) {
				if (Time.realtimeSinceStartup - msg.serverTime > 30) {
					if (remMessages == null) {
						remMessages = new List<ConsoleMessage>();
					}
					remMessages.Add(msg);
				}
			}
			if (remMessages != null) {
				//	strangely the collection only contains instances that were created on the server side and those
				//	the server added. the observers receive "duplicates" whose hashCode is not the same but who appear
				//	"equal" after .Equals(other). in consequence RemoveAll is not an appropriate method!
				room.consoleMessages.RemoveAll(remMessages);
			}
			#pragma warning disable
			yield return new WaitForSeconds(1);
			#pragma warning restore
		}
		yield break;
	}
	
	//	throws the javelin in case the player who was going to throw it is dropped, and progresses the game state
	private IEnumerator ManageTurn(NetworkCompetitionState comp) {
		int startTurnNumber = comp.turnState.turnNum;
		// The first turn gets 10 seconds more to cover game start. With the defaults that is 26.5
		// s for turn 0 and 16.5 s afterwards.
		float turnWaitTime = startTurnNumber == 0 ? maxThrowWaitTime + 10f : maxThrowWaitTime;
		comp.throwStartTime = Time.realtimeSinceStartup;

		while (startTurnNumber == comp.turnState.turnNum && !comp.srvCompetitionFinished) {
			if (comp.turnState.throwPhase.In(ThrowPhase.Starting, ThrowPhase.Running, ThrowPhase.Aiming, ThrowPhase.Overstepped)) {
				if (Time.realtimeSinceStartup - comp.throwStartTime > turnWaitTime) {
					AddThrowResult(comp, 0);
					yield break;
				} else {
					if (!pidToPlayer.ContainsKey(comp.TurnActivePlayer)) {
						if (comp.TurnActivePlayer.StartsWith("LEFT:")) {
							//	this player dropped the game
							AddThrowResult(comp, 0);
							yield break;
						} else {
							//	wait for reconnection
							if (dropTimes.ContainsKey(comp.TurnActivePlayer)) {
								float dTime = Time.realtimeSinceStartup - dropTimes[comp.TurnActivePlayer];
								if (dTime > 5f) {
									AddThrowResult(comp, 0);
									yield break;
								}
							} else {
								SLog.e("ServerController::ManageTurn", "Active Player " + comp.TurnActivePlayer + " dropped but no recorded droptime!!");
							}
						}
					} else {
						//	player is online, so wait for it...
					}
				}
			} else {
				//	wait until turn exceed time is reached -- nothing to do here...
			}
			// This is the hard limit, the turn time plus another maxThrowWaitTime. With the
			// defaults that is 43 s for the first turn and 33 s for later turns. It applies in
			// every phase, including Thrown, which the earlier check does not cover.
			if (Time.realtimeSinceStartup - comp.throwStartTime > turnWaitTime + maxThrowWaitTime) {
				//	The player takes more than the max wait time to do the calculation on the javelin throw result (slow computer?)
				//	we take away the result
				//	This mostly supposed to take care of grader -17 results, because the player does no longer contribute
				if (comp.turnState.throwPhase == ThrowPhase.Thrown) {
					// srvJavelins runs parallel to comp.players, so the turn number modulo the
					// player count gives the thrower's javelin.
					JavelinController javelin = comp.srvJavelins[startTurnNumber % comp.players.Count];
					JavelinLevel level = Dir.gm.GetLevel(comp.levelId);
					NetThrowState state = comp.throwState;
					// An elapsedTime of 0 means no throw was reported this turn, because every new
					// turn resets the throw state to zero.
					if (javelin == null || level == null || state.elapsedTime == 0f) {
						AddThrowResult(comp, 0f);
					} else {
						int ttsteps = JavelinController.ResolveTrajectoryMillis(
							state.javelinPosition, state.velocity, state.aimError, javelin.edf, javelin.ecf,
							javelin.tip.localPosition.x,
							0
						);
						// The trajectory time comes back in milliseconds and the position and
						// velocity formulas take seconds. For example, 2350 ms becomes 2.35 s.
						float stepSecs = ttsteps/1000f;
						Vector2 immatureJPos = JavelinController.CalculatePosition(
							state.javelinPosition, state.velocity, state.aimError, javelin.edf, javelin.ecf, stepSecs
						);
						Vector2 javelinSpeed = JavelinController.CalculateVelocity(
							state.velocity, state.aimError, javelin.edf, javelin.ecf, stepSecs
						);
						// The tip offset is applied along the flight direction, and distances
						// behind the throw line count as 0.
						Vector2 jPos = immatureJPos + javelinSpeed.normalized * javelin.tip.localPosition.x;
						float flightDistance = Mathf.Max(0, jPos.x - level.throwLineX);
						
						//	This distance may be off from 15m zero mark as the post-finished-throw trajectory is slightly different because of
						//	the simulatingPlayer state that is not kept then
						AddThrowResult(comp, flightDistance);
					}
				} else {
					AddThrowResult(comp, 0);
				}
				
				yield break;
			}
			//	Check if the simulating player is online in general, so there is a chance to reallocate him.
			//	This should not occur often, as players typically quit games after they have completed their turn.
			if (comp.turnState.throwPhase == ThrowPhase.Thrown && Time.realtimeSinceStartup - comp.srvLastUpdateTime > 10
				 && !String.IsNullOrEmpty(comp.turnState.simulatingPlayer)) {
				AllocateSimulatingPlayer(comp);
				comp.srvLastUpdateTime = Time.realtimeSinceStartup;
			}
			#pragma warning disable
			yield return new WaitForSeconds(0.2f);
			#pragma warning restore
		}
		yield break;
	}
	
	private void RefreshVisibility(NetworkCompetitionState comp) {
		comp.gameObject.GetComponent<NetworkIdentity>().RebuildObservers(false);
	}
	
	/// <summary>
	/// Checks if the current simulating player is online. If not we try to find another player who can simulate for us, or the game is stalled
	/// (so no player can continue: the last one was exiled by the juice gods, and other players have dropped the game.)
	/// </summary>
	/// <param name="comp">The competition whose simulating player should be updated.</param>
	public void AllocateSimulatingPlayer(NetworkCompetitionState comp) {
		// The first online player in list order becomes the simulator. If nobody is online, the
		// simulating player becomes empty.
		string foundActivePlayerId = null;
		string oldSimPlayer = comp.turnState.simulatingPlayer;
		for (int i = 0; i < comp.players.Count; i++) {
			string pid = comp.players[i];
			if (!pidToPlayer.ContainsKey(pid)) {
				continue;
			}
			foundActivePlayerId = pid;
			break;
		}
		//	That means no player at all is present any more, so we kick him out of the game and set him done..
		if (foundActivePlayerId == null) {
			//	No one is present!
			TurnState newTurnState = new TurnState(comp.turnState);
			newTurnState.simulatingPlayer = String.Empty;
			comp.NetworkturnState = newTurnState;
		} else if (foundActivePlayerId != oldSimPlayer) {
			//	It's not the same player as before, so reallocate!
			TurnState newTurnState = new TurnState(comp.turnState);
			newTurnState.simulatingPlayer = foundActivePlayerId;
			comp.NetworkturnState = newTurnState;
		}
		//	if the player found is the player before, e.g. reconnected, we have to allocate the simulating player again, that's OK
	}

	/// <summary>
	/// Sets the server up for handling player requests
	/// </summary>
	public void StartServerOperations() {
		StartCoroutine(UpdateServerInfoRoutine());
		StartCoroutine(MatchMakingRoutine());
	}

	public IEnumerator MatchMakingRoutine() {
		int iteration = 0;
		Dictionary<int, int> matchIterations = new Dictionary<int, int>();
		while (true) {

			int initCompetitionsCount = 0;
			int assignedPlayersCount = 0;
			int availableCount = 0;
			int waitingCount = 0;
			foreach (KeyValuePair<int, List<string>> kvp in groupGamePlayers) {
				int buyIn = kvp.Key;
				List<string> buyInPlayers = kvp.Value;
				List<JavelinNetworkPlayer> buyInNetPlayers = new List<JavelinNetworkPlayer>();
				float longestWaitTime = 0;
				waitingCount += buyInPlayers.Count;
				for (int i = 0; i < buyInPlayers.Count; i++) {
					if (!pidToPlayer.ContainsKey(buyInPlayers[i])) {
						continue;
					}
					JavelinNetworkPlayer buyInNetPlayer = pidToPlayer[buyInPlayers[i]];
					if (String.IsNullOrEmpty(buyInNetPlayer.info.publicId)) {
						continue;
					}
					buyInNetPlayers.Add(buyInNetPlayer);
					availableCount++;
					longestWaitTime = Mathf.Max(longestWaitTime, Time.realtimeSinceStartup - buyInNetPlayer.srvWaitStartTime);
				}
				
				//	we require poolsize many people in the pool to start the game, increased linearly from 
				//	okWaitTime [escalation: 2 min] to longWaitTime [escalation: 4 min]
				Func<float, int> poolSize = waitTime => {
					// The required pool shrinks linearly from goodPoolSize to minPoolSize as the
					// longest wait grows from okWaitTime to longWaitTime seconds. With the
					// defaults, 25 s gives 14 - 11 * 0.25 = 11.25, which rounds to 11 players.
					// Below 20 s it stays 14, and from 40 s on it is 3.
					float ext = Mathf.Clamp01((waitTime - okWaitTime)/(longWaitTime - okWaitTime));
					float nump = Mathf.Lerp(goodPoolSize, minPoolSize, ext);
					return Mathf.RoundToInt(nump);
				};

				if (buyInNetPlayers.Count < poolSize(longestWaitTime)) {
					continue;
				}
				// The sort direction alternates per buy in, ascending on even rounds and
				// descending on odd ones. Matches are cut from the front of the sorted list, so
				// players with similar lateBestResult are grouped together. The few leftover
				// players end up at alternating ends of the ranking.
				int curIteration = !matchIterations.ContainsKey(buyIn) ? 0 : matchIterations[buyIn];
				if (curIteration % 2 == 0) {
					buyInNetPlayers.Sort((x, y) => (int)(1000f * (x.info.lateBestResult - y.info.lateBestResult)));
				} else {
					buyInNetPlayers.Sort((x, y) => (int)(1000f * (y.info.lateBestResult - x.info.lateBestResult)));
				}
				// Chunks take up to maxMatchSize players until fewer than minMatchSize remain.
				// With the defaults, 10 players give matches of 7 and 3, while 8 players give a
				// match of 7 and one player keeps waiting.
				while (buyInNetPlayers.Count >= minMatchSize) {
					//	in each iteration add as many players (but not more than maxMatchSize) with equal buyin
					List<string> playerIds = new List<string>();
					int addedPlayers = Mathf.Min(maxMatchSize, buyInNetPlayers.Count);
					for (int i = 0; i < addedPlayers; i++) {
						playerIds.Add(buyInNetPlayers[0].info.publicId);
						groupGamePlayers[buyIn].Remove(buyInNetPlayers[0].info.publicId);
						buyInNetPlayers.RemoveAt(0);
						assignedPlayersCount++;
					}
					StartGame(playerIds, Dir.gm.levels.RandomSelect().levelId, buyIn);
					initCompetitionsCount++;
				}
				// The round counter advances only for buy ins whose pool was large enough to try
				// matching.
				matchIterations[buyIn] = curIteration + 1;
			}
			yield return new WaitForSeconds(5);
			iteration++;
		}
	}
	
	public IEnumerator UpdateServerInfoRoutine() {
		ElriNex.ServerWebObject ourInfo = null;

		while (true) {
			if (ourInfo == null || ourInfo.lastSyncState == null || !ourInfo.lastSyncState.IsValid()) {
				ourInfo = new ElriNex.ServerWebObject();
				ourInfo.NetAddress = Dir.nm.networkAddress;
				ourInfo.Port = networkPort;
				ourInfo.GameVersion = Dir.gm.GameVersion;
				ourInfo.MaxConnections = Dir.nm.maxConnections;
				ourInfo.ActiveConnections = ActiveConnections;
				ourInfo.AcceptingConnections = true;
				ourInfo.ValidTo = DateTime.Now.AddMinutes(3);

				if (devServer) {
					ourInfo.DevServer = true;
				} else {
					ourInfo.DevServer = false;
				}
			}
			if (Dir.acco.HasEffectiveCredentials()) {
				// The login is refreshed when less than 300 s of session remain, which is the same
				// margin at which the update loop below stops.
				if (Dir.acco.ActiveSession == null || (Dir.acco.ActiveSession.ValidTo - DateTime.Now).TotalSeconds < 300) {
					ElriNex.LoginRequest loginRequest = ElriNex.WebAccounts.Instance.Login(
						Dir.acco, Dir.acco.effectiveCredentials[0], null, null
					);
					while (loginRequest.Result == ElriNex.WebApiRequest.RequestResult.Undetermined) {
						yield return new WaitForSeconds(0.25f);
					}
					if (loginRequest.Result == ElriNex.WebApiRequest.RequestResult.ServerError
					    && loginRequest.ServerError == ElriNex.WebApiRequest.ServerErrorCode.InvalidCredentials) {
						Dir.acco.RemoveEffectiveCredential(loginRequest.Cred);
					} else if (loginRequest.Result == ElriNex.WebApiRequest.RequestResult.Ok) {
						//	Publish the session
						Dir.acco.session = loginRequest.Session;
						Dir.save.SaveServerConf();
					}
				}
			} else {
				// The public id is cleared before the account is created, so the new account is
				// not tied to the old id.
				Dir.acco.PublicId = null;
				ElriNex.AccountCreateRequest createRequest = ElriNex.WebAccounts.Instance.CreateAccount(
					Dir.acco, ElriNex.SecretKeyCredential.Randomized, null, null
				);
				while (createRequest.Result == ElriNex.WebApiRequest.RequestResult.Undetermined) {
					yield return new WaitForSeconds(0.25f);
				}
				if (createRequest.Result == ElriNex.WebApiRequest.RequestResult.Ok) {
					Dir.acco.AddEffectiveCredential(createRequest.Cred);
					Dir.acco.session = createRequest.Session;
					Dir.save.SaveServerConf();
				} else if (createRequest.Result == ElriNex.WebApiRequest.RequestResult.RequestError) {
					//	Unable to connect to server, try again right away.
					continue;
				} else {
					SLog.e("ServerController::UpdateServerInfoRoutine - account create request result "
						+ createRequest.Result + ".");
					SLog.e("ServerController::UpdateServerInfoRoutine - server error: "
						+ createRequest.ServerError + ", request error: " + createRequest.RequestErrorMessage + ".");
					SLog.e("ServerController::UpdateServerInfoRoutine - Sleeping extra 60sec right now..");
					#pragma warning disable
					yield return new WaitForSeconds(60f);
					#pragma warning restore
				}
			}
			if (Dir.acco.ActiveSession == null) {
				//	No session because login request failed for whatever reason.
				#pragma warning disable
				yield return new WaitForSeconds(60f);
				#pragma warning restore
				continue;
			}
			//	Login is OK, so we push our initial web object
			//	in the first iteration ignore session validity: our server info is expired and has to be replaced anyway.
			while (Dir.acco.ActiveSession != null && (!ourInfo.IsValid() || ourInfo.lastSyncState == null)) {
				//	Now either we have no web object because none is valid, or we have a valid info and push it again
				ourInfo.PublicId = null;
				ourInfo.lastSyncState = null;
				ourInfo.ValidTo = DateTime.Now.AddMinutes(3);
				ourInfo.PlayerCounts = CalculatePlayerCounts();
				ElriNex.WebObjectCreateRequest objectCreateRequest = ElriNex.WebObjects.Instance.CreateObject(
					ourInfo, Dir.acco.session, null, null
				);
				while (objectCreateRequest.Result == ElriNex.WebApiRequest.RequestResult.Undetermined) {
					#pragma warning disable
					yield return new WaitForSeconds(0.25f);
					#pragma warning restore
				}
				if (objectCreateRequest.Result != ElriNex.WebApiRequest.RequestResult.Ok) {
					if (objectCreateRequest.Result == ElriNex.WebApiRequest.RequestResult.RequestError) {
						yield return new WaitForSeconds(60f);
					} else {
						SLog.e("ServerController::UpdateServerInfoRoutine - object create request result "
							+ objectCreateRequest.Result + ".");
						SLog.e("ServerController::UpdateServerInfoRoutine - server error: "
							+ objectCreateRequest.ServerError + ", request error: " + objectCreateRequest.RequestErrorMessage + ".");
						SLog.e("ServerController::UpdateServerInfoRoutine - waiting 120 sec and trying again.");
						#pragma warning disable
						yield return new WaitForSeconds(120f);
						#pragma warning restore
					}
					continue;
				} else {
					#pragma warning disable
					yield return new WaitForSeconds(60f);
					#pragma warning restore
				}
			}
			while (Dir.acco.ActiveSession != null
			       	&& (Dir.acco.ActiveSession.ValidTo - DateTime.Now).TotalSeconds > 300
			       	&& ourInfo.lastSyncState.IsValid()) {
				//	Valid server object, valid credentials: Update our interesting fields
				ourInfo.ActiveConnections = ActiveConnections;
				ourInfo.ValidTo = DateTime.Now.AddMinutes(3);
				ourInfo.PlayerCounts = CalculatePlayerCounts();
				ElriNex.WebObjectUpdateRequest objectUpdateRequest = ElriNex.WebObjects.Instance.UpdateObject(
					ourInfo, Dir.acco.session, null, null
				);
				while (objectUpdateRequest.Result == ElriNex.WebApiRequest.RequestResult.Undetermined) {
					#pragma warning disable
					yield return new WaitForSeconds(0.25f);
					#pragma warning restore
				}
				if (objectUpdateRequest.Result == ElriNex.WebApiRequest.RequestResult.Ok) {
					//	updated
				} else if (objectUpdateRequest.Result == ElriNex.WebApiRequest.RequestResult.RequestError) {
					#pragma warning disable
					yield return new WaitForSeconds(30f);	//WaitForSeconds object recreated in each loop iteration, so no mem overhead concerns
					#pragma warning restore
					continue;
				} else if (objectUpdateRequest.Result == ElriNex.WebApiRequest.RequestResult.ServerError 
					&& objectUpdateRequest.ServerError == ElriNex.WebApiRequest.ServerErrorCode.TargetNotFound) {
					// If the web object is gone, control returns to the outer loop, which builds
					// and creates a new one once the sync state is invalid.
					break;
				} else {
					SLog.e("ServerController::UpdateServerInfoRoutine - object update request result "
						+ objectUpdateRequest.Result + ".");
					SLog.e("ServerController::UpdateServerInfoRoutine - server error: "
						+ objectUpdateRequest.ServerError + ", request error: " + objectUpdateRequest.RequestErrorMessage + ".");
					SLog.e("ServerController::UpdateServerInfoRoutine - waiting 60 sec and trying again.");
					#pragma warning disable
					yield return new WaitForSeconds(60f);
					#pragma warning restore
					continue;
				}
				TimeSpan sleepTime = Dir.acco.session.ValidTo - DateTime.Now;
				float sessionValid = (float) sleepTime.TotalSeconds;
				// The wait is one minute at most, and shorter so that the next round starts before
				// the 300 s refresh margin. With 320 s left it waits 20 s, and at 300 s or less it
				// does not wait and the loop ends for a re-login.
				float waitTime = Mathf.Min(sessionValid - 300.0f, 60f);
				if (waitTime > 0) {
					#pragma warning disable
					yield return new WaitForSeconds(waitTime);
					#pragma warning restore
				}
			}
		}
	}
	
	/// <summary>
	/// Keys are buy ins as strings. Waiting players and every competition slot are summed,
	/// including slots marked "LEFT:".
	/// </summary>
	private Dictionary<string, int> CalculatePlayerCounts() {
		Dictionary<string, int> activePlayers = new Dictionary<string, int>();
		
		foreach (KeyValuePair<int, List<string>> kvp in groupGamePlayers) {
			int buyIn = kvp.Key;
			int playerCount = kvp.Value != null ? kvp.Value.Count : 0;
			activePlayers[buyIn.ToString()] = playerCount;
		}
		
		for (int i = 0; i < competitions.Count; i++) {
			NetworkCompetitionState comp = competitions[i];
			int buyIn = comp.srvBuyIn;
			activePlayers[buyIn.ToString()] = !activePlayers.ContainsKey(buyIn.ToString()) ? comp.players.Count
				: activePlayers[buyIn.ToString()] + comp.players.Count;
		}
		
		return activePlayers;
	}

	#region client action handling
	
	/// <summary>
	/// Only the current simulating player may change the turn, and only for the current turn number
	/// of an unfinished competition. Stale or foreign requests are silently ignored.
	/// </summary>
	private bool CheckChangeRequestBasics(JavelinNetworkPlayer player, NetworkCompetitionState comp, int turnNumber) {
		if (comp == null || comp.turnState.turnNum != turnNumber) {
			return false;
		}
		if (comp.turnState.simulatingPlayer != player.info.publicId) {
			float wTime = Time.realtimeSinceStartup - comp.throwStartTime;
			return false;
		}
		if (comp.srvCompetitionFinished) {
			return false;
		}
		return true;
	}
	
	public void HandleChatMessage(JavelinNetworkPlayer player, string message) {
		if (player.srvCompetition == null) {
			SLog.e("ServerController::HandleChatMessage - " + player + " tries to chat but is currently not in any competition");
			return;
		}
		ConsoleMessage consoleMsg = new ConsoleMessage {
			msgType = ConsoleMessageType.ChatMsg,
			serverTime = Time.realtimeSinceStartup,
			sender = player.info.publicId,
			message = message
		};
		player.srvCompetition.consoleMessages.Add(consoleMsg);
	}
	
	/// <summary>
	/// A result is accepted in any phase as long as the basic checks pass, and it immediately
	/// advances to the next turn.
	/// </summary>
	public void HandleTurnFinishRequest(JavelinNetworkPlayer player, int turnNumber, float resultDistance) {
		NetworkCompetitionState comp = player.srvCompetition;
		if (!CheckChangeRequestBasics(player, comp, turnNumber)) {
			return;
		}
		AddThrowResult(comp, resultDistance);
		
		comp.srvLastUpdateTime = Time.realtimeSinceStartup;
	}
	
	public void HandleRunStartRequest(JavelinNetworkPlayer player, int turnNumber, float elapsed, float javelinAngle) {
		NetworkCompetitionState comp = player.srvCompetition;
		if (!CheckChangeRequestBasics(player, comp, turnNumber)) {
			return;
		}
		// Running can start only from Undefined, aiming only from Running, and throwing or
		// overstepping only from Running or Aiming.
		if (comp.turnState.throwPhase != ThrowPhase.Undefined) {
			return;
		}
		TurnState newState = new TurnState(comp.turnState);
		newState.elapsedTime = elapsed;
		newState.throwPhase = ThrowPhase.Running;
		comp.NetworkturnState = newState;
		
		comp.srvLastUpdateTime = Time.realtimeSinceStartup;
	}
	
	public void HandleAimStartRequest(JavelinNetworkPlayer player, int turnNumber, float elapsed) {
		NetworkCompetitionState comp = player.srvCompetition;
		if (!CheckChangeRequestBasics(player, comp, turnNumber)) {
			return;
		}
		if (comp.turnState.throwPhase != ThrowPhase.Running) {
			return;
		}
		TurnState newState = new TurnState(comp.turnState);
		newState.elapsedTime = elapsed;
		newState.throwPhase = ThrowPhase.Aiming;
		comp.NetworkturnState = newState;
		
		comp.srvLastUpdateTime = Time.realtimeSinceStartup;
	}
	
	public void HandleThrowRequest(JavelinNetworkPlayer player, int turnNumber, float elapsed, Vector2 pos, Vector2 javelinPos, Vector2 throwVel, float aimErr) {
		NetworkCompetitionState comp = player.srvCompetition;
		if (!CheckChangeRequestBasics(player, comp, turnNumber)) {
			return;
		}
		if (!comp.turnState.throwPhase.In(ThrowPhase.Running, ThrowPhase.Aiming)) {
			return;
		}
		TurnState newState = new TurnState(comp.turnState);
		newState.elapsedTime = elapsed;
		newState.throwPhase = ThrowPhase.Thrown;
		comp.NetworkturnState = newState;

		comp.NetworkthrowState = new NetThrowState {
			elapsedTime = elapsed,
			position = pos,
			javelinPosition = javelinPos,
			velocity = throwVel,
			aimError = aimErr,
		};
		
		comp.srvLastUpdateTime = Time.realtimeSinceStartup;
	}
	
	public void HandleOversteppedRequest(JavelinNetworkPlayer player, int turnNumber, float elapsed) {
		NetworkCompetitionState comp = player.srvCompetition;
		if (!CheckChangeRequestBasics(player, comp, turnNumber)) {
			return;
		}
		if (!comp.turnState.throwPhase.In(ThrowPhase.Running, ThrowPhase.Aiming)) {
			return;
		}
		TurnState newState = new TurnState(comp.turnState);
		newState.elapsedTime = elapsed;
		newState.throwPhase = ThrowPhase.Overstepped;
		comp.NetworkturnState = newState;
		
		comp.srvLastUpdateTime = Time.realtimeSinceStartup;
	}
	
	public void HandleSpecialThrowRequest(JavelinNetworkPlayer player, int turnNumber, ThrowType throwType) {
		NetworkCompetitionState comp = player.srvCompetition;
		if (!CheckChangeRequestBasics(player, comp, turnNumber)) {
			return;
		}
		// The throw type can be changed only before the run starts.
		if (!comp.turnState.throwPhase.In(ThrowPhase.Undefined)) {
			return;
		}
		TurnState newState = new TurnState(comp.turnState);
		newState.throwType = throwType;
		comp.NetworkturnState = newState;
		
		comp.srvLastUpdateTime = Time.realtimeSinceStartup;
	}
	#endregion
	
	#region server state changes
	/// <summary>
	/// Results are stored in turn order, so the thrower of result n is n modulo the player count.
	/// With 4 players, result 5 belongs to player 1. The competition finishes after three rounds,
	/// which is 12 results for 4 players.
	/// </summary>
	private void AddThrowResult(NetworkCompetitionState comp, float resultDistance) {
		ThrowResultState trs = new ThrowResultState {
			playerNum = (byte) (comp.throwResults.Count % comp.players.Count),
			result = (resultDistance)
		};
		comp.throwResults.Add(trs);
		
		// Every call adds exactly one result, so the chain of turns through InitNextTurn always
		// stops at players.Count * 3 results. That holds even when every slot is "LEFT:" and turns
		// are skipped recursively.
		if (comp.throwResults.Count < comp.players.Count * 3) {
			//	if we played for n turns, we should have n results
			InitNextTurn(comp);
		} else {
			comp.srvCompetitionFinished = true;
		}
	}
	#endregion

	public void ThrowerStateMessageHandler(NetworkMessage netMsg) {
		if (!connToPlayer.ContainsKey(netMsg.conn.connectionId)) {
			//	an unknown connection: Some client who didn't join the game anymore, for whatever reason
			return;
		}
		
		ThrowerStateMessage tsMsg = netMsg.ReadMessage<ThrowerStateMessage>();
		JavelinNetworkPlayer player = !connToPlayer.ContainsKey(netMsg.conn.connectionId) ? null : connToPlayer[netMsg.conn.connectionId];
		if (player == null) {
			//	uncool, a notification we couldn't place to a player. At least drop the message silently
			return;
		}
		NetworkCompetitionState comp = player.srvCompetition;
		// Thrower state is taken only from the current simulating player of the sender's own
		// competition.
		if (comp == null || comp.turnState.simulatingPlayer != player.info.publicId) {
			//	This player has no current competition, or he is no authorized player to simulate the javelin of the thrower
			return;
		}
		//	Nice, msg from the valid simulating client relating to his valid active competition.
		//	Now place the message data into the game machinery :)
		comp.NetworkthrowerState = new NetThrowerState {
			elapsedTime = tsMsg.elapsedTime,
			position = tsMsg.position,
			velocity = tsMsg.velocity
		};
		
		comp.srvLastUpdateTime = Time.realtimeSinceStartup;
	}
}
