using System.Security.Cryptography;
using System.Text;

namespace ElriNex {
  public static class Crypt {
    /// <summary>
    /// The SHA-1 of the UTF-8 bytes of s, as 40 lower-case hex digits.
    /// </summary>
    public static string sha1(string s) {
      using (SHA1 sha = SHA1.Create ()) {
        byte[] hash = sha.ComputeHash (Encoding.UTF8.GetBytes (s));
        StringBuilder hex = new StringBuilder ();
        foreach (byte b in hash) {
          hex.Append (b.ToString ("x2"));
        }
        return hex.ToString ();
      }
    }
  }
}
