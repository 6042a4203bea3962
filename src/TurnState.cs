/*
 * Synced snapshot of a turn: its number, elapsed time, phase, simulating player and throw type.
 */
using UnityEngine;

public struct TurnState {
	public int turnNum;
	public float elapsedTime;
	public ThrowPhase throwPhase;
	public string simulatingPlayer;
	public ThrowType throwType;

	/// <summary>
	/// Copies another turn state field by field.
	/// </summary>
	public TurnState(TurnState o) {
		turnNum = o.turnNum;
		elapsedTime = o.elapsedTime;
		throwPhase = o.throwPhase;
		simulatingPlayer = o.simulatingPlayer;
		throwType = o.throwType;
	}

	public override string ToString() {
		return "[TurnState N=" + turnNum + ", T=" + elapsedTime + ", P=" + throwPhase + ", SP=" + simulatingPlayer
			+ ", throwType=" + throwType + "]";
	}
}
