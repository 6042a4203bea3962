namespace ElriNex {
  /// <summary>
  /// An e-mail address and password. With RequireVerification the server sends a verification mail.
  /// </summary>
  public class EmailCredential : Credential {
    public EmailCredential(string email, string password, bool requireVerification = false)
      : base (AuthMethod.EmailAndPassword, email, password) {
      this.RequireVerification = requireVerification;
    }

    public bool RequireVerification { get; private set; }
  }
}
