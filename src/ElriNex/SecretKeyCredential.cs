namespace ElriNex {
  /// <summary>
  /// A device's own id and secret key, for accounts that no person signs in to.
  /// </summary>
  public class SecretKeyCredential : Credential {
    public SecretKeyCredential(string id, string key) : base (AuthMethod.SecretKey, id, key) {
    }

    /// <summary>
    /// A new credential with a random id and key.
    /// </summary>
    public static SecretKeyCredential Randomized {
      get { return new SecretKeyCredential (Strings.PhpUniqid () + Strings.RandomAlphaNum (8), Strings.RandomAlphaNum (32)); }
    }
  }
}
