namespace ElriNex {
  /// <summary>
  /// An int kept masked in memory with a check value, so that a memory editor can't find or
  /// change it unnoticed.
  /// </summary>
  public class AntiXiitInt {
    private static readonly System.Random random = new System.Random ();
    private readonly int mask;
    private readonly int masked;
    private readonly int check;

    public AntiXiitInt(int value) {
      lock (random) {
        mask = random.Next ();
      }
      masked = value ^ mask;
      check = ~value ^ (mask >> 3);
    }

    /// <summary>
    /// Whether the value was changed from outside.
    /// </summary>
    public bool Hacked() {
      return (~ReadUnsafe () ^ (mask >> 3)) != check;
    }

    /// <summary>
    /// The value, without checking it.
    /// </summary>
    public int ReadUnsafe() {
      return masked ^ mask;
    }

    /// <summary>
    /// The value; throws XiitException, telling the context, when it was changed from outside.
    /// </summary>
    public int ReadValue(string context = null) {
      if (Hacked ()) {
        throw new XiitException ("AntiXiitInt modified" + (context == null ? "" : " (" + context + ")"));
      }
      return ReadUnsafe ();
    }

    public static implicit operator AntiXiitInt(int value) {
      return new AntiXiitInt (value);
    }

    public static implicit operator int(AntiXiitInt value) {
      return value.ReadValue ();
    }

    public override string ToString () {
      return ReadUnsafe ().ToString ();
    }
  }
}
