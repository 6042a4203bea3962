namespace ElriNex {
  /// <summary>
  /// How a credential authenticates; sent as its number.
  /// </summary>
  public enum AuthMethod {
    EmailAndPassword = 1,
    Facebook = 2,
    GameCenter = 3,
    GooglePlayGames = 4,
    SecretKey = 5
  }
}
