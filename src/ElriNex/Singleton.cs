using UnityEngine;

namespace ElriNex {
  /// <summary>
  /// A component of which the scene holds one; Instance finds it.
  /// </summary>
  public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {
    private static T _instance;

    public static T Instance {
      get {
        if (_instance == null) {
          _instance = FindObjectOfType<T> ();
        }
        return _instance;
      }
    }

    public static bool Exists {
      get { return Instance != null; }
    }
  }
}
