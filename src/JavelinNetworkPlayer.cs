/*
 * Carries one player's info and requests between a client and the game server. On the owning
 * client, OnStartLocalPlayer sends an Init request built from the account, and each Send helper
 * wraps a later action in a RequestMessage sent as RequestMsg. On the server,
 * JavelinNetworkManager passes these to ServerHandleRequest, which hands the fields to the
 * ServerController, and ServerNotify answers as NoticeMsg, which the static ClientHandleNotice
 * passes to Dir.ogc. A static list of the players whose client side has started lets FindPlayer
 * look one up by public id.
 */
using System;
using System.Collections.Generic;
using ElriNex;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// A player on a game server. The local player's object sends the player's info and requests to
/// the server; on the server the object passes them to the ServerController and sends back its
/// notices. Every client sees every player's info.
/// </summary>
public class JavelinNetworkPlayer : NetworkBehaviour {
	/// <summary>
	/// The ids start just past the highest built-in MsgType so they stay apart from the networking
	/// library's own message ids; the three differ by one each.
	/// </summary>
	public const short RequestMsg = MsgType.Highest + 1;
	public const short NoticeMsg = MsgType.Highest + 2;
	public const short ThrowerStateMsg = MsgType.Highest + 3;

	/// <summary>
	/// The player's info as sent with the Init request and then kept in the synchronised info
	/// field.
	/// </summary>
	[Serializable]
	public struct PlayerInfo {
		public string publicId;
		public string publicName;
		public string countryCode;
		public string activeThrowerId;
		/// <summary>
		/// The enabled equipment ids, comma-separated.
		/// </summary>
		public string enabledEquipment;
		public float superSkill;
		public float lateBestResult;
	}

	/// <summary>
	/// What a player asks of the server.
	/// </summary>
	public enum Request { Init, Wait, CreateFriendGame, JoinFriendGame, StartFriendGame, Leave, Chat, StartRun, StartAim, Thrown, Overstepped, SpecialThrow, FinishTurn }

	/// <summary>
	/// What the server tells a player.
	/// </summary>
	public enum Notice { InitResult, WaitingCount, FriendRoomClosed }

	/// <summary>
	/// One message type carries every request, and which fields matter depends on request: number
	/// is the turn number or the buy-in, value the javelin angle, aim error, special throw type or
	/// result distance, text the game version, organizer id or chat text.
	/// </summary>
	public class RequestMessage : MessageBase {
		public Request request;
		public PlayerInfo info;
		public string text;
		public int number;
		public bool flag;
		public float elapsed;
		public float value;
		public Vector2 position;
		public Vector2 javelinPosition;
		public Vector2 velocity;
	}

	/// <summary>
	/// number holds the PlayerInitResult, the waiting count or the close reason; text is only set,
	/// to the organizer id, for FriendRoomClosed.
	/// </summary>
	public class NoticeMessage : MessageBase {
		public Notice notice;
		public int number;
		public string text;
	}

	public delegate void PlayerCallback(JavelinNetworkPlayer np);
	/// <summary>
	/// Static, so a listener hears of every player object as soon as its client side starts, before
	/// any single object exists to subscribe to.
	/// </summary>
	public static PlayerCallback PlayerCreatedCallbacks;
	public PlayerCallback InfoChangedCallbacks;

	/// <summary>
	/// Filled in OnStartClient and emptied in OnDestroy; a destroyed object compares equal to null
	/// under Unity's overloaded ==, which is what FindPlayer sweeps out.
	/// </summary>
	static readonly List<JavelinNetworkPlayer> players = new List<JavelinNetworkPlayer>();

	[SyncVar(hook = "OnInfoChanged")]
	public PlayerInfo info;

	// server state
	public NetworkCompetitionState srvCompetition;
	public string srvWaitingFriendGame;
	public float srvWaitStartTime;

	/// <summary>
	/// Returns the first player with that public id, or null when none has it.
	/// </summary>
	public static JavelinNetworkPlayer FindPlayer(string publicId) {
		players.RemoveAll(p => p == null);
		return players.Find(p => p.info.publicId == publicId);
	}

	public override void OnStartClient() {
		players.Add(this);
		if (PlayerCreatedCallbacks != null) {
			PlayerCreatedCallbacks(this);
		}
	}

