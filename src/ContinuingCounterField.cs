using System.Collections.Generic;

/// <summary>
/// A counter that remembers, under its countId, the value it last showed, so that a new counter
/// with the same id goes on from there.
/// </summary>
public class ContinuingCounterField : ElriNex.CounterField {
	static readonly Dictionary<string, float> lastShown = new Dictionary<string, float>();

	public string countId;

	/// <summary>
	/// Shows the value last shown under countId (0 when none).
	/// </summary>
	public void Init() {
		float last = countId != null && lastShown.ContainsKey(countId) ? lastShown[countId] : 0f;
		Init(last, last);
	}

	protected override void Show(float value) {
		base.Show(value);
		if (countId != null) {
			lastShown[countId] = value;
		}
	}
}
