using UnityEngine;

/// <summary>
/// The moment of release: thrower and javelin places, javelin velocity and aim error.
/// </summary>
public struct NetThrowState {
	public float elapsedTime;
	public Vector2 position;
	public Vector2 javelinPosition;
	public Vector2 velocity;
	public float aimError;
}
