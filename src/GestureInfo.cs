using UnityEngine;

/// <summary>
/// A touch or mouse gesture: where it started and where it is now.
/// </summary>
public class GestureInfo {
	public Vector2 startPosition;
	public Vector2 position;
}
