using UnityEngine;

/// <summary>
/// The thrower's place and speed at a moment of a throw, sent by the simulating player.
/// </summary>
public struct NetThrowerState {
	public float elapsedTime;
	public Vector2 position;
	public Vector2 velocity;
}
