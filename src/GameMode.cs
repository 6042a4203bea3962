/// <summary>
/// Game modes; the start menu sets PlayWorldRecordTraining, and GoOnline sets Online.
/// </summary>
public enum GameMode {
	Menu,
	PlayWorldRecordTraining,
	Online
}
