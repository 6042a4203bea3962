/// <summary>
/// Console line kinds; non-chat names form the translation key Console_&lt;name&gt;.
/// </summary>
public enum ConsoleMessageType {
	ChatMsg,
	StartGame,
	LeaveCompetition,
	Dropped,
	Reconnected
}
