/// <summary>
/// Shows the player's coins, counting to each new balance.
/// </summary>
public class PlayerCoinsCounterField : ElriNex.CounterField {
	public delegate void CountTargetChangedCallback(int prevValue, int newValue);
	public static CountTargetChangedCallback CountTargetChangedCallbacks;

	/// <summary>
	/// Static so a new counter goes on from the balance the last one counted to: a change made
	/// while no counter was shown is counted and announced when one shows again.
	/// </summary>
	static int? lastTarget;

	void OnEnable() {
		if (Dir.acco != null) {
			lastTarget = lastTarget ?? Dir.acco.Coins;
			Init(lastTarget.Value, lastTarget.Value);
		}
	}

	protected override void Update() {
		if (Dir.acco != null && Dir.acco.Coins != (int)TargetValue) {
			int prev = (int)TargetValue;
			Init(ShownValue, Dir.acco.Coins);
			lastTarget = Dir.acco.Coins;
			if (CountTargetChangedCallbacks != null) {
				CountTargetChangedCallbacks(prev, Dir.acco.Coins);
			}
		}
		base.Update();
	}
}
