namespace ElriNex {
  /// <summary>
  /// A protected value was found changed from outside the program.
  /// </summary>
  public class XiitException : System.Exception {
    public XiitException(string message) : base (message) {
    }
  }
}
