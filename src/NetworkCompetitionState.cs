using UnityEngine;
using ElriNex;
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine.Networking;

public partial class NetworkCompetitionState : NetworkBehaviour {
	//////////////////////////////////////////////////////////////////////////////////////////////	
	// Callbacks from NetworkManager
	public delegate void NetworkCompetitionCallback(NetworkCompetitionState ncs);
	public static NetworkCompetitionCallback NetworkCompetitionCreatedCallbacks;

	public NetworkCompetitionCallback ConsoleMessagesChangedCallbacks;
	
	//////////////////////////////////////////////////////////////////////////////////////////////	
	// State sent to clients
	[SyncVar]
	public string levelId;
	[SyncVar]
	public bool isStarted = false;
	[SyncVar]
	public bool isFriendCompetition = false;
	public SyncListString players = new SyncListString();
	[SyncVar(hook = "OnTurnStateChanged")]
	public TurnState turnState = new TurnState();
	[SyncVar(hook = "OnThrowerStateChanged")]
	public NetThrowerState throwerState = new NetThrowerState();
	[SyncVar(hook = "OnThrowStateChanged")]
	public NetThrowState throwState = new NetThrowState();

	public SyncListThrowResults throwResults = new SyncListThrowResults();
	public SyncListConsoleMessage consoleMessages = new SyncListConsoleMessage();

	// The following is defined in competition empty object but not synced
	// Time when player began throw (which is sent to npc). Important for npc ai.
	public float throwStartTime = 0;

	public string TurnActivePlayer {
		get {
			if (turnState.turnNum < 0 || players.Count == 0) return null;
			// Turns wrap around the player list. Example: turn 5 with 3 players gives player index
			// 2.
			return players[turnState.turnNum % players.Count];
		}
	}

	public string NextActivePlayer {
		get {
			if (turnState.turnNum + 1 < 0 || players.Count == 0) return null;
			return players[(turnState.turnNum + 1) % players.Count];
		}
	}

	public float ThrowTimeLeft {
		get {
			ThrowSimuInfo simuInfo = GetSimuInfo(Dir.ogc.TurnNumber);
			// Allows 12 seconds per throw from when its info was created, plus 9 more on the first
			// throw.
			float timeLeft = 12f - (Time.realtimeSinceStartup - simuInfo.creationTime);
			if (Dir.ogc.TurnNumber == 0) {
				// Bonus time on first throw
				timeLeft += 9f;
			}
			return timeLeft;
		}
	}

	public string FormattedPlayers {
		get {
			if (players == null || players.Count == 0) {
				return string.Empty;
			}
			string delimiter = ",";
			StringBuilder builder = new StringBuilder();
			for(int i = 0; i < players.Count; i++) {
				string player = players[i];
				if (i > 0) {
					builder.Append(delimiter);
				}
				builder.Append(player);
			}
			return builder.ToString();
		}
	}

	public string FormattedResults {
		get {
			if (throwResults == null || throwResults.Count == 0) {
				return string.Empty;
			}
			string delimiter = ",";
			StringBuilder builder = new StringBuilder();
			for(int i = 0; i < throwResults.Count; i++) {
				string throwResult = throwResults[i].ToString();
				if (i > 0) {
					builder.Append(delimiter);
				}
				builder.Append(throwResult);
			}
			return builder.ToString();
		}
	}

	// This should be called only for an throw that was started in the past. Otherwise it will
	// return dummy values.
	public string GetSimulatingPlayer(int throwNumber) {
		ThrowSimuInfo simuInfo = GetSimuInfo(throwNumber);
		return simuInfo.simulatingPlayer;
	}

	public bool HasLeft(int playerNum) {
		// Out of range or null is logged and treated as not left.
		if (players == null || playerNum < 0 || playerNum > players.Count - 1) {
			SLog.e("NetworkCompetitionState::HasLeft - we have only " 
				+ (players != null ? players.Count.ToString() : "NULL") + " players, asking about " 
				+ playerNum + "!");
			return false;
		}
		// Players who left keep their slot, marked by a "LEFT:" prefix, so turn indices stay
		// stable.
		return players[playerNum].StartsWith("LEFT:");
	}

	//////////////////////////////////////////////////////
	// Client variables & methods:

