using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using ElriNex;
using UnityEngine;

/// <summary>
/// Keeps the player's account: saved on the device with its credentials, created on the web
/// service with a device key on first start, logged in for a session, and its changes sent to
/// the service.
/// </summary>
public class OurAccountManager : MonoBehaviour {
	public string saveFileName = "player.json";
	public int startCoins = 500;
	public float syncIntervalSeconds = 30f;

	public delegate void AccountCallback(OurPlayerAccount acco);
	public AccountCallback AccountUpdatedCallbacks;

	string SavePath {
		get { return Path.Combine(Application.persistentDataPath, saveFileName); }
	}

	/// <summary>
	/// A new player with the start coins, the first thrower and the default javelin.
	/// </summary>
	public OurPlayerAccount GetNewPlayer() {
		var player = new OurPlayerAccount();
		player.Coins = startCoins;
		if (Dir.gm != null) {
			if (Dir.gm.throwers.Count > 0) {
				player.AddOwnedThrower(Dir.gm.throwers[0]);
			}
			if (Dir.gm.defaultJavelin != null) {
				player.AddOwnedEquipment(Dir.gm.defaultJavelin);
				player.EnableNonConsumable(Dir.gm.defaultJavelin);
			}
		}
		return player;
	}

	/// <summary>
	/// The player saved on this device, or a new one; its web account is kept in sync from now on.
	/// </summary>
	public OurPlayerAccount LoadOrCreatePlayer() {
		OurPlayerAccount player = File.Exists(SavePath) ? UnpackPlayer(MiniJSON.Json.Deserialize(File.ReadAllText(SavePath)) as Dictionary<string, object>) : null;
		if (player == null) {
			player = GetNewPlayer();
			player.PublicName = "Player " + Strings.RandomAlphaNum(4);
		}
		StartCoroutine(SyncRoutine(player));
		return player;
	}

	/// <summary>
	/// Saves the player and sends its changes with the next sync.
	/// </summary>
	public void OnAccountUpdated(OurPlayerAccount acco) {
		if (acco == Dir.acco && !ServerController.Exists) {
			Save(acco);
		}
		if (AccountUpdatedCallbacks != null) {
			AccountUpdatedCallbacks(acco);
		}
	}

	public void Save(OurPlayerAccount acco) {
		Directory.CreateDirectory(Application.persistentDataPath);
		File.WriteAllText(SavePath, MiniJSON.Json.Serialize(PackPlayer(acco)));
	}

	/// <summary>
	/// Sends the player's changes since the last sync to the web service, if it has a session.
	/// </summary>
	public WebApiRequest SyncUpdatesToServer(OurPlayerAccount player) {
		if (player.ActiveSession == null || player.lastSyncState == null || player.lastSyncState.ChangesTo(player) == null) {
			return null;
		}
		return WebAccounts.Instance.UpdateAccount(player, player.ActiveSession, r => OnAccountUpdated(player));
	}

	IEnumerator SyncRoutine(OurPlayerAccount player) {
		// A saved session is logged in again once, so the service's time and account changes are known
		// (a new account learns them from its creation).
		bool loggedIn = false;
		while (true) {
			if (!player.HasEffectiveCredentials()) {
				AccountCreateRequest create = WebAccounts.Instance.CreateAccount(player, SecretKeyCredential.Randomized);
				while (create.Result == WebApiRequest.RequestResult.Undetermined) {
					yield return null;
				}
				if (create.Result == WebApiRequest.RequestResult.Ok) {
					player.AddEffectiveCredential(create.Cred);
					player.session = create.Session;
					loggedIn = true;
					OnAccountUpdated(player);
				}
			} else if (!loggedIn || player.ActiveSession == null || (player.ActiveSession.ValidTo - DateTime.Now).TotalSeconds < 300) {
				LoginRequest login = WebAccounts.Instance.Login(player, player.effectiveCredentials[0]);
				while (login.Result == WebApiRequest.RequestResult.Undetermined) {
					yield return null;
				}
				if (login.Result == WebApiRequest.RequestResult.Ok) {
					player.session = login.Session;
					loggedIn = true;
					OnAccountUpdated(player);
				}
			} else {
				SyncUpdatesToServer(player);
			}
			yield return new WaitForSeconds(player.ActiveSession == null ? 10f : syncIntervalSeconds);
		}
	}

	public static Dictionary<string, object> PackPlayer(OurPlayerAccount player) {
		var creds = new List<object>();
		foreach (Credential c in player.effectiveCredentials) {
			creds.Add(new Dictionary<string, object> { { "m", (long)c.Method }, { "id", c.Id }, { "key", c.Key } });
		}
		return new Dictionary<string, object> {
			{ "account", WebAccountCore.Pack(player) },
			{ "synced", player.lastSyncState != null ? WebAccountCore.Pack(player.lastSyncState) : null },
			{ "creds", creds },
			{ "session", Session.Pack(player.session) }
		};
	}

	/// <summary>
	/// The player packed by PackPlayer; null when d holds none.
	/// </summary>
	public static OurPlayerAccount UnpackPlayer(Dictionary<string, object> d) {
		if (d == null || !(d.ContainsKey("account") && d["account"] is Dictionary<string, object>)) {
			return null;
		}
		var account = new Dictionary<string, object>((Dictionary<string, object>)d["account"]);
		bool created = account["id"] is string;
		if (!created) {
			account["id"] = "";
		}
		var player = new OurPlayerAccount(WebAccountCore.Unpack(account));
		if (!created) {
			player.PublicId = null;
		}
		player.lastSyncState = d.ContainsKey("synced") ? WebAccountCore.Unpack(d["synced"] as Dictionary<string, object>) : null;
		var creds = d.ContainsKey("creds") ? d["creds"] as List<object> : null;
		for (int i = 0; creds != null && i < creds.Count; i++) {
			var c = (Dictionary<string, object>)creds[i];
			player.AddEffectiveCredential(new Credential((AuthMethod)(long)c["m"], c["id"] as string, c["key"] as string));
		}
		var session = d.ContainsKey("session") ? d["session"] as Dictionary<string, object> : null;
		player.session = session != null ? Session.Unpack(session) : null;
		return player;
	}
}
