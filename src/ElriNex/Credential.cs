namespace ElriNex {
  /// <summary>
  /// An authentication method with its id and key (a password, token or secret).
  /// </summary>
  public class Credential {
    public Credential(AuthMethod method, string id, string key) {
      this.Method = method;
      this.Id = id;
      this.Key = key;
    }

    public AuthMethod Method { get; private set; }
    public string Id { get; private set; }
    public string Key { get; private set; }

    public override string ToString () {
      return "[Credential Method=" + Method + " Id=" + Id + "]";
    }
  }
}