	// Members with cli_ prefix are write protected and can be written only using client-only callback:
	// OnStateChanged
	// Write access have to check if we have authority.
	// (And can not be named with srv_ prefix since they have to have same names).
	Dictionary<int, ThrowSimuInfo> _cliThrowSimuInfos = new Dictionary<int, ThrowSimuInfo>();
	/// <summary>
	/// Creates the entry lazily and stamps it with the current time, so ThrowTimeLeft counts from
	/// the first lookup of that throw.
	/// </summary>
	ThrowSimuInfo GetSimuInfo(int throwNumber) {
		if (!_cliThrowSimuInfos.ContainsKey(throwNumber)) {
			_cliThrowSimuInfos[throwNumber] = new ThrowSimuInfo();
			// For throw number = 0 this will be override by creation time of the game object
			_cliThrowSimuInfos[throwNumber].creationTime = Time.realtimeSinceStartup;
		}
		return _cliThrowSimuInfos[throwNumber];
	}

	public float cliLastSendTime;

	void Start() {
		DontDestroyOnLoad(gameObject);
		throwResults.Callback = OnThrowResultsChanged;
		players.Callback = OnPlayersChanged;
		consoleMessages.Callback = OnConsoleMessagesChanged;


		if (!ServerController.Exists) {
			// Apply initial states if we got them before we were started
			if(turnState.throwPhase != ThrowPhase.Undefined) {
				OnTurnStateChanged(turnState);
			}
			if(throwState.elapsedTime != 0) {
				OnThrowStateChanged(throwState);
			}
			// Clients are notified only once their callbacks and initial state are in place.
			if (NetworkCompetitionCreatedCallbacks!=null) NetworkCompetitionCreatedCallbacks(this);
		}
	}


	// srv variables:
	public string srvCompetitionId; // internal competition id, used to store players' coins
	public float srvLastUpdateTime;
	public bool srvCompetitionFinished;
	public int srvBuyIn;
	public List<JavelinController> srvJavelins;
	
	public void OnDestroy() {
	}

	int cliThrowerUpdateRecvCounter;
	int cliThrowerUpdateSendCounter;
	int cliThrowerUpdateSendSkips;

	void OnThrowerStateChanged(NetThrowerState value) {
		cliThrowerUpdateRecvCounter++;

		ThrowSimuInfo simuInfo = GetSimuInfo(turnState.turnNum);
		simuInfo.throwerStates.Add(value);
		// Keeps updates ordered by elapsed time, since they may arrive out of order. The
		// difference is scaled by 1000 and truncated, so updates less than 1 ms apart compare as
		// equal.
		simuInfo.throwerStates.Sort(delegate(NetThrowerState x, NetThrowerState y) {
			return (int)(1000*(x.elapsedTime - y.elapsedTime));
		});
		// The hook replaces the SyncVar write, so the field is set by hand once the update has
		// been recorded.
		throwerState = value; // must be AFTER the add
	}

	void OnThrowStateChanged(NetThrowState value) {
		ThrowSimuInfo simuInfo = GetSimuInfo(turnState.turnNum);
		simuInfo.throwState = value;
		throwState = value; // must be AFTER the assignment
	}

	void OnConsoleMessagesChanged(SyncList<ConsoleMessage>.Operation operation, int index) {
		if (ConsoleMessagesChangedCallbacks!=null) ConsoleMessagesChangedCallbacks(this);
	}

	public void ApplyPlaythingStates() {
		ThrowSimuInfo simuInfo = GetSimuInfo(Dir.ogc.TurnNumber);
		// Local simulation time is shifted back by the sync delay and onto the sender's clock, so
		// replay runs behind the latest received updates.
		float simSyncTime = Dir.rules.ElapsedThrowSimulationTime - simuInfo.simuSyncDelay + simuInfo.toSenderTime;
		if (Dir.rules.Phase == ThrowPhase.Undefined) {
			if (simuInfo.runStartTime != 0 && simSyncTime > simuInfo.runStartTime) {
				Dir.thrower.StartRunning(Dir.thrower.JavelinStartAngle(simuInfo.runStartTime));
			}
		}
		if (Dir.rules.Phase == ThrowPhase.Running) {
			if (simuInfo.aimStartTime != 0 && simSyncTime > simuInfo.aimStartTime) {
				Dir.thrower.StartAiming();
			}
		}
		if (!Dir.rules.Phase.In(ThrowPhase.Starting, ThrowPhase.Thrown, ThrowPhase.Landed)) {
			ApplyThrowerState(simSyncTime);
		}
		if (!Dir.rules.Phase.In(ThrowPhase.Thrown, ThrowPhase.Landed) && simuInfo.throwState.elapsedTime > 0
			&& simSyncTime >= simuInfo.throwState.elapsedTime) {
			ApplyThrow(simSyncTime);
		}
		// Only one special throw type is set per call, and only if it isn't already active.
		if (simuInfo.throwType == ThrowType.Rage && !Dir.gm.IsRageThrow()) {
			Dir.gm.SetRageThrow();
		} else if (simuInfo.throwType == ThrowType.Bunny && !Dir.gm.IsBunnyThrow()) {
			Dir.gm.SetBunnyThrow();
		} else if (simuInfo.throwType == ThrowType.Zen && !Dir.gm.IsZenThrow()) {
			Dir.gm.SetZenThrow();
		}
	}

