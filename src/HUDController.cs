using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-game display: the throw button and the chat input.
/// </summary>
public class HUDController : MonoBehaviour {
	public Button throwButton;
	public InputField chatInputField;
}
