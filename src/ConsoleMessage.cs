/// <summary>
/// A line of a competition's console: a chat message or a notice from the server.
/// </summary>
public struct ConsoleMessage {
	public ConsoleMessageType msgType;
	/// <summary>
	/// The server's realtimeSinceStartup when the message was added; messages expire from it.
	/// </summary>
	public float serverTime;
	public string sender;
	public string message;
}