	public void ApplyLatestPlaythingStates() {
		ThrowSimuInfo simuInfo = GetSimuInfo(turnState.turnNum);
		if (!Dir.rules.Phase.In(ThrowPhase.Starting, ThrowPhase.Thrown, ThrowPhase.Landed)) {
			// Jumps straight to the newest received data with no sync delay.
			ApplyThrowerState(simuInfo.LatestReceivedEventTime);
		}
		if (!turnState.throwPhase.In(ThrowPhase.Thrown, ThrowPhase.Landed) && simuInfo.throwState.elapsedTime != 0) {
			ApplyThrow(simuInfo.LatestReceivedEventTime);
		}
	}
	
	public override bool OnCheckObserver(NetworkConnection newObserver) {
		// New connections never get visibility by default; observers come only from the player
		// list in OnRebuildObservers.
		return false;
	}

	public override bool OnRebuildObservers(HashSet<NetworkConnection> observers,bool initial) {
		// observers are list of connections to players that should be able to see game object
		for (int i = 0; i < players.Count; i++) {
			string plrId = players[i];
			if (HasLeft(i)) {
				continue; // Skip players that have left
			}
			JavelinNetworkPlayer plr = Dir.sc.GetActivePlayer(plrId);
			if (plr == null) {
				continue; // player controller disconnected and didn't report leaving
			}
			observers.Add(plr.connectionToClient);
		}
		return true;
	}

	public override string ToString() {
		return "[NCS  T=" + turnState.turnNum + " P=" + turnState.throwPhase + " actPlr=" + TurnActivePlayer
			+ " simPlr=" + turnState.simulatingPlayer
			+ (players.Count > 0 ? " plrs=" + FormattedPlayers : string.Empty)
			+ " ThrowResults=" + FormattedResults + "]";
	}

	public NetThrowerState cliLastSentThrowerState;

	public void SendPlaythingStates(bool forceSend = false) {
		// Sends are limited to about 10 per second unless forced.
		if (Time.realtimeSinceStartup - cliLastSendTime < 0.1f && !forceSend) return;
		if (Dir.rules.Phase != ThrowPhase.Thrown && Dir.rules.Phase != ThrowPhase.Landed) {
			SendThrowerState();
		}
	}

	void SendThrowerState() {
		float sqrDist = (Dir.thrower.Position - (Vector2)cliLastSentThrowerState.position).sqrMagnitude;
		// Skips sending when the thrower has moved less than about 0.03 units since the last send.
		if (sqrDist > 0.001f) {
			cliThrowerUpdateSendCounter++;
			Dir.lnp.SendThrowerState();
			// Store sent throwState for comparison before sending next:
			cliLastSentThrowerState.elapsedTime = Dir.rules.ElapsedThrowSimulationTime;
			cliLastSentThrowerState.position = Dir.thrower.Position;
			cliLastSentThrowerState.velocity = Dir.thrower.Rigid.velocity;
			cliLastSendTime = Time.realtimeSinceStartup;
			cliThrowerUpdateSendSkips = 0;
		} else {
			cliThrowerUpdateSendSkips++;
		}
	}

	void ApplyThrowerState(float simulationTime) {
		ThrowSimuInfo simuInfo = GetSimuInfo(Dir.ogc.TurnNumber);
		NetThrowerState before = new NetThrowerState(), after = new NetThrowerState();
		bool hasBefore = false, hasAfter = false;
		// Relies on throwerStates being sorted: before ends up as the last state earlier than
		// simulationTime, and after as the first state at or past it.
		foreach(NetThrowerState throwerState in simuInfo.throwerStates) {
			if (throwerState.elapsedTime < simulationTime) {
				before = throwerState;
				hasBefore = true;
			}
			if (throwerState.elapsedTime >= simulationTime) {
				after = throwerState;
				hasAfter = true;
				break;
			}
		}
		if (!hasBefore && !hasAfter) {
			return;
		}
		if (!hasBefore) {
			if (after.elapsedTime == 0) {
				Dir.thrower.Position = after.position;
				Dir.thrower.Rigid.velocity = after.velocity;
			} else {
				// If there is no state before, let's start from the run start line (or we bounce from nowhere)
				Vector2 startPosition = Dir.lev.RunStartLine.transform.position; 
				// Blends from the run start line toward the first received state. Example:
				// simulationTime=0.5 and after.elapsedTime=2 give 0.25 of the way.
				float startPosDuration = simulationTime / (float)(after.elapsedTime);
				Dir.thrower.Position = Vector2.Lerp(startPosition, after.position, startPosDuration);
				Dir.thrower.Rigid.velocity = Vector2.Lerp(Vector2.zero, after.velocity, startPosDuration);
			}
		} else if (!hasAfter) {
			// No state after received yet - extrapolate into the future.
			if (simuInfo.throwState.elapsedTime != 0) {
				// If throw was executed, interpolate into throw position
				float lerpTime = (simulationTime - before.elapsedTime) 
					/ (simuInfo.throwState.elapsedTime - before.elapsedTime);
				Dir.thrower.Position = Vector2.Lerp(before.position, simuInfo.throwState.position, lerpTime);
				Dir.thrower.Rigid.velocity = before.velocity;
			} else {
				Dir.thrower.Position = before.position;
				Dir.thrower.Rigid.velocity = Vector2.zero;
			}
		} else {
			float lerpTime = (simulationTime - before.elapsedTime) / (after.elapsedTime - before.elapsedTime);
			Dir.thrower.Position = Vector2.Lerp(before.position, after.position, lerpTime);
			Dir.thrower.Rigid.velocity = Vector2.Lerp(before.velocity, after.velocity, lerpTime);
		}
	}

