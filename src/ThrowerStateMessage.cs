using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// The simulating player's thrower state, sent to the server during a run.
/// </summary>
public class ThrowerStateMessage : MessageBase {
	public float elapsedTime;
	public Vector2 position;
	public Vector2 velocity;
}
