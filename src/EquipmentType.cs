/// <summary>
/// Kinds of equipment; the shop offers consumables even when the player already owns them.
/// </summary>
public enum EquipmentType {
	Javelin,
	Shoes,
	Consumable
}
