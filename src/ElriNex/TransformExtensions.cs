using UnityEngine;

namespace ElriNex {
  public static class TransformExtensions {
    /// <summary>
    /// The transform's place in the scene, as "/Root/Child".
    /// </summary>
    public static string GetPath(this Transform t) {
      return (t.parent == null ? "" : t.parent.GetPath ()) + "/" + t.gameObject.name;
    }
  }
}
