using System;

namespace ElriNex {
  /// <summary>
  /// A float kept masked in memory with a check value, so that a memory editor can't find or
  /// change it unnoticed.
  /// </summary>
  public class AntiXiitFloat {
    private readonly AntiXiitInt bits;

    public AntiXiitFloat(float value) {
      bits = new AntiXiitInt (BitConverter.ToInt32 (BitConverter.GetBytes (value), 0));
    }

    public bool Hacked() {
      return bits.Hacked ();
    }

    /// <summary>
    /// The value; throws XiitException, telling the context, when it was changed from outside.
    /// </summary>
    public float ReadValue(string context = null) {
      return BitConverter.ToSingle (BitConverter.GetBytes (bits.ReadValue (context)), 0);
    }

    public static implicit operator AntiXiitFloat(float value) {
      return new AntiXiitFloat (value);
    }

    public static implicit operator float(AntiXiitFloat value) {
      return value.ReadValue ();
    }

    public override string ToString () {
      return ReadValue ().ToString ();
    }
  }
}
