/// <summary>
/// Ranks that win prizes.
/// </summary>
public static class GameResult {
	public const int FIRST = 0;
	public const int SECOND = 1;
}
