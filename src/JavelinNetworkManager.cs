using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The game's network manager: on the server it starts the server's operations and hands the
/// players' messages to their player objects; on the client it tells connects and disconnects
/// and hands the server's notices to the local player.
/// </summary>
public class JavelinNetworkManager : NetworkManager {
	public delegate void ConnectionHandler(NetworkConnection conn);
	public ConnectionHandler ClientConnectHandlers;
	public ConnectionHandler ClientDisconnectHandlers;

	public override void OnStartServer() {
		NetworkServer.RegisterHandler(JavelinNetworkPlayer.RequestMsg, OnPlayerRequest);
		NetworkServer.RegisterHandler(JavelinNetworkPlayer.ThrowerStateMsg, Dir.sc.ThrowerStateMessageHandler);
		Dir.sc.StartServerOperations();
	}

	public override void OnServerDisconnect(NetworkConnection conn) {
		Dir.sc.RemovePlayerForConnection(conn);
		base.OnServerDisconnect(conn);
	}

	void OnPlayerRequest(NetworkMessage netMsg) {
		var request = netMsg.ReadMessage<JavelinNetworkPlayer.RequestMessage>();
		foreach (PlayerController pc in netMsg.conn.playerControllers) {
			JavelinNetworkPlayer player = pc.gameObject != null ? pc.gameObject.GetComponent<JavelinNetworkPlayer>() : null;
			if (player != null) {
				player.ServerHandleRequest(request);
			}
		}
	}

	public override void OnStartClient(NetworkClient client) {
		client.RegisterHandler(JavelinNetworkPlayer.NoticeMsg, netMsg =>
			JavelinNetworkPlayer.ClientHandleNotice(netMsg.ReadMessage<JavelinNetworkPlayer.NoticeMessage>()));
	}

	public override void OnClientConnect(NetworkConnection conn) {
		base.OnClientConnect(conn);
		if (ClientConnectHandlers != null) {
			ClientConnectHandlers(conn);
		}
	}

	public override void OnClientDisconnect(NetworkConnection conn) {
		base.OnClientDisconnect(conn);
		if (ClientDisconnectHandlers != null) {
			ClientDisconnectHandlers(conn);
		}
	}

	public void Disconnect() {
		StopClient();
	}

	/// <summary>
	/// Disconnects after the delay, so that messages sent before reach the server.
	/// </summary>
	public void DelayedDisconnect(float delay) {
		StartCoroutine(DelayedDisconnectRoutine(delay));
	}

	IEnumerator DelayedDisconnectRoutine(float delay) {
		yield return new WaitForSeconds(delay);
		Disconnect();
	}
}
