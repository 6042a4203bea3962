using UnityEngine;

namespace ElriNex {
  /// <summary>
  /// A number shown in a text that counts from one value to another.
  /// </summary>
  public class CounterField : MonoBehaviour {
    public TMPro.TextMeshProUGUI text;
    public string format = "F0";
    /// <summary>
    /// Seconds a count takes.
    /// </summary>
    public float countTime = 1f;

    private float from;
    private float to;
    private float startTime;

    public float ShownValue { get; private set; }

    public float TargetValue {
      get { return to; }
    }

    /// <summary>
    /// Shows from at once and counts to to.
    /// </summary>
    public virtual void Init(float from, float to) {
      this.from = from;
      this.to = to;
      startTime = Time.time;
      Show (from);
    }

    protected virtual void Update() {
      if (ShownValue != to) {
        Show (countTime <= 0f ? to : Mathf.Lerp (from, to, (Time.time - startTime) / countTime));
      }
    }

    protected virtual void Show(float value) {
      ShownValue = value;
      if (text != null) {
        text.text = value.ToString (format);
      }
    }
  }
}
