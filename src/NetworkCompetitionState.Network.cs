using UnityEngine.Networking;

/// <summary>
/// The synced state's setters the server writes through, and the list callbacks of the clients.
/// </summary>
public partial class NetworkCompetitionState {
	public string NetworklevelId {
		get { return levelId; }
		set { levelId = value; }
	}

	public TurnState NetworkturnState {
		get { return turnState; }
		set { turnState = value; }
	}

	public NetThrowerState NetworkthrowerState {
		get { return throwerState; }
		set { throwerState = value; }
	}

	public NetThrowState NetworkthrowState {
		get { return throwState; }
		set { throwState = value; }
	}

	/// <summary>
	/// On a client: a new result is the server's score for that turn.
	/// </summary>
	void OnThrowResultsChanged(SyncList<ThrowResultState>.Operation operation, int index) {
		if (operation == SyncList<ThrowResultState>.Operation.OP_ADD && Dir.ogc != null && Dir.ncs == this) {
			Dir.ogc.OnServerSentScore(index, throwResults[index].result);
		}
	}

	/// <summary>
	/// On a client: a player marked as left.
	/// </summary>
	void OnPlayersChanged(SyncList<string>.Operation operation, int index) {
		if (Dir.ogc != null && Dir.ncs == this && index < players.Count && players[index].StartsWith("LEFT:")) {
			Dir.ogc.SetPlayerLeft(index);
		}
	}
}
