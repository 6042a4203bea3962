using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The in-game display: the step and throw buttons, the chat input and the enabled consumables.
/// </summary>
public class HUDController : MonoBehaviour {
	public Button leftStepButton;
	public Button rightStepButton;
	public Button throwButton;
	public InputField chatInputField;
	public HUDConsumableItemController consumableItemPrefab;
	public Transform consumableItems;

	/// <summary>
	/// An item for each consumable the player has enabled, in place of the last throw's.
	/// </summary>
	public void ShowConsumableItems() {
		foreach (Transform item in consumableItems) {
			Destroy(item.gameObject);
		}
		foreach (string id in new HashSet<string>(Dir.acco.EnabledEquipment)) {
			JavelinEquipment equipment = Dir.gm.GetEquipment(id);
			if (equipment != null && equipment.equipmentType == EquipmentType.Consumable) {
				HUDConsumableItemController item = Instantiate(consumableItemPrefab);
				item.transform.SetParent(consumableItems, false);
				item.Equipment = equipment;
			}
		}
	}
}