	/// <summary>
	/// Runs only on the client that owns this player: Dir.lnp is set first so other code reaches
	/// the local player, then Init goes out with the game version and the reconnecting flag, and
	/// the server answers with an InitResult notice.
	/// </summary>
	public override void OnStartLocalPlayer() {
		Dir.lnp = this;
		OurPlayerAccount acco = Dir.acco;
		Send(new RequestMessage {
			request = Request.Init,
			text = Dir.gm.GameVersion,
			flag = Dir.ogc.Reconnecting,
			info = new PlayerInfo {
				publicId = acco.PublicId,
				publicName = acco.PublicName,
				countryCode = acco.CountryCode,
				activeThrowerId = acco.ActiveThrowerId,
				enabledEquipment = Strings.Join(",", acco.EnabledEquipment),
				superSkill = acco.SuperSkill,
				lateBestResult = acco.LateBestOnlineResult
			}
		});
	}

	/// <summary>
	/// Clearing Dir.lnp only when it points here keeps a newer local player in place.
	/// </summary>
	void OnDestroy() {
		players.Remove(this);
		if (Dir.lnp == this) {
			Dir.lnp = null;
		}
	}

	/// <summary>
	/// The SyncVar hook receives the new value instead of the field being assigned, so the hook
	/// stores it before telling the listeners.
	/// </summary>
	void OnInfoChanged(PlayerInfo value) {
		info = value;
		if (InfoChangedCallbacks != null) {
			InfoChangedCallbacks(this);
		}
	}

	public PlayerInfo Networkinfo {
		get { return info; }
		set { info = value; }
	}

	#region client requests
	/// <summary>
	/// Without a client the request is dropped silently.
	/// </summary>
	void Send(RequestMessage msg) {
		if (Dir.nm.client != null) {
			Dir.nm.client.Send(RequestMsg, msg);
		}
	}

	public void StartWaiting(int buyIn) {
		Send(new RequestMessage { request = Request.Wait, number = buyIn });
	}

	public void CreateFriendGame(int buyIn) {
		Send(new RequestMessage { request = Request.CreateFriendGame, number = buyIn });
	}

	public void JoinFriendGame(string organizerId) {
		Send(new RequestMessage { request = Request.JoinFriendGame, text = organizerId });
	}

	public void StartFriendGame(int buyIn) {
		Send(new RequestMessage { request = Request.StartFriendGame, number = buyIn });
	}

	public void LeaveServer() {
		Send(new RequestMessage { request = Request.Leave });
	}

	public void SendChatMessage(string message) {
		Send(new RequestMessage { request = Request.Chat, text = message });
	}

	public void SendStartRun(int turnNumber, float elapsed, float javelinAngle) {
		Send(new RequestMessage { request = Request.StartRun, number = turnNumber, elapsed = elapsed, value = javelinAngle });
	}

	public void SendStartAim(int turnNumber, float elapsed) {
		Send(new RequestMessage { request = Request.StartAim, number = turnNumber, elapsed = elapsed });
	}

	public void SendThrown(int turnNumber, float elapsed, Vector2 position, Vector2 javelinPosition, Vector2 velocity, float aimError) {
		Send(new RequestMessage {
			request = Request.Thrown, number = turnNumber, elapsed = elapsed,
			position = position, javelinPosition = javelinPosition, velocity = velocity, value = aimError
		});
	}

	public void SendOverstepped(int turnNumber, float elapsed) {
		Send(new RequestMessage { request = Request.Overstepped, number = turnNumber, elapsed = elapsed });
	}

	/// <summary>
	/// The throw type travels as a float in value and is cast back through int on the server.
	/// </summary>
	public void SendSpecialThrow(int turnNumber, ThrowType throwType) {
		Send(new RequestMessage { request = Request.SpecialThrow, number = turnNumber, value = (int)throwType });
	}

	public void SendFinishTurn(int turnNumber, float resultDistance) {
		Send(new RequestMessage { request = Request.FinishTurn, number = turnNumber, value = resultDistance });
	}

	/// <summary>
	/// Sends the thrower's current state for the server to pass on to the other players.
	/// </summary>
	public void SendThrowerState() {
		// The thrower state uses its own message id, which the network manager routes to the
		// ServerController's handler rather than to ServerHandleRequest.
		if (Dir.nm.client != null) {
			Dir.nm.client.Send(ThrowerStateMsg, new ThrowerStateMessage {
				elapsedTime = Dir.rules.ElapsedThrowSimulationTime,
				position = Dir.thrower.Position,
				velocity = Dir.thrower.Rigid.velocity
			});
		}
	}
	#endregion

