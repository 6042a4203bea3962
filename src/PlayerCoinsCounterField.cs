/// <summary>
/// Shows the player's coins, counting to each new balance.
/// </summary>
public class PlayerCoinsCounterField : ElriNex.CounterField {
	public delegate void CountTargetChangedCallback(int prevValue, int newValue);
	public static CountTargetChangedCallback CountTargetChangedCallbacks;

	void OnEnable() {
		if (Dir.acco != null) {
			Init(Dir.acco.Coins, Dir.acco.Coins);
		}
	}

	protected override void Update() {
		if (Dir.acco != null && Dir.acco.Coins != (int)TargetValue) {
			int prev = (int)TargetValue;
			Init(ShownValue, Dir.acco.Coins);
			if (CountTargetChangedCallbacks != null) {
				CountTargetChangedCallbacks(prev, Dir.acco.Coins);
			}
		}
		base.Update();
	}
}
