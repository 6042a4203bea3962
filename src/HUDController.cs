using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-game display: the step and throw buttons and the chat input.
/// </summary>
public class HUDController : MonoBehaviour {
	public Button leftStepButton;
	public Button rightStepButton;
	public Button throwButton;
	public InputField chatInputField;
}
