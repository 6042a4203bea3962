using UnityEngine;
using TMPro;

/// <summary>
/// A console line: the sender's name and the message (server notices are translated).
/// </summary>
public class ConsoleMessageRowController : MonoBehaviour {
	public TextMeshProUGUI chatSender;
	public TextMeshProUGUI chatMessage;

	public ConsoleMessage Message { get; private set; }

	public void SetRow(ConsoleMessage message) {
		Message = message;
		if (message.msgType == ConsoleMessageType.ChatMsg) {
			JavelinNetworkPlayer sender = JavelinNetworkPlayer.FindPlayer(message.sender);
			chatSender.text = sender != null ? sender.info.publicName : message.sender;
			chatMessage.text = message.message;
		} else {
			chatSender.text = string.Empty;
			chatMessage.text = OurTools.Translate("Console_" + message.msgType, message.message);
		}
	}
}
