/*
 * Shows one consumable item's icon in the HUD. For items that may be active more than once, it
 * also shows how many are equipped. Assigning Equipment fills the display and subscribes to the
 * run-start event, which fades both icon and count out over 0.3 s regardless of time scale.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using ElriNex;

public class HUDConsumableItemController : MonoBehaviour {
	public TextMeshProUGUI amountText;
	public Image equipmentVisu;

	private JavelinEquipment _equipment;
	public JavelinEquipment Equipment {
		get {
			return _equipment;
		}
		// A null value is logged and ignored, keeping the previous equipment and display.
		set {
			if (value == null) {
				SLog.e($"HUDConsumableItemController::Equipment_set - trying to set equipment to null. No-op.");
				return;
			}
			_equipment = value;
			amountText.gameObject.SetActive(false);
			equipmentVisu.sprite = value.menuSprite;
			var equipment = Dir.acco.EnabledEquipment;
			// Only items allowing more than one active copy show a count, taken from the account's
			// enabled equipment.
			if (value.maxConcurrentActive > 1) {
				amountText.text = equipment.CountOf(value.equipmentId).ToString();
				amountText.gameObject.SetActive(true);
			}

			//turn off on run start
			Dir.rules.RunStartCallbacks += OnRunStarted;
		}
	}

	void OnDestroy() {
		Dir.rules.RunStartCallbacks -= OnRunStarted;
	}
	
	void OnRunStarted() {
		equipmentVisu.CrossFadeAlpha(0, 0.3f, true);
		amountText.CrossFadeAlpha(0, 0.3f, true);
	}
}
