using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A shop row: an item with its picture, name and price; pressing it opens its info menu.
/// </summary>
public class MenuEquipmentRowController : MonoBehaviour {
	public Image picture;
	public TextMeshProUGUI nameText;
	public TextMeshProUGUI costText;

	JavelinEquipment _equipment;

	public JavelinEquipment Equipment {
		get { return _equipment; }
		set {
			_equipment = value;
			picture.sprite = value.menuSprite;
			nameText.text = value.EquipmentName;
			costText.text = Dir.acco.OwnedEquipment.ContainsKey(value.equipmentId) ? OurTools.Translate("Owned") : value.costCoins.ToString();
		}
	}

	public void Pressed() {
		Dir.mm.ShowEquipmentInfoMenu(Equipment);
	}
}
