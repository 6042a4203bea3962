/// <summary>
/// The server's answer to a player joining.
/// </summary>
public enum PlayerInitResult {
	Ok,
	GameContinues,
	InvalidPlayerInfo,
	IncompatibleVersion,
	RejectDuplicateLogin
}
