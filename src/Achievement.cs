using UnityEngine;

/// <summary>
/// A goal the player reaches; Completion reaches 1 when it is reached.
/// </summary>
public abstract class Achievement : MonoBehaviour {
	public abstract int Order();

	public abstract float Completion();

	public abstract string GetDescription();
}
