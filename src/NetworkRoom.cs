using System.Text;
using System.Collections.Generic;
using MiniJSON;
using UnityEngine;
using ElriNex;
using UnityEngine.Networking;

/// <summary>
/// A networked room holding its players, console messages and a synchronized configuration
/// </summary>
public class NetworkRoom : NetworkBehaviour {
	/// <summary>
	/// Event handler for NetworkRoom.cs
	/// </summary>
	public delegate void RoomCallback(NetworkRoom room);
	
	/// <summary>
	/// Gets triggered whenever a room is created, or when a room first starts
	/// </summary>
	public static RoomCallback RoomCreatedCallbacks;
	/// <summary>
	/// Gets triggered whenever a player enters or leaves a room
	/// </summary>
	public RoomCallback PlayersChangedCallbacks;
	/// <summary>
	/// Gets triggered whenever a message is added to the console window
	/// </summary>
	public RoomCallback ConsoleMessagesChangedCallbacks;
	
	public SyncListString players = new SyncListString();
	public SyncListString leftPlayers = new SyncListString();
	public SyncListConsoleMessage consoleMessages = new SyncListConsoleMessage();
	/// <summary>
	/// We don't sync the config Dictionary to the clients directly. Instead it is sent as serialized
	/// JSON, and the hook deserializes it back into the config Dictionary on the receiving side.
	/// </summary>
	[SyncVar(hook = "OnSerializedConfigChanged")]
	string serializedConfig;
	public string srvRoomId;
	Dictionary<string, object> _config;
	#region Properties
	/// <summary>
	/// For players ["a","b"] this gives "a,b"; an empty list gives an empty string.
	/// </summary>
	public string FormattedPlayers {
		get {
			if (players == null || players.Count == 0) return string.Empty;
			string spacer = ",";
			var sb = new StringBuilder();
			for (int i = 0; i < players.Count; ++i) {
				string plr = players[i];
				if (i > 0) sb.Append(spacer);
				sb.Append(plr);
			}
			return sb.ToString();
		}
	}
	/// <summary>
	/// Xml/JSON config representation of this room
	/// </summary>
	public Dictionary<string, object> Config {
		get {return _config;}
		set {
			// Only the server holds a ServerController, so clients cannot change the config here;
			// they receive it only through serializedConfig.
			if (!ServerController.Exists) {
				SLog.e("NetworkRoom::Config_Set - configuration may be directly modified only in the server and client detected! NO-OP.");
				return;
			}
			_config = value;
			// The SyncVar carries the JSON to clients, whose hook rebuilds their own dictionary;
			// the server keeps the value it was given in _config.
			this.serializedConfig = MiniJSON.Json.Serialize(value);
		}
	}
	#endregion
	#region Monobehaviour methods below this point
	public void Start () {
		// Hooks are attached in Start, so list changes made before Start notify no listener.
		players.Callback = OnPlayersChanged;
		consoleMessages.Callback = OnConsoleMessagesChanged;
		if (RoomCreatedCallbacks != null) RoomCreatedCallbacks(this);
	}
	/// <summary>
	/// Rebuilds the set of connections observing this room, so that it is sent
	/// to each player currently in it
	/// </summary>
	public void RebuildObservers() {
		this.gameObject.GetComponent<NetworkIdentity>().RebuildObservers(false);
	}
	public void OnDestroy() {
	}
	#endregion
	#region Callback deliveries below this point
	private void OnConsoleMessagesChanged(SyncList<ConsoleMessage>.Operation operation, int i) {
		if (ConsoleMessagesChangedCallbacks != null) ConsoleMessagesChangedCallbacks(this);
	}
	/// <summary>
	/// Notifies listeners that the player list changed. Listeners should check the
	/// synclist themselves for the players they care about.
	/// </summary>
	/// <param name='operation'>
	/// Operation.
	/// </param>
	/// <param name='index'>
	/// Index.
	/// </param>
	private void OnPlayersChanged(SyncList<string>.Operation operation, int index) {
		if (PlayersChangedCallbacks != null) PlayersChangedCallbacks(this);
	}
	/// <summary>
	/// A newly connecting client is never an observer of this room by itself;
	/// observers are assigned only in OnRebuildObservers.
	/// </summary>
	/// <param name='newObserver'>
	/// The new connection.
	/// </param>
	public override bool OnCheckObserver(NetworkConnection newObserver) {
		// New connections never see the room until OnRebuildObservers lists them.
		return false;
	}
	/// <summary>
	/// Determines which NetworkConnections are allowed to see this object. This allows us to only
	/// send this room to the players inside it. Note that NetworkRoom.RebuildObservers may need to be
	/// called when the players of the room change
	/// </summary>
	/// <returns>
	/// True, since the observers were set here.
	/// </returns>
	/// <param name='observers'>
	/// Observers.
	/// </param>
	/// <param name='initial'>
	/// Initial.
	/// </param>
    public override bool OnRebuildObservers(HashSet<NetworkConnection> observers, bool initial) {
	    // Players with no active player record are skipped. Returning true makes this set the only
	    // observers.
	    foreach (var pId in players) {
			JavelinNetworkPlayer pl = Dir.sc.GetActivePlayer(pId);
			if (pl == null) continue;
			observers.Add(pl.connectionToClient);
		}
		return true;
	}
	/// <summary>
	/// helper to serialize/deserialize the config JSON 
	/// </summary>
	/// <param name='newConfigValue'>
	/// New config value.
	/// </param>
	void OnSerializedConfigChanged(string newConfigValue)
	{
		object jsonParsed = Json.Deserialize(newConfigValue);
		// An empty value skips this branch but still fails the type check below, which logs the
		// type as null.
		if (!string.IsNullOrEmpty(newConfigValue) && jsonParsed == null)
		{
			SLog.e("NetworkRoom::OnSerializedConfigChanged - MiniJSON deserialized new config value " + newConfigValue + " as null!");
			_config = null;
			return;
		}
		// JSON arrays and scalars are rejected. Every failed parse clears _config rather than
		// keeping the previous config.
		if (!(jsonParsed is Dictionary<string, object>))
		{
			SLog.e("NetworkRoom::OnSerializedConfigChanged - MiniJSON deserialized new config value as type "
			    + (jsonParsed == null ? "null" : jsonParsed.GetType().Name) + "! Should be Dictionary<string,object>.");
		    _config = null;
		    return;
		}
		_config = (Dictionary<string, object>)jsonParsed;
	}
	public override string ToString()
	{
		// For example, "[NRoomState srvRoomId=7 plrs=a,b]"; an empty id or an empty player list
		// omits that part.
		return "[NRoomState" +
			(string.IsNullOrEmpty(srvRoomId) ? string.Empty : " srvRoomId=" + srvRoomId) +
			(players.Count <= 0 ? string.Empty : " plrs=" + FormattedPlayers) +
			"]";
	}
	#endregion
}