	void ApplyThrow(float simulationTime) {
		// Note: I don't check simulationTime here, since it should be checked by a caller
		ThrowSimuInfo simuInfo = GetSimuInfo(Dir.ogc.TurnNumber);
		// An elapsedTime of zero means no throw state has been received.
		if (simuInfo.throwState.elapsedTime == 0) {
			SLog.e("NetworkCompetitionState::ApplyThrow - ThrowSimuInfo for throw " + Dir.ogc.TurnNumber
				+ " does not contain throw state!! NO-OP.");
			return;
		}
		Dir.thrower.Position = simuInfo.throwState.position;
		Dir.javelin.Position = simuInfo.throwState.javelinPosition;
		Dir.thrower.ThrowJavelin(simuInfo.throwState.velocity, simuInfo.throwState.aimError);
	}

	void OnTurnStateChanged(TurnState value) {
		float throwTime = value.elapsedTime;
		// If the local turn differs from the synced one, the local clock counts as zero for this
		// turn.
		float now = (Dir.ogc.TurnNumber != turnState.turnNum) 
			? 0 
			: Dir.rules.ElapsedThrowSimulationTime;
		float diff = now - throwTime;

		cliThrowerUpdateSendCounter = 0;
		cliThrowerUpdateSendSkips = 0;
		cliThrowerUpdateRecvCounter = 0;

		ThrowSimuInfo simuInfo = GetSimuInfo(value.turnNum);
		if (value.throwType != simuInfo.throwType) {
			simuInfo.throwType = value.throwType;
		}

		if (value.simulatingPlayer != simuInfo.simulatingPlayer) {
			simuInfo.simulatingPlayer = value.simulatingPlayer;
		}

		// Calculate simuSyncDelay and toSenderTime
		if (value.turnNum != turnState.turnNum) {
			// New turn number (or first state received).
		} else {
			// Turn number stays same, there was some change on throw phase
			if (value.throwPhase != turnState.throwPhase) {
				if (value.throwPhase == ThrowPhase.Running) {
					simuInfo.runStartTime = value.elapsedTime;
					// We have a little bit of comparing now. We will start simulation at time sent from simulating player,
					// we will simulate until we reach time at local (rules) machine which will be simulation time in future.
					// We calculate simulation delay now, at this time it is between 0.5 and 2.5 seconds.
					// We do it once now - but this value will be used now forever to compare latest update received from 
					// simulating player to simulation time, and to compare simulation time to local time.
					float simuTimeCopy = value.elapsedTime;
					// Folds the sender's run start time into a window 0.5 to 2.5 seconds ahead of
					// local time in 2-second steps. Example: now=3, elapsed=1 gives 1, 3, 5, so
					// simuSyncDelay=2 and toSenderTime=-2. A 2-second step always lands inside a
					// 2-second-wide window, so the loop ends.
					while (simuTimeCopy < now + 0.5f || simuTimeCopy > now + 2.5f) {
						simuTimeCopy += simuTimeCopy < now + 0.5f ? +2f : -2f;
					}
					simuInfo.simuSyncDelay = simuTimeCopy - now;
					simuInfo.toSenderTime = value.elapsedTime - now;
				} else if (value.throwPhase == ThrowPhase.Aiming) {
					simuInfo.aimStartTime = value.elapsedTime;
				}
			}
		}
		// The hook replaces the SyncVar write, so the field must be set last. The code above
		// compares against the old turnState.
		turnState = value; // Always update turnState or sth else fails - needs to be up to date in coding.
	}
}