	#region server side
	/// <summary>
	/// On the server: a request of this player.
	/// </summary>
	public void ServerHandleRequest(RequestMessage msg) {
		ServerController sc = Dir.sc;
		switch (msg.request) {
			case Request.Init:
				// On Init the player's info is stored first; the PlayerInitResult from AddPlayer
				// goes back as the notice's number.
				Networkinfo = msg.info;
				PlayerInitResult result = sc.AddPlayer(this, msg.text, msg.flag);
				ServerNotify(new NoticeMessage { notice = Notice.InitResult, number = (int)result });
				break;
			case Request.Wait:
				sc.AddWaitingPlayer(this, msg.number);
				break;
			case Request.CreateFriendGame:
				sc.CreateFriendRoom(this, msg.number);
				break;
			case Request.JoinFriendGame:
				// The organizer id is remembered so that ServerNotifyFriendRoomClose can clear it
				// when that room closes.
				srvWaitingFriendGame = msg.text;
				sc.AddPlayerToFriendGame(this, msg.text);
				break;
			case Request.StartFriendGame:
				// The server picks the friend game's level at random from the game manager's
				// levels.
				sc.StartFriendGame(this, Dir.gm.levels.RandomSelect().levelId, msg.number);
				break;
			case Request.Leave:
				sc.HandleLeaveRequest(this);
				break;
			case Request.Chat:
				sc.HandleChatMessage(this, msg.text);
				break;
			case Request.StartRun:
				sc.HandleRunStartRequest(this, msg.number, msg.elapsed, msg.value);
				break;
			case Request.StartAim:
				sc.HandleAimStartRequest(this, msg.number, msg.elapsed);
				break;
			case Request.Thrown:
				sc.HandleThrowRequest(this, msg.number, msg.elapsed, msg.position, msg.javelinPosition, msg.velocity, msg.value);
				break;
			case Request.Overstepped:
				sc.HandleOversteppedRequest(this, msg.number, msg.elapsed);
				break;
			case Request.SpecialThrow:
				sc.HandleSpecialThrowRequest(this, msg.number, (ThrowType)(int)msg.value);
				break;
			case Request.FinishTurn:
				sc.HandleTurnFinishRequest(this, msg.number, msg.value);
				break;
		}
	}

	/// <summary>
	/// Nothing is sent when the player has no connection to its client.
	/// </summary>
	void ServerNotify(NoticeMessage msg) {
		if (connectionToClient != null) {
			connectionToClient.Send(NoticeMsg, msg);
		}
	}

	public void ServerNotifyWaitingCount(int count) {
		ServerNotify(new NoticeMessage { notice = Notice.WaitingCount, number = count });
	}

	public void ServerNotifyFriendRoomClose(string organizerId, ServerController.FriendRoomCloseReason reason) {
		// The waited-for game is cleared only when the closing room is that one, but the notice is
		// sent either way.
		if (srvWaitingFriendGame == organizerId) {
			srvWaitingFriendGame = null;
		}
		ServerNotify(new NoticeMessage { notice = Notice.FriendRoomClosed, number = (int)reason, text = organizerId });
	}

	/// <summary>
	/// On the client: a notice from the server to the local player.
	/// </summary>
	public static void ClientHandleNotice(NoticeMessage msg) {
		switch (msg.notice) {
			case Notice.InitResult:
				var result = (PlayerInitResult)msg.number;
				// Ok and GameContinues both count as admitted; every other result goes to the
				// login-rejected path.
				if (result == PlayerInitResult.Ok || result == PlayerInitResult.GameContinues) {
					Dir.ogc.OnNetworkPlayerInitialized();
				} else {
					Dir.ogc.OnLoginRejected(result);
				}
				break;
			case Notice.WaitingCount:
				Dir.ogc.OnServerSentWaitingCount(msg.number);
				break;
			case Notice.FriendRoomClosed:
				Dir.ogc.OnServerSentFriendRoomClosed(msg.text, (ServerController.FriendRoomCloseReason)msg.number);
				break;
		}
	}
	#endregion

	public override string ToString() {
		return "[JavelinNetworkPlayer " + info.publicId + " " + info.publicName + "]";
	}
}
