/*
 * A synced list of console messages that can drop several messages in one call.
 */
using System.Collections.Generic;
using UnityEngine.Networking;

public class SyncListConsoleMessage : SyncListStruct<ConsoleMessage> {
	public void RemoveAll(List<ConsoleMessage> messages) {
		foreach (ConsoleMessage m in messages) {
			Remove(m);
		}
	}
}
