using UnityEngine;

/// <summary>
/// An item of the shop: javelins, shoes and consumables, with what they add to the thrower.
/// </summary>
public class JavelinEquipment : MonoBehaviour {
	public string equipmentId;
	public EquipmentType equipmentType;
	public int costCoins;
	public Sprite menuSprite;
	public AudioClip[] offerAudio;
	public bool offerAudioIsMusic;
	/// <summary>
	/// How long one item lasts after buying; 0 and 0 for an item that lasts.
	/// </summary>
	public int lastsDays;
	public int lastsSeconds;
	public int maxConcurrentActive = 1;
	public float runForceAdd;
	public float throwForceAdd;
	public float immediateSuperSkillAdd;
	public float superSkillGrowthIncrease;
	public Color shoeColor = Color.white;
	public JavelinController javelinPrefab;

	public string EquipmentName {
		get { return OurTools.Translate("Equipment_" + equipmentId); }
	}

	public string EquipmentDescription {
		get { return OurTools.Translate("Equipment_" + equipmentId + " description"); }
	}

	public override string ToString() {
		return equipmentId;
	}
}
