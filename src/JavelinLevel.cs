using UnityEngine;

/// <summary>
/// A stadium to throw in: where the run starts and the throw line.
/// </summary>
public class JavelinLevel : MonoBehaviour {
	public string levelId;
	public GameObject RunStartLine;
	public GameObject ThrowStartLine;

	public float throwLineX {
		get { return ThrowStartLine.transform.position.x; }
	}
}
