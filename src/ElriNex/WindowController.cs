using System.Collections;
using UnityEngine;

namespace ElriNex {
  /// <summary>
  /// A window that slides in when activated and slides out, then hides, when deactivated.
  /// </summary>
  public class WindowController : MonoBehaviour {
    public enum WindowOperation {
      none,
      activating,
      deactivating
    }

    /// <summary>
    /// Seconds a slide in or out takes.
    /// </summary>
    public float moveAnimationTime = 0.3f;
    /// <summary>
    /// How far (in local units along x) the window slides.
    /// </summary>
    public float moveDistance = 1000f;

    public WindowOperation currentOperation { get; private set; }

    public virtual void ActivateWindow() {
      gameObject.SetActive (true);
      currentOperation = WindowOperation.activating;
      StartCoroutine (Move (moveDistance, 0f, true));
    }

    public virtual void DeactivateWindow() {
      if (!gameObject.activeInHierarchy) {
        return;
      }
      currentOperation = WindowOperation.deactivating;
      StartCoroutine (Move (0f, -moveDistance, false));
    }

    /// <summary>
    /// Called when a slide ends, while currentOperation still tells which one it was.
    /// </summary>
    protected virtual void OnMoveComplete() {
    }

    private IEnumerator Move(float fromX, float toX, bool stayActive) {
      Vector3 p = transform.localPosition;
      for (float t = 0f; t < moveAnimationTime; t += Time.deltaTime) {
        transform.localPosition = new Vector3 (Mathf.Lerp (fromX, toX, t / moveAnimationTime), p.y, p.z);
        yield return null;
      }
      transform.localPosition = new Vector3 (stayActive ? toX : 0f, p.y, p.z);
      OnMoveComplete ();
      currentOperation = WindowOperation.none;
      if (!stayActive) {
        gameObject.SetActive (false);
      }
    }
  }
}
