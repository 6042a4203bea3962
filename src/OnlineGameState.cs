/// <summary>
/// Online game phases: none, menu, matchmaking or friend-game setup, playing, finished.
/// </summary>
public enum OnlineGameState {
	None,
	Menu,
	WaitingMatchedGame,
	CreatingFriendGame,
	JoiningFriendGame,
	Playing,
	Finished
}
